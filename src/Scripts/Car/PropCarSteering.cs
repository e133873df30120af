/*
 * Stores steering tuning in an asset, grouped by header into input handling, turn physics with
 * traction-break settings, wheel visuals and road correction limits. Only declarations with
 * defaults appear here.
 */
using UnityEngine;

public class PropCarSteering : ScriptableObject
{
    [Header( "Input" )]
    public float            m_steerVMoveRate                = 0.5f;
    public float            m_letGoFollowFactor             = 1.0f;
    public float            m_buttonTurnScale               = 0.3f;
    [SerializeField]
    public float            m_inAirFactor                   = 0.3f;

    [Header( "Physics" )]
    public float            m_turnRate                      = 500.0f;
    public float            m_maxTurn                       = 50.0f;
    public AnimationCurve   m_turnVsSpeedFactor;
    /// <summary>
    /// Traction-break curve, declared together with the velocity factor, steer fix and recover
    /// values that follow it.
    /// </summary>
    public AnimationCurve   m_breakTraction;
    public float            m_breakTractionVelFactor        = 0.5f;
    public float            m_breakTractionSteerFix         = 5.0f;
    public float            m_breakTractionRecover          = 3.0f;

    [Header( "Visual" )]
    public float            m_wheelSteerTurn                = 30.0f;

    [Header( "Road correction" )]
    public float            m_correctionMaxDistance         = 4.0f;
    public float            m_correctionMaxAngle            = 10.0f;
    public float            m_correctionRate                = 1.0f;
}
