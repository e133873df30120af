/*
 * Holds one text field for other code to set, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBonusTab : MonoBehaviour
{
    [SerializeField]
    public Text m_text;
}
