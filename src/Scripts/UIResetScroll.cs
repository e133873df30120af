/*
 * Controls the vertical position of a ScrollRect found among this object's children. It can reset
 * the view to the top after a short Invoke delay, at once, or after the frame ends. It can also
 * animate the view along a curve so a chosen item lands at a given fraction of the visible height.
 * The ScrollRect is looked up lazily in OnEnable or HardResetPosition; InstantReset and
 * ScrollToPos use it without that lookup, so one of those must have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIResetScroll : MonoBehaviour
{
    ScrollRect scrollRect;

    [Header("ScrollToPosition")]
    [SerializeField]
    RectTransform m_viewport;
    [SerializeField]
    public Transform m_scrollToObject;
    [SerializeField]
    [Range(0f, 1f)]
    public float m_positionOnScreen;

    [SerializeField]
    float m_scrollTime;
    [SerializeField]
    AnimationCurve m_scrollCurve;

    [SerializeField]
    bool m_resetScroll = true;

    void OnEnable()
    {
        if (scrollRect == null)
        {
            scrollRect = GetComponentInChildren<ScrollRect>();
        }
        // verticalNormalizedPosition 1 is the top of the content in a ScrollRect; SetPos is called
        // by name 0.05 s later.
        if(scrollRect != null && m_resetScroll)
            Invoke("SetPos", 0.05f);
    }

    public void ResetPosition()
    {
        Invoke("SetPos", 0.05f);
    }

    public void InstantReset()
    {

        scrollRect.velocity = Vector2.zero;
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void HardResetPosition()
    {
        StopAllCoroutines();
        if (scrollRect == null)
        {
            scrollRect = GetComponentInChildren<ScrollRect>();
        }
        scrollRect.velocity = Vector2.zero;

        // Velocity is zeroed now and again at the end of the frame, then one more frame passes
        // before the jump to the top, so leftover scroll inertia can't move the content after the
        // reset.
        StartCoroutine(HardResetDelayed());
    }

    IEnumerator HardResetDelayed()
    {
        yield return new WaitForEndOfFrame();
        scrollRect.velocity = Vector2.zero;
        yield return null;
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void SetPos()
    {
        if(scrollRect == null)
        {
            return;
        }
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void ScrollToItem(Transform t)
    {
        m_scrollToObject = t;
        // When the object is inactive the target is stored but no scroll is scheduled.
        if (gameObject.GetActive())
        {
            Invoke("StartScrollToPos", .1f);
        }
    }

    void StartScrollToPos()
    {

        StartCoroutine(ScrollToPos());
    }

    public void SetScrollPosition(float screenPos)
    {
        m_positionOnScreen = screenPos;
    }

    IEnumerator ScrollToPos()
    {
        float myHeight = GetComponent<RectTransform>().rect.height;
        float contentHeight = m_viewport.rect.height;

        // Example: myHeight 400, contentHeight 1200, item at y -600, m_positionOnScreen 0.5 gives
        // a marker of 600 and pos (600-200)/800 = 0.5.
        float markerPosition = Mathf.Abs(m_scrollToObject.localPosition.y) - myHeight * (m_positionOnScreen - .5f);
        float pos = (markerPosition - myHeight/2)/ (contentHeight - myHeight);

        // Clamping keeps items near either end from asking for a position past the top or bottom.
        pos = Mathf.Clamp01(pos);
        float originalPos = scrollRect.verticalNormalizedPosition;
        float timer = 0;
        while (timer < m_scrollTime)
        {
            // Normalized position 1 is the top, so the target is 1 - pos; the curve shapes the
            // path from the starting position.
            scrollRect.verticalNormalizedPosition = Mathf.LerpUnclamped(originalPos, 1 - pos, m_scrollCurve.Evaluate(timer / m_scrollTime));
            timer += Time.deltaTime;
            yield return null;
        }
        // Sets the exact target, because the loop ends before the curve is evaluated at 1.
        scrollRect.verticalNormalizedPosition = 1 - pos;
    }
    
}
