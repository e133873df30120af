/*
 * Plays a check-mark pop-in, driving its scale and alpha from two animation curves over
 * m_animateTime seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UICheckSlam : MonoBehaviour
{
    [SerializeField]
    private Image m_checkVisual;

    [SerializeField]
    private float m_animateTime;

    [SerializeField]
    private AnimationCurve m_scaleCurve;

    [SerializeField]
    private AnimationCurve m_alphaCurve;

    private void OnEnable()
    {
        // The check is hidden each time the object is enabled, so it only appears after CheckShow
        // is called.
        m_checkVisual.gameObject.SetActive(false);
    }

    public void CheckShow()
    {
        StartCoroutine(AnimateIn());
    }

    private IEnumerator AnimateIn()
    {
        float timer = 0;

        m_checkVisual.gameObject.SetActive(true);

        while (timer < m_animateTime)
        {
            // Time is normalised to 0–1 before the curves are sampled, so the curve shape does not
            // depend on the duration.
            m_checkVisual.color = new Color(1, 1, 1, m_alphaCurve.Evaluate(timer / m_animateTime));
            m_checkVisual.transform.localScale = Vector3.one * m_scaleCurve.Evaluate(timer / m_animateTime);

            timer += Time.deltaTime;

            yield return null;
        }

        // The loop can end just short of 1, so the final curve values are applied explicitly to
        // land exactly on the end state.
        m_checkVisual.color = new Color(1, 1, 1, m_alphaCurve.Evaluate(1));
        m_checkVisual.transform.localScale = Vector3.one * m_scaleCurve.Evaluate(1);
    }

    private void OnDisable()
    {
        // Stops a pop-in that is still running when the object is hidden.
        StopAllCoroutines();
    }
}
