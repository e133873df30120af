/*
 * Holds per-camera tuning values as a ScriptableObject asset: position by speed, slerp and turn
 * rates, swipe sensitivity and field of view, with no logic of its own.
 */
using UnityEngine;

public class GameCameraProperties : ScriptableObject
{
    // Position

    [Header("Position")]
    public float m_stoppedHeightAngle = 45.0f;
    public float m_stoppedDistance = 26.5f;
    /// <summary>
    /// The full-speed defaults equal the stopped ones (45 degrees, 26.5 units), so the two ends
    /// differ only once an asset is edited.
    /// </summary>
    public float m_fullSpeedHeightAngle = 45.0f;
    public float m_fullSpeedDistance = 26.5f;
    public Vector3 m_offset = Vector3.zero;
    public float m_deadTrackingDistance = 26.5f;

    // Movement

    [Header("Movement")]
    public float m_slerpRateTurning = 2.0f;
    public float m_slerpRateStraight = 2.0f;
    public float m_slerpRateTweenRateUp = 1.0f;
    public float m_slerpRateTweenRateDown = 1.0f;
    public float m_angularYTurning = 100.0f;
    public float m_maxDegreesPerSecond = 90.0f;
    public SmoothDampProps m_speedTween = new SmoothDampProps();
    
    // Input

    [Header("Input")]
    public float m_swipeSensitivity = 1.0f;

    // Field of view

    [Header("Field of view")]
    public float m_FOV = 45.0f;
    public bool m_useHorzFOV = true;
}
