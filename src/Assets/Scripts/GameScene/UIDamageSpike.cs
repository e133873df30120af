/*
 * Holds the spike graphic and stretch holder that UIDamageFeedback animates for each hit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDamageSpike : MonoBehaviour
{
    [SerializeField]
    public Image m_spikeGraphic;

    [SerializeField]
    public Transform m_rearLignedHolder;

}
