/*
 * Bends the aerial with a damped spring driven by the car's acceleration. The velocity comes from
 * the position change over one frame, and the acceleration from the velocity change, in the car's
 * local axes. The bend is split evenly over the segments.
 */
using UnityEngine;

// The car's aerial: its segments lean back against the way the car speeds up and turns, and spring back.
public class aerialBase : MonoBehaviour
{
	public Transform[] m_segments;

	[SerializeField]
	private float m_bendPerAcceleration = 0.5f;

	[SerializeField]
	private float m_stiffness = 80f;

	[SerializeField]
	private float m_damping = 6f;

	[SerializeField]
	private float m_maxBend = 40f;

	private Vector3 m_lastPosition;
	private Vector3 m_lastVelocity;
	private Vector2 m_bend;
	private Vector2 m_bendVelocity;

	void OnEnable()
	{
		// Starts from the current position so that the first frame sees no jump.
		m_lastPosition = transform.position;
		m_lastVelocity = Vector3.zero;
		m_bend = Vector2.zero;
		m_bendVelocity = Vector2.zero;
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		// A paused frame, with dt at 0, would divide by zero.
		if (dt <= 0f || m_segments == null || m_segments.Length == 0)
		{
			return;
		}

		Vector3 velocity = (transform.position - m_lastPosition) / dt;
		Vector3 acceleration = transform.InverseTransformDirection((velocity - m_lastVelocity) / dt);
		m_lastPosition = transform.position;
		m_lastVelocity = velocity;

		// pitch back when speeding up, roll out of a turn
		Vector2 push = new Vector2(-acceleration.z, acceleration.x) * m_bendPerAcceleration;
		// The bend is pulled toward push with m_stiffness and slowed by m_damping.
		m_bendVelocity += (push * m_stiffness - m_bend * m_stiffness - m_bendVelocity * m_damping) * dt;
		m_bend += m_bendVelocity * dt;
		// At the limit the swing stops, so the aerial does not press past m_maxBend.
		if (m_bend.magnitude > m_maxBend)
		{
			m_bend = m_bend.normalized * m_maxBend;
			m_bendVelocity = Vector2.zero;
		}

		// Example: a bend of (20, 0) over four segments tilts each segment 5 degrees about x.
		Quaternion perSegment = Quaternion.Euler(m_bend.x / m_segments.Length, 0f, m_bend.y / m_segments.Length);
		for (int i = 0; i < m_segments.Length; i++)
		{
			m_segments[i].localRotation = perSegment;
		}
	}
}
