/*
 * Places one marker on a canvas for another player's car, tinted with that car's colours, and
 * fades and shrinks it with distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINearbyPlayerItem : MonoBehaviour {

    [SerializeField]
    private RectTransform m_canvas;

    [SerializeField]
    private Image m_backing;

    [SerializeField]
    private Image m_fronting;

    [SerializeField]
    private CanvasGroup m_canvasGroup;

    [SerializeField]
    private float m_startFadeDistance = 4f;
    [SerializeField]
    private float m_endFadeDistance = 3f;

    [SerializeField]
    private float m_maxScaleDistance = 7f;
    [SerializeField]
    private float m_minScaleDistance = 26f;

    [SerializeField]
    private AnimationCurve m_scaleCurve;

    public void SetPosition(Vector3 position, float rotation)
    {
        // Viewport coordinates run from 0 to 1, so scaling them by the canvas rect size gives a
        // canvas-space position. The angle is applied negated around the Z axis.
        transform.localPosition = new Vector2(
            Game.Instance.Camera.Camera.WorldToViewportPoint(position).x * m_canvas.rect.width,
            Game.Instance.Camera.Camera.WorldToViewportPoint(position).y * m_canvas.rect.height);
        transform.localRotation = Quaternion.AngleAxis(-rotation, Vector3.forward);
    }

    public void SetDistance(float distance)
    {
        if (distance < m_endFadeDistance)
        {
            m_canvasGroup.alpha = 0;
        }
        else if (distance >= m_endFadeDistance && distance < m_startFadeDistance)
        {
            // Alpha ramps linearly between the two distances. With the defaults 3 and 4, a
            // distance of 3.5 gives 0.5.
            m_canvasGroup.alpha = (distance - m_endFadeDistance) / (m_startFadeDistance - m_endFadeDistance);
        }
        else
        {
            m_canvasGroup.alpha = 1f;
        }

        if (distance < m_maxScaleDistance)
        {
            transform.localScale = Vector3.one;
        }
        else if (distance > m_minScaleDistance)
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            // Between m_maxScaleDistance and m_minScaleDistance, the curve input falls from 1 to
            // 0. With the defaults 7 and 26, a distance of 16.5 evaluates the curve at 0.5.
            transform.localScale = Vector3.one * m_scaleCurve.Evaluate(1f - (distance - m_maxScaleDistance) / (m_minScaleDistance - m_maxScaleDistance));
        }
    }

    public void SetCar(Car c)
    {
        m_fronting.color = c.GetBottomBRDFColor();
        m_backing.color = c.GetTextColor();
    }
}
