/*
 * Holds the car's tuning assets, scene references and runtime state, plus its AI driving, AI
 * identity and car-lookup helpers. DoAI casts three horizontal wall rays through DoAIRaycast and
 * sets a turn rate from the nearer wall. It then keeps that turn for a one-unit timer before it
 * samples again. SetAI turns a car into a local AI and SetBehaviour switches its mode. Once
 * m_timeAlive passes the random lifespan from ResetTimeAlive, the local AI destroys itself and
 * raises a network event. Static lists and dictionaries (all cars, local cars, actor and view
 * maps) are shared by every Car instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public partial class Car : MonoBehaviour
{
    /// <summary>
    /// Bounds for the random lifespan that ResetTimeAlive gives an AI car outside the tutorial
    /// scene: 60 to 300 (5 * 60), compared against m_timeAlive.
    /// </summary>
    private const float MIN_AI_LIFE = 60;
    private const float MAX_AI_LIFE = 5 * 60;
    /// <summary>
    /// A negative value means no lifespan has been chosen yet, so DoAI calls ResetTimeAlive on its
    /// first Normal pass.
    /// </summary>
    private float m_timeForAILife = -1;

    /// <summary>
    /// Written only when DoAI makes a new steering decision, so they keep the last sampled
    /// distances while a steer timer runs.
    /// </summary>
    float m_debugDistanceLeft;
    float m_debugDistanceRight;
    private CarInstanceDefinition m_AIInstanceDefinition;
    private bool m_inputEnabled = true;
    /// <summary>
    /// SetBehaviour resets this to zero on every mode change.
    /// </summary>
    private int m_AIHelpersActive;

    /// <summary>
    /// In Stop, DoAI returns just after refreshing the nearby-players position. In DoNothing, the
    /// wall steering still runs, but there is no firing and no lifespan check.
    /// </summary>
    public enum AIBehaviour
    {
        Normal,
        Stop,
        DoNothing,
    }
    private AIBehaviour m_AIBehaviour;
    /// <summary>
    /// While nonzero, DoAI keeps the current turn rate and counts this down. A new decision is made
    /// only once it reaches exactly 0.0f.
    /// </summary>
    private float m_steerTime;

	// Properties handling
	[Header("Properties handling")]
	[SerializeField]
	PropCarBraking m_propBraking;
    /// <summary>
    /// While m_boostTimer is positive, steering comes from the weapons props' boost set instead of
    /// m_propSteering.
    /// </summary>
    public PropCarSteering PropSteering
    {
        get
        {
            if (m_boostTimer > 0)
            {
                return m_propWeapons.m_boostSteering;
            }

            return m_propSteering;
        }
    }
	[SerializeField]
	PropCarSteering m_propSteering;
    /// <summary>
    /// Same boost switch as PropSteering: a positive m_boostTimer selects
    /// m_propWeapons.m_boostSpeed.
    /// </summary>
    public PropCarSpeed PropSpeed
    {
        get
        {
            if (m_boostTimer > 0)
            {
                return m_propWeapons.m_boostSpeed;
            }

            return m_propSpeed;
        }
    }
	[SerializeField]
	PropCarSpeed m_propSpeed;
    [SerializeField]
    PropCarCollision m_propCollision;

	// Properties Visual
	[Header("Properties visual")]
	[SerializeField]
	PropCarEffects m_propEffects;
    public PropCarVisual PropVisual
    {
        get
        {
            return m_propVisual;
        }
    }
	[SerializeField]
    PropCarVisual m_propVisual;
    [SerializeField]
	GameObject[] m_damageVisualEffects;

	// Properties other
	[Header("Properties other")]
	[SerializeField]
	PropCarNetworking m_propNetworking;
	[SerializeField]
	PropCarAI m_propAI;
    [SerializeField]
    PropCarWeapons m_propWeapons;
    public PropCarWeapons PropWeapons
    {
        get
        {
            return m_propWeapons;
        }
    }
    [SerializeField]
    PropCarCurrency m_propCurrency;
    public PropCarCurrency PropCurrency
    {
        get
        {
            return m_propCurrency;
        }
    }
    [SerializeField]
    PropCarAudio m_propAudio;

	// Properties suspension
	[Header("Properties suspension")]
	[SerializeField]
	PropCarSuspension m_propSuspensionLowered;
	[SerializeField]
	PropCarSuspension m_propSuspensionNormal;
	[SerializeField]
	PropCarSuspension m_propSuspensionRaised;
	[SerializeField]
	PropCarSuspension m_propSuspensionMonster;

	// Subobjects
	[Header("Subobjects")]
	[SerializeField]
	public CarBullbar m_bullbar;
    [SerializeField]
    GameObject m_AISensors;
    [SerializeField]
    GameObject m_aerialBase;
    [SerializeField]
    public PropKinematicTrack m_debugCannonTest;
    [SerializeField]
    MeshFilter m_aerialTopper;
	[SerializeField]
	Material m_ghostMaterial;
    [SerializeField]
    public Material m_carTexturesMaskedMaterial;
    [SerializeField]
    Transform m_crown;
    
    Transform m_crownInstance = null;
    [SerializeField]
    Transform m_shieldPrefab;

    Transform m_shieldInstance = null;
	private bool m_isLocal;
    bool m_isAI;
	/// <summary>
	/// Shared by every car. RandomAI scans it to find local AI cars.
	/// </summary>
	public static List<Car> m_allCarsList = new List<Car>();
	float m_timeAlive;
    [SerializeField]
    TargetRingNewAnimations m_targetRing;

    bool m_markedForDeath;
    bool m_dead;

    /// <summary>
    /// Fixed four-element arrays, indexed per wheel.
    /// </summary>
    CarWheel[] m_wheels = new CarWheel[4];
    Transform[] m_suspensionVisual = new Transform[4];
    public CarSpring m_rollSpring = new CarSpring();
    public CarSpring m_pitchSpring = new CarSpring();
    public CarSpring m_bobSpring = new CarSpring();

    ResourceRequest m_chassisLoadRequest;
    bool m_chassisLoaded;
    string m_chassisName = String.Empty;
	float m_wheelRotationFront;
    float m_wheelRotationBack;
    bool m_supressAccelSuspension = false;

    ResourceRequest m_bodyLoadRequest;
    int m_wheelIndex;
    string m_bodyName = String.Empty;
    int m_bodyIndex = -1;
    Vector3 m_initialBodyOffset = Vector3.zero;
    bool m_bodyLoaded;
    Transform m_rotationNode;
    Transform m_bodyNode;
    Transform m_chassisNode;
    Transform m_weaponNode;
    Transform m_brakeLightNodeL;
    Transform m_brakeLightNodeR;
    Vector3 m_suspensionLeft;
    Vector3 m_suspensionRight;
    Vector3 m_suspensionFront;
    Vector3 m_suspensionBack;
    PropCarSuspension.SuspensionHeight m_suspensionHeight;

    [Header("Debug")]
    [SerializeField]
	private bool m_debugBraking;
    [SerializeField]
    private bool m_debugSuspension;
    [SerializeField]
    private bool m_debugSystems;
    [SerializeField]
    private bool m_debugWeapons;
    [SerializeField]
    public bool m_debugDisableIdle;
    [SerializeField]
    public bool m_debugNetworkInfo;
    [SerializeField]
    public bool m_debugDropSyncs;
    [SerializeField]
    public bool m_debugLocalInvicible;
    [SerializeField]
    public bool m_debugHealth;
    [SerializeField]
    [Range(0, 3)]
    int m_debugHealthValue = 3;
    [SerializeField]
    ForceEffect m_debugForceEffect;
    float m_wobbleRollSign = 1.0f;
    float m_wobblePitchSign = 1.0f;

    public CarInstanceDefinition m_carDefinition;

    bool m_cinematic;
    public bool m_hasSunk;
    float m_wobbleDistance;
    int m_explodeScore;
    int m_explodeSource = -1;
    int m_explodedSource = -1;
    int m_assistSource = -1;
    int m_lbPosition = -1;
    bool m_explodeFirstPlace;
    bool m_wasInShop;

    MasterAudioLoopLink m_engineAudioLoopLink;
    MasterAudioLoopLink m_fireAudioLoopLink;
    MasterAudioLoopLink m_skidAudioLoopLink;
    MasterAudioLoopLink m_hornAudioLoopLink;
    bool m_playTractionRegain = true;
    int m_lastLeaderboardPos = -1;
    int m_currentGear = 1;
    bool m_allowHorns = true;
    float m_gearSwitchTimer = 0;
    bool m_isHonking;
    bool m_audioPlaying;
    float m_startHonk;

    // Boost
    int m_boostAmmo = 3;
    float m_boostTimer;
    float m_boostReload;
    Transform m_leftBoostParticles;
    Transform m_rightBoostParticles;
    MasterAudioLoopLink m_boostAudioLoopLink;

	// Collisions
    bool m_collisionEnterThisFrame;
    Vector3 m_collisionEnterNormal;
    GameObject m_collisionEnterObject;
	
	// Token spawning
	int m_score;
	int m_tokens;
    bool m_tokenOnNextSmashable = false;
    int m_scoreFromSmashables = 0;
    float m_tokenChanceIn = 50f;
    int m_currentROIPulseIndex;
    int m_totalTokensSpawned;
    List<ROIPulseTrack> m_roiPulseTrack = new List<ROIPulseTrack>();

    public HealerInstance m_currentHealer;
    List<HealerRocket> m_healersHitting = new List<HealerRocket>();
    List<Car> m_alliesInBounds = new List<Car>();
    
    // Input
    float m_carInputSensitivity = 1.0f;
    float m_inputInversion = -1.0f;
    bool m_inputSwipeControl = true;
    bool m_inputSwipeBrake = true;
    bool m_inputSwipeBoost = true;
	bool m_resetVirtualTouch;
	float m_virtualTouchPos;
	float m_lastTouchLocation;
    float m_turnTime;
    bool m_touchIsMove;

    bool m_isHighLatency;

    // Kinematic tracking
	bool m_kinematicTracking;
    KinematicTrackInstance m_kinematicTrack;
    float m_kinematicTrackTime;
    float m_currentKinematicTrackVelocity;
    bool m_isInShop;
	
	// Weapons
    RaycastHit[] m_fireRaycasts = new RaycastHit[40];

    // Hack cannon
    [Header("Hack cannon")]
    float m_hackCurrentFireUp;
    float m_hackCurrentFireMove;
    Vector3 m_hackFireUpStart;
    GameObject m_hackFireUpDest;

    float m_startY;
    float m_endY;
    enum POIType
    {
        Weapon,
        Shop,
        Token,
    }

    POIItem m_livePOIItem;
    List<POIItem> m_POIItems = new List<POIItem>();
    Dictionary<int, POIItem> m_POIItemsHash = new Dictionary<int, POIItem>();
    List<PerkDefinition> m_perks = new List<PerkDefinition>();
    List<PerkSlot> m_perkSlots = new List<PerkSlot>();

	// Moving
	float m_velocity;
    float m_changeInVelocity;
	bool m_isAccelerating;
	float m_accelerationProgress;
	bool m_everMoved;
	Rigidbody m_rigidBody;

	// Braking
	bool m_isBraking;
	float m_startBrakingSpeedFactor;
	float m_brakeProgress;

	// Turning
	bool m_postTouchTurning;
	public float m_currentTurnRate;

	// Traction Loss
	bool m_tractionBroken = false;
	bool m_recoveringFromTractionLoss = false;	
	Vector3 m_moveDirection;

	// Angular velocity
	const int m_angularSampleCount = 5;
	Vector3 m_previousAngles = Vector3.zero;
	Vector3[] m_angularSamples = new Vector3[m_angularSampleCount];
    int m_currentAngularSample;
	Vector3 m_angularVelocity = Vector3.zero;

	// Y Change
	const int m_yChangeSampleCount = 5;
	float m_previousY;
	float[] m_yChangeSamples = new float[m_yChangeSampleCount];
    int m_currentYChangeSample;
	float m_yChangeVelocity = 0.0f;

	// Wall coming off
	Quaternion m_wallDesiredDirection;
    Quaternion m_wallDesiredStart;
	bool m_isWallTurning = false;
	float m_wallDesiredTime;
	float m_wallTurnFactor;
	float m_wallTurnTime;
	float m_engineWaitAfterWall;
    bool m_wallDoReduceTime = true;
    GameObject m_wallObjectTurningFrom;

	int m_wallCollisions = 0;
    int m_groundCollisions = 0;

    float m_physicsOffTouch;

    // Physics / Kinematic
    float m_disablePhysicsTimer;
    float m_enablePhysicsTimer;
    float m_settleLandTimer;
    float m_landingSafetyTimer;
    bool m_physicsOn;

    // Road constraint
    bool m_firstGroundHit = true;
    /// <summary>
    /// Holds a yaw heading in degrees picked by MakeRoadHelperDecision. It starts at
    /// float.MaxValue, and SetBehaviour resets it to 0.
    /// </summary>
    float m_roadCorrection = float.MaxValue;

	// Airtime
	float m_leaveGroundVelocity;
	float m_timeInAir;

	// Fixing position
	Vector3 m_fixedAngleThisFrame = Vector3.zero;
    float m_velocityOverrideFactor = 1;

	// Skids
    [Header("Skids")]
    [SerializeField]
    bool m_useFrontSkids = false;
    SkidReason m_currentFrontReasons;
    SkidReason m_currentBackReasons;

    // Upgrades
    float m_armourTimeout = 0.0f;

    /// <summary>
    /// Only this slot dictionary uses UpgradeSlotComparer for key equality; the other slot
    /// dictionaries use the default comparer.
    /// </summary>
    Dictionary<Upgrade.UpgradeFunction.Slot, List<Upgrade.UpgradeFunction>> m_upgradeFunctions = new Dictionary<Upgrade.UpgradeFunction.Slot, List<Upgrade.UpgradeFunction>>(new UpgradeSlotComparer());
	List<Upgrade> m_upgrades = new List<Upgrade>();
	Dictionary<Upgrade.UpgradeFunction.Slot, Upgrade> m_upgradeMap = new Dictionary<Upgrade.UpgradeFunction.Slot, Upgrade>();
	Dictionary<Upgrade, List<Transform>> m_upgradeParticles = new Dictionary<Upgrade, List<Transform>>();
    
    Dictionary<Upgrade.UpgradeFunction.Slot, List<ParticleSystem>> m_upgradeParticlesSlot = new Dictionary<Upgrade.UpgradeFunction.Slot, List<ParticleSystem>>();
    Dictionary<Upgrade.UpgradeFunction.Slot, MasterAudioLoopLink> m_upgradeAudioLoopSlot = new Dictionary<Upgrade.UpgradeFunction.Slot, MasterAudioLoopLink>();
	List<UpgradeTimeout> m_upgradeTimeouts = new List<UpgradeTimeout>();
    List<Upgrade> m_haltedUpgrades = new List<Upgrade>();

    List<Upgrade> m_cachedUpgrades = new List<Upgrade>();

	// Weapons
    public WeaponInstance m_currentWeapon;
    [HideInInspector]
    public Vector3 m_lastNetworkWeaponFirePos = Vector3.zero;
    List<WeaponRocket> m_rocketsHitting = new List<WeaponRocket>();
    List<Car> m_enemiesInBounds = new List<Car>();

    // Network
    int m_lastAxis;
    float m_nextSyncSend = 0.1f;
    float m_nextScoreSend = 2f;
    float m_nextSmashableSend = 1.5f;

    bool m_disabledForROI = false;

    int m_transformsReceived;
    float m_lastTransformReceivedTime;
    float m_networkTimeAheadWeHave;

    Quaternion m_packetLossStartRotation = Quaternion.identity;
    ShopHoldState m_shopHoldState;

    Queue<NetworkSyncPacket> m_networkPacketQueue = new Queue<NetworkSyncPacket>();
    NetworkSyncPacket m_currentInterpolatorStart;
    float m_networkCurrentLerpTime;
    float m_timeWithoutInterpolation;
    float m_networkBehind;
    int m_networkDesiredHealth = 3;
    int m_networkCurrentHealth = 3;
    byte m_localHealthEmulation = 100;
    bool m_healing;
    KinematicState m_networkShopAction;
    bool m_playShopLandEffect;

    ShopLaunchSequencer m_nearestShop;

	int m_networkActorID = -1;
	int m_networkViewID = -1;
    float m_timeTillROIPoll = 0;
    /// <summary>
    /// Static maps from network actor ID and view ID to the car instance, shared across all cars.
    /// </summary>
    static Dictionary<int, Car> m_networkActorCars = new Dictionary<int, Car>();
    static Dictionary<int, Car> m_networkViewCars = new Dictionary<int, Car>();
    /// <summary>
    /// Maps a car's view ID to its actor ID. GetDefinition uses it as the fallback when no car is
    /// found for a view ID.
    /// </summary>
    public static Dictionary<int, int> m_carViewToActorMapping = new Dictionary<int, int>();
    bool m_isNetworked;
    static Dictionary<int, string> m_registeredNicknames = new Dictionary<int, string>();
    float m_unregisterVisualTime = -1.0f;

	/// <summary>
	/// Set by SetLocalPlayer; if it is called on more than one car, the last call wins.
	/// </summary>
	static Car m_localPlayerCar;

    string m_nickname = String.Empty;
    static Dictionary<int, CarInstanceDefinition> m_networkActorDefinitions = new Dictionary<int, CarInstanceDefinition>();

    List<short> m_smashablesSmashed = new List<short>();
    short m_lastSentROI = -1;

    int m_upgradeWaitInstatiateNetwork = 0;
    TextWriter m_networkDebugTR;
    int m_upgradesToCreate;

    float m_nextROIPulseSend = 0.0f;

    bool m_meshesColorised = false;
    float m_returnToDefaultMaterialTimer;
    Material m_carPaintMaterial;
    Material m_windshieldMaterial;
    [SerializeField]
    Material m_carTexturesMaterial;
    [SerializeField]
    Material m_carChromeMaterial;
    [SerializeField]
    Material m_whiteMaterial;
    [SerializeField]
    Material m_redMaterial;
    [SerializeField]
    Texture2D m_paintTex;
    Color m_meshesColor = Color.black;
    Material[] m_backupMaterials;

    bool m_appliedPaint = false;
    static Transform m_carStandardParts;
    static Transform m_carStandardPartsAxle;
    static Transform m_carStandardPartsSuspension;
    static ResourceRequest m_carStandardPartsRequest;
    static ResourceRequest m_wheelPartsRequest;
    static ResourceRequest m_monsterWheelPartsRequest;
    Transform[] m_axles;
    Transform[] m_suspension;
    static Transform[] m_wheelParts;
    static Transform[] m_monsterWheelParts;
    Mesh m_shadowMesh;
    Mesh m_ghostMesh;
    public Renderer m_bodyRenderer;
    Transform m_wheelSparks;
    Transform m_damageNode;
    GameObject m_meshColliderConcave;
    Transform m_playEffectOnLand;
    Collider m_meshBodyCollider;
    Transform m_meshBodyColliderHome;
    bool m_meshesLoaded;
    CarMakeAndModel m_currentMakeAndModel;
    float m_shieldTimer;
    MasterAudioLoopLink m_shieldLoopLink;
    bool m_pendingShield;
    GameObject m_ghostObject;
    ComponentWrapper[] m_components;
    Color m_trailColorBDRF;
    Color m_bottomBRDFColor;
    Color m_topBRDFColor;

    // Leaderboard Visual
    [Header("Leader Visual")]
    public bool m_debugIsLeaderVisual = false;
    float m_currentMonsterFactor;
    float m_gutterPitch;
    float m_gutterRoll;
    float m_gutterBob;
    float m_UIRoll;
    float m_UIPitch;
    float m_damageRoll;
    float m_damagePitch;
    float m_hitEffectPitch;
    float m_hitEffectRoll;
    float m_hitEffectBob;
    float m_hitEffectTimer;
    Transform[] m_wheelNodes;

    // AI override
	public float m_steerOverride;
    bool m_forcedMonster;

    List<Transform> m_registeredHitEffects = new List<Transform>();
    int m_decalIndex = -1;
    float m_hitEffectStiffnessMultiplier = 1.0f;
    float m_hitEffectDampingMultiplier = 1.0f;

    /// <summary>
    /// Stop brakes at once. Normal starts a fresh lifespan, while Stop and DoNothing remove any
    /// weapon. Every mode change also zeroes the helper count and the road correction heading.
    /// </summary>
    public void SetBehaviour(AIBehaviour aiBehaviour)
    {
        m_AIBehaviour = aiBehaviour;

        if (aiBehaviour == AIBehaviour.Stop)
        {
            Brake();
        }

        if (aiBehaviour == AIBehaviour.Normal)
        {
            ResetTimeAlive();
        }
        else
        {
            RemoveWeapon();
        }

        m_AIHelpersActive = 0;
        m_roadCorrection = 0.0f;
    }

    /// <summary>
    /// Always zeroes m_timeAlive, but only AI cars get a new lifespan. In the tutorial scene the
    /// lifespan is float.MaxValue, so the check m_timeAlive &gt; m_timeForAILife in DoAI never
    /// passes and tutorial AIs are never removed by age.
    /// </summary>
    public void ResetTimeAlive()
    {
        m_timeAlive = 0;

        if (m_isAI)
        {
            if (SceneManagerHelper.ActiveSceneName == "tutorial")
            {
                m_timeForAILife = float.MaxValue;
            }
            else
            {
                m_timeForAILife = UnityEngine.Random.Range(MIN_AI_LIFE, MAX_AI_LIFE);
            }
        }
    }

    /// <summary>
    /// Writes into the definition given to SetAI or SetAIRemote. Before either call the field is
    /// null and this throws a NullReferenceException.
    /// </summary>
    public void ForceAITeam(int team)
    {
        m_AIInstanceDefinition.m_team = team;
    }

    /// <summary>
    /// Runs one AI step. It refreshes the nearby-players UI, then unless stopped picks or holds a
    /// turn from three wall rays. In Normal mode it also fires a locked weapon and removes the car
    /// once its lifespan runs out.
    /// </summary>
    void DoAI()
    {
        // The UI position refresh waits until the body has loaded and the game and its
        // nearby-players UI exist.
        if (m_bodyLoaded && Game.Instance != null && Game.Instance.UINearbyPlayers != null)
        {
            Game.Instance.UINearbyPlayers.RefreshCarPosition(this, this.transform.position);
        }

        if (m_AIBehaviour == AIBehaviour.Stop)
        {            
            return;
        }

        // Forward uses the car's facing. Left and right aim at the first and second children of
        // m_AISensors, so that object needs at least two children. A miss comes back as
        // float.MaxValue.
        float distanceFromWallForward = DoAIRaycast(this.transform.forward);
        float distanceFromWallLeft = DoAIRaycast((m_AISensors.transform.GetChild(0).position - this.transform.position).normalized);
        float distanceFromWallRight = DoAIRaycast((m_AISensors.transform.GetChild(1).position - this.transform.position).normalized);

        if (m_steerTime == 0.0f)
        {
            m_debugDistanceLeft = distanceFromWallLeft;
            m_debugDistanceRight = distanceFromWallRight;
            // Emergency needs all three rays to hit and both sides to be nearer than
            // m_emergencyDistance. It does not set m_steerTime, so the next call decides again at
            // once.
            if (distanceFromWallRight != float.MaxValue && distanceFromWallLeft != float.MaxValue && distanceFromWallLeft < m_propAI.m_emergencyDistance && distanceFromWallRight < m_propAI.m_emergencyDistance && distanceFromWallForward != float.MaxValue)
            {
                // Emergency
                m_currentTurnRate = m_propAI.m_recoveryTurn;
            }
            else if (distanceFromWallRight != float.MaxValue && distanceFromWallRight < distanceFromWallLeft)
            {
                // Wall is on right. Turn left!
                if (distanceFromWallRight < m_propAI.m_emergencyDistance)
                {
                    m_currentTurnRate = -m_propAI.m_emergencyTurn;
                }
                else if (distanceFromWallRight < m_propAI.m_fastDistance)
                {
                    m_currentTurnRate = -m_propAI.m_fastTurn;
                }
                else
                {
                    m_currentTurnRate = -m_propAI.m_slowTurn;
                }

                m_steerTime = 1.0f;
            }
            else if (distanceFromWallLeft != float.MaxValue && distanceFromWallLeft < distanceFromWallRight)
            {
                // Wall is on left. Turn right!
                if (distanceFromWallLeft < m_propAI.m_emergencyDistance)
                {
                    m_currentTurnRate = m_propAI.m_emergencyTurn;
                }
                else if (distanceFromWallLeft < m_propAI.m_fastDistance)
                {
                    m_currentTurnRate = m_propAI.m_fastTurn;
                }
                else
                {
                    m_currentTurnRate = m_propAI.m_slowTurn;
                }

                m_steerTime = 1.0f;
            }
            else
            {
                // No wall detected right or left, let that car ride that pace!
                if(m_physicsOn && HaveTraction())
                {
                    m_isAccelerating = true;
                }
                m_currentTurnRate = MathExtensions.FactorDown(m_currentTurnRate, 0.1f);
            }
        }
        else
        {
            // The timer set to 1.0 above is counted down here; no new rays are acted on until it
            // hits zero.
            MathExtensions.TimerTowardsZero(ref m_steerTime);
        }
    
        if(m_AIBehaviour == AIBehaviour.Normal)
        {
	        // Fires only once the weapon reports a lock.
	        if(m_currentWeapon != null && m_currentWeapon.Locked)
	        {
	            m_currentWeapon.Fire();
	        }

            if(m_timeForAILife < 0)
            {
                ResetTimeAlive();
            }

	        // Only the local instance explodes the car and sends AI_REMOVE with its view ID, so
	        // the removal happens once and other clients learn of it by event.
	        if(m_timeAlive > m_timeForAILife)
	        {
	            if (IsLocal)
	            {
                    JustExplodeLocal(true);
	                PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Debug.AI_REMOVE, m_networkViewID, true, RaiseEventOptions.Default);
	            }
	        }
	    }
    }

    /// <summary>
    /// Zeroes the y component so every ray is horizontal, and starts it from the car's position at
    /// the height of the first sensor child. It checks only the AIWalls and Walls layers within
    /// m_rayDistance. It returns the hit distance, or float.MaxValue when nothing is hit, which
    /// DoAI treats as no wall.
    /// </summary>
    float DoAIRaycast(Vector3 direction)
    {
        direction.y = 0;
        direction = direction.normalized;
        RaycastHit hit;
        Vector3 start = this.transform.position;
        start.y = m_AISensors.transform.GetChild(0).position.y;
        Ray ray = new Ray(start, direction);
        UnityEngine.Debug.DrawRay(start, direction * m_propAI.m_rayDistance);
        if (UnityEngine.Physics.Raycast(ray, out hit, m_propAI.m_rayDistance, 1 << Layers.AIWalls | 1 << Layers.Walls))
        {
            return hit.distance;
        }
        else
        {
            return float.MaxValue;
        }
    }

    public void SetAINickname(int index)
    {
        // Index 0 looks up the localization key "Tutorial AI 1", so the key number is one higher
        // than the index.
        m_nickname = I2.Loc.ScriptLocalization.Get("Tutorial AI " + (index + 1));
    }

    /// <summary>
    /// Pool of display names for AI cars. Each pick is random, so two AIs can share a name.
    /// </summary>
    static readonly string[] m_AINames = new string[]
    {
        "Adam",
        "Annie",
        "Billy",
        "Barbara",
        "Charles",
        "Charlotte",
        "Daniel",
        "Diane",
        "Evan",
        "Effie",
        "Frank",
        "Francine",
        "George",
        "Georgia",
        "Harry",
        "Henriette",
        "Ivan",
        "Indiana",
        "James",
        "Jill",
        "Keanu",
        "Kara",
        "Lester",
        "Leanne",
        "Michael",
        "Michaela",
        "Norm",
        "Nancy",
        "Oliver",
        "Oprah",
        "Peter",
        "Patsy",
        "Quentin",
        "Quvenzhane",
        "Richard",
        "Rachel",
        "Sam",
        "Stacy",
        "Tom",
        "Tania",
        "Usher",
        "Ursula",
        "Victor",
        "Victoria",
        "Walter",
        "Wanda",
        "Xavier",
        "Xena",
        "Yoshi",
        "Yolanda",
        "Zac",
        "Zelda"
    };
    public static string GetRandomName()
    {
        // Random.Range with ints excludes the upper bound, so the index stays within 0 to Length -
        // 1.
        return m_AINames[UnityEngine.Random.Range(0, m_AINames.Length)];
    }

    public bool IsAI
    {
        get
        {
            return m_isAI;
        }
    }
	/// <summary>
	/// Makes this a locally driven AI. It adds the car to m_localCars with no duplicate check,
	/// turns on the sensor rays and moves the car and bullbar onto the AI layers. It then starts
	/// the engine.
	/// </summary>
	public void SetAI(CarInstanceDefinition definition)
	{
        m_isAI = true;
        m_isLocal = true;        
        m_localCars.Add(this);

        m_AISensors.SetActive(true);
		m_AIInstanceDefinition = definition;
        m_nickname = m_AINames[UnityEngine.Random.Range(0, m_AINames.Length)];

        gameObject.layer = Layers.AICar;
        m_bullbar.gameObject.layer = Layers.AIBullbar;

        EnableEngine();
    }

    public void MakeRoadHelperDecision(AIRoadHelper helper)
    {
        // Keeps only directions within 135 degrees of the current yaw, using the wrapped
        // DeltaAngle. Example: a yaw of 350 keeps 10 (delta 20) but drops 170 (delta 180). If
        // nothing qualifies, the previous heading stays.
        float currentDirection = transform.rotation.eulerAngles.y;
        List<float> possibleDirections = new List<float>();
        foreach (float direction in helper.m_possibleDirections)
        {
            if(Mathf.Abs(Mathf.DeltaAngle(currentDirection, direction)) < 135f)
            {
                possibleDirections.Add(direction);
            }
        }
        if (possibleDirections.Count == 0)
        {
            return;
        }

        int chosenIndex = UnityEngine.Random.Range(0, possibleDirections.Count);
        m_roadCorrection = possibleDirections[chosenIndex];
    }

	/// <summary>
	/// Marks the car as AI and names it, but unlike SetAI it leaves m_isLocal, m_localCars, the
	/// sensors, the layers and the engine untouched.
	/// </summary>
	public void SetAIRemote(CarInstanceDefinition definition)
    {
        m_isAI = true;
        m_AIInstanceDefinition = definition;
        m_nickname = m_AINames[UnityEngine.Random.Range(0, m_AINames.Length)];
    }

    public void SetAITurnRate(float amount)
    {
        m_currentTurnRate = amount;
    }

    public bool IsMyCar
    {
        get
        {
            // True only for the human-controlled local car; local AI cars are excluded.
            return m_isLocal && !m_isAI;
        }
    }

    public TargetRingNewAnimations TargetRing
    {
        get
        {
            return m_targetRing;
        }
    }

    public bool IsLocalInvincible
    {
        get
        {
            return m_debugLocalInvicible;
        }
    }

    public void SetLocalPlayer()
    {
		m_isLocal = true;
		m_localCars.Add(this);
		m_localPlayerCar = this;
    }

    public bool IsReady
    {
        get
        {
            // Needs the chassis, the body and the shared static standard parts all loaded.
            return (m_chassisLoaded && m_bodyLoaded && (m_carStandardParts != null));
        }
    }

    public static Car LocalPlayerCar
    {
        get
        {
            return m_localPlayerCar;
        }
    }

	public static List<Car> m_localCars = new List<Car>();
    public static IEnumerable<Car> LocalCars
    {
        get
        {
            return m_localCars;
        }
    }
	
	public bool GotCarDefinition
	{
		get
		{
			return (m_carDefinition != null);
		}
	}

	/// <summary>
	/// Tries the live car for the view ID first. If that fails, it maps the view ID to an actor ID
	/// and asks GetDefinitionSync, which is called twice on that path. It returns null when neither
	/// source has a definition.
	/// </summary>
	public static CarInstanceDefinition GetDefinition(int viewID)
	{
		Car car = GetByViewID(viewID);
		if(car != null && car.m_carDefinition != null)
		{
			return car.m_carDefinition;
		}
        else if(m_carViewToActorMapping.ContainsKey(viewID) && GetDefinitionSync(m_carViewToActorMapping[viewID]) != null)
        {
            return GetDefinitionSync(m_carViewToActorMapping[viewID]);
        }
        else
        {
            return null;
        }
	}

    public bool IsLive
    {
        get
        {
            return (m_carDefinition != null && m_carDefinition.m_live);
        }
    }

    public int Team
    {
        get
        {
            // Falls back to team 3 when no definition has been assigned yet.
            if(m_carDefinition == null)
            {
                return 3;
            }

            return m_carDefinition.m_team;
        }
    }

    /// <summary>
    /// Reads a position from spawnParams[1..3], a yaw in degrees about world up from [4], and the
    /// score from [6]. The unboxing casts throw if those entries are not float and int. The camera
    /// snaps only after the transform is set, so it frames the new spot.
    /// </summary>
    public void FinishedSpawn(object[] spawnParams)
    {
        Game.Instance.Camera.enabled = true;
        gameObject.transform.position = new Vector3((float)spawnParams[1], (float)spawnParams[2], (float)spawnParams[3] );
        gameObject.transform.rotation = Quaternion.AngleAxis((float)spawnParams[4], Vector3.up);
        SetScoreRemote((int)spawnParams[6]);
        Game.Instance.HideMigrateSpinner();
        Game.Instance.Camera.SnapCameraImmediate();
    }

    /// <summary>
    /// Uses two passes. The first counts local AI cars, and the second walks down to the randomly
    /// chosen one. Example: with three local AIs and a pick of 1, the second one found is returned.
    /// With none, Range(0, 0) gives 0, no car matches and the result is null.
    /// </summary>
    public static Car RandomAI()
    {
        int total = 0;
        foreach (Car car in m_allCarsList)
        {
            if (car.IsAI && car.IsLocal)
            {
                total++;
            }
        }

        int randomIndex = UnityEngine.Random.Range(0, total);
        foreach (Car car in m_allCarsList)
        {
            if (car.IsAI && car.IsLocal)
            {
                if (randomIndex == 0)
                {
                    return car;
                }
                randomIndex--;
            }
        }

        return null;
    }

    public bool IsOpponent(Car other)
    {
        // Every other car counts as an opponent, regardless of team.
        return (this != other);
    }

	public bool IsFriend(Car other)
	{
        // No car is ever a friend here.
        return false;
	}
}
