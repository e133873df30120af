/*
 * Damped spring that moves a current value toward a desired value, meant for the -1..1 band.
 * Update must run once per frame with stiffness, damping and mass. The range checks let callers
 * notice when the value or target has left that band.
 */
using UnityEngine;

[System.Serializable]
public class CarSpring
{
	float m_velocity;

	[SerializeField]
	[Range( -1, 1 )]
	private float m_currentValue;

	[SerializeField]
	[Range( -1, 1 )]
	public float m_desiredValue;
	
	
	public void Reset()
	{
		m_velocity = 0;
		m_currentValue = 0;
		m_desiredValue = 0;
	}


	public bool IsOutOfRange()
	{
		return m_currentValue < -1f || m_currentValue > 1f || m_desiredValue < -1f || m_desiredValue > 1f;
	}

	public bool IsCompletelyOutOfRange()
	{
		return m_currentValue < -5f || m_currentValue > 5f || m_desiredValue < -5f || m_desiredValue > 5f;
	}

	
	public void SetDesired( float val )
	{
		m_desiredValue = val;
	}
	
	
	/// <summary>
	/// Velocity gains the whole acceleration on each call, not scaled by frame time, while position
	/// is integrated with Time.deltaTime. Example: stiffness 10, mass 1, current 0, desired 1,
	/// velocity 0 gives force 10, velocity 10 and, at deltaTime 0.02, current 0.2.
	/// </summary>
	public void Update( float stiffness, float damping, float mass )
	{
		// stiffness is the spring constant (Hooke's law)
		float spring = -stiffness * ( m_currentValue - m_desiredValue );
		
		// dampening is proportional to the (negative) velocity of the mass
		float dampening = -m_velocity * damping;
		float f = ( spring + dampening );
		
		// calculate acceleration from F = m*a
		float acceleration = f / mass;
		m_velocity = m_velocity + acceleration;

		// Velocities below 0.003 snap to zero so the value comes to rest instead of creeping.
		if ( Mathf.Abs( m_velocity ) < 0.003f )
		{
			m_velocity = 0;
		}

		m_currentValue += m_velocity * Time.deltaTime;
		// Clamping to ±1.5 lets the value overshoot the -1..1 band, so IsOutOfRange can report it.
		// The ±5 check can only trip from the desired value or from a value set by OverrideOnce
		// before the next Update.
		m_currentValue = Mathf.Clamp( m_currentValue, -1.5f, 1.5f );
	}
	

	public float CurrentValue
	{
		get
		{
			return m_currentValue;
		}
	}


	/// <summary>
	/// Sets position and velocity directly. The next Update integrates on from these values.
	/// </summary>
	public void OverrideOnce( float currentValue, float velocity )
	{
		m_currentValue = currentValue;
		m_velocity = velocity;
	}
}
