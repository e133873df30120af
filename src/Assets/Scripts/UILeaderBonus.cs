/*
 * Shows a bonus panel whose timer fill the caller drives; GiveBonus fills the timer, shows the
 * given message and hides the panel after m_hideAfterGiven seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeaderBonus : MonoBehaviour
{
	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private Image m_timerFill;

	[SerializeField]
	private Text m_rewardText;

	[SerializeField]
	private GameObject m_givenMessage;

	[SerializeField]
	private float m_hideAfterGiven = 2.0f;

	public void ShowBonus(string reward, int rewardCount)
	{
		// Cancels a hide still pending from an earlier GiveBonus, which would otherwise close this
		// new panel.
		CancelInvoke("Hide");
		m_rewardText.text = string.Format("+{0} {1}", rewardCount, reward);
		m_timerFill.fillAmount = 0.0f;
		m_givenMessage.SetActive(false);
		m_panel.SetActive(true);
	}

	public void SetTimerFill(float fill)
	{
		m_timerFill.fillAmount = fill;
	}

	public void GiveBonus()
	{
		m_timerFill.fillAmount = 1.0f;
		m_givenMessage.SetActive(true);
		Invoke("Hide", m_hideAfterGiven);
	}

	private void Hide()
	{
		m_panel.SetActive(false);
	}
}
