using UnityEngine;

public class RewardDefinition : ScriptableObject
{
    /// <summary>
    /// Since these act as indices, adding or reordering members shifts every later index.
    /// </summary>
    public enum Source
    {
        // For use in Reward (i.e. this is the index into Reward.Source)
        Score, // How much are you worth - used for "FirstKill" and "FirstDeath"
        Rank, // Me you victory in a race
        DamageDone, // i.e. You destroyed 10 objects
        Kills, // You killed X players
        DiedWithTokens, // You died with X tokens
        DroveDistance, // You drove X km
		Repairs, // You hit the Repair Wrench X times
        DestroyedObjects, // You destroyed Y objects
        KilledBy, // You were killed by person X
        TimeLasted, // The game overtime lasted X minutes
        PlayersAheadOf, // Not in the object, used for DogFight
    };

    public enum Function
    {
        Exactly,
        AtLeast,
        AtMost,
    };

    /// <summary>
    /// The numbers are shared with the server, so existing values must keep their numbers. First
    /// and Rank both equal 2, and Max comes out as 10.
    /// </summary>
    public enum ServerIndex // Can NEVER change the order of these - is a cripple reference to server - should be changed in future
    {
        First = 2,
        Rank = 2,
        Damage = 3,
        Time = 4,
        Kills = 5, // Note no "Wastes"
        Dist = 6,
		Repairs = 7,
        Objects = 8,
        Tokens = 9,
        Max
    };

    public Source m_source;
    public string m_name; // Used by PRO
    public string m_description; // Used by PRO
    /// <summary>
    /// RewardList.FindWithValue tests m_function against m_value using a measured value.
    /// </summary>
    public Function m_function;
    public int m_value;
    public int m_priority; // Higher priority to choose from

    public int m_coins;
    public int m_gems;
    public int m_xp;
};
