/*
 * On enable, writes a localized chance string for the chosen rarity, formatted with m_amount, into
 * the Text on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRarityLocaliser : MonoBehaviour {
    private enum Rarity {
        Common,
        Special,
        Rare,
        Legendary
    }

	[SerializeField]
    private int m_amount;

    [SerializeField]
    private Rarity m_rarity;

	private void OnEnable () {
	    string newstring;
        // Each rarity maps to its own localization term; the "???" default is reached only by a
        // value outside the four named ones, such as an out-of-range serialized int.
        switch (m_rarity) {
            case Rarity.Common:
                newstring = I2.Loc.ScriptLocalization.GetFormat("Chance Common", m_amount.ToString());
                break;
            case Rarity.Special:
                newstring = I2.Loc.ScriptLocalization.GetFormat("Chance Special", m_amount.ToString());
                break;
            case Rarity.Rare:
                newstring = I2.Loc.ScriptLocalization.GetFormat("Chance Rare", m_amount.ToString());
                break;
            case Rarity.Legendary:
                newstring = I2.Loc.ScriptLocalization.GetFormat("Chance Legendary", m_amount.ToString());
                break;
            default:
                newstring = "???";
                break;
                
        }

        // GetComponent gives no Text when none is attached, so this component must sit on an
        // object that has a Text.
        gameObject.GetComponent<Text>().text = newstring;
	}
}
