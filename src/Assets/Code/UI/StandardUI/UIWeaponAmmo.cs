using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows one blip per round of the current weapon, hiding blips from the end of the row as rounds
/// are spent.
/// </summary>
public class UIWeaponAmmo : MonoBehaviour
{
    [SerializeField]
    private UIAmmoBlip m_blipTemplate;

    private List<UIAmmoBlip> m_blips = new List<UIAmmoBlip>();
    private int m_ammo;

    public void SetUpAmmo(int amount)
    {
        foreach (UIAmmoBlip blip in m_blips)
        {
            Destroy(blip.gameObject);
        }
        m_blips.Clear();

        // The template stays hidden and only serves as the pattern for the copies made under its
        // parent.
        m_blipTemplate.gameObject.SetActive(false);
        for (int i = 0; i < amount; i++)
        {
            UIAmmoBlip blip = Instantiate(m_blipTemplate, m_blipTemplate.transform.parent, false);
            blip.gameObject.SetActive(true);
            m_blips.Add(blip);
        }
        m_ammo = amount;
    }

    public void SpendAmmo()
    {
        if (m_ammo > 0)
        {
            // Decrementing first makes the remaining count the index of the last live blip; with 3
            // rounds left, blip 2 is spent.
            m_ammo--;
            m_blips[m_ammo].SpendAmmo();
        }
    }

    public void Refill(int amount)
    {
        // A different capacity rebuilds the blips; the same capacity only resets them.
        if (amount != m_blips.Count)
        {
            SetUpAmmo(amount);
            return;
        }

        foreach (UIAmmoBlip blip in m_blips)
        {
            blip.ResetAmmo();
        }
        m_ammo = amount;
    }
}
