/*
 * Swaps the emoji window and its opening button using 0.2 second scale animations. Opening grows
 * the window along m_appear while the button shrinks along m_hide, and closing runs the reverse.
 * Final scales are snapped after each loop.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIEmojiWindow : MonoBehaviour
{
    [SerializeField]
    private Transform m_emojiWindow;
    [SerializeField]
    private Transform m_emojiButton;
    [SerializeField]
    private AnimationCurve m_appear;
    [SerializeField]
    private AnimationCurve m_hide;

    public void ShowWindow()
    {
        StartCoroutine(BubbleAnimationIn());
    }

    public void HideWindow()
    {
        StartCoroutine(BubbleAnimationOut());
    }

    private IEnumerator BubbleAnimationIn()
    {
        float timer = 0;
        float animateTime = 0.2f;
        // Activated before the loop so the window is visible while it grows.
        m_emojiWindow.gameObject.SetActive(true);
        while(timer < animateTime)
        {
            m_emojiWindow.localScale = Vector3.one * m_appear.Evaluate(timer / animateTime);
            m_emojiButton.localScale = Vector3.one * m_hide.Evaluate(timer / animateTime);
            timer += Time.deltaTime;
            yield return null;
        }
        m_emojiWindow.localScale = Vector3.one;
        m_emojiButton.localScale = Vector3.zero;
    }

    private IEnumerator BubbleAnimationOut()
    {
        float timer = 0;
        float animateTime = 0.2f;
        while (timer < animateTime)
        {
            m_emojiWindow.localScale = Vector3.one * m_hide.Evaluate(timer / animateTime);
            m_emojiButton.localScale = Vector3.one * m_appear.Evaluate(timer / animateTime);
            timer += Time.deltaTime;
            yield return null;
        }
        m_emojiWindow.localScale = Vector3.zero;
        m_emojiButton.localScale = Vector3.one;
        // Deactivated only after the shrink finishes, so the closing animation stays visible.
        m_emojiWindow.gameObject.SetActive(false);
    }


}
