/*
 * Holds an array of reward definitions and picks one either by testing a value against each
 * entry's function or uniformly at random.
 */
using UnityEngine;

public class RewardList : ScriptableObject
{
    public RewardDefinition[] m_rewards;

    public int m_serverID = -1;

    /// <summary>
    /// Returns the first match in array order, so order decides overlaps: with AtLeast 5 listed
    /// before Exactly 10, a value of 10 returns the AtLeast entry.
    /// </summary>
    public RewardDefinition FindWithValue(int val)
    {
        // Any functions?
        foreach (RewardDefinition d in m_rewards)
        {
            switch(d.m_function)
            {
            case RewardDefinition.Function.Exactly: if (val == d.m_value) return d; break;
            case RewardDefinition.Function.AtLeast: if (val >= d.m_value) return d; break;
            case RewardDefinition.Function.AtMost: if (val <= d.m_value) return d; break;
            }
        }
        return null;
    }

    public RewardDefinition Random()
    {
        if (m_rewards.Length == 0) return null;
        return m_rewards[UnityEngine.Random.Range(0, m_rewards.Length)];
    }
}
