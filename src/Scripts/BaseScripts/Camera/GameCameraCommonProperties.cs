/*
 * Holds shared camera tuning values as a ScriptableObject asset, so the same settings can be
 * edited in the inspector and reused by several objects. The fields are grouped by situation:
 * override target lerping, points of interest, death tracking, jumping and idling. It has no
 * methods and no logic; each value is read as-is by whatever code holds a reference to the asset.
 */
using System;
using UnityEngine;

public class GameCameraCommonProperties : ScriptableObject
{
    // Global smooth damp

    [SerializeField]
    public AnimationCurve m_overrideLerpCurve;
    /// <summary>
    /// The Header attribute sits on the field below it, so in the inspector this heading appears
    /// after m_overrideLerpCurve, not above it.
    /// </summary>
    [Header("Override target lerping")]
    [SerializeField]
    public float m_overrideLerpTime = 0.5f;

    // Point of interest properties

    [Header("Points of interest")]
    public float m_maxPOIMovementWorldUnits = 2.5f;
    /// <summary>
    /// Range only draws a 0 to 10 slider in the inspector; values assigned from code are not
    /// clamped.
    /// </summary>
    [Range(0, 10)]
    public float m_POISmoothRate = 3.0f;
    public SmoothDampProps m_poiSmooth;

    // Death tracking properties

    public float m_deathTrackTime = 4.0f;
    public Vector3 m_deathCarPosition = new Vector3(0, -100, 0);

    public float m_deathCarCamDistance = 15.0f;
    public float m_deathCarCamHeightAngle = 25.0f;
    public float m_deathCarCamYOffset = -5.0f;

    public float m_deathWaitBeforeTrack;
    public float m_deathWaitDropCar = 1.5f;
    public float m_deathWaitFocusCar = 2.0f;

    public float m_deathCarStartHeightOffset = 6.0f;
    public float m_deathCarFallForce = 25.0f;

    [Header("Death tracking")]
    public SmoothDampProps m_poiDeathSmooth;
    public float m_deathCarCamRotationAngle;

    // Jumping properties

    [Header("Jumping")]
    public float m_jumpHeightAngle = 32.0f;
    public float m_jumpDistance = 30.0f;
    public SmoothDampProps m_jumpSmooth = new SmoothDampProps();
    public SmoothDampProps m_jumpSmoothReturn = new SmoothDampProps();
    public float m_jumpRollFactor = 1.0f;

    // Idle variation properties

    [Header("Idling")]
    public float m_idleTime = 6f;
    public float m_idleHeightAngle = 32.0f;
    public float m_idleDistance = 15.0f;
    public SmoothDampProps m_idleSmooth = new SmoothDampProps();
    public SmoothDampProps m_idleSmoothReturn = new SmoothDampProps();
    public float m_idleRotateSpeed = 30.0f;
}
