/*
 * Turns this object so that the wall holding a chosen canvas faces the camera, easing over
 * m_rotationTime along m_rotationCurve. The new canvas is enabled before the turn, and the one
 * being left is hidden only when the turn ends. A new call or ResetRotations cuts the turn short
 * and hides that canvas at once.
 */
using UnityEngine;
using System.Collections;

public class WallController : MonoBehaviour
{
	public static WallController instance;

	[SerializeField]
	public CanvasController m_currentCanvas;

	[SerializeField]
	private float m_rotationTime = 0.5f;

	[SerializeField]
	private AnimationCurve m_rotationCurve;

	public bool isRotatationVertical;

	private CanvasController m_leavingCanvas;
	private bool m_isRotating;

	public bool IsRotating
	{
		get
		{
			return m_isRotating;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public void GoToWallByMenu(CanvasController canvas)
	{
		StopAllCoroutines();
		HideLeavingCanvas();

		m_leavingCanvas = m_currentCanvas;
		m_currentCanvas = canvas;

		// the canvas puts itself on its wall as it is enabled
		canvas.gameObject.SetActive(true);

		StartCoroutine(RotateToWall(WallRotation(canvas.m_myWall)));
	}

	public void ResetRotations()
	{
		StopAllCoroutines();
		HideLeavingCanvas();
		m_isRotating = false;

		transform.localRotation = WallRotation(m_currentCanvas.m_myWall);
		ResetCurrentCanvas();
	}

	public void ResetCurrentCanvas()
	{
		// Toggling off and on makes the canvas's components run OnEnable again, even when the
		// canvas was already active.
		m_currentCanvas.gameObject.SetActive(false);
		m_currentCanvas.gameObject.SetActive(true);
	}

	IEnumerator RotateToWall(Quaternion target)
	{
		m_isRotating = true;

		Quaternion start = transform.localRotation;
		float timer = 0f;
		while (timer < m_rotationTime)
		{
			transform.localRotation = Quaternion.Slerp(start, target, m_rotationCurve.Evaluate(timer / m_rotationTime));
			timer += Time.deltaTime;
			yield return null;
		}
		transform.localRotation = target;

		HideLeavingCanvas();
		m_isRotating = false;
	}

	void HideLeavingCanvas()
	{
		// The second check keeps a canvas that is both leaving and current from being hidden, as
		// when a menu goes to its own wall.
		if (m_leavingCanvas != null && m_leavingCanvas != m_currentCanvas)
		{
			m_leavingCanvas.gameObject.SetActive(false);
		}
		m_leavingCanvas = null;
	}

	// turns wall n to face the camera, the opposite of the turn CanvasController gives that wall
	Quaternion WallRotation(int wall)
	{
		if (isRotatationVertical)
		{
			// Example: wall 2 gives 180 degrees about x when vertical, and 180 degrees about y
			// otherwise.
			return Quaternion.Euler(wall * 90.0f, 0.0f, 0.0f);
		}
		return Quaternion.Euler(0.0f, wall * 90.0f, 0.0f);
	}
}
