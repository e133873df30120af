/*
 * Labels an empty garage slot by inserting the slot number into the localized "Empty Garage"
 * format string.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIEmptyCarSlot : MonoBehaviour
{
    [SerializeField]
    private Text m_slot;


    public void SetSlotNumber(int i)
    {
        m_slot.text = string.Format(ScriptLocalization.Get("Empty Garage"), i.ToString());

    }

}
