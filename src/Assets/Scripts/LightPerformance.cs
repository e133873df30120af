/*
 * Turns off this light's shadows once the frame rate has stayed below m_frameLimit for about
 * m_frameLimitTime seconds, and restores hard shadows once the frame rate has stayed at or above
 * the limit for that long. m_perfTimer adds slow-frame time and subtracts fast-frame time.
 */
using UnityEngine;

public class LightPerformance : MonoBehaviour
{
	[SerializeField]
	private Light m_light;
	[SerializeField]
	private float m_frameLimit;
	[SerializeField]
	private float m_frameLimitTime;
	private float m_perfTimer;
	private bool m_shadowsEnabled = true;
	private bool m_retryEnabled = true;

	// Use this for initialization
	void Start ()
	{
		m_shadowsEnabled = m_light.shadows != LightShadows.None;
		// A light that starts without shadows never gets them switched on.
		m_retryEnabled = m_shadowsEnabled;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Time.deltaTime == 0)
			return;
		// For example, with a limit of 30, a deltaTime of 0.04 gives 25 fps, so the timer grows.
		if (1 / Time.deltaTime < m_frameLimit)
			m_perfTimer += Time.deltaTime;
		else
			m_perfTimer -= Time.deltaTime;

		if (m_shadowsEnabled)
		{
			// Clamping at zero stops fast frames from building credit that would delay switching
			// shadows off.
			m_perfTimer = Mathf.Max (m_perfTimer, 0);
			if (m_perfTimer > m_frameLimitTime)
			{
				m_light.shadows = LightShadows.None;
				m_shadowsEnabled = false;
			}
		}
		else if (m_retryEnabled)
		{
			m_perfTimer = Mathf.Min (m_perfTimer, 0);
			if (m_perfTimer < -m_frameLimitTime)
			{
				m_light.shadows = LightShadows.Hard;
				m_shadowsEnabled = true;
				// Shadows are restored only once, so a second drop leaves them off.
				m_retryEnabled = false;
			}
		}
	}
}
