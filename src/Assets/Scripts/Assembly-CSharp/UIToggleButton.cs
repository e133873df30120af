/*
 * Drives a settings button that flips one of four kinds of value: a 0/1 integer in PlayerPrefs,
 * music mute, effects mute, or a float cycling through a list of options. OnEnable reads the
 * stored value, updates the visuals and picks the handlers that Toggle and ToggleValue call later.
 * Those calls therefore depend on the object having been enabled first. The visuals are either a
 * swapped icon sprite or sets of objects and 3D buttons switched on and off.
 */
using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIToggleButton : MonoBehaviour 
{
	public enum ToggleType {
		PLAYER_PREF,
		MUTE_MUSIC,
		CYCLE_OPTIONS,
		MUTE_SFX,
	}
	[SerializeField]
	private ToggleType m_toggleType = ToggleType.PLAYER_PREF;
	[SerializeField]
	private bool m_iconSwitching = true;
	[SerializeField]
	private Image m_icon = null;
	[SerializeField]
	private Sprite m_onSprite = null;
	[SerializeField]
	private Sprite m_offSprite = null;
	[SerializeField]
	private GameObject[] m_onObjects = null;
	[SerializeField]
	private GameObject[] m_offObjects = null;
	[SerializeField]
	private Button3D[] m_disableObjects = null;
	[SerializeField]
	private Text m_text = null;
	[SerializeField]
	private float[] m_optionAmount;
	[SerializeField]
	private string[] m_optionText;
	[SerializeField]
	private string m_saveID;
	[SerializeField]
	private int m_default = 1;
	[SerializeField]
	private UnityEvent m_onChange = null;

	private Action m_toggleFunc;
	private Action<bool> m_toggleValueFunc;

	private void OnEnable()
	{
		// Only CYCLE_OPTIONS leaves the boolean handler unset, which is why ToggleValue skips that
		// type.
		switch (m_toggleType) {
		case ToggleType.PLAYER_PREF:
			if (PlayerPrefs.HasKey (m_saveID) == false) {
				PlayerPrefs.SetInt (m_saveID, m_default);
				PlayerPrefs.Save ();
			}
			SetIcon (PlayerPrefs.GetInt (m_saveID) == 1);
			m_toggleFunc = TogglePlayerPrefs;
			m_toggleValueFunc = TogglePlayerPrefs;
			break;
		case ToggleType.MUTE_MUSIC:
			// A mute flag with no stored value counts as unmuted; the icon shows sound being on,
			// so it is the inverse of the flag.
			var isMusicMuted = PersistentAudioSettings.MusicMuted ?? false;
			SetIcon (!isMusicMuted);
			m_toggleFunc = ToggleMuteAudio;
			m_toggleValueFunc = ToggleMuteAudio;
			break;
		case ToggleType.MUTE_SFX:
			var isMuted = PersistentAudioSettings.MixerMuted ?? false;
			SetIcon (!isMuted);
			m_toggleFunc = ToggleMuteAudio;
			m_toggleValueFunc = ToggleMuteAudio;
			break;
		case ToggleType.CYCLE_OPTIONS:
			if (PlayerPrefs.HasKey (m_saveID) == false) {
				// Here m_default is an index into the option amounts, whereas in the PLAYER_PREF
				// case it is the stored value itself.
				PlayerPrefs.SetFloat (m_saveID, m_optionAmount [m_default]);
				PlayerPrefs.Save();
			}
			var saved = PlayerPrefs.GetFloat (m_saveID);
			// The saved option is found by exact float comparison; if none matches, FindIndex
			// returns -1 and SetText clamps that to the first label.
			SetText (Array.FindIndex (m_optionAmount, x => x == saved));
			m_toggleFunc = ToggleCycleOption;
			break;
		}
	}

	public void Toggle()
	{
		m_toggleFunc ();
		// The change event fires only through Toggle, never through ToggleValue.
		if (m_onChange != null)
			m_onChange.Invoke ();
	}

	public void ToggleValue(bool val)
	{
		if (m_toggleType != ToggleType.CYCLE_OPTIONS)
			m_toggleValueFunc (val);
	}

	private void SetIcon(bool isOn)
	{
		if (m_iconSwitching)
			m_icon.sprite = isOn ? m_onSprite : m_offSprite;
		else {
			for (int i = 0; i < m_onObjects.Length; i++)
				m_onObjects [i].SetActive (isOn);
			for (int i = 0; i < m_offObjects.Length; i++)
				m_offObjects [i].SetActive (!isOn);
			for (int i = 0; i < m_disableObjects.Length; i++)
				m_disableObjects [i].isDisabled = !isOn;
		}
	}

	private void SetText(int index)
	{
		var key = m_optionText[Mathf.Max(0, Mathf.Min(m_optionText.Length - 1, index))];
		m_text.text = ScriptLocalization.Get (key);
	}

	private void TogglePlayerPrefs()
	{
		// Adding one and keeping the lowest bit turns 0 into 1 and 1 into 0; any other stored
		// number also ends as 0 or 1, so 2 becomes 1.
		var val = (PlayerPrefs.GetInt (m_saveID) + 1) & 1;
		PlayerPrefs.SetInt (m_saveID, val);
		SetIcon (val == 1);
		PlayerPrefs.Save ();
	}

	private void TogglePlayerPrefs(bool val)
	{
		PlayerPrefs.SetInt (m_saveID, val ? 1 : 0);
		SetIcon (val);
		PlayerPrefs.Save ();
	}

	private void ToggleMuteAudio()
	{
		bool isMuted;
		if (m_toggleType == ToggleType.MUTE_MUSIC) {
			// The new state is the opposite of the current one, with an unset value treated as
			// unmuted, so the first press mutes.
			isMuted = !(PersistentAudioSettings.MusicMuted ?? false);
			PersistentAudioSettings.MusicMuted = isMuted;
		} else {
			isMuted = !(PersistentAudioSettings.MixerMuted ?? false);
			PersistentAudioSettings.MixerMuted = isMuted;
		}
		SetIcon (!isMuted);
	}

	private void ToggleMuteAudio(bool val)
	{
		if (m_toggleType == ToggleType.MUTE_MUSIC)
			PersistentAudioSettings.MusicMuted = !val;
		else
			PersistentAudioSettings.MixerMuted = !val;
		SetIcon (val);
	}

	private void ToggleCycleOption()
	{
		var val = PlayerPrefs.GetFloat(m_saveID);
		// An unmatched saved value is treated as index 0, so the next option is index 1; stepping
		// past the last option wraps back to 0.
		var index = Mathf.Max (0,Array.FindIndex (m_optionAmount, x => x == val)) + 1;
		if (index >= m_optionAmount.Length)
			index = 0;
		PlayerPrefs.SetFloat(m_saveID, m_optionAmount[index]);
		PlayerPrefs.Save ();
		SetText (index);
	}
}
