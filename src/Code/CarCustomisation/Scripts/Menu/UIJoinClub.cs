using UnityEngine;
using UnityEngine.UI;

public class UIJoinClub : MonoBehaviour
{
	[SerializeField]
	private TeamProperties[] m_teams;

	[SerializeField]
	private GameObject m_joinButton;

	[SerializeField]
	private Image m_joinButtonFront;

	public string m_selectedTeam;

	/// <summary>
	/// i indexes m_teams; the join button takes that team's large button colour.
	/// </summary>
	public void SelectedClub(int i)
	{
		m_joinButtonFront.color = m_teams[i].m_largeButtonColor;

		// shown again so that it pops in for the new club
		m_joinButton.SetActive(false);
		m_joinButton.SetActive(true);
	}
}
