/*
 * Shows a different localised tip each time it is enabled, starting at tip 1 and cycling from 1 to
 * m_maxTips while storing the last one shown; with five tips, a stored 5 gives 5 % 5 + 1 = 1.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UITips : MonoBehaviour 
{
	[SerializeField]
	private int m_maxTips;
	[SerializeField]
	private Text m_tipText;

	private int m_tipToShow;

	private void OnEnable()
	{
		if (PlayerPrefs.HasKey ("LastTipShown") == false) {
			PlayerPrefs.SetInt ("LastTipShown", 1);
			m_tipToShow = 1;
		} else {
			m_tipToShow = PlayerPrefs.GetInt ("LastTipShown") % m_maxTips + 1;
			PlayerPrefs.SetInt ("LastTipShown", m_tipToShow);
		}
		PlayerPrefs.Save ();
		m_tipText.text = ScriptLocalization.Get ("Tips/Tip " + m_tipToShow);
	}
}
