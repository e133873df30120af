/*
 * Holds references to skid, force, shop and car-to-car collision effects, plus a time-in-air
 * value, in one ScriptableObject asset.
 */
using UnityEngine;

public class PropCarEffects : ScriptableObject
{
    [Header( "Skids" )]
    public Transform     m_skidEffect;

    [Header( "Force effects" )]
    public ForceEffect   m_jumpLandEffect;
    public ForceEffect   m_wallHitEffect;

    [Header( "Shop effects" )]
    public Transform     m_shopFireEffect;
    public Transform     m_shopLandEffect;

    [Header( "Other car collision effects" )]
    public Transform     m_otherCarCollisionEffect;

    public float         m_maxTimeInAir  = 2.0f;
}
