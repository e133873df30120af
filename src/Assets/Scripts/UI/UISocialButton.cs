/*
 * Button handlers that open the achievement screen with Show(true) or the leaderboard with
 * Show(false).
 */
using UnityEngine;

public class UISocialButton : MonoBehaviour
{
	public void ShowAchievementScreen()
	{
		Achievement.Show(true);
	}

	public void ShowLeaderboardScreen()
	{
		Achievement.Show(false);
	}
}
