/*
 * Counts down to the next leader reward in seconds and feeds the UI a 0-to-1 timer fill each
 * frame. The bonus is granted when the timer helper reports that the countdown has finished.
 */
using UnityEngine;

public class LeaderBonusManager : MonoBehaviour
{
    public LeaderBonus m_leaderBonus;
    public UILeaderBonus m_UIElement;

    float m_timeToNextReward;
    float m_fullTimeToNextReward;

    private void Update()
    {
        if (m_timeToNextReward > 0)
        {
            m_UIElement.SetTimerFill(1 - (m_timeToNextReward / m_fullTimeToNextReward));
        }
        if (MathExtensions.TimerTowardsZeroLazy(ref m_timeToNextReward))
        {
            m_UIElement.GiveBonus();
        }
    }

    public void RegisterReward(float fullTime, int serverTime, string reward, int rewardCount)
    {
        m_fullTimeToNextReward = fullTime;
        // Server timestamps are in milliseconds, so a target 5000 ms ahead gives 5 seconds.
        m_timeToNextReward = (serverTime - PhotonNetwork.ServerTimestamp) / 1000f;
        m_UIElement.ShowBonus(reward, rewardCount);
    }
}
