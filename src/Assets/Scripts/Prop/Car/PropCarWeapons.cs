/*
 * Data asset of weapon, input, boost and UI tuning for cars. HealerInstance reads m_tapHealEffect,
 * applied to a healed target, together with m_maxTimeQueueHeal and m_timeToTapToFireUI.
 */
using UnityEngine;

public class PropCarWeapons : ScriptableObject
{
	[SerializeField]
	public MinMax 				m_deathCollectibleLimit;

	[Header( "Collectables" )]
	[SerializeField]
	public float 				m_scoreToCollectibleDeath = 0.5f;
	[SerializeField]
	public Collectible 			m_hitCollectiblePrefab;
	[SerializeField]
	public float 				m_damageToCollectibleHit = 0.5f;
	[SerializeField]
	public CollectibleProperties m_hitCollectableProps;

	[SerializeField]
	public ForceEffect			m_tapFireEffect;

	[SerializeField]
	public ForceEffect			m_tapHealEffect;

	[Header( "Input" )]
	[SerializeField]
	public float 				m_attackTapTime = 0.15f;
	[SerializeField]
	public float 				m_attackTapMaxDistance = 0.3f;
	[SerializeField]
	public float				m_maxTimeQueueFire = 0.25f;
	/// <summary>
	/// Seconds a tap made while reloading or firing stays queued. With the 0.25 default, the tap is
	/// dropped if the car is not free within a quarter second.
	/// </summary>
	[SerializeField]
	public float				m_maxTimeQueueHeal = 0.25f;

	[Header( "Temp boost test" )]
	[SerializeField]
	public PropCarSpeed			m_boostSpeed;
	[SerializeField]
	public PropCarSteering		m_boostSteering;
	[SerializeField]
	public float				m_boostTime;
	[SerializeField]
	public Transform			m_boostParticles;
	[SerializeField]
	public ForceEffect			m_boostForceEffect;

	[SerializeField]
	public MinMax 				m_boostSwipeDistance;
	[SerializeField]
	public MinMax				m_boostSwipeTime;
	[SerializeField]
	public float				m_boostSwipeMaxAngle = 15f;

	[Header( "UI" )]
	[SerializeField]
	public float				m_timeToTapToFireUI = 4f;

	[SerializeField]
	public int					m_boostStartingAmmo = 3;

	[SerializeField]
	public float				m_chanceOfRefillBoost = 0.85f;
}
