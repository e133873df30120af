/*
 * Fades a boost tutorial canvas in and out, and enables the boost button when it is shown. Each
 * fade runs at most once per component instance, because fadedUp and fadedDown are never reset;
 * OnEnable only zeroes the alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialBoost : MonoBehaviour
{
	[SerializeField]
	private float m_fadeUpTime;
	[SerializeField]
	private float m_fadeDownTime;
	[SerializeField]
	CanvasGroup m_canvasGroup;

	void OnEnable()
	{
		m_canvasGroup.alpha = 0;
	}

	public void ShowTutorial()
	{
		StartCoroutine(FadeUp());
		// The boost button is enabled even when the fade-in has already run and exits at once.
		Game.Instance.BoostButtonEnabled = true;
	}

	public void HideTutorial()
	{
		StartCoroutine(FadeDown());
	}

	bool fadedUp;

	IEnumerator FadeUp()
	{
		if (fadedUp == true)
		{
			yield break;
		}

		fadedUp = true;
		float timer = 0;

		while (timer < m_fadeUpTime)
		{
			// Alpha rises linearly; with a 2-second fade, 0.5 s in gives 0.25.
			m_canvasGroup.alpha = timer / m_fadeUpTime;
			timer += Time.deltaTime;
			yield return null;
		}

		m_canvasGroup.alpha = 1;
	}

	bool fadedDown;

	IEnumerator FadeDown()
	{
		if (fadedDown == true)
		{
			yield break;
		}

		fadedDown = true;
		float timer = 0;

		while (timer < m_fadeDownTime)
		{
			// Mirrors the fade-up; with a 2-second fade, 0.5 s in gives 0.75.
			m_canvasGroup.alpha = 1 - timer / m_fadeDownTime;
			timer += Time.deltaTime;
			yield return null;
		}

		m_canvasGroup.alpha = 0;
	}
}
