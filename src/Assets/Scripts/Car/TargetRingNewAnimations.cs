/*
 * Drives the ring over a targeted car and the arrow warning of incoming fire. The ring takes the
 * friend colour for healers and the enemy colour otherwise. The arrow stays up while at least one
 * incoming object is counted.
 */
using UnityEngine;
using System.Collections;

public class TargetRingNewAnimations : MonoBehaviour
{
	[SerializeField]
	private GameObject m_ring;

	[SerializeField]
	private Renderer m_ringRenderer;

	[SerializeField]
	private Color m_enemyColour = Color.red;

	[SerializeField]
	private Color m_friendColour = Color.green;

	[Header("Shooting")]
	[SerializeField]
	private float m_shootTime = 0.3f;

	[SerializeField]
	private AnimationCurve m_shootScaleCurve;

	[Header("Incoming Arrow")]
	[SerializeField]
	public GameObject m_arrow;

	[SerializeField]
	private Renderer m_arrowRenderer;

	private int m_arrowObjects;

	public void Show(bool isFriend)
	{
		m_ring.SetActive(true);
		m_ringRenderer.material.color = isFriend ? m_friendColour : m_enemyColour;
	}

	public void Hide()
	{
		m_ring.SetActive(false);
	}

	public void StartShootingNew(bool isHealer = false)
	{
		// Show's flag means "friend", so a healer's shot shows the friend colour.
		Show(isHealer);
		// Restarts the pulse so that overlapping shots never run two coroutines on the same scale.
		StopAllCoroutines();
		StartCoroutine(ShootAnimation());
	}

	// one for each rocket or shot on its way to this car
	public void AddArrowObject(bool isHealer = false)
	{
		m_arrowObjects++;
		m_arrow.SetActive(true);
		m_arrowRenderer.material.color = isHealer ? m_friendColour : m_enemyColour;
	}

	public void RemoveArrowObject()
	{
		// Clamped so extra removals cannot push the count below zero; the arrow hides only at
		// zero.
		m_arrowObjects = Mathf.Max(0, m_arrowObjects - 1);
		if (m_arrowObjects == 0)
		{
			m_arrow.SetActive(false);
		}
	}

	private IEnumerator ShootAnimation()
	{
		float timer = 0.0f;
		while (timer < m_shootTime)
		{
			m_ring.transform.localScale = Vector3.one * m_shootScaleCurve.Evaluate(timer / m_shootTime);
			timer += Time.deltaTime;
			yield return null;
		}
		// Ends at full size whatever value the curve ends on.
		m_ring.transform.localScale = Vector3.one;
	}
}
