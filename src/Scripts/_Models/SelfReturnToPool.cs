/*
 * Returns its GameObject to the game's pool m_time seconds after being enabled or given a prefab.
 * It also tells an optional Car to unregister this hit effect.
 */
using UnityEngine;

public class SelfReturnToPool : MonoBehaviour
{
  [SerializeField]
  private float m_time = 1f;

  [HideInInspector]
  private Transform m_prefab;

	[HideInInspector]
	public Car m_car;

  void OnEnable()
  {
    // No timer without a prefab, since ReturnToPool uses it to pick the pool.
    if (m_prefab != null)
      Invoke("ReturnToPool", m_time);
  }

  public Transform Prefab
  {
    set
    {
      m_prefab = value;
      if (this.gameObject.activeInHierarchy) {
        Invoke("ReturnToPool", m_time);
      }
    }
  }

	public void ReturnToPool()
	{
		Game.Instance.PooledDestroy(m_prefab.gameObject, this.gameObject);
		if (m_car != null)
		{
			m_car.UnregisterHitEffect(this.transform);
		}
	}
}
