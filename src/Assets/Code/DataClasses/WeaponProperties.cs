/*
 * Holds the tuning data for one weapon as a ScriptableObject asset: its type, ballistics, effects,
 * audio, lock-on, damage, ammo and UI settings. WeaponRocket and WeaponTracer keep a reference to
 * the asset and read its fields every frame, so a runtime edit affects every live shot that uses
 * the asset. Fields marked with ConditionalHide are grouped by WeaponType into Projectile, HitScan
 * and Other sets. CRC computes a checksum of the asset's name the first time it is read and caches
 * it.
 */
using UnityEngine;

public class WeaponProperties : ScriptableObject
{
    public string m_shortName;

    /// <summary>
    /// Selects which ConditionalHide group applies to this weapon; the attributes compare
    /// m_weaponType against these members cast to int, so reordering the members changes which
    /// fields each group is tied to.
    /// </summary>
    public enum WeaponType
    {
        Projectile,
        HitScan,
        Other
    }

    public WeaponType m_weaponType;

    /// <summary>
    /// Zero means not yet computed; CRC fills it on first read and keeps it, so renaming the asset
    /// afterwards does not change the value, and a name whose checksum is itself zero is recomputed
    /// on every read.
    /// </summary>
    private uint m_crc;
    public uint CRC
    {
        get
        {
            if (m_crc == 0)
            {
                // Each UTF-16 char of the name becomes two bytes, so a 6-character name yields a
                // 12-byte array; BlockCopy copies the raw char memory, and that byte array is what
                // Crc32.Compute receives.
                byte[] array = new byte[base.name.Length * 2];
                System.Buffer.BlockCopy(base.name.ToCharArray(), 0, array, 0, array.Length);
                m_crc = Crc32.Compute(array);
            }
            return m_crc;
        }
    }

    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public int m_projectileAmmoVisual = 4;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_setAccuracyMinMissAngle = 3;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_setAccuracyMaxMissAngle = 10;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_attackSpreadMaxAngle = 30;

    /// <summary>
    /// WeaponTracer uses this to cap the tracer's stretched Z scale and to set its travel distance:
    /// shots shorter than it travel twice their length, and longer ones travel their length plus
    /// this value.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_maxTracerLength = 1.5f;
    /// <summary>
    /// Distance per second that WeaponTracer advances its head; each frame it adds Time.deltaTime
    /// times this value.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_tracerSpeed = 1.5f;

    /// <summary>
    /// Top speed of a WeaponRocket in world units per second. The rocket reaches it after
    /// m_projectileSpeedUpTime and is scaled by m_projectileSpeedCurve until then.
    /// </summary>
    [Header("Weapon Type Settings")]
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public float m_projectileMaxSpeed;
    /// <summary>
    /// Sampled with a normalised time from 0 to 1 over the speed-up period. For example, with a
    /// speed-up time of 0.5 s, a rocket that is 0.25 s old samples the curve at 0.5 and multiplies
    /// the result by m_projectileMaxSpeed.
    /// </summary>
    [SerializeField]
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    public AnimationCurve m_projectileSpeedCurve;

    /// <summary>
    /// Length of the speed ramp in seconds. At zero or below, the ramp branch in WeaponRocket never
    /// runs, so rockets start at full speed and nothing is divided by this value.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public float m_projectileSpeedUpTime;

    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public AnimationCurve m_projectileAccuracy;

    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public float m_projectileAccuracyMaxDist;

    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public MinMax m_projectileMissDist;

    /// <summary>
    /// WeaponRocket passes this prefab's GameObject as the pool key when it returns itself to the
    /// pool.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile, true)]
    [SerializeField]
    public WeaponRocket m_projectilePrefab;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public bool m_pierceObjects;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public bool m_setAccuracy;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public AnimationCurve m_setAccuracyToRange;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_setAccuracyToRangeMaxDist;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public AnimationCurve m_attackSpreadCurve;


    /// <summary>
    /// WeaponTracer passes this object's GameObject as the pool key when it returns itself to the
    /// pool.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public Transform m_visualTracer;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public AnimationCurve m_tracerXScale;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public float m_tracerHold;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public MinMax m_totalMissAngles;

    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public MinMax m_tracerDelay;

    /// <summary>
    /// When set, each WeaponTracer spawns m_fireVisual at its own spawn transform as its delay
    /// ends. WeaponTracer reads m_fireVisual's rotation directly, so m_fireVisual needs to be
    /// assigned for weapons with this set.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan, true)]
    [SerializeField]
    public bool m_playShootEffectEveryTracer;

    //Other

    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public bool m_fixedTarget;

    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public Vector2 m_fixedTargetPostion;

    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public float m_fixedTargetOffsetRange;

    [SerializeField]
    public float m_remainLockedOnTimeRequirement;

    [SerializeField]
    public bool m_damageAppliedOverTime;

    [SerializeField]
    public bool m_randomiseAttacksPerShot;

    [SerializeField]
    public int m_attacksPerShot;

    [ConditionalHide("m_randomiseAttacksPerShot", true)]
    [SerializeField]
    public int m_attacksPerShotMax;

    [SerializeField]
    public float m_delayBetweenAttacks;




    //How long till the weapon begins to fire once initaited
    [SerializeField]
    public float m_fireDelay;

    [SerializeField]
    public float m_invincibilityTime;


    [Header("Force Effects")]
    [SerializeField]
    public ForceEffect m_fireForceEffect;

    /// <summary>
    /// Read by WeaponRocket and WeaponTracer when a shot's delay ends. It is applied to the source
    /// car in the direction computed from the target, and also to the camera for the local player's
    /// shots.
    /// </summary>
    [SerializeField]
    public ForceEffect m_fireForceEffectIndividual;

    [SerializeField]
    public ForceEffect m_hitForceEffect;

    [SerializeField]
    public ForceEffect m_hitForceCritEffect;

    [SerializeField]
    public ForceEffect m_equipForceEffect;

    [Header("Force Effects Global")]
    //If the weapon hits
    [SerializeField]
    public ForceEffect m_cameraHitGlobalEffect;

    //if the weapon misses
    [SerializeField]
    public ForceEffect m_cameraMissGlobalEffect;

    [SerializeField]
    public AnimationCurve m_cameraGlobalIntensityCurve;

    [SerializeField]
    public float m_cameraMaxGlobalIntensity;

    [SerializeField]
    public MinMax m_cameraGlobalDistance;

    [Header("Visual")]
    [SerializeField]
    public Transform m_targetRing;

    [SerializeField]
    public Transform m_visualGun;

    [SerializeField]
    public Transform m_hitExplosion;

    /// <summary>
    /// WeaponRocket spawns m_missExplosion when a missing rocket meets ground or ends its flight
    /// with no target. This wall variant replaces it when the trigger it meets is tagged as a wall.
    /// </summary>
    [SerializeField]
    public Transform m_missExplosion;

    [SerializeField]
    public Transform m_missExplosionWall;

    /// <summary>
    /// Pooled muzzle effect; its prefab rotation is multiplied with the rocket's or the spawn
    /// transform's rotation, so its own rotation acts as a local offset from the firing direction.
    /// </summary>
    [SerializeField]
    public Transform m_fireVisual;

    [SerializeField]
    public Transform m_nonPlayerCarAmmoMesh;

    [SerializeField]
    public Transform m_instantiateTap;

    [SerializeField]
    public Transform m_instantiateFireVisual;
	
	[SerializeField]
    public WeaponTargettingLaser m_aimingObject;

    [SerializeField]
    public AnimationCurve m_lightIntensity;

    [Header("AOE")]
    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public float m_AOEDistance3Hits;

    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public float m_AOEDistance2Hits;

    [ConditionalHide("m_weaponType", (int)WeaponType.Other, true)]
    [SerializeField]
    public float m_AOEDistance1Hits;

    [SerializeField]
    public float m_AOEVisualDelay = 0.083f;

    [SerializeField]
    public string m_AOEActiveParamName = string.Empty;

    [SerializeField]
    public AnimationClip m_warmupAnimation;

    [SerializeField]
    public string m_decoupleStateName;

    [Header("Animations")]
    [SerializeField]
    public string m_warmupTrigger = "WarmUp";

    [SerializeField]
    public string m_fireTrigger = "Fire";

    [Header("SFX Properties")]
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Combat" })]
    public MasterAudioLink m_equipAudioLink;

    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Combat" })]
    public MasterAudioLink m_deployAudioLink;

    /// <summary>
    /// Played once per rocket or tracer at launch, at the rocket's transform or at the tracer's
    /// spawn transform.
    /// </summary>
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Combat" })]
    public MasterAudioLink m_fireAudioLink;

    /// <summary>
    /// WeaponRocket plays this when a missing rocket hits a wall or ground, and when a rocket with
    /// no target reaches its destination.
    /// </summary>
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Combat" })]
    public MasterAudioLink m_hitTargetAudioLink;

    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Interface" })]
    public MasterAudioLink m_outOfAmmoAudioLink;


    /// <summary>
    /// The defaults of 10 and 12 put the loss range beyond the lock-on range.
    /// </summary>
    [Header("Lock On Properties")]
    [SerializeField]
    public float m_lockOnRange = 10f;

    [SerializeField]
    public float m_lockOnLossRange = 12f;

    [SerializeField]
    public float m_warmUpTime = 0.5f;

    [SerializeField]
    public float m_reloadTime = 1f;

    [Header("Attacking Properties")]
    [SerializeField]
    public int m_damagePerImpact = 10;

    [SerializeField]
    public int m_startingAmmo = 10;

    [SerializeField]
    public int m_ammoConsumedPerAttack = 1;

    [Header("Criticals")]
    [SerializeField]
    public float m_critChance = 0.1f;

    [SerializeField]
    public int m_critDamage = 13;

    [SerializeField]
    public float m_hitForceIntensity = 1f;

    [SerializeField]
    public float m_hitForceCritIntensity = 1f;


    [SerializeField]
    public float m_trackRate = 180f;

    [SerializeField]
    public bool m_showMisses = true;

    [SerializeField]
    public Color m_uiColour = Color.red;

    [Header("UI")]
    [SerializeField]
    public string m_topGetString = string.Empty;

    [SerializeField]
    public string m_bottomGetString = string.Empty;

    [SerializeField]
    public string m_topOutOfAmmoString = string.Empty;

    [SerializeField]
    public string m_bottomOutOfAmmoString = string.Empty;

    [SerializeField]
    public bool m_showOutOfAmmo = true;

    [SerializeField]
    public bool m_useReloadCurve = true;

    [Header("Physics")]
    [SerializeField]
    public float m_minCarSlowdown = 1f;

    [SerializeField]
    public float m_carSlowdownTime = 5f;

    [SerializeField]
    public float m_carSpeedWhenCarrying = 1;

    [Header("Other")]
    public int m_tokenCost = 1;
}
