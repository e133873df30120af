/*
 * Holds the parts of a perk button and passes its perk definition on to the apply-perk screen when
 * the next screen is set up.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPerkButton : MonoBehaviour {
    [SerializeField]
    private Text m_heading;

    [SerializeField]
    private Text m_description;

    [SerializeField]
    private Transform m_meshHolder;

    [SerializeField]
    private Image m_backingImage;

    [SerializeField]
    private GameObject m_shadowImage;

    [SerializeField]
    private UIApplyPerk m_applyPerk;

    [SerializeField]
    private Material m_scrolleablePinsMaterial;

    [SerializeField]
    private Button3D m_button;

    public PerkDefinition m_perkDef;

    public void SetUpButton(PerkDefinition perkDef) {
    }

    /// <summary>
    /// Passes m_perkDef as it stands, so whatever last assigned that public field decides which
    /// perk the apply screen shows.
    /// </summary>
    public void SetUpNextScreen() {
        m_applyPerk.SetUpScreen(m_perkDef);
    }
}
