/*
 * Follows the same rebuild pattern as the perk list, but is driven by the combo manager's progress
 * dictionary, where each key is a localization term and its bool marks whether that smash event
 * has been found. It writes a "found of total" heading and stores the found fraction in
 * m_completionRatio for the overall completion display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressSmashEvents : MonoBehaviour {
    [SerializeField]
    private GameObject m_foundEvent;
    [SerializeField]
    private GameObject m_emptyEvent;
    [SerializeField]
    private Text m_heading;

    private List<GameObject> m_perks = new List<GameObject>();
    public float m_completionRatio;


    private void OnEnable() {
        // Templates stay hidden; only their clones are shown.
        m_foundEvent.SetActive(false);
        m_emptyEvent.SetActive(false);

        //remove all old perks
        foreach (GameObject perk in m_perks)
            Destroy(perk);

        m_perks.Clear();
        int count = 0;

        // With no Bootstrap the old entries are already gone, and the heading and ratio keep their
        // earlier values.
        if (Bootstrap.Instance == null)
            return;

        // Entries appear in whatever order the dictionary enumerates them.
        Dictionary<string, bool> smashes = Bootstrap.Instance.ComboManager.GetComboProgess();
        foreach (KeyValuePair<string,bool> kvp in smashes) {
            if (kvp.Value) {
                GameObject go = Instantiate(m_foundEvent, m_foundEvent.transform.parent, false);
                go.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get(kvp.Key);
                go.SetActive(true);
                m_perks.Add(go);
                count++;
            }
            else {
                GameObject go = Instantiate(m_emptyEvent, m_emptyEvent.transform.parent, false);
                go.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get(kvp.Key);
                go.SetActive(true);
                m_perks.Add(go);
            }
        }

        m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Smash Events"), count.ToString(), smashes.Count.ToString());
        // An empty dictionary gives 0 instead of a division by zero; 2 of 8 found gives 0.25.
        m_completionRatio = smashes.Count > 0 ? ((float)count) / (float)(smashes.Count) : 0f;
    }
}
