/*
 * Loops the local position from m_startPos to m_endPos along m_curve once every m_time seconds,
 * jumping back to the start when the timer passes m_time.
 */
using UnityEngine;

public class UISchwingRepeat : MonoBehaviour {
    [SerializeField] Vector3 m_startPos;
    [SerializeField] Vector3 m_endPos;
    [SerializeField] AnimationCurve m_curve;
    [SerializeField] float m_time;
    float m_timer;
    void Update() {
        if(m_timer > m_time) {
            m_timer = 0;
        }
        // Vector3.Lerp clamps the curve value to 0–1, so curve overshoot can't move the object
        // past either endpoint.
        transform.localPosition = Vector3.Lerp(m_startPos, m_endPos, m_curve.Evaluate(m_timer/m_time));
        m_timer += Time.deltaTime;
    }
}
