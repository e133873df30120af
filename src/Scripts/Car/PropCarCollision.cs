/*
 * Stores car collision tuning in an asset: grind overshoot and wall-turn ranges, velocity limits
 * and delays for wall contact, and the angle limits and push values under Angle fix.
 */
using UnityEngine;

public class PropCarCollision : ScriptableObject
{
    [Header( "Physics" )]
    public MinMax           m_grindOvershoot;
    public AnimationCurve   m_wallTurnCurve;
    public MinMax           m_wallTurnTime;
    public float            m_maxVelocityReduce = 0.8f;
    public float            m_waitToTurnOnEngine = 1.0f;
    public float            m_wallRubSlowdown = 0.5f;
    public float            m_minVelocityForWallKick = 4.0f;
    public float            m_maxXZAngleForKick = 10.0f;

    [Header( "Angle fix" )]
    public float            m_maxAngleX         = 30.0f;
    public float            m_maxAngleZ         = 30.0f;
    public float            m_pushAngleX        = 25.0f;
    public float            m_pushAngleZ        = 25.0f;
    public float            m_pushSpeed         = 5.0f;
}
