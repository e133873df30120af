/*
 * Fills one inventory button for a decal or horn and equips the item on click. SetUpButton must
 * run first. It stores the item, gives the decal image its own material copy, and sets the rarity
 * label, new sticker and locked look. For decals it also builds the button gradient from pixels of
 * the car's BRDF gradient texture and places the decal. EquipItem then equips the item, or
 * unequips its group for the unequip entry, plays sounds, and for horns moves the tick and shows
 * the horn.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIDecalInventoryItem : MonoBehaviour
{


    [SerializeField]
    private bool m_isHorn;


    [SerializeField]
    private Text m_rarityText;

    [SerializeField]
    private Image m_frontImage;

    [SerializeField]
    private Image m_rarityLabel;

    private UIImageGradient m_grad;

    [SerializeField]
    private Image m_backImage;

    [SerializeField]
    private Image m_decalImage;

    [SerializeField]
    private GameObject m_newSticker;


    [SerializeField]
    private PropCarVisual m_propVisual;


    [SerializeField]
    public GameObject m_tick;

    [SerializeField]
    private UIPartMenu m_partMenu;

    [SerializeField]
    private GameObject m_warning;

    [SerializeField]
    private UIShowHorn m_displayHorn;

    [SerializeField]
    private EquipItemProperties m_unequipItem;

    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioLink    m_equipAudioLink;


    [Header("Error Message")]
    [SerializeField]
    private UIBlockingMessageManager m_messageManager;

    public EquipItemProperties m_item;

    private Material m_myMaterial;

    public void SetUpButton(Color col, bool isSpecial, string specialString, Texture tex, EquipItemProperties decalProps)
    {
        m_item = decalProps;

        // A per-button copy, so the mainTexture assigned below changes only this image.
        m_myMaterial = new Material(m_decalImage.material);
        m_decalImage.material = m_myMaterial;

        m_rarityText.text = ScriptLocalization.Get(specialString);

        m_rarityLabel.color = col;

        // The sticker shows only for items that are both owned and marked new.
        if (Bootstrap.Instance.InventoryManager.IsNew(decalProps) && Bootstrap.Instance.InventoryManager.HasItem(decalProps))
        {
            m_newSticker.SetActive(true);
        }
        else
        {
            m_newSticker.SetActive(false);
        }

        // If dont have this item, remove the gradient effect and make the decal darker
        if (!Bootstrap.Instance.InventoryManager.HasItem(decalProps))
        {
            // Unowned items lose the gradient and draw the decal at 60% alpha.
            m_frontImage.GetComponent<UIImageGradient>().enabled = false;
            Color locked = decalProps.m_decalColor;
            locked.a = 0.6f;
            m_decalImage.color = locked;
        }
        else
        {
            m_decalImage.color = decalProps.m_decalColor;
        }

        if (m_warning != null)
        {
            m_warning.SetActive(false);
        }

        if (!m_isHorn)
        {
            // Get the gradient
            m_grad = m_frontImage.GetComponent<UIImageGradient>();

            // From the brdf gradient texture, get the 4 colors we need to make the button gradient
            Texture2D brdf = m_propVisual.m_BRDFGradient;
            // GetPixels32 is row-major, so index width * row + column picks a pixel in the given
            // row at the column set by the current car's m_color. E.g. width 256, color 3 and row
            // 120 give index 30723. Rows 120 and 65 feed the two-color gradient; rows 120, 100, 80
            // and 60 feed the four keys.
            Color32[] cols = brdf.GetPixels32();
            int yMult = brdf.width;

            m_grad.topColor    = brdf.GetPixels32()[yMult * 120 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color];
            m_grad.bottomColor = brdf.GetPixels32()[yMult * 65 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color];

            GradientColorKey topKey    = new GradientColorKey((Color)cols[yMult * 120 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color], 1.0f);
            GradientColorKey midUpKey  = new GradientColorKey((Color)cols[yMult * 100 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color],     0.66f);
            GradientColorKey midDownKey = new GradientColorKey((Color)cols[yMult * 80 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color],     0.33f);
            GradientColorKey botKey    = new GradientColorKey((Color)cols[yMult * 60 + Bootstrap.Instance.InventoryManager.CurrentCar.m_color],    0.0f);

            GradientAlphaKey aKey      = new GradientAlphaKey(1.0f, 0.0f);

            GradientColorKey[] cKeys = new GradientColorKey[]{topKey, midUpKey, midDownKey, botKey};
            GradientAlphaKey[] aKeys = new GradientAlphaKey[] { aKey };

            // A single alpha key keeps the whole gradient fully opaque.
            m_grad.m_gradient.SetKeys(cKeys, aKeys);

            // Apply the main texture to the decal image
            m_decalImage.material.mainTexture = tex;
            m_decalImage.rectTransform.sizeDelta        = decalProps.m_sizeDelta;
            m_decalImage.rectTransform.localPosition    = decalProps.m_position;
            m_decalImage.rectTransform.localRotation    = Quaternion.Euler(0, 0, decalProps.m_zRotation);
        }
        else
        {
            m_decalImage.sprite = decalProps.m_sprite;
        }

    }

    void OnDisable()
    {
    }

    public void EquipItem()
    {
        // The unequip entry is matched by reference and clears the whole group instead of
        // equipping.
        if(m_item == m_unequipItem)
        {
            Bootstrap.Instance.InventoryManager.UnequipItem(m_item.m_group);
        }
        else
        {
            Bootstrap.Instance.InventoryManager.EquipItem(m_item);
            m_newSticker.SetActive(false);
        }

        m_equipAudioLink.Play(null, false);
        m_item.m_audio.Play(null, false);

        // All ticks in the menu are cleared before this one is shown, so only one stays visible.
        if (m_isHorn)
        {
            m_partMenu.SetTicksOff();
            m_tick.SetActive(true);

            m_displayHorn.ShowHorn(m_item.m_sprite);

        }
    }

}
