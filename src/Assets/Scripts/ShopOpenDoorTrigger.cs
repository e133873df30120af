/*
 * Opens the shop door while the local car stays inside with tokens, disabling the door collider
 * and flagging ShopCloseDoorTrigger; the pending flag stops repeat opens each physics step until
 * the car leaves the close trigger.
 */
using UnityEngine;

public class ShopOpenDoorTrigger : MonoBehaviour 
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private ShopCloseDoorTrigger m_closeDoorTrigger;

    [SerializeField]
    private GameObject m_doorCollision;
	
    void OnTriggerStay(Collider other)
	{
		if (Car.LocalPlayerCar != null && other.gameObject == Car.LocalPlayerCar.gameObject)
		{
            if( Car.LocalPlayerCar.Tokens > 0 && !m_closeDoorTrigger.GetNeedsClose())
            {
                m_animator.SetTrigger( "Open" );
                m_closeDoorTrigger.SetNeedsClose();
                m_doorCollision.SetActive( false );
            }
		}
	}
}
