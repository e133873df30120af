/*
 * Animates one emoji bubble that follows a world transform on screen. Show restarts the scale-in
 * and drift, and Hide lets the scale run back down. IsFinished tells the owner when a hidden
 * bubble has fully shrunk and can be destroyed. The position is recomputed every LateUpdate from
 * the main camera's viewport point.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEmojiBubble : MonoBehaviour
{

    [SerializeField]
    public Image m_icon;
    [SerializeField]
    private Transform m_bubble;
    [SerializeField]
    private RectTransform m_parentCanvas;
    [SerializeField]
    private Sprite[] m_emoji;
    [SerializeField]
    private AnimationCurve m_showScaleCurve;
    [SerializeField]
    private AnimationCurve m_hideScaleCurve;
    [SerializeField]
    private AnimationCurve m_moveCurve;
    [SerializeField]
    private float m_scaleTime;
    [SerializeField]
    private float m_moveTime;

    [SerializeField]
    private Vector3 m_offset;
    [SerializeField]
    private Vector3 m_moveDist;

    /// <summary>
    /// True only when the bubble is not shown and the scale timer is back at zero. A bubble that
    /// has never been shown also counts as finished.
    /// </summary>
    public bool IsFinished { get { return m_scaleTimer <= 0 && !m_show; } }

    [HideInInspector]
    public int m_emojiSlot;
    [HideInInspector]
    public Transform m_transformPos;

    private bool m_show;
    private float m_scaleTimer;
    private float m_moveTimer;

    public void Show()
    {
        m_show = true;
        m_scaleTimer = 0f;
        m_moveTimer = 0f;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        m_show = false;
    }
  
    public void SetSprite(Sprite s)
    {
        m_icon.sprite = s;
    }

    private void OnEnable()
    {
    }

    private void LateUpdate()
    {
        if(m_show)
        {
            // The timer is clamped to 0..m_scaleTime, so Hide runs the hide curve backward from
            // wherever the show reached. For example, a bubble hidden halfway through its show
            // starts the hide curve at 0.5.
            m_scaleTimer = Mathf.Min(m_scaleTimer + Time.deltaTime, m_scaleTime);
            transform.localScale = Vector3.one * m_showScaleCurve.Evaluate(m_scaleTimer / m_scaleTime);
        } else
        {
            m_scaleTimer = Mathf.Max(m_scaleTimer - Time.deltaTime, 0);
            transform.localScale = Vector3.one * m_hideScaleCurve.Evaluate(m_scaleTimer / m_scaleTime);
        }

        // The move timer is only reset by Show, so during a hide the drift stays at its end
        // offset.
        m_moveTimer = Mathf.Min(m_moveTimer + Time.deltaTime, m_moveTime);
        Vector3 dist = m_offset + m_moveDist * m_moveCurve.Evaluate(m_moveTimer / m_moveTime);

        if (m_transformPos != null)
        {
            Vector3 screenPos = Camera.main.WorldToViewportPoint(m_transformPos.position);
            // Viewport x and y run from 0 to 1 and are scaled by the canvas rect size, then the
            // offset is added. For example, (0.5, 0.5) on a 1920 by 1080 rect gives (960, 540).
            transform.localPosition = new Vector3(screenPos.x * m_parentCanvas.rect.width, screenPos.y * m_parentCanvas.rect.height) + dist;
        }

    }

}
