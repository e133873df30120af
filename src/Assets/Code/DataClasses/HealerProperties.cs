using UnityEngine;

/// <summary>
/// A scriptable object that holds the information relevant for the Healer
///
/// Rocket used when hittin an ally
/// </summary>
[CreateAssetMenu(menuName = "Drasatec/Healer")] //make it visible in the Create Asset Menu
public class HealerProperties : ScriptableObject
{
    /// <summary>
    /// Tuning values for the healer weapon, read by code outside this class. Counts and units are
    /// whole numbers.
    /// </summary>
    [SerializeField]
    public int m_maxHealProjectiles;
    [SerializeField]
    public int m_incrementHealCycle;
    [SerializeField]
    public int m_unitsPerHealProj;

    /// <summary>
    /// Times are float values. The warm-up applies between placing healers, and the reload applies
    /// between uses.
    /// </summary>
    [SerializeField]
    public float m_warmUpTime; //The time the weapon needs to charge up between placing healers (one healer per player)
    [SerializeField]
    public float m_reloadTime; //The time needed to fully reload between usage


    [SerializeField]
    public float m_delayBetweenHeals; //The time between hitting multiple targets

    [SerializeField]
    public GameObject m_projectilePrefab; //The projectile to instantiate
    [SerializeField]
    public Transform m_healerVisual; //The healer to instantiate

    /// <summary>
    /// Spawned on impact rather than on launch.
    /// </summary>
    [SerializeField]
    public Transform m_hitExplosion; //This one is instantiated on hit, not on launch. When the projectile hit the target the audio is played again

    /// <summary>
    /// Railgun-style projectile
    /// </summary>
    [SerializeField]
    public float m_projectileMaxSpeed;
    /// <summary>
    /// The curve shapes the acceleration toward m_projectileMaxSpeed over m_projectileSpeedUpTime.
    /// </summary>
    [SerializeField]
    public AnimationCurve m_projectileSpeedCurve;
    [SerializeField]
    public float m_projectileSpeedUpTime;

    /// <summary>
    /// Audio
    /// </summary>
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_deployAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_launchAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_hitTargetAudioLink;
}
