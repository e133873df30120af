/*
 * Shows a countdown to the starter-pack end time stored in PlayerPrefs, compared with the current
 * UTC time each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UIStarterPackTimer : MonoBehaviour
{
	private Text m_text;
	private DateTime m_endTime;

	public void OnEnable()
	{
		m_text = GetComponent<Text>();
		if (!System.DateTime.TryParse(PlayerPrefs.GetString("StarterPackAvailable"), out m_endTime))
		{
			m_endTime = DateTime.MinValue;
		}
	}

	public void Update()
	{
		var diff = m_endTime.Subtract(DateTime.UtcNow);
		// Negative parts clamp to 0, so a time that is unparsed or already past shows 0:00:00. A
		// remaining 1 h 5 m 9 s shows as 1:05:09.
		m_text.text = string.Format("{0}:{1:D2}:{2:D2}", Mathf.Max(diff.Hours, 0), Mathf.Max(diff.Minutes, 0), Mathf.Max(diff.Seconds, 0));
	}
}
