/*
 * Stores braking tuning in an asset: a brake curve, swipe distance and time ranges, a swipe angle
 * limit, a brake time and a crunched flag.
 */
using UnityEngine;

public class PropCarBraking : ScriptableObject
{
    [Header( "Physics" )]
    public AnimationCurve   m_brakeCurve;
    public MinMax           m_swipeDistance;
    public MinMax           m_swipeTime;

    [Header( "Input" )]
    public float            m_swipeMaxAngle     = 15.0f;

    public float            m_brakeTime         = 1.0f;
    public bool             m_crunched          = true;
}
