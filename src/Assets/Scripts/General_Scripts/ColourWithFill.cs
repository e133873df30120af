/*
 * Tints an Image from a Gradient by its fill amount, re-evaluating only when the fill changes;
 * full fill samples the gradient's start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColourWithFill : MonoBehaviour
{
	[SerializeField]
	Image m_image;
	[SerializeField]
	Gradient m_gradient;

	/// <summary>
	/// NaN equals nothing, so the first Update always applies a colour.
	/// </summary>
	float m_previousFillAmount = float.NaN;

	void Start ()
	{
		if (m_image == null)
		{
			Debug.LogError("Image not set on ColourWithFill on component " + gameObject.name);
			return;
		}
	}
	
	void Update ()
	{
		if (m_image == null)
			return;

		if (m_previousFillAmount != m_image.fillAmount)
		{
			m_previousFillAmount = m_image.fillAmount;
			m_image.color = m_gradient.Evaluate(1 - m_previousFillAmount);
		}
	}
}
