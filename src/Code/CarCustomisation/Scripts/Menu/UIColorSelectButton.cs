/*
 * Builds a paint swatch from one column of the car's BRDF gradient texture, and applies that paint
 * index to the player's current car when selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorSelectButton : MonoBehaviour {

    [SerializeField]
    public Image m_colorImage;

    [SerializeField]
    private Image m_colorImageBack;

    [SerializeField]
    private PropCarVisual m_propVisual;

    [SerializeField]
    public int m_colourIndex;

    [SerializeField]
    private UIShowSelectedColour m_showSelectedColour;

    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_equipAudioLink;

    private UIImageGradient m_grad;

    private void OnEnable()
    {
        m_grad = m_colorImage.GetComponent<UIImageGradient>();

        Texture2D texture = m_propVisual.m_BRDFGradient;

        Color32[] pixels = texture.GetPixels32();

        int texWidth = texture.width;
        
        // GetPixels32 returns rows one after another in a flat array, so row r, column c is at r *
        // width + c. With a width of 256, row 120 and column 3 give index 30723.
        m_grad.topColor = texture.GetPixels32()[texWidth * 120 + m_colourIndex];
        m_grad.bottomColor = texture.GetPixels32()[texWidth * 65 + m_colourIndex];

        // Four samples from rows 120 down to 60 become colour keys at times 1 down to 0.
        GradientColorKey k0 = new GradientColorKey(pixels[texWidth * 120 + m_colourIndex], 1.0f);
        GradientColorKey k1 = new GradientColorKey(pixels[texWidth * 100 + m_colourIndex], .66f);
        GradientColorKey k2 = new GradientColorKey(pixels[texWidth * 80 + m_colourIndex], .33f);
        GradientColorKey k3 = new GradientColorKey(pixels[texWidth * 60 + m_colourIndex], 0.0f);

        // A single alpha key keeps the whole gradient fully opaque.
        GradientAlphaKey a1 = new GradientAlphaKey(1, 0);

        GradientColorKey[] colKeys = { k0, k1, k2, k3 };
        GradientAlphaKey[] alKeys = { a1 };

        m_grad.m_gradient.SetKeys(colKeys, alKeys);

        // The backing takes its colour from row 10 of the same column.
        m_colorImageBack.color = pixels[texWidth * 10 + m_colourIndex];
    }

    public void Select()
    {
        // The choice is stored on the inventory car and uploaded to Playfab before the visuals
        // refresh.
        Bootstrap.Instance.InventoryManager.CurrentCar.m_color = m_colourIndex;
        Bootstrap.Instance.InventoryManager.CurrentCar.UploadCustomToPlayfab();

        m_showSelectedColour.UpdateHighlight();

        Car.LocalPlayerCar.ApplyPaintAndDecal();

        // Material sliders follow the paint type recorded for this colour index.
        Car.LocalPlayerCar.SetMaterialSliders((int)Car.LocalPlayerCar.PropVisual.m_paintInfo[m_colourIndex].m_paintType);

        m_equipAudioLink.Play(null, false);
    }
}
