/*
 * Stores suspension tuning in an asset. It covers a visual body offset, pitch and roll curves and
 * lift and crunch amounts. It also holds three spring setups (roll, pitch and gutter bob), each
 * with stiffness, damping and mass. The rest are acceleration limits, gutter response, reactions
 * to the car rigidbody and in-air spring factors.
 */
using UnityEngine;

public class PropCarSuspension : ScriptableObject
{
    /// <summary>
    /// Lowered and Raised match CarMakeAndModel's m_allowLowered and m_allowRaised, and its
    /// exported Suspension string writes Normal, Lowered and Raised as N, L and R.
    /// </summary>
    public enum SuspensionHeight
    {
        Normal,
        Lowered,
        Raised
    }

    [Header( "Visual" )]
    public float            m_bodyOffset;
    public AnimationCurve   m_pitchCurve;
    public AnimationCurve   m_rollCurve;

    /// <summary>
    /// Lift and crunch values come in pairs for front/back, back/front and roll, with each lift
    /// defaulting to ten times its crunch (0.1 against 0.01).
    /// </summary>
    public float            m_liftFront                 = 0.1f;
    public float            m_crunchBack                = 0.01f;

    public float            m_liftBack                  = 0.1f;
    public float            m_crunchFront               = 0.01f;

    public float            m_liftRoll                  = 0.1f;
    public float            m_crunchRoll                = 0.01f;

    public float            m_bobAmount                 = 1.0f;

    [Header( "Spring physics - roll" )]
    public float            m_rollStiffness             = 1.0f;
    public float            m_rollDamping               = 0.8f;
    public float            m_rollMass                  = 20.0f;

    [Header( "Spring physics - pitch" )]
    public float            m_pitchStiffness            = 1.0f;
    public float            m_pitchDamping              = 0.8f;
    public float            m_pitchMass                 = 20.0f;

    [Header( "Spring physics - gutter bob" )]
    public float            m_gutterBobStiffness        = 1.0f;
    public float            m_gutterBobDamping          = 0.8f;
    public float            m_gutterBobMass             = 20.0f;

    [Header( "Physics" )]
    public float            m_minAcceleration           = 0.1f;
    public float            m_maxAcceleration           = 10.0f;
    public float            m_maxDeceleration           = 25.0f;
    public float            m_enhanceRoll               = 3.0f;

    [Header( "Gutters" )]
    public float            m_gutterHeight              = 0.1f;
    public float            m_gutterBobAmount           = 0.1f;
    public float            m_gutterRoll                = 1.0f;
    public float            m_gutterPitch               = 1.0f;
    public float            m_gutter13WheelFactor       = 0.7f;

    [Header( "Reaction to car rigidbody" )]
    public float            m_rotationPitchFactor       = 1.0f;
    public float            m_rotationRollFactor        = 0.5f;
    public float            m_bobYChangeFactor          = 1.0f;

    [Header( "In air spring changes" )]
    public float            m_inAirDampeningFactor      = 3.0f;
    public float            m_inAirStiffnessFactor      = 1.0f;
}
