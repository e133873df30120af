/*
 * Stacks the name-and-logo entries vertically and scrolls each one on its own coroutine, so the
 * entries cycle like a slot reel. An entry that passes two spacings beyond the origin is moved to
 * the far end. The sign of m_scrollSpeed picks the direction. OnEnable lays the entries out again
 * and starts the coroutines, and OnDisable stops them, so re-enabling restarts from the initial
 * layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class UIRandomLogoName : MonoBehaviour {
    [SerializeField] UICarNameAndLogo[] m_names;
    [SerializeField] float m_horizontalSpacing;
    [SerializeField] float m_scrollSpeed;

    void OnEnable() {
        int i = 0;
        foreach (UICarNameAndLogo str in m_names) {
            // Entry i starts at y = i * spacing: with spacing 100 and three entries they sit at 0,
            // 100 and 200.
            str.transform.localPosition = new Vector3(0, i * m_horizontalSpacing, 0);
            if (m_scrollSpeed > 0) {
                StartCoroutine(Scroll(str.transform));
            }
            else {
                StartCoroutine(ScrollReverse(str.transform));
            }
            i++;
        }
    }
    IEnumerator Scroll(Transform t) {
        while (true) {
            while (t.localPosition.y > -m_horizontalSpacing * 2) {
                // Speed is multiplied by deltaTime * 60, so m_scrollSpeed means units per frame at
                // 60 fps whatever the real frame rate.
                t.localPosition = t.localPosition + Vector3.down * m_scrollSpeed * Time.deltaTime * 60f;
                yield return null;
            }
            // Once below -2 spacings the entry is hidden, moved to +3 spacings, and shown again,
            // then falls back through the stack.
            t.gameObject.SetActive(false);
            t.transform.localPosition = Vector3.up * m_horizontalSpacing * 3;
            t.gameObject.SetActive(true);

        }
    }
    IEnumerator ScrollReverse(Transform t) {
        while (true) {
            while (t.localPosition.y < m_horizontalSpacing * 2) {
                // m_scrollSpeed is negative on this path, so negating it moves the entry upward;
                // it wraps from +2 to -3 spacings.
                t.localPosition = t.localPosition + Vector3.up * -m_scrollSpeed * Time.deltaTime * 60f;
                yield return null;
            }
            t.gameObject.SetActive(false);
            t.transform.localPosition = Vector3.down * m_horizontalSpacing * 3;
            t.gameObject.SetActive(true);

        }
    }

    void OnDisable() {
        StopAllCoroutines();
    }
}
