using UnityEngine;
using System.Collections.Generic;

public class LeaderBonus : ScriptableObject
{
	[System.Serializable]
	public class LeaderRewardItem
	{
		public int m_coins = 0;
		public int m_gems = 0;
		public float m_weighting = 1f;
		public int m_points = 20; // How many "score" they get as a bonus
	}

	[System.Serializable]
	public class LeaderRewardPlayers
	{
		public int m_playersInRoom = 0;
		public float m_timeDifference = 5f;
	}

	public List<LeaderRewardPlayers> m_playerTiming;
	public List<LeaderRewardItem> m_rewards;

	// Generates a random reward item based on the weightings of each one
	public LeaderRewardItem Random()
	{
		// Sum weights
		float totalWeighting = 0f;
		foreach (LeaderRewardItem item in m_rewards)
		{
			totalWeighting += item.m_weighting;
		}

		// Cumulative sum
		float[] cumulativeArray = new float[m_rewards.Count];
		float sum = 0f;
		for (int i=0; i<m_rewards.Count; ++i)
		{
			cumulativeArray[i] = sum + m_rewards[i].m_weighting;
			sum = cumulativeArray[i];
		}

		// Randomly select index from array
		float random = UnityEngine.Random.Range(0f, totalWeighting);
		for (int i=0; i<m_rewards.Count; ++i)
		{
			// With <=, a roll exactly on a boundary, including totalWeighting itself, still lands
			// in a bucket.
			if (random <= cumulativeArray[i])
			{
				// Our one!
				return m_rewards[i];
			}
		}

		Debug.LogWarning("Jordan has messed something up!");
		// Reached only if no cumulative value reaches the roll.
		return m_rewards[0];
	}
}
