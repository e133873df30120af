/*
 * Fills an award card with a localized name and description, looked up under the "Awards/" prefix.
 * When a lookup returns an empty string, the raw text is shown instead and a warning is logged.
 * GetStampMarker exposes the marker transform.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using I2.Loc;

public class UIAward : MonoBehaviour
{
	[SerializeField]
	private Text m_awardName;
	[SerializeField]
	private Text m_awardDescription;
	[SerializeField]
	public Transform m_awardHolder;
	[SerializeField]
	private Transform m_awardMarker;

    public void SetUp(string name, string description)
    {
        // For example, name "FirstWin" is looked up as "Awards/FirstWin"; if that comes back
        // empty, "FirstWin" itself is shown.
        string locName = ScriptLocalization.Get("Awards/" + name);
        if (locName == string.Empty)
        {
            locName = name;
            Debug.LogWarning("Missing Award loc: " + name);
        }

        string locText = ScriptLocalization.Get("Awards/" + description);
        if (locText == string.Empty)
        {
            locText = description;
            Debug.LogWarning("Missing Award loc: " + description);
        }

        m_awardName.text = locName;
        m_awardDescription.text = locText;
    }
	public Transform GetStampMarker()
	{
		return m_awardMarker;
	}
}
