/*
 * Stores car networking tuning in an asset: packet loss and teleport limits, send frequencies for
 * sync, score, smashables and ROI pulses, and catch-up values.
 */
using UnityEngine;

public class PropCarNetworking : ScriptableObject
{
    public float    m_maxPacketloss         = 1.5f;
    public float    m_teleportDistance      = 12.0f;
    public float    m_syncFrequency         = 0.1f;
    public float    m_scoreSendFrequency    = 1.5f;
    public float    m_smashableSendFrequency = 1.5f;
    public float    m_packetLossTurnSpeed   = 180.0f;
    public float    m_catchupSpeed          = 0.15f;
    public float    m_catchupBuffer         = 0.3f;
    public float    m_ROIPulseSendFrequency = 1.5f;
}
