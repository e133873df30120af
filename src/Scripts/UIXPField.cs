using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIXPField : MonoBehaviour
{
    [SerializeField]
    private Image m_bar;

    [SerializeField]
    private Text m_levelText;

    [SerializeField]
    private float m_fillTime = 1.0f;

    [SerializeField]
    private AnimationCurve m_fillCurve;

    public void AnimateBarFill()
    {
        StopAllCoroutines();

        // the balance and the reward are read now: PlayFab's answer to the reward and the results screen's clearing come after
        int start = Bootstrap.Instance.PlayfabManager.GetCurrency("XP");
        StartCoroutine(FillBar(start, start + Bootstrap.Instance.RewardManager.XPReward));
    }

    private IEnumerator FillBar(int start, int end)
    {
        float timer = 0.0f;
        while (timer < m_fillTime)
        {
            SetFill(Mathf.LerpUnclamped(start, end, m_fillCurve.Evaluate(timer / m_fillTime)));
            timer += Time.deltaTime;
            yield return null;
        }
        SetFill(end);

        m_levelText.text = (Bootstrap.Instance.PlayfabManager.XPLevel + 1).ToString();
    }

    // the XP past the level's threshold, out of the XP from it to the next level's; past the last threshold the bar is full
    private void SetFill(float xp)
    {
        int[] levels = Bootstrap.Instance.PlayfabManager.XPLevels;
        int level = Bootstrap.Instance.PlayfabManager.LevelAt(xp);
        if (level == levels.Length)
        {
            m_bar.fillAmount = 1.0f;
            return;
        }
        float floor = level == 0 ? 0 : levels[level - 1];
        m_bar.fillAmount = (xp - floor) / (levels[level] - floor);
    }
}
