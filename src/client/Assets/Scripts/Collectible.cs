using UnityEngine;

// A pickup thrown out of a wreck: it bounces out along the ground as its CollectibleProperties say, then flies to the
// car it belongs to and is collected there. With no living car to go to it lies where it landed until its time is up.
public class Collectible : MonoBehaviour
{
	private CollectibleProperties m_properties;
	private Car m_target;
	private Vector3 m_start;
	private Vector3 m_direction;
	private float m_moveDistance;
	private float m_moveTime;
	private float m_aliveTime;
	private float m_timer;
	private float m_speed;

	public void Launch(CollectibleProperties properties, Vector3 direction, Car target)
	{
		m_properties = properties;
		m_target = target;
		m_start = transform.position;
		m_direction = Quaternion.AngleAxis(properties.m_smashableAngleJitter.Random(), Vector3.up) * direction.normalized;
		m_moveDistance = properties.m_moveDistance.Random();
		m_moveTime = properties.m_moveTime.Random();
		m_aliveTime = properties.m_aliveTime.Random();
		m_timer = 0f;
		m_speed = 0f;
	}

	void Update()
	{
		if (m_properties == null)
		{
			return;
		}
		m_timer += Time.deltaTime;

		if (m_timer < m_moveTime)
		{
			float t = m_timer / m_moveTime;
			Vector3 position = m_start + m_direction * (m_properties.m_xMove.Evaluate(t) * m_moveDistance);
			position.y = m_start.y + m_properties.m_yBounce.Evaluate(t) * m_properties.m_yBouncefactor;
			transform.position = position;
			return;
		}

		if (m_target != null && !m_target.IsDead)
		{
			m_speed += m_properties.m_accelerationTowardsCar * Time.deltaTime;
			Vector3 toCar = m_target.transform.position - transform.position;
			float step = m_speed * Time.deltaTime;
			if (toCar.magnitude <= step)
			{
				Collect();
				return;
			}
			transform.position += toCar.normalized * step;
			return;
		}

		if (m_timer >= m_moveTime + m_aliveTime)
		{
			Destroy(gameObject);
		}
	}

	private void Collect()
	{
		if (m_properties.m_collectEffect != null)
		{
			Instantiate(m_properties.m_collectEffect, transform.position, m_properties.m_collectEffect.rotation);
		}
		if (m_properties.m_collectPlayOnCar != null)
		{
			Instantiate(m_properties.m_collectPlayOnCar, m_target.transform, false);
		}
		m_properties = null;
		Destroy(gameObject);
	}
}
