/*
 * Links a shop upgrade button to its upgrade and 3D button. The shop reads m_upgrade from it.
 */
using UnityEngine;

public class TempUpgradeButtonHelper : MonoBehaviour
{
    public Upgrade m_upgrade;
    public Button3D m_button;
}
