/*
 * Holds AI turn rates and ray distances as a ScriptableObject asset. Only serialized fields with
 * defaults are declared, and values saved in an asset take the place of these defaults.
 */
using UnityEngine;

public class PropCarAI : ScriptableObject
{
    [SerializeField]
    [Header( "Turn rates" )]
    public float m_slowTurn             = 150.0f;
    [SerializeField]
    public float m_fastTurn             = 350.0f;
    [SerializeField]
    public float m_emergencyTurn        = 1500.0f;
    [SerializeField]
    public float m_recoveryTurn         = 2500.0f;

    [SerializeField]
    [Header( "Distances" )]
    public float m_rayDistance          = 10.0f;
    [SerializeField]
    public float m_emergencyDistance    = 1.5f;
    [SerializeField]
    public float m_fastDistance         = 5.0f;
}
