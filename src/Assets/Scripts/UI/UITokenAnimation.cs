/*
 * Pops a token visual in when its object is enabled and, on request, flies it away and destroys
 * the object. AnimateIn resets colour, position and scale, then grows the visual along
 * m_scaleInCurve. AnimateOut moves the visual toward m_offset and rescales it along its curves
 * before hiding it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITokenAnimation : MonoBehaviour
{
    [SerializeField]
    private float m_animateInTime;
    [SerializeField]
    private AnimationCurve m_scaleInCurve;
    [SerializeField]
    private float m_animateOutTime;
    [SerializeField]
    private Vector3 m_offset;
    [SerializeField]
    private AnimationCurve m_animateOutCurve;
    [SerializeField]
    private AnimationCurve m_scaleOutCurve;
    [SerializeField]
    private Transform m_visual;
    [SerializeField]
    private Image m_visualImage;

    private void OnEnable() {
        StartCoroutine(AnimateIn());
    }

    private IEnumerator AnimateIn() {
        float timer = 0;
        m_visual.localScale = Vector3.zero;
        m_visualImage.color = Color.white;
        m_visual.localPosition = Vector3.zero;

        while (timer < m_animateInTime) {
            // Scale follows the curve at normalized time timer / m_animateInTime, and the line
            // after the loop snaps it to exactly one.
            m_visual.localScale = Vector3.one * m_scaleInCurve.Evaluate(timer/m_animateInTime);
            timer += Time.deltaTime;
            yield return null;
        }

        m_visual.localScale = Vector3.one;
    }


    public void DoAnimateOut() {
        StartCoroutine(AnimateOut());
    }

    private IEnumerator AnimateOut() {
        float timer = 0;
        while (timer < m_animateOutTime) {
            // Position is m_offset times the curve value, so a curve ending at 1 leaves the visual
            // at m_offset.
            m_visual.localPosition = m_offset * m_animateOutCurve.Evaluate(timer/m_animateOutTime);
            m_visual.localScale = Vector3.one * m_scaleOutCurve.Evaluate(timer/m_animateOutTime);
            timer += Time.deltaTime;
            yield return null;
        }

        m_visualImage.color = Color.clear;
        // Destroys the whole GameObject, so DoAnimateOut can only be used once per token.
        Destroy(this.gameObject);
    }
}
