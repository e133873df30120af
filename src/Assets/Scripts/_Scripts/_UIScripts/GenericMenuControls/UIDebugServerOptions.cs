/*
 * Radio-button-style debug option. Clicking one clears m_checked and hides the "Checked" child on
 * every option under the same parent, itself included, then checks itself. UIDebugServerSelect
 * reads the checked option's behaviour, string or input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebugServerOptions : MonoBehaviour {

    public Behaviour m_behaviour;
    public string m_stringValue;
    public InputField m_inputField;
    public bool m_checked = false;

    /// <summary>
    /// Mirrors the serialized m_checked onto the child, so a preset default shows as selected.
    /// </summary>
    void Start()
    {
        transform.FindChild("Checked").gameObject.SetActive(m_checked);
    }

    public void Click()
    {
        var options = transform.parent.gameObject.GetComponentsInChildren<UIDebugServerOptions>();
        foreach (var opt in options)
        {
            opt.m_checked = false;
            opt.transform.FindChild("Checked").gameObject.SetActive(false);
        }

        m_checked = true;
        transform.FindChild("Checked").gameObject.SetActive(true);
    }

    public enum Behaviour
    {
        SetMasterHard, SetMasterField, SetRoomPrivate, SetRoomPublic, JoinRoomExisting, JoinRoomBest
    }
}
