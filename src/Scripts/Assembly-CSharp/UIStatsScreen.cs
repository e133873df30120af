/*
 * Fills the stats screen with the player's best and lifetime values from the manager each time it
 * is enabled. Counts use the n0 format, with group separators and no decimals. Distances are
 * divided by 200 and shown with two decimals and a miles suffix, so a stored 3,050 shows as "15.25
 * mi.".
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStatsScreen : MonoBehaviour 
{
	[SerializeField]
	private Text m_highScore;
	[SerializeField]
	private Text m_maxWrecked;
	[SerializeField]
	private Text m_maxDistance;
	[SerializeField]
	private Text m_totalScore;
	[SerializeField]
	private Text m_totalWrecked;
	[SerializeField]
	private Text m_totalDistance;
	[SerializeField]
	private Text m_tokenCollected;
	[SerializeField]
	private Text m_tokenSpent;

	private void OnEnable()
	{
		// Bootstrap.Instance must be set, since it is used here without a null check; best values
		// fill the first three fields and totals fill the rest.
		m_highScore.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetMaxStatistic (PlayfabManager.Statistics.Score)); 
		m_maxWrecked.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetMaxStatistic (PlayfabManager.Statistics.Kills));
		m_maxDistance.text = (string.Format ("{0:n2}", Bootstrap.Instance.PlayfabManager.GetMaxStatistic (PlayfabManager.Statistics.Distance) / 200f) + " mi.");
		m_totalScore.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetTotalStatistic (PlayfabManager.Statistics.Score));
		m_totalWrecked.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetTotalStatistic (PlayfabManager.Statistics.Kills));
		m_totalDistance.text = (string.Format ("{0:n2}", Bootstrap.Instance.PlayfabManager.GetTotalStatistic (PlayfabManager.Statistics.Distance) / 200f) + " mi.");
		m_tokenCollected.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetTotalStatistic (PlayfabManager.Statistics.TokensCollected));
		m_tokenSpent.text = string.Format ("{0:n0}", Bootstrap.Instance.PlayfabManager.GetTotalStatistic (PlayfabManager.Statistics.TokensSpent));
	}
}
