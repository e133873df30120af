/*
 * Holds per-match reward state: coin, gem and XP amounts, the killer definition, the cars killed
 * and pending reward instances, beside inspector-assigned reward definitions. Setting CoinReward
 * also writes the value to the PlayFab manager's LastScore, and Clear resets all of this state,
 * including the killer definition stored on Bootstrap.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardManager : MonoBehaviour
{
    private int m_coinReward;
    public int CoinReward
    {
        get { return m_coinReward; }
        set
        {
            m_coinReward = value;
            Bootstrap.Instance.PlayfabManager.LastScore = value;
        }
    }

    [Header("Rewards")]
    public RewardDefinition m_youKilledReward;
    public RewardDefinition m_killedByReward;
    public RewardDefinition m_pointsReward;

    public RewardDefinition m_rewardXP;

    public RewardList[] m_rewardListList;

    public int GemReward;
    public int XPReward;
    public int XPPerKill;


    private CarInstanceDefinition m_killer;
    public CarInstanceDefinition Killer
    {
        get
        {
            return m_killer;
        }
        set
        {
            m_killer = value;
        }
    }

	public List<CarInstanceDefinition> Killed = new List<CarInstanceDefinition>();


    [HideInInspector]
	public List<RewardInstance> m_rewardsToGive = new List<RewardInstance>();

    public void AddCarKilled(CarInstanceDefinition definition)
    {
        // Kills are not recorded until the tutorial is done; when Bootstrap has no instance the
        // check is skipped and the kill still counts.
        if (Bootstrap.Instance != null && !Bootstrap.Instance.PlayfabManager.DoneTutorial)
            return;

        Killed.Add(definition);

        if (Killed.Count >= 5)
        {
            Achievement.Give(Achievement.CAPABLE_CRUSHER);
        }
    }

    public void Clear()
    {
        Killer = null;
        Killed.Clear();
        m_rewardsToGive.Clear();
        Bootstrap.Instance.m_killerDefinition = null;
        // The chained assignment sets CoinReward through its setter, so LastScore is reset to zero
        // as well.
        CoinReward = GemReward = XPReward = 0;
    }
}
