/*
 * Data asset describing one impact as three optional groups: a suspension push on the car, a
 * camera rumble, and a camera push of field of view and/or position, plus a priority. Each group
 * is switched by its own bool, and its fields are hidden in the inspector while it is off. Apply
 * hands this asset and an intensity to a car and to the game camera.
 */
using UnityEngine;

public class ForceEffect : ScriptableObject
{
	[BoldToggler]
	public bool			m_hasSuspension = true;

	[ConditionalHide("m_hasSuspension", true)]
	public Vector3		m_direction;
	[ConditionalHide("m_hasSuspension", true)]
	public float		m_time;
	[ConditionalHide("m_hasSuspension", true)]
	public float		m_suspensionDistance;
	[ConditionalHide("m_hasSuspension", true)]
	public float		m_stiffnessFactor = 1f;
	[ConditionalHide("m_hasSuspension", true)]
	public float		m_dampingFactor = 1f;

	[BoldToggler]
	public bool			m_hasRumbleCamera;

	[ConditionalHide("m_hasRumbleCamera", true)]
	public float		m_rumbleTime;
	[ConditionalHide("m_hasRumbleCamera", true)]
	public Vector2		m_maxRumbleIntensity = Vector2.one;
	[ConditionalHide("m_hasRumbleCamera", true)]
	public float		m_perlinFrequency = 1f;
	[ConditionalHide("m_hasRumbleCamera", true)]
	public AnimationCurve	m_intensityCurve;
	[ConditionalHide("m_hasRumbleCamera", true)]
	public GameCameraRumble.RumbleType	m_rumbleType;

	[BoldToggler]
	public bool			m_hasPushCamera;

	[ConditionalHide("m_hasPushCamera", true)]
	public bool			m_hasPushFOV;
	/// <summary>
	/// Takes two conditions, so it shows only when both push camera and push FOV are on.
	/// </summary>
	[ConditionalHide("m_hasPushCamera", "m_hasPushFOV", true)]
	public float		m_pushFOVOffset = 5f;

	[ConditionalHide("m_hasPushCamera", true)]
	public bool			m_hasPushLocation;
	[ConditionalHide("m_hasPushCamera", "m_hasPushLocation", true)]
	public Vector3		m_pushDirection = Vector3.forward;
	[ConditionalHide("m_hasPushCamera", "m_hasPushLocation", true)]
	public float		m_pushIntensity = 1f;

	[ConditionalHide("m_hasPushCamera", true)]
	public float		m_pushTime;
	[ConditionalHide("m_hasPushCamera", true)]
	public AnimationCurve	m_pushCurve;

	[Header("Priority")]
	public int			m_priority;


	/// <summary>
	/// A null car is skipped but the camera still receives the effect, and the camera is skipped
	/// when absent. Both get the same intensity unchanged.
	/// </summary>
	public void Apply(Car car, float intensity)
	{
		if (car != null)
		{
			car.ApplyForceEffect(this, intensity);
		}
		if (Game.Instance != null && Game.Instance.Camera != null)
		{
			Game.Instance.Camera.ApplyForceEffect(this, intensity);
		}
	}
}
