/*
 * Selects a club. It shows this button's arrow, copies its colour and localised description into
 * the shared description panel, and passes the team name and index to UIJoinClub.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIClubButton : MonoBehaviour
{
    [SerializeField]
    GameObject m_arrow;

    [SerializeField]
    GameObject[] m_otherArrows;

    [SerializeField]
    Image m_myBacking;

    [SerializeField]
    Image m_descriptionBacking;

    [SerializeField]
    Text m_descriptionText;

    [SerializeField]
    string m_myDescriptionString;

    [SerializeField]
    Text m_buttonText;

    [SerializeField]
    string m_teamName;

    [SerializeField]
    UIJoinClub m_joinClub;

    [SerializeField]
    public void Clicked(int i)
    {
        // All other arrows are hidden first, so only this one stays visible.
        foreach (GameObject a in m_otherArrows)
        {
            a.SetActive(false);
        }

        m_arrow.SetActive(true);

        m_descriptionBacking.color = m_myBacking.color;
        // The serialized string is a localisation key, resolved through I2 Localization.
        m_descriptionText.text = I2.Loc.ScriptLocalization.Get(m_myDescriptionString);

        m_buttonText.text = m_teamName;

        // The team name is stored before SelectedClub runs, so that call can already read it.
        m_joinClub.m_selectedTeam = m_teamName;

        m_joinClub.SelectedClub(i);
    }
}
