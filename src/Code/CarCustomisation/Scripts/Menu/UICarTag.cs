/*
 * Colours a car tag by rarity, using the rarity colour table in the inventory manager. Ordinary
 * tags get white text on a backing of the rarity colour. Tesseract tags get two pale tints of that
 * colour, picked at random on each call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarTag : MonoBehaviour
{
    [SerializeField]
    public Image m_backing;

    [SerializeField]
    public Text m_text;

    /// <summary>
    /// Last non-negative rarity given to a tesseract call. A later tesseract call with a negative
    /// rarity reuses it.
    /// </summary>
    private int m_rarity;

    public void SetUpTag(int rarity, string tag, bool isTesseract)
    {
        m_text.text = tag;

        if (!isTesseract)
        {
            m_text.color = Color.white;
            m_backing.color = Bootstrap.Instance.InventoryManager.m_carValues[rarity].m_rarityProperties.m_color;
            return;
        }

        // Fallback
        if (rarity < 0)
        {
            rarity = m_rarity;
        }
        else
        {
            m_rarity = rarity;
        }

        // Tesseract colouring
        if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
        {
            m_text.color = Color.Lerp(Bootstrap.Instance.InventoryManager.m_carValues[rarity].m_rarityProperties.m_color, Color.white, 0.6f);
            m_backing.color = Color.Lerp(Bootstrap.Instance.InventoryManager.m_carValues[rarity].m_rarityProperties.m_color, Color.white, 0.93f);
        }
        else
        {
            m_text.color = Color.Lerp(Bootstrap.Instance.InventoryManager.m_carValues[rarity].m_rarityProperties.m_color, Color.white, 0.93f);
            m_backing.color = Color.Lerp(Bootstrap.Instance.InventoryManager.m_carValues[rarity].m_rarityProperties.m_color, Color.white, 0.6f);
        }
    }
}
