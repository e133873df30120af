/*
 * Spawns a perk's mesh under the pin holder, keeping the prefab's local transform.
 */
using UnityEngine;

public class UIPerkSmallButton : MonoBehaviour {
    [SerializeField]
    private Transform m_pinHolder;

    public void SetUpSmallButton(PerkDefinition perkdef) {
        print("added pin to holder...");
        Instantiate(perkdef.m_mesh, m_pinHolder, false);
    }
}
