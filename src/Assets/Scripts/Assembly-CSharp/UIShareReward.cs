/*
 * On enable, shows the reward label only when the manager says sharing will pay out, and writes
 * the coin amount as "+N"; both happen only when the bootstrap exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShareReward : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_rewardLabel;
	[SerializeField]
	private Text m_rewardAmount;

	private void OnEnable()
	{
		if (Bootstrap.Instance != null) {
			if (Bootstrap.Instance.PlayfabManager.WillGetCoinsForSharing == true)
				m_rewardLabel.SetActive (true);
			else
				m_rewardLabel.SetActive (false);
			m_rewardAmount.text = ("+" + Bootstrap.Instance.PlayfabManager.HowManyCoinsForShare.ToString ());
		}
	}
}
