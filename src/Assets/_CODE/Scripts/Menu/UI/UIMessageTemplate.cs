/*
 * Sets up one message bubble in either a single-line or a two-line layout, applying the icon, the
 * tint and localised text. Each text is looked up for localisation, and when the lookup returns
 * empty the raw string is shown instead. The two-line path logs a missing-localisation warning at
 * most once per string for this instance, and only for the lines that warnLoc selects. The
 * single-line path warns on every miss.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

public class UIMessageTemplate : MonoBehaviour
{
    [SerializeField]
    private GameObject m_singleLine;

    [SerializeField]
    private GameObject m_multiLine;

    [SerializeField]
    private Text m_singleLineText;

    [SerializeField]
    private Text m_multiLineTextMajor;

    [SerializeField]
    private Text m_multiLineTextMinor;

    [SerializeField]
    private UnityEngine.GameObject shine;

    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private Image m_backingImage;
    

    /// <summary>
    /// Holds the strings already warned about. It belongs to this instance, so repeats are
    /// suppressed only within one template object.
    /// </summary>
    private HashSet<string> m_warnedLocalisation = new HashSet<string>();

    
    public enum WarnLocalisation
    {
        Both,
		Top,
		Bottom,
		None
    };

    public Transform GetShine()
    {
        return shine.transform;
    }

    public void SetMessageColour(Color col)
    {
        // Clearing the material makes the Image use its default UI material, so the colour is
        // applied as a plain tint.
        m_backingImage.material = null;
        m_backingImage.color = col;

        m_icon.material = null;
        m_icon.color = col;
    }

    //set the message with two lines of v. important information
    public void SetMultiLine(Sprite spriteIcon, string topString, string bottomString, bool majorFirst, WarnLocalisation warnLoc = WarnLocalisation.Both)
    {
        gameObject.SetActive(true);
        m_multiLine.SetActive(true);
        m_singleLine.SetActive(false);

        m_icon.sprite = spriteIcon;

        string topStringLoc = ScriptLocalization.Get(topString);
        if (topStringLoc == string.Empty)
        {
            topStringLoc = topString;
            // A string is recorded only when a warning is actually logged. So a string skipped
            // under Bottom can still warn later under Top or Both.
            if (!m_warnedLocalisation.Contains(topString))
            {
                if (warnLoc == WarnLocalisation.Both || warnLoc == WarnLocalisation.Top)
                {
                    m_warnedLocalisation.Add(topString);
                    Debug.LogWarning(string.Format("Could not find localisation for message {0}, show raw string", topString));
                }
            }
        }

        string bottomStringLoc = ScriptLocalization.Get(bottomString);
        if (bottomStringLoc == string.Empty)
        {
            bottomStringLoc = bottomString;
            if (!m_warnedLocalisation.Contains(bottomString))
            {
                if (warnLoc == WarnLocalisation.Both || warnLoc == WarnLocalisation.Bottom)
                {
                    m_warnedLocalisation.Add(bottomString);
                    Debug.LogWarning(string.Format("Could not find localisation for message {0}, show raw string", bottomString));
                }
            }
        }

        //if the major string isn't first swap the siblings ordering of the texts and then apply setting
        if (!majorFirst)
        {
            // Moves the first child of the multi-line group to the end, which reverses the layout
            // order. The top string then goes to the minor text and the bottom string to the major
            // one.
            m_multiLine.transform.GetChild(0).SetAsLastSibling();

            m_multiLineTextMinor.text = topStringLoc;
            m_multiLineTextMajor.text = bottomStringLoc;
        }
        else
        {
            m_multiLineTextMajor.text = topStringLoc;
            m_multiLineTextMinor.text = bottomStringLoc;
        }
    }

    //set the message with a single line
    public void SetSingleLine(Sprite spriteIcon, string messageString)
    {
        gameObject.SetActive(true);
        m_multiLine.SetActive(false);
        m_singleLine.SetActive(true);

        m_icon.sprite = spriteIcon;

        string str = ScriptLocalization.Get(messageString);
        if (str == string.Empty)
        {
            str = messageString;
            Debug.LogWarning("Could not find localisation for message, show raw string");
        }

        m_singleLineText.text = str;
    }
}
