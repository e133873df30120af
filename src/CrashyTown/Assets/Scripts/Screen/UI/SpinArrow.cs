/*
 * Plays a one-shot intro for an arrow each time it is enabled. Over m_animateInTime the arrow
 * scales, bobs vertically from its Awake position and yaws, all driven by curves over 0–1
 * progress. It then shrinks to zero and deactivates itself, so enabling it again replays the
 * intro.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpinArrow : MonoBehaviour
{
    [Header("Arrow animate in")]
    public AnimationCurve m_arrowScaleCurve;
    [SerializeField]
    private AnimationCurve m_arrowAnimInRotSpeedCurve;
    [SerializeField][UnityEngine.Serialization.FormerlySerializedAs("m_arrowAnimInExtraRotSpeed")]
    private float m_arrowAnimRotation;
    [SerializeField]
    private AnimationCurve m_arrowAnimInBob;
    /// <summary>
    /// Local position captured in Awake, which the bob offsets from.
    /// </summary>
    private Vector3 m_originalPosition;
    [SerializeField]
    private float m_animateInTime;

    void Update()
    {}

    public void Awake()
    {
        m_originalPosition = transform.localPosition;
    }

    public void OnEnable()
    {
        transform.localScale = Vector3.one * m_arrowScaleCurve.Evaluate(0.0f);

        // animate in because why not
        StartCoroutine(AnimateIn());
    }

    public IEnumerator AnimateIn()
    {
        float timer = 0.0f;
        while (timer < m_animateInTime)
        {
            float timerRatio = timer / m_animateInTime;
            transform.localScale = Vector3.one * m_arrowScaleCurve.Evaluate(timerRatio);
            transform.localPosition = m_originalPosition + new Vector3(0f, m_arrowAnimInBob.Evaluate(timerRatio), 0f);
            // The yaw is absolute: m_arrowAnimRotation degrees times the curve value, not an
            // amount added each frame.
            transform.localRotation = Quaternion.Euler(new Vector3(0f, m_arrowAnimRotation * m_arrowAnimInRotSpeedCurve.Evaluate(timerRatio), 0f));
            timer += Time.deltaTime;
            yield return null;
        }

        // Zero scale before deactivation means the next enable starts from the curve's first
        // value.
        transform.localScale = Vector3.zero;
        gameObject.SetActive(false);
    }
}
