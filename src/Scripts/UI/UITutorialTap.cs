/*
 * Shows a tap hint once per component instance. The canvas fades in while a hand graphic flips
 * between two positions. The hint stays for seven seconds and then fades out, after which the hand
 * animation is stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialTap : MonoBehaviour
{

	[SerializeField]
	private Transform m_hand;
	[SerializeField]
	private float m_fadeUpTime;
	[SerializeField]
	private float m_fadeDownTime;
	[SerializeField]
	CanvasGroup m_canvasGroup;
	[SerializeField]
	private Vector2[] m_handPositions;
	[SerializeField]
	private float m_handAnimateTime;

	void OnEnable()
	{
		m_canvasGroup.alpha = 0;
	}

	/// <summary>
	/// hasShown makes ShowTutorial a one-time call; later calls return without fading.
	/// </summary>
	private bool hasShown;
	private Coroutine m_handRoutine;

	public void ShowTutorial()
	{
		if (hasShown)
		{
			return;
		}

		hasShown = true;
		StartCoroutine(FadeUp());
	}

	IEnumerator FadeUp()
	{
		float timer = 0;
		// The hand starts moving before the fade begins, and its handle is kept so that FadeDown
		// can stop it.
		m_handRoutine = StartCoroutine(AnimateHand());

		while (timer < m_fadeUpTime)
		{
			m_canvasGroup.alpha = timer / m_fadeUpTime;
			timer += Time.deltaTime;
			yield return null;
		}

		m_canvasGroup.alpha = 1;

		// The hint stays fully visible for seven seconds before the fade-out starts on its own.
		yield return new WaitForSeconds(7);
		StartCoroutine(FadeDown());
	}

	IEnumerator FadeDown()
	{
		float timer = 0;

		while (timer < m_fadeDownTime)
		{
			m_canvasGroup.alpha = 1 - timer / m_fadeDownTime;
			timer += Time.deltaTime;
			yield return null;
		}

		m_canvasGroup.alpha = 0;

		// Stops the hand cycle that m_handRoutine currently refers to.
		StopCoroutine(m_handRoutine);
	}

	IEnumerator AnimateHand()
	{
		float timer = 0;
		
		while (timer < m_handAnimateTime)
		{
			// The hand sits at position 0 for the first half of each cycle and at position 1 for
			// the second; with a 1-second cycle it switches at 0.5 s.
			if (timer / m_handAnimateTime < 0.5f)
			{
				m_hand.localPosition = m_handPositions[0];
			}
			else
			{
				m_hand.localPosition = m_handPositions[1];
			}

			timer += Time.deltaTime;
			yield return null;
		}
		
		// Each cycle starts a new coroutine and stores its handle, so FadeDown stops whichever
		// cycle is running.
		m_handRoutine = StartCoroutine(AnimateHand());
	}
}
