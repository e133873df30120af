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
	private int m_xpPerLevel = 1000;

	[SerializeField]
	private float m_fillTime = 1.0f;

	[SerializeField]
	private AnimationCurve m_fillCurve;

	public void AnimateBarFill()
	{
		StopAllCoroutines();

		// the reward is read now: the results screen clears it soon after
		float start = m_bar.fillAmount;
		float end = start + (float)Bootstrap.Instance.RewardManager.XPReward / m_xpPerLevel;
		StartCoroutine(FillBar(start, end));
	}

	private IEnumerator FillBar(float start, float end)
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

	// past a full bar the fill starts again from empty, for the next level
	private void SetFill(float fill)
	{
		m_bar.fillAmount = fill - Mathf.FloorToInt(fill);
	}
}
