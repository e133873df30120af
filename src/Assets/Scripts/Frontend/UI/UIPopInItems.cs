/*
 * On enable, starts one delayed coroutine per item that grows it from zero to full size while
 * swinging its z rotation along curves, then snaps it to scale one with no rotation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPopInItems : MonoBehaviour { 
	[SerializeField]
    private Transform[] m_itemsToPop;

    [SerializeField]
    [Header("PopInAnimation")]
    private float m_popAnimTime;

    [SerializeField]
    private float m_popDelay;

    [SerializeField]
    private float m_popBetweenDelay;

    [SerializeField]
    private AnimationCurve m_scaleCurve;

    [SerializeField]
    private AnimationCurve m_zRotCurve;

    [SerializeField]
    private float m_zRotAmount;

    private void OnEnable() {
        // Stopping running coroutines first means a quick disable and re-enable restarts every
        // item from zero instead of running two animations on one transform.
        StopAllCoroutines();
        for(int i = 0; i < m_itemsToPop.Length; i++) {
            // Item i waits m_popDelay + i * m_popBetweenDelay; with 0.2 and 0.1 the items start at
            // 0.2, 0.3 and 0.4 seconds.
            StartCoroutine(PopInAnimation(m_itemsToPop[i], m_popDelay + (m_popBetweenDelay * i)));
        }
    }

    private IEnumerator PopInAnimation(Transform t, float wait) {
        // Items sit at scale zero, and so stay invisible, during their wait.
        t.localScale = Vector3.zero;
        t.localRotation = Quaternion.identity;

        yield return new WaitForSeconds(wait);
        float timer = 0;
        while(timer < m_popAnimTime) {
            // LerpUnclamped lets curve values above 1 push the item past full size for an
            // overshoot.
            t.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_popAnimTime));
            t.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.LerpUnclamped(0, m_zRotAmount, m_zRotCurve.Evaluate(timer / m_popAnimTime))));
            timer += Time.deltaTime;
            yield return null;
        }
        // The loop can stop before reaching the curve's end, so the final pose is set exactly.
        t.localScale = Vector3.one;
        t.localRotation = Quaternion.identity;
    }
}
