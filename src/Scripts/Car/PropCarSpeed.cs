/*
 * Stores speed tuning in an asset: a speed curve, acceleration time and top velocity for physics,
 * plus wheel turn, skid cutoff and spin values for visuals.
 */
using UnityEngine;

public class PropCarSpeed : ScriptableObject
{
    [Header( "Physics" )]
    public AnimationCurve   m_speedCurve;
    public float            m_accelerationTime      = 1.0f;
    public float            m_maxVelocity           = 16.0f;

    [Header( "Visual" )]
    public float            m_wheelTurnRate         = 160.0f;
    public float            m_skidCutoff            = 0.9f;
    public float            m_wheelSpinMultiplier   = 2.0f;
}
