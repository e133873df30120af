/*
 * Slides a RectTransform button between an on-screen and an off-screen anchored position, using a
 * curve-driven coroutine. The ShootButtonSide player preference chooses which edge of the parent
 * the button anchors to. SetAnchors and the OnScreenPos/OffScreenPos getters read that preference
 * on every call, so a changed setting takes effect on the next show, hide, SetButtonPos or
 * ForceUpdate. m_isButtonShowing records the last requested state, and ForceUpdate snaps the
 * button to it without animating.
 */
using UnityEngine;
using System.Collections;

public class UIButtonSlideOnOff : MonoBehaviour {
    [SerializeField]
    private Vector3 m_onScreenPos;
    [SerializeField]
    private Vector3 m_offScreenPos;
    [SerializeField]
    private Vector3 m_onScreenPosLeft;
    [SerializeField]
    private Vector3 m_offScreenPosLeft;
    [SerializeField]
    private float[] m_buttonRotations;
    [SerializeField]
    private AnimationCurve m_buttonAnimation;
    [SerializeField]
    private float m_animateButtonTime;
    [SerializeField]
    private RectTransform m_button;

    public bool m_isButtonShowing;
    [SerializeField]
    private bool m_reverseSide = false;

    /// <summary>
    /// A stored value of 1 anchors to the right edge (x 1). Anything else, including an unset key
    /// which reads as 0, anchors to the left edge (x 0). m_reverseSide swaps the two cases.
    /// </summary>
    private void SetAnchors()
    {
        if(m_reverseSide == true)
        {
            if (PlayerPrefs.GetInt("ShootButtonSide") != 1)
            {
                GetComponent<RectTransform>().anchorMin = new Vector2(1, 0.5f);
                GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
            }
            else
            {
                GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
                GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("ShootButtonSide") == 1)
            {
                GetComponent<RectTransform>().anchorMin = new Vector2(1, 0.5f);
                GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
            }
            else
            {
                GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
                GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
            }
        }
    }

    public void ForceUpdate()
    {
        SetAnchors();
        if (m_isButtonShowing)
        {
            m_button.anchoredPosition = OnScreenPos;
        }
        else
        {
            m_button.anchoredPosition = OffScreenPos;
        }
    }

    public Vector3 OnScreenPos
    {
        get
        {
	        // Pairs with SetAnchors: the right-edge anchor uses m_onScreenPos and the left-edge
	        // anchor uses m_onScreenPosLeft. OffScreenPos follows the same pairing.
	        if (m_reverseSide) {
		        if (PlayerPrefs.GetInt ("ShootButtonSide") != 1) {
			        return m_onScreenPos;
		        } else {
			        return m_onScreenPosLeft;
		        }
	        } else {
		        if (PlayerPrefs.GetInt ("ShootButtonSide") == 1) {
			        return m_onScreenPos;
		        } else {
			        return m_onScreenPosLeft;
		        }
	        }
        }
    }

    public Vector3 OffScreenPos
    {
        get
        {
            if (m_reverseSide)
            {
                if (PlayerPrefs.GetInt("ShootButtonSide") != 1)
                {
                    return m_offScreenPos;
                }
                else
                {
                    return m_offScreenPosLeft;
                }
            }
            else
            {
                if (PlayerPrefs.GetInt("ShootButtonSide") == 1)
                {
                    return m_offScreenPos;
                }
                else
                {
                    return m_offScreenPosLeft;
                }
            }
        }
    }
    
	public IEnumerator ButtonAnimate(Vector3 startPos, Vector3 endPos) {
        SetAnchors();
		float timer = 0;
		while(timer < m_animateButtonTime) {
            // LerpUnclamped lets curve values outside 0..1 overshoot past either position. For
            // example, with a 0.5 s duration the curve is sampled at timer/0.5, so at 0.25 s it is
            // sampled at 0.5.
            m_button.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, m_buttonAnimation.Evaluate(timer / m_animateButtonTime));
			timer += Time.deltaTime;
			yield return null;
		}
        // The loop exits on the first frame at or past the duration without applying that frame,
        // so the end position is set explicitly here. A zero or negative duration skips the loop
        // and just snaps to the end.
        m_button.anchoredPosition = endPos;
	}

    public float AnimateButtonTime { get { return m_animateButtonTime; } }
    
    public void SetButtonPos()
    {
        SetAnchors();
        m_button.anchoredPosition = OffScreenPos;
    }

    public void HideButton()
    {
        StartCoroutine(ButtonAnimate(OnScreenPos, OffScreenPos));
        // The flag changes as soon as the slide starts, not when it finishes.
        m_isButtonShowing = false;
    }

    public void ShowButton()
    {
        StartCoroutine(ButtonAnimate(OffScreenPos, OnScreenPos));
        m_isButtonShowing = true;
    }
}
