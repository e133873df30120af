/*
 * Selects a different car and animates the swap. SwitchCar ignores the car that is already
 * selected, updates the selection in both managers, then restarts the move coroutine. The stand
 * slides out to m_offscreenX along the curve, the car controller swaps the model, and after 0.2
 * seconds the stand slides back and is snapped to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISwitchCars : MonoBehaviour 
{
	[SerializeField]
	private Transform m_carStand = null;
	[SerializeField]
	private AnimationCurve m_animCurve = null;
	[SerializeField]
	private float m_animTime;
	[SerializeField]
	private float m_offscreenX;
	[SerializeField]
	private UICarController m_carController = null;
	[SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
	private MasterAudioLink m_carOutAudioLink = default(MasterAudioLink);
	[SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
	private MasterAudioLink m_carInAudioLink = default(MasterAudioLink);
	
	private void OnEnable()
	{
		// Centres the stand in case a slide was cut short when the object was disabled, which
		// stops its coroutines.
		var pos = m_carStand.localPosition;
		pos.x = 0f;
		m_carStand.localPosition = pos;
	}

	public void SwitchCar(CarInstanceDefinition cid)
	{
		if (cid == Bootstrap.Instance.InventoryManager.CurrentCar)
			return;
		Bootstrap.Instance.PlayfabManager.SelectCar (cid.m_playfabID);
		Bootstrap.Instance.InventoryManager.SelectCar (cid.m_playfabID);
		// Stopping the running slide keeps two animations from fighting over the stand when
		// selections come quickly.
		StopAllCoroutines ();
		StartCoroutine (MoveCar (cid));
	}

	private IEnumerator MoveCar(CarInstanceDefinition cid)
	{
		m_carOutAudioLink.Play ();
		var timer = 0f;
		var carPos = m_carStand.localPosition;
		while (timer < m_animTime) {
			carPos.x = Mathf.LerpUnclamped (0f, m_offscreenX, m_animCurve.Evaluate (timer / m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		// The model is swapped while the stand is offscreen, so the change itself is not seen.
		m_carController.SwitchCar();
		yield return new WaitForSeconds (0.2f);
		m_carInAudioLink.Play ();
		timer = 0f;
		while (timer < m_animTime) {
			carPos.x = Mathf.LerpUnclamped (m_offscreenX, 0f, m_animCurve.Evaluate (timer / m_animTime));
			m_carStand.localPosition = carPos;
			timer += Time.deltaTime;
			yield return null;
		}
		carPos.x = 0f;
		m_carStand.localPosition = carPos;
	}
}
