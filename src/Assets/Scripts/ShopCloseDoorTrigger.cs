/*
 * Closes the shop door once when the local car leaves the trigger after SetNeedsClose was called,
 * playing Closed, re-enabling the door collider and clearing the flag.
 */
using UnityEngine;

public class ShopCloseDoorTrigger : MonoBehaviour 
{
    [SerializeField]
    private Animator m_animator;
    private bool m_needsClose;

    [SerializeField]
    private GameObject m_doorCollision;

    void OnTriggerExit(Collider other)
	{
		if (other.gameObject == Car.LocalPlayerCar.gameObject)
		{
			if (m_needsClose)
            {
                m_needsClose = false;
                m_animator.SetTrigger("Closed");
                m_doorCollision.SetActive( true );
            }
		}
	}

    public void SetNeedsClose()
    {
        m_needsClose = true;
    }

    /// <summary>
    /// ShopOpenDoorTrigger reads this so it does not reopen while a close is pending.
    /// </summary>
    public bool GetNeedsClose()
    {
        return m_needsClose;
    }
}
