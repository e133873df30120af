/*
 * Perk menu panel set up in the Inspector, with a button template, a heading text, an info text
 * and a progress text, plus one heading string and one info string for each of the attack, bonus,
 * general and style categories.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPerkMenu : MonoBehaviour {
    [SerializeField]
    private UIPerkButton m_perkButton;

    [SerializeField]
    private Text m_heading;

    [SerializeField]
    private string m_attackHeading;

    [SerializeField]
    private string m_bonusHeading;

    [SerializeField]
    private string m_generalHeading;

    [SerializeField]
    private string m_styleHeading;

    /// <summary>
    /// Header only groups the fields below under an Info label in the Inspector.
    /// </summary>
    [Header("Info")]
    [SerializeField]
    private Text m_infoHeading;

    [SerializeField]
    private string m_attackInfo;

    [SerializeField]
    private string m_bonusInfo;

    [SerializeField]
    private string m_generalInfo;

    [SerializeField]
    private string m_styleInfo;

    [SerializeField]
    private Text m_progressText;

    private List<UIPerkButton> m_perkButtons = new List<UIPerkButton>();

    private void OnEnable() {
    }

    public void SetUpScreen(string category) {
    }
}
