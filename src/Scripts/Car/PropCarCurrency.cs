/*
 * Stores token tuning in an asset: a starting chance, a per-collected multiplier, a time-down
 * value and a minimum chance, a token cap, message colours and health boost values.
 */
using UnityEngine;

public class PropCarCurrency : ScriptableObject
{
    [Header( "Tokens" )]
    public float            m_startTokenChance                  = 30.0f;
    public float            m_tokenChanceMultiplierPerCollected = 10.0f;
    public float            m_tokenTimeDown                     = 1.0f;
    public float            m_tokenMinChance                    = 3.0f;
    public int              m_maxTokens                         = 5;
    public Color            m_tokenMessageColor                 = Color.black;
    public Color            m_dailyGemMessageColor              = Color.green;
    public int              m_tokenHealthBoost                  = 30;
    public float            m_tokenHealthMultiplier             = 2.0f;
}
