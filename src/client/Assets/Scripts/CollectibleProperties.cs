/*
 * ScriptableObject asset holding collectible tuning values: bounce and sideways-move curves with
 * their ranges, the prefab and collect effects, acceleration toward the car, lifetime and
 * flashing, vertical bobbing, and a car exclusion time. It has no logic of its own; every field is
 * public and serialized for editing in the inspector.
 */
using UnityEngine;

public class CollectibleProperties : ScriptableObject 
{
    [SerializeField]
    public AnimationCurve m_yBounce;

    [SerializeField]
    public float m_yBouncefactor;

    [SerializeField]
    public MinMax m_moveDistance;

    [SerializeField]
    public AnimationCurve m_xMove;

    [SerializeField]
    public MinMax m_moveTime;

    [SerializeField]
    public MinMax m_smashableAngleJitter;

    [SerializeField]
    public Collectible m_collectiblePrefab;

    [SerializeField]
    public Transform m_collectEffect;

    [SerializeField]
    public float m_accelerationTowardsCar;

    [SerializeField]
    public float m_fastAccelTowardsCar;

    [SerializeField]
    public MinMax m_aliveTime;

    [SerializeField]
    public float m_flashTime;

    [SerializeField]
    public int m_numberOfFlashes;

    [SerializeField]
    public AnimationCurve m_yBob;

    [SerializeField]
    public MinMax m_yBobSpeed;

    [SerializeField]
    public float m_excludeCarTime;

    [SerializeField]
    public Transform m_collectPlayOnCar;
    
    
}
