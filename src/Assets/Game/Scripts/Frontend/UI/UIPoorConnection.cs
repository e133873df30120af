/*
 * Shows a poor-connection panel while the Photon manager reports high latency, fading its alpha
 * along a curve over the time spent in that state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPoorConnection : MonoBehaviour {
    [SerializeField]
    private CanvasGroup m_canvasGroup;

    [SerializeField]
    private AnimationCurve m_animateAlpha;

    private float timer;

    private void Update() {
        if(Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency) {
            timer += Time.deltaTime;
            m_canvasGroup.alpha = m_animateAlpha.Evaluate(timer);
            m_canvasGroup.gameObject.SetActive(true);
        }
        else {
            m_canvasGroup.alpha = 0;
            m_canvasGroup.gameObject.SetActive(false);
            // Resetting the timer makes the curve start from zero the next time latency turns
            // high.
            timer = 0;
        }
    }
}
