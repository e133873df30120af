/*
 * Gathers the car's audio settings in an asset. These are an engine pitch curve and engine sounds
 * with gear settings, landing and collision sounds, and skid and traction sounds. They also
 * include boost and shield loops with their end cues, interface cues such as crown equip and
 * kills, and a minimum horn time. Each sound field carries a MasterAudioBusGroup attribute holding
 * one group name: Car, Upgrade or Interface.
 */
using UnityEngine;


public class PropCarAudio : ScriptableObject
{
    [Header( "Engine" )]
    [SerializeField]
    public AnimationCurve               m_engineVelocityPitch;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_engineIdle;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_engineAccelerate;
    [SerializeField]
    public int                          m_damagedIndex;
    /// <summary>
    /// The gear count, first-gear time and gear time amplifier have no defaults in code, so they
    /// are 0 until set in the asset, as is m_damagedIndex.
    /// </summary>
    [SerializeField]
    public int                          m_maxGears;
    [SerializeField]
    public float                        m_timeInFirstGear;
    [SerializeField]
    public float                        m_gearTimeAmplifier;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_gearChange;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_onFire;
    
    [Header( "Physics" )]
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_softLanding;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_hardLanding;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_carCollide;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_wallCollide;

    [Header( "Skids" )]
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_brake;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_tractionBroken;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioCollection    m_tractionRegain;

    [Header( "Boost" )]
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_boostLoop;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_boostEnd;

    /// <summary>
    /// The two shield links are the only fields in the Upgrade group.
    /// </summary>
    [Header( "Shield" )]
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Upgrade" } ) ]
    public MasterAudioLink          m_shieldLoopAudioLink;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Upgrade" } ) ]
    public MasterAudioLink          m_shieldEndAudioLink;
    
    /// <summary>
    /// The crown, wreck and first-place cues use the Interface group, while m_splashDeath below
    /// stays in Car.
    /// </summary>
    [Header( "Misc" )]
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Interface" } ) ]
    public MasterAudioLink          m_crownEquip;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Interface" } ) ]
    public MasterAudioLink          m_crownUnequip;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Interface" } ) ]
    public MasterAudioLink          m_youWrecked;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Interface" } ) ]
    public MasterAudioLink          m_firstPlaceKill;
    [SerializeField]
    [MasterAudioBusGroup ( new string[]{ "Car" } ) ]
    public MasterAudioLink          m_splashDeath;
    /// <summary>
    /// The only field here with a default value in code.
    /// </summary>
    public float                    m_minHornTime = 0.4f;
};
