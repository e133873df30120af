/*
 * Scrolls two texture layers of one shared material every frame. Each layer advances its own phase
 * by speed times frame time and puts its texture offset on a circle whose radius is the amplitude.
 * The two layers swap sine and cosine, so with positive speeds they circle in opposite directions.
 */
using UnityEngine;

public class WaterAnimate : MonoBehaviour
{
	#pragma warning disable 649 // never assigned to

	[SerializeField]
	private Material	m_waterMaterial;


	/// <summary>
	/// Phase in radians that grows without bound. One full circle takes 2π divided by the speed,
	/// about 6.28 s at speed 1.
	/// </summary>
	private float		m_layer0Offset;
	[SerializeField]
	private float		m_layer0Speed = 1;
	[SerializeField]
	private float		m_layer0Amplitude = 1;

	private float		m_layer1Offset;
	[SerializeField]
	private float		m_layer1Speed = 0.9f;
	[SerializeField]
	private float		m_layer1Amplitude = 1;


	private void Update()
	{
		// With no material assigned the phases do not advance, so they stay where they were.
		if (m_waterMaterial == null)
		{
			return;
		}

		m_layer0Offset += Time.deltaTime * m_layer0Speed;
		m_layer1Offset += Time.deltaTime * m_layer1Speed;
		m_waterMaterial.SetTextureOffset("_MainTex", new Vector2(m_layer0Amplitude * Mathf.Sin(m_layer0Offset), m_layer0Amplitude * Mathf.Cos(m_layer0Offset)));
		m_waterMaterial.SetTextureOffset("_SecondaryTexture", new Vector2(m_layer1Amplitude * Mathf.Cos(m_layer1Offset), m_layer1Amplitude * Mathf.Sin(m_layer1Offset)));
	}
}
