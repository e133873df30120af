/*
 * Spins the outer and inner cube at their own rates each frame. Scaling by deltaTime keeps the
 * speed independent of the frame rate.
 */
using UnityEngine;

public class Tesseract : MonoBehaviour
{
	[SerializeField]
	private Transform m_outerCube;

	[SerializeField]
	private Transform m_innerCube;

	// degrees a second about each axis
	[SerializeField]
	private Vector3 m_outerSpin;

	[SerializeField]
	private Vector3 m_innerSpin;

	private void Update()
	{
		m_outerCube.Rotate(m_outerSpin * Time.deltaTime);
		m_innerCube.Rotate(m_innerSpin * Time.deltaTime);
	}
}
