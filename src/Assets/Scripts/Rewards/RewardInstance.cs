using UnityEngine;

/// <summary>
/// Works out the coins, gems and XP one earned reward pays, scaling the definition's amounts by
/// m_multiplier and passing some through the local car's Economy perks.
/// </summary>
public class RewardInstance
{
	public RewardDefinition m_reward;
	public int m_whatYouDid;
	public int m_playersInGame;
	public CarInstanceDefinition m_carDefinition = null;
	public int m_multiplier = 1;

	public int CoinsToGive()
	{
		// Only the points reward has its coins perk-adjusted; any other reward pays the plain
		// product, e.g. 5 coins times 2 gives 10.
		if (m_reward == Bootstrap.Instance.RewardManager.m_pointsReward)
		{
			return Car.LocalPlayerCar.GetPerkIntValue(m_reward.m_coins*m_multiplier, PerkDefinition.PerkItem.ApplyTo.Economy, "CoinsPerPoint");
		}
		return m_reward.m_coins*m_multiplier;
	}

	public int GemsToGive()
	{
		if (m_reward == Bootstrap.Instance.RewardManager.m_youKilledReward)
		{
			return Car.LocalPlayerCar.GetPerkIntValue(m_reward.m_gems*m_multiplier, PerkDefinition.PerkItem.ApplyTo.Economy, "GemsPerKill");
		}
		return m_reward.m_gems*m_multiplier;
	}

	public int XPToGive()
	{
		return Car.LocalPlayerCar.GetPerkIntValue(m_reward.m_xp*m_multiplier, PerkDefinition.PerkItem.ApplyTo.Economy, "XP");
	}
}
