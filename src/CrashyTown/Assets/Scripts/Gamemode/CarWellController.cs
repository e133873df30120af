/*
 * Switches a canvas RectTransform between two serialized sizes, starting tall in Start. It also
 * tints groups of UI images and texts from the current inventory car's colour, read through the
 * local player car. SetColours depends on that car already existing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarWellController : MonoBehaviour
{
    [SerializeField]
    private Vector2 m_tallSize;
    [SerializeField]
    private Vector2 m_wideSize;
    [SerializeField]
    private RectTransform m_canvasRect;
    [Header("Colours"), SerializeField]
    private Image[] m_images;
    [SerializeField]
    private Text[] m_text;
    [SerializeField]
    private Image[] m_textColouredImages;


    void Start()
    {
        SetSize(true);
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// isTall selects m_tallSize, otherwise m_wideSize, and writes it straight to sizeDelta.
    /// </summary>
    public void SetSize(bool isTall)
    {
        if (isTall)
        {
            m_canvasRect.sizeDelta = m_tallSize;
        }
        else
        {
            m_canvasRect.sizeDelta = m_wideSize;
        }
    }

    public void SetColours()
    {
        // If the local car is not spawned yet, the method logs and returns with every colour
        // unchanged, so it needs calling again once the car exists.
        if (Car.LocalPlayerCar == null)
        {
            Debug.LogWarning("Player car not set up yet...");
            return;
        }

        // Both colours come from the same stored car colour: the bottom BRDF colour tints plain
        // images, and the text colour tints texts and the images meant to match text.
        var col = Car.LocalPlayerCar.GetBottomBRDFColor(Bootstrap.Instance.InventoryManager.CurrentCar.m_color);
        var txt = Car.LocalPlayerCar.GetTextColor(Bootstrap.Instance.InventoryManager.CurrentCar.m_color);

        foreach (var im in m_images)
        {
            im.color = col;
        }

        foreach (var im in m_textColouredImages)
        {
            im.color = txt;
        }

        foreach (var im in m_text)
        {
            im.color = txt;
        }
    }
}
