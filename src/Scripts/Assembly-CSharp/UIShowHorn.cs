/*
 * Pops up a horn bubble showing an emoji. Each call restarts the animation, which scales the horn
 * along the curve over m_animTime seconds and then hides it at zero scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIShowHorn : MonoBehaviour 
{
	[SerializeField]
	private Transform m_horn = null;
	[SerializeField]
	private Image m_emoji = null;
	[SerializeField]
	private AnimationCurve m_scaleCurve = null;
	[SerializeField]
	private float m_animTime;
	
	private void Start()
	{
		m_horn.localScale = Vector3.zero;
	}

	public void ShowHorn(Sprite emoji)
	{
		StopAllCoroutines ();
		m_emoji.sprite = emoji;
		StartCoroutine (HornAnim ());
	}

	private IEnumerator HornAnim()
	{
		m_horn.localScale = Vector3.zero;
		var timer = 0f;
		while (timer < m_animTime) {
			// LerpUnclamped lets curve values above 1 push the horn past full size.
			m_horn.localScale = Vector3.LerpUnclamped (Vector3.zero, Vector3.one, m_scaleCurve.Evaluate (timer / m_animTime));
			timer += Time.deltaTime;
			yield return null;
		}
		m_horn.localScale = Vector3.zero;
	}
}
