/*
 * When shown, sets the tune-up price label's item ID from the current car's rarity and displays
 * the colour and name of the next rarity tier.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITuneUpButton : MonoBehaviour
{
    [SerializeField]
    private UIGetPrice m_price;
    [SerializeField]
    private Image m_nextRarityImage;
    [SerializeField]
    private Text m_nextRarity;
    [SerializeField]
    private Text m_longText;

    [SerializeField]
    private RarityProperties[] m_rareProps;

    void OnEnable()
    {
        if (Bootstrap.Instance.InventoryManager == null)
        {
            return;
        }

        var car = Bootstrap.Instance.InventoryManager.CurrentCar;
        var thisRare = car.Value.m_rarityIndex;

        // Rarities 0, 1 and 2 map to the C, S and R upgrade item IDs; any other value leaves the
        // previously set item ID in place.
        switch (thisRare)
        {
            case 0:
                m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_C;
                break;
            case 1:
                m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_S;
                break;
            case 2:
                m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_R;
                break;
            default:
                break;
        }

        // Disabling and re-enabling the price object runs its enable handlers again, so that it
        // picks up the new item ID.
        m_price.gameObject.SetActive(false);
        m_price.gameObject.SetActive(true);

        if (m_nextRarityImage != null)
        {
            // Reads one entry past the current rarity, so m_rareProps needs an entry at
            // rarityIndex + 1. Rarity 2, for example, reads entry 3.
            m_nextRarityImage.color = m_rareProps[thisRare + 1].m_color;
        }

        if (m_nextRarity != null)
        {
            m_nextRarity.text = m_rareProps[thisRare + 1].m_name;
        }
    }
}
