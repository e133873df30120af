using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// All different rarities of decals, hats, and trails
/// 
/// Loaded locally and contains information about the UI (new item texture, colour, etc) and game logic (scrapping value)
/// </summary>
public class RarityProperties : ScriptableObject
{
    /// <summary>
    /// Colour and special-UI flag drive how items of this rarity are shown.
    /// </summary>
    [SerializeField]
    public Color m_color;
    [SerializeField]
    public bool m_hasSpecialUI; // set to true if we have a 'reveal' animation and currency colour should be used
    [SerializeField]
    public string m_name;
    /// <summary>
    /// m_name and m_serverName are independent strings. Editing one does not update the other.
    /// </summary>
    [SerializeField]
    public string m_serverName;
    [SerializeField]
    public int m_sellXPValue;
}
