using UnityEngine;

// Destroys its object once it has been enabled for m_time seconds (prefabs keep it disabled until their effect is let go).
public class SelfDestroy : MonoBehaviour
{
	public float m_time = 1f;

	private float m_timer;

	void Update()
	{
		m_timer += Time.deltaTime;
		if (m_timer >= m_time)
		{
			enabled = false;
			Destroy(gameObject);
		}
	}
}
