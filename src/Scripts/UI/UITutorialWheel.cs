/*
 * Turns a steering wheel graphic to follow the local car's turn rate, smoothed over recent frames,
 * and fades its canvas in and out on request. The fades carry no guard, so repeated calls start
 * overlapping coroutines that each write the alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialWheel : MonoBehaviour
{
	[SerializeField]
	GameObject m_wheel;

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

	private Queue<float> m_smoothedAngles = new Queue<float>();

	void Update()
	{
		// Before the local car exists, no samples are collected and the wheel is not turned.
		if (Car.LocalPlayerCar == null)
		{
			return;
		}

		// Holds at most 16 samples: one is dropped only when more than 15 are stored, before the
		// new one is added.
		if (m_smoothedAngles.Count > 15)
		{
			m_smoothedAngles.Dequeue();
		}

		m_smoothedAngles.Enqueue(Car.LocalPlayerCar.m_currentTurnRate);
		float averageAngle = 0;

		foreach (var v in m_smoothedAngles)
		{
			averageAngle += v;
		}

		// The count is at least 1 because a sample was just added. The mean is scaled to 70%, so
		// samples averaging 40 degrees turn the wheel 28.
		averageAngle /= m_smoothedAngles.Count;
		averageAngle *= 0.7f;

		m_wheel.transform.localRotation = Quaternion.AngleAxis(averageAngle, Vector3.back);
	}

	public void ShowTutorial()
	{
		StartCoroutine(FadeUp());
	}

	public void HideTutorial()
	{
		StartCoroutine(FadeDown());
	}

	IEnumerator FadeUp()
	{
		float timer = 0;

		while (timer < m_fadeUpTime)
		{
			m_canvasGroup.alpha = timer / m_fadeUpTime;
			timer += Time.deltaTime;
			yield return null;
		}

		m_canvasGroup.alpha = 1;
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
	}
}
