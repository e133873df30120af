/*
 * Each time it is enabled, rebuilds a list of every perk, cloning a found template or an empty
 * template depending on whether the PlayFab manager reports the perk as found. It then writes a
 * localized "found of total" heading and stores the found fraction in m_completionRatio, which the
 * overall completion display reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPerksUnlocked : MonoBehaviour {
    [SerializeField]
    private GameObject m_fullPerk;
    [SerializeField]
    private GameObject m_emptyPerk;
    [SerializeField]
    private Text m_heading;

    private List<GameObject> m_perks = new List<GameObject>();
    public float m_completionRatio;


    private void OnEnable() {
        // The templates stay hidden; only their clones, placed under the same parent, are shown.
        m_fullPerk.SetActive(false);
        m_emptyPerk.SetActive(false);

        //remove all old perks
        foreach (GameObject perk in m_perks)
            Destroy(perk);

        // Clearing after destroying drops references to destroyed clones, so enabling again never
        // duplicates entries.
        m_perks.Clear();
        int count = 0;

        // Without Bootstrap the list stays empty, and the heading and m_completionRatio keep their
        // previous values.
        if (Bootstrap.Instance == null)
            return;

        foreach (PerkDefinition perk in Bootstrap.Instance.InventoryManager.Perks) {
            if (Bootstrap.Instance.PlayfabManager.HasFoundPerk(perk.name)) {
                GameObject go = Instantiate(m_fullPerk, m_fullPerk.transform.parent, false);
                go.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Perks/" + perk.m_displayDescription);
                go.SetActive(true);
                m_perks.Add(go);
                count++;
            }
            else {
                GameObject go = Instantiate(m_emptyPerk, m_emptyPerk.transform.parent, false);
                go.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Perks/" + perk.m_displayDescription);
                go.SetActive(true);
                m_perks.Add(go);
            }
        }

        // The format term receives the found count first and the total second.
        m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Perks Unlocked Count"), count.ToString(), Bootstrap.Instance.InventoryManager.Perks.Count.ToString());

        // With 3 of 12 perks found this gives 0.25.
        m_completionRatio = ((float)count) / (float)(Bootstrap.Instance.InventoryManager.Perks.Count);
    }
}
