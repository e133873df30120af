/*
 * Asset holding a team's name, badge sprite and display colours for the team, its text, its
 * position, its backing and its large buttons.
 */
using UnityEngine;

public class TeamProperties : ScriptableObject
{
    [SerializeField]
    public string m_teamName;

    [SerializeField]
    public Sprite m_teamBadge;

    [SerializeField]
    public Color m_teamColor;

    [SerializeField]
    public Color m_teamTextColor;

    [SerializeField]
    public Color m_teamPositionColor;

    [SerializeField]
    public Color m_teamBackingColor;

    [SerializeField]
    public Color m_largeButtonColor;
}
