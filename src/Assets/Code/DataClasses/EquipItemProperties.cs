using UnityEngine;

/// <summary>
/// Properties used for one decal, hat, or trail
/// </summary>
public class EquipItemProperties : ScriptableObject
{
    /// <summary>
    /// Rarity and group are serialized enum values, so reordering or inserting members in those
    /// enums changes what existing assets point to.
    /// </summary>
    [SerializeField]
    public InventoryManager.Rarity m_rarity;
    [SerializeField]
    public InventoryManager.ItemGroup m_group;
    [SerializeField]
    public DisplayType m_displayType;
    /// <summary>
    /// The casts pin Mesh to 0 and Texture to 1. Reordering DisplayType would swap which fields
    /// ConditionalHide ties to each type.
    /// </summary>
    [ConditionalHide("m_displayType", (int)DisplayType.Mesh)]
    [SerializeField]
    public Mesh m_mesh; // wheels, hats, and trails use this

    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public Texture m_texture;
    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public Sprite m_sprite; // the texture is converted to this, used with texture, not with mesh
    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public Vector2 m_position;
    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public Vector2 m_sizeDelta;
    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public float m_zRotation;

    /// <summary>
    /// Audio, wheel particles and the unlockable flag are not tied to the display type, so they
    /// apply to both kinds.
    /// </summary>
    [SerializeField]
    [MasterAudioBusGroup("Car")]
    public MasterAudioLink m_audio;
    [SerializeField]
    public Transform m_wheelParticles;

    [ConditionalHide("m_displayType", (int)DisplayType.Texture)]
    [SerializeField]
    public Color m_decalColor = Color.white;

    /// <summary>
    /// Public fields are serialized by Unity even without SerializeField, so this value is stored
    /// per asset.
    /// </summary>
    public bool m_unlockable = true;

    /// <summary>
    /// Stored as an int in assets, so add new types at the end only.
    /// </summary>
    public enum DisplayType
    {
        Mesh, Texture
    }
}
