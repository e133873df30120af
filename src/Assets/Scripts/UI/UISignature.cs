/*
 * Captures a freehand signature. While drawing is on, Update appends the mouse position to the
 * current UILineDrawing's point queue and marks the drawing dirty. NewDrawing starts a new stroke
 * from a cloned template, and ClearSig destroys all strokes.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISignature : MonoBehaviour
{
	[SerializeField]
	private UILineDrawing m_uiLineDrawTemplate;
	private UILineDrawing m_uiLineDraw;
	[SerializeField]
	private RectTransform m_top;

	private bool drawing;
	private Queue<UILineDrawing> m_drawings = new Queue<UILineDrawing>();
	private Vector2 m_lastPos = Vector2.zero;

	private void Update()
	{
		// A point is added only after the mouse moves more than 1 pixel, and each stroke keeps
		// only its latest 100 points.
		if (drawing && Vector2.Distance(Input.mousePosition, m_lastPos) > 1f)
		{
			m_lastPos = Input.mousePosition;
			// Dividing by m_top's x scale converts screen pixels into the canvas's unscaled units.
			m_uiLineDraw.m_points.Enqueue((Vector2)Input.mousePosition / m_top.localScale.x);
			if (m_uiLineDraw.m_points.Count > 100)
			{
				m_uiLineDraw.m_points.Dequeue();
			}
			m_uiLineDraw.SetDirty();
		}
	}

	public void SetDrawing(bool isDrawing)
	{
		drawing = isDrawing;
	}

	public void NewDrawing()
	{
		m_lastPos = Vector2.zero;
		drawing = true;
		m_uiLineDraw = Instantiate(m_uiLineDrawTemplate, Vector3.zero, Quaternion.identity, m_uiLineDrawTemplate.transform.parent);
		m_uiLineDraw.transform.localPosition += (Vector3)(m_uiLineDraw.rectTransform.sizeDelta * 0.5f);
		m_drawings.Enqueue(m_uiLineDraw);
		// At most 8 strokes are kept, and the oldest is destroyed first.
		if (m_drawings.Count > 8)
		{
			Destroy(m_drawings.Dequeue().gameObject);
		}
	}

	public void ClearSig()
	{
		foreach (var d in m_drawings)
		{
			Destroy(d.gameObject);
		}
		m_drawings.Clear();
	}
}
