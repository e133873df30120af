/*
 * Holds the references that each cloned reward entry exposes for UILevelUpReward to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpRewardInfo : MonoBehaviour
{
    public Text m_text;
    public GameObject m_gemIcon;
    public GameObject m_coinIcon;
    public Transform m_3DObjectPlacement;
}
