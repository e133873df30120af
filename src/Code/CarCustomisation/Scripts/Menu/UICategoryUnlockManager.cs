/*
 * Queues unlock and level-up requests from car buy buttons and plays them one at a time as a
 * spotlight sequence. RequestUnlock and RequestLevelUpSequence add at most one request per button
 * and mark the queue unsorted. Update sorts the queue by each button's sort order, then starts the
 * next request once m_currentUnlock is null. The coroutine waits for wall and menu transitions to
 * finish, then scrolls the list to the button while shrinking a spotlight onto it. It runs the
 * button's progress tick-up and, for unlocks, moves to the padlock and plays its removal. Finally
 * it widens the spotlight out and clears m_currentUnlock, which lets the next request start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UICategoryUnlockManager : MonoBehaviour {
    /// <summary>
    /// The request whose sequence is playing, or null when idle. It is removed from m_requests
    /// while it plays.
    /// </summary>
    private Request m_currentUnlock;
    private List<Request> m_requests = new List<Request>();

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private RectTransform m_contentPanel;

    [SerializeField]
    private RectTransform m_spotlight;

    [SerializeField]
    private RectTransform m_spotlightCenter;

    [SerializeField]
    private WallController m_wallController;

    [SerializeField]
    private MenuController m_menuController;

    [SerializeField]
    private Canvas m_canvas;

    [SerializeField]
    private Button3D m_backButton;

    /// <summary>
    /// Set false by each new request so that Update re-sorts the queue before taking the next one.
    /// </summary>
    private bool m_sorted = true;

    [Header("Animation")]
    [SerializeField]
    private float m_spotlightStartScale = 8.0f;

    [SerializeField]
    private float m_spotlightEndScale = 1.2f;

    [SerializeField]
    private float m_spotlightAnimateTimeIn = 2.0f;
    [SerializeField]
    private float m_spotlightAnimateTimeOut = 2.0f;

    [SerializeField]
    private AnimationCurve m_spotlightCurve;

    [SerializeField]
    private float m_spotlightPadlockTime = 0.5f;

    [SerializeField]
    private AnimationCurve m_spotlightToPadlockCurve;

    [SerializeField]
    private float m_scrollTime = 1.0f;

    [SerializeField]
    private AnimationCurve m_scrollCurve;

    /// <summary>
    /// Looks only at queued requests, not at the one playing, so a button can be queued again while
    /// its own sequence is running.
    /// </summary>
    public bool AlreadyHas(UICarBuyButton button)
    {
        foreach (Request r in m_requests)
        {
            if (r.m_button == button)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops queued work when the menu is disabled.
    /// </summary>
    public void OnDisable()
    {
        m_requests.Clear();

        m_currentUnlock = null;
    }

    /// <summary>
    /// Duplicate requests for the same button are ignored, so the first request decides whether the
    /// button unlocks or levels up.
    /// </summary>
    public void RequestUnlock(UICarBuyButton button)
    {
        if (!AlreadyHas(button))
        {
            Request newReq = new Request();

            newReq.m_button = button;
            newReq.m_isUnlock = true;
            newReq.m_sortOrder = button.m_sortOrder;

            m_requests.Add(newReq);

            m_sorted = false;
        }
    }

    public void RequestLevelUpSequence(UICarBuyButton button)
    {
        if (!AlreadyHas(button))
        {
            Request newReq = new Request();

            newReq.m_button = button;
            newReq.m_isUnlock = false;
            newReq.m_sortOrder = button.m_sortOrder;

            m_requests.Add(newReq);

            m_sorted = false;
        }
    }

    /// <summary>
    /// Returns the content anchored position that puts the target's centre halfway down the scroll
    /// viewport. Forcing a canvas update first makes the layout positions current.
    /// </summary>
    Vector2 GetSnapTo(RectTransform target)
    {
        Canvas.ForceUpdateCanvases();

        // Offset from the target to the content panel origin, measured in the scroll rect's local
        // space.
        Vector2 difference = (Vector2)m_scrollRect.transform.InverseTransformPoint(m_contentPanel.position) - (Vector2)m_scrollRect.transform.InverseTransformPoint(target.position);

        // Moving by half the viewport height puts the target in the middle of the view rather than
        // at its top edge.
        difference.y -= (m_scrollRect.GetComponent<RectTransform>().rect.height / 2);

        Debug.Log(difference.y);
        Debug.Log(m_contentPanel.GetComponent<RectTransform>().rect.height);

        // Caps the scroll at content height minus viewport height so the view cannot run past the
        // end of the content. For example, 2000 of content in an 800 viewport allows at most 1200.
        difference.y = Mathf.Min(difference.y, m_contentPanel.GetComponent<RectTransform>().rect.height - m_scrollRect.GetComponent<RectTransform>().rect.height);
        // Only vertical scrolling is wanted, so the horizontal position is left at zero.
        difference.x = 0;

        return difference;
    }

    /// <summary>
    /// Queued requests are checked before the one playing. Either way, true means the button is due
    /// an unlock rather than a level-up.
    /// </summary>
    public bool IsUnlockRequested(UICarBuyButton button)
    {
        if (AlreadyHas(button))
        {
            foreach (Request r in m_requests)
            {
                if (r.m_button == button)
                {
                    return r.m_isUnlock;
                }
            }
        }

        if (m_currentUnlock != null && m_currentUnlock.m_button == button)
        {
            return m_currentUnlock.m_isUnlock;
        }

        return false;
    }

    public bool IsLevelUpRequested(UICarBuyButton button)
    {
        if (AlreadyHas(button))
        {
            foreach (Request r in m_requests)
            {
                if (r.m_button == button)
                {
                    return !r.m_isUnlock;
                }
            }
        }

        if (m_currentUnlock != null && m_currentUnlock.m_button == button)
        {
            return !m_currentUnlock.m_isUnlock;
        }

        return false;
    }

    public void Update()
    {
        if (!m_sorted)
        {
            // OrderBy is a stable sort, so requests with equal sort order keep the order in which
            // they were added.
            m_requests = m_requests.OrderBy(x => x.m_sortOrder).ToList();
            m_sorted = true;
        }

        if (m_currentUnlock == null && m_requests.Count != 0)
        {
            m_currentUnlock = m_requests[0];
            m_requests.RemoveAt(0);

            // The coroutine runs on the menu controller, so its lifetime follows that component,
            // not this one.
            m_menuController.StartCoroutine(ScrollToAndSpotlist(m_currentUnlock));
        }
    }

    /// <summary>
    /// Averages the four world corners to find the rect's centre, then maps it through the main
    /// camera into canvas units measured from the canvas centre.
    /// </summary>
    private Vector2 GetScreenSpaceCenter(RectTransform trans)
    {
        Vector3[] fourCorners = new Vector3[4];
        trans.GetWorldCorners(fourCorners);

        Vector3 spotlightPos = Vector3.zero;
        foreach (Vector3 c in fourCorners)
        {
            spotlightPos += c;
        }

        spotlightPos /= 4.0f;

        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(spotlightPos);
        // Viewport coordinates from 0 to 1 are scaled by the canvas size. For example, viewport
        // (0.75, 0.5) on a 1920x1080 canvas gives (1440, 540).
        Vector2 screenPoint = new Vector2((viewportPoint.x * m_canvas.GetComponent<RectTransform>().sizeDelta.x),
                                (viewportPoint.y * m_canvas.GetComponent<RectTransform>().sizeDelta.y));

        // Subtracting half the canvas size moves the origin to the centre. The example above
        // becomes (480, 0), which matches the local position of a child placed at the canvas
        // centre.
        Vector2 changeOfBasisOffset = new Vector2(m_canvas.GetComponent<RectTransform>().sizeDelta.x / 2.0f, m_canvas.GetComponent<RectTransform>().sizeDelta.y / 2.0f);

        return screenPoint - changeOfBasisOffset;
    }

    /// <summary>
    /// Same mapping as the RectTransform version, but it uses the transform's pivot position
    /// instead of the rect's corner average.
    /// </summary>
    private Vector2 GetScreenSpaceCenter(Transform trans)
    {
        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(trans.position);
        Vector2 screenPoint = new Vector2((viewportPoint.x * m_canvas.GetComponent<RectTransform>().sizeDelta.x),
                                (viewportPoint.y * m_canvas.GetComponent<RectTransform>().sizeDelta.y));

        Vector2 changeOfBasisOffset = new Vector2(m_canvas.GetComponent<RectTransform>().sizeDelta.x / 2.0f, m_canvas.GetComponent<RectTransform>().sizeDelta.y / 2.0f);

        return screenPoint - changeOfBasisOffset;
    }

    private IEnumerator ScrollToAndSpotlist(Request request)
    {
        // Back is turned off for the whole sequence so the menu cannot be left while it plays.
        m_backButton.enabled = false;

        // Layout positions are not stable while the wall rotates or the menu transitions, so the
        // scroll target is only measured after both finish.
        while (m_wallController.IsRotating || m_menuController.IsTransitioning)
        {
            yield return new WaitForEndOfFrame();
        }
        
        Vector2 scrollToLocation = GetSnapTo(request.m_button.GetComponent<RectTransform>());

        float scrollTimer = 0.0f;
        Vector2 startPosition = m_contentPanel.anchoredPosition;

        m_spotlight.gameObject.SetActive(true);

        m_spotlightCenter.transform.localScale = Vector3.one * m_spotlightStartScale;

        float spotlightTimer = 0.0f;

        while (spotlightTimer < m_spotlightAnimateTimeIn)
        {
            // The spotlight is re-aimed every frame because the button moves while the content
            // scrolls underneath it.
            Vector2 endSpotlight = GetScreenSpaceCenter(request.m_button.SpotlightCenter);
            m_spotlightCenter.GetComponent<RectTransform>().localPosition = endSpotlight;

            m_spotlightCenter.localScale = Vector3.one * Mathf.Lerp(m_spotlightStartScale, m_spotlightEndScale, m_spotlightCurve.Evaluate(spotlightTimer / m_spotlightAnimateTimeIn));

            // The scroll uses the same duration as the spotlight so both finish together.
            // LerpUnclamped lets the scroll curve overshoot past the target.
            m_contentPanel.anchoredPosition = Vector2.LerpUnclamped(startPosition, scrollToLocation, m_scrollCurve.Evaluate(scrollTimer / m_spotlightAnimateTimeIn));

            scrollTimer += Time.deltaTime;

            spotlightTimer += Time.deltaTime;

            yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        // Starts the button's own tick-up animation. The loop below waits on IsTickingUp and keeps
        // the spotlight on the button until it ends.
        request.m_button.TickupProgressBar();

        while (request.m_button.IsTickingUp)
        {
            Vector2 endSpotlight = GetScreenSpaceCenter(request.m_button.SpotlightCenter);
            m_spotlightCenter.GetComponent<RectTransform>().localPosition = endSpotlight;

            yield return null;
        }

        if (request.m_isUnlock)
        { 
            spotlightTimer = 0.0f;

            // The padlock move starts from wherever the spotlight last sat, so there is no jump.
            Vector2 startSpotlight = m_spotlightCenter.GetComponent<RectTransform>().localPosition;

            Vector2 endSpotlight = GetScreenSpaceCenter(request.m_button.PadlockItem);

            while (spotlightTimer < m_spotlightPadlockTime)
            {
                m_spotlightCenter.GetComponent<RectTransform>().localPosition = Vector2.LerpUnclamped(startSpotlight, endSpotlight, m_spotlightToPadlockCurve.Evaluate(spotlightTimer / m_spotlightPadlockTime));
                // The spotlight grows from the end scale to 1.2 times the end scale while it
                // travels.
                m_spotlightCenter.localScale = Vector3.one * Mathf.Lerp(m_spotlightEndScale, m_spotlightEndScale * 1.2f, spotlightTimer / m_spotlightPadlockTime);

                spotlightTimer += Time.deltaTime;

                yield return null;
            }

            yield return new WaitForSeconds(0.2f);

            // Special animation
            request.m_button.AnimatePadlockRemoval();

            // Waits for the button to report that its padlock removal is done before the pause and
            // the fade-out.
            while (request.m_button.IsRemovingPadlock)
            {
                yield return null;
            }

            // Pause
            yield return new WaitForSeconds(1.0f);
        }

        spotlightTimer = 0.0f;

        while (spotlightTimer < m_spotlightAnimateTimeOut)
        {
            // Widening starts from 1.2 times the end scale, which is where the unlock branch
            // leaves the spotlight, and returns it to the start scale.
            m_spotlightCenter.localScale = Vector3.one * Mathf.Lerp(m_spotlightEndScale * 1.2f, m_spotlightStartScale, spotlightTimer / m_spotlightAnimateTimeOut);

            spotlightTimer += Time.deltaTime;

            yield return null;
        }

        m_spotlight.gameObject.SetActive(false);

        m_backButton.enabled = true;

        // Clearing this lets Update start the next queued request on a later frame.
        m_currentUnlock = null;
    }

    /// <summary>
    /// One queued sequence: the target button, whether it is an unlock or a level-up, and the
    /// button's sort order copied when it was queued.
    /// </summary>
    private class Request
    {
        public UICarBuyButton m_button;
        public bool m_isUnlock;
        public int m_sortOrder;
    }
}
