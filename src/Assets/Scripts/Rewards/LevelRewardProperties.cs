using UnityEngine;

/// <summary>
/// Rewards depending on level or seasonal thing in general
/// </summary>
public class LevelRewardProperties : ScriptableObject
{
    [SerializeField]
    public string m_description;
    /// <summary>
    /// Shown while the reward is still locked, and m_description is shown once it is unlocked.
    /// </summary>
    [SerializeField]
    public string m_preUnlockedDesc; // message to admire it when you do not unlocked the item

    ////Character diplayer properties
    [SerializeField]
    public GameObject m_mesh;

    /// <summary>
    /// The level at which this reward becomes available.
    /// </summary>
    [SerializeField]
    public int m_unlocksAtLevel;
}
