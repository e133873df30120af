/*
 * Holds one floating number's canvas position. MyPosition is the projected point plus the offset,
 * and MyDesiredClampedPosition keeps that point 50 units inside the canvas edges for spacing
 * checks. While a transform is tracked, LateUpdate reprojects it every frame, clamps the viewport
 * point to 5-95% of the parent canvas, then adds the spread offset and the animation movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHitNumber : MonoBehaviour
{
	[SerializeField]
	public Text m_damage;
	[SerializeField]
	private RectTransform m_canvas;

	public Vector2 m_desiredPos;
	public Vector2 m_offset;
	public Vector2 m_finalPosition;
	public Vector2 m_UIPushVel;
	public Vector2 m_movePos;
	public Vector3 m_lastPos;
	public Transform m_transformPos;

	private Camera m_cam;
	[SerializeField]
	private RectTransform m_parentCanvas;

	public Vector2 MyPosition()
	{
		return m_desiredPos + m_offset;
	}

	public Vector2 MyDesiredClampedPosition()
	{
		float x = Mathf.Clamp(MyPosition().x,50f,m_canvas.rect.width-50f);
		float y = Mathf.Clamp(MyPosition().y,50f,m_canvas.rect.height-50f);
		return new Vector2(x, y);
	}

	void LateUpdate()
	{
		// The camera is fetched lazily on the first LateUpdate.
		if(m_cam == null){m_cam = Camera.main;}
		if(m_transformPos != null)
		{
			var viewPos = m_cam.WorldToViewportPoint(m_transformPos.position);
			m_lastPos = new Vector3(Mathf.Clamp(viewPos.x,0.05f,0.95f) * m_parentCanvas.rect.width,Mathf.Clamp(viewPos.y,0.05f,0.95f) * m_parentCanvas.rect.height) + (Vector3)m_offset + (Vector3)m_movePos;
			transform.localPosition = m_lastPos;
		}
	}
}
