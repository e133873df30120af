/*
 * Flies this object from one transform to another over a randomized duration, then destroys it.
 * Along the way it adds curve-driven sideways, vertical and depth offsets, a spin taken from each
 * frame's movement, and a scale curve. The coroutine is started on Bootstrap.Instance, so that
 * component hosts it rather than this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITravellers : MonoBehaviour
{
	[SerializeField]
	private MinMax m_travelTime;
	[SerializeField]
	private AnimationCurve m_travelCurve;
	[SerializeField]
	private AnimationCurve m_zCurve;
	[SerializeField]
	private MinMax m_zCurveMount;
	[SerializeField]
	private AnimationCurve m_xDeviation;
	[SerializeField]
	private MinMax m_xDeviationAmount;
	[SerializeField]
	private MinMax m_spinAmount;
	[SerializeField]
	private AnimationCurve m_scale;
	[SerializeField]
	private float m_maxScale;

	public void Travel(Transform start, Transform end)
	{
		Bootstrap.Instance.StartCoroutine(TravelAnimation(start, end));
	}

	IEnumerator TravelAnimation(Transform start, Transform end)
	{
		float timer = 0;
		// Each MinMax range is sampled once per flight, so every traveller gets its own duration,
		// arc sizes and spin.
		float finalTravelTime = m_travelTime.Random();
		float finalzCurveAmount = m_zCurveMount.Random();
		float finalxDevAmount = m_xDeviationAmount.Random();
		// The y offset draws a separate random amount from the x deviation range and later reuses
		// the x deviation curve.
		float finalyDevAmount = m_xDeviationAmount.Random();
		float finalSpinAmount = m_spinAmount.Random();

		while (timer < finalTravelTime)
		{
			var oldPos = transform.position;
			// Start and end positions are read again every frame, so moving endpoints are
			// followed.
			Vector3 desPos = Vector3.LerpUnclamped(start.position, end.position, m_travelCurve.Evaluate(timer / finalTravelTime));
			desPos.x += finalxDevAmount * m_xDeviation.Evaluate(timer / finalTravelTime);
			desPos.z += finalzCurveAmount * m_zCurve.Evaluate(timer / finalTravelTime);
			desPos.y += finalyDevAmount * m_xDeviation.Evaluate(timer / finalTravelTime);
			transform.position = desPos;
			// The frame's displacement (old minus new position) times the spin amount is applied
			// as Euler degrees, so faster movement spins the object more.
			transform.localRotation = transform.localRotation * Quaternion.Euler((oldPos - desPos) * finalSpinAmount);
			// The scale curve is multiplied by m_maxScale; a curve value of 0.5 with a max of 2
			// gives scale 1.
			transform.localScale = Vector3.one * m_scale.Evaluate(timer / finalTravelTime) * m_maxScale;
			timer += Time.deltaTime;

			yield return null;
		}

		Destroy(gameObject);
	}
}
