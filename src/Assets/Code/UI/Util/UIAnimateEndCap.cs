/*
 * Plays the end-cap banner intro each time it is enabled. The top and bottom bars slide between
 * preset positions along m_moveOnCurve, with the bottom bar starting m_delay later. At the same
 * time both text blocks drift sideways in opposite directions. SetKiller fills in the killer's
 * name, the placement term for m_lastValidLeaderboard, and team colours for the local car and the
 * killer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAnimateEndCap : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_topTransform;

    [SerializeField]
    private RectTransform m_bottomTransform;

    [SerializeField]
    private Vector3[] m_topPositions;

    [SerializeField]
    private Vector3[] m_bottomPositions;

    [SerializeField]
    private AnimationCurve m_moveOnCurve;

    [SerializeField]
    private float m_delay;

    [SerializeField]
    private float m_time;

    [Header("Text")]
    [SerializeField]
    private RectTransform m_bottomText;

    [SerializeField]
    private RectTransform m_topText;

    [SerializeField]
    private Vector3 m_topTextPosition;

    [SerializeField]
    private Vector3 m_bottomTextPosition;

    [SerializeField]
    private Text m_killedPosition;

    [SerializeField]
    private Text m_killedBannerName;

    [SerializeField]
    private Image m_topImage;

    [SerializeField]
    private Image m_bottomImage;

    /// <summary>
    /// Static and not written in this class; SetKiller reads it to build the "Positions/" term.
    /// </summary>
    public static int m_lastValidLeaderboard;

    private void OnEnable()
    {
        // Each positions array needs at least two entries: index 0 is where a bar starts and index
        // 1 is where it ends.
        StartCoroutine(EndCapAnimation(m_topTransform, 0f, m_topPositions[0], m_topPositions[1]));

        StartCoroutine(EndCapAnimation(m_bottomTransform, m_delay, m_bottomPositions[0], m_bottomPositions[1]));

        StartCoroutine(TextAnimations(m_topText, m_topTextPosition, 200f));

        StartCoroutine(TextAnimations(m_bottomText, m_bottomTextPosition, -200f));
    }

    public void SetKiller(Car killer)
    {
        m_killedPosition.text = I2.Loc.ScriptLocalization.Get("Positions/" + m_lastValidLeaderboard);
        m_killedBannerName.text = killer.Nickname;
        m_topImage.color = Bootstrap.Instance.InventoryManager.m_teams[Car.LocalPlayerCar.Team].m_teamBackingColor;
        m_bottomImage.color = Bootstrap.Instance.InventoryManager.m_teams[killer.Team].m_teamBackingColor;
    }

    private IEnumerator EndCapAnimation(RectTransform rectTran, float delay, Vector3 startPos, Vector3 endPos)
    {
        // The bar is placed before the delay, so the bottom bar sits at its start position while
        // it waits.
        rectTran.anchoredPosition = startPos;

        yield return new WaitForSeconds(delay);

        float timer = 0f;
        while (timer < m_time)
        {
            rectTran.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, m_moveOnCurve.Evaluate(timer / m_time));
            timer += Time.deltaTime;
            yield return null;
        }
        // The loop ends before normalised time 1, so the end position is set explicitly.
        rectTran.anchoredPosition = endPos;
    }

    private IEnumerator TextAnimations(RectTransform rectTran, Vector3 startPos, float xOffset)
    {
        rectTran.anchoredPosition = startPos;

        Vector3 endPos = startPos;
        // The text moves linearly by xOffset over a fixed 3 seconds. A top text starting at x=50
        // ends at x=250, and a bottom text starting at x=50 ends at x=-150.
        endPos.x += xOffset;

        float time = 3f;
        float timer = 0f;
        while (timer < time)
        {
            rectTran.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, timer / time);
            timer += Time.deltaTime;
            yield return null;
        }
        rectTran.anchoredPosition = endPos;
    }
}
