/*
 * Shows the reward of a purchase sequence each time it is enabled. The item is added to the
 * inventory only if it is not already owned; a duplicate shows the duplicate notice instead.
 * Rarity picks the label, colour, horn material and particle effect, and the item group picks
 * which one of four previews is visible.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIUnlockedPart : MonoBehaviour
{
	[SerializeField]
	private MeshFilter m_aerialMesh;
	[SerializeField]
	private MeshFilter m_wheelMesh;
	[SerializeField]
	private GameObject m_duplicateInfo;
	[SerializeField]
	private Image m_rarityBacking;
	[SerializeField]
	private Text m_rarityText;

	[SerializeField]
	[Header("DecalSetup")]
	private GameObject m_decalHolder;
    [SerializeField]
    private GameObject m_hornHolder;
    [SerializeField]
	private UIDecalInventoryItem m_decalItem;
    [SerializeField]
    private UIDecalInventoryItem m_hornItem;

    [SerializeField]
    private RarityProperties[] m_rarity;
	[SerializeField]
	private Material[] m_rarityMaterials;
	[SerializeField]
	[Header("Strings")]
	private Text m_headingText;
	
	[SerializeField]
	[Header("Tags")]
	private UIPurchaseSequence m_sequence;
	[SerializeField]
	private GameObject[] m_particleEffects;

	private void OnEnable()
	{
		DisplayUnlockedPart(m_sequence.m_itemToGive);
	}

	private void DisplayUnlockedPart(EquipItemProperties item)
	{
		Bootstrap.Instance.InventoryManager.HasItem(item);
		// Ownership is checked before AddItem, so a first unlock never counts as a duplicate.
		if (Bootstrap.Instance.InventoryManager.HasItem(item))
		{
			m_duplicateInfo.SetActive(true);
			m_headingText.text = ScriptLocalization.Get("Try Again");
		}
		else
		{
			m_duplicateInfo.SetActive(false);
			m_headingText.text = ScriptLocalization.Get("New Accessory");
			Bootstrap.Instance.InventoryManager.AddItem(item);
		}

		// m_rarity, m_rarityMaterials and m_particleEffects are indexed by the rarity enum's
		// integer value, so each needs an entry for every rarity, in that order.
		m_rarityText.text = ScriptLocalization.Get(m_rarity[(int)item.m_rarity].m_name);

		m_rarityBacking.color = m_rarity[(int)item.m_rarity].m_color;
		switch (item.m_group)
		{
			case InventoryManager.ItemGroup.Aerials:
				m_wheelMesh.gameObject.SetActive(false);
                m_hornHolder.SetActive(false);
                m_decalHolder.SetActive(false);
				m_aerialMesh.gameObject.SetActive(true);

				m_aerialMesh.sharedMesh = item.m_mesh;

				// Checked after AddItem, so the item just given counts toward the full set.
				if (Bootstrap.Instance.InventoryManager.HasAllItemGroup(InventoryManager.ItemGroup.Aerials))
				{
					Achievement.Give(Achievement.COOL_COLLECTOR);
				}

				break;
			case InventoryManager.ItemGroup.Wheels:
				m_wheelMesh.gameObject.SetActive(true);
				m_decalHolder.SetActive(false);
                m_hornHolder.SetActive(false);
                m_aerialMesh.gameObject.SetActive(false);

				m_wheelMesh.sharedMesh = item.m_mesh;
				break;
			case InventoryManager.ItemGroup.Decals:
				m_wheelMesh.gameObject.SetActive(false);
				m_decalHolder.SetActive(true);
                m_hornHolder.SetActive(false);
                m_aerialMesh.gameObject.SetActive(false);
				m_decalItem.SetUpButton(Color.blue, false, string.Empty, item.m_texture, item);

				break;

            case InventoryManager.ItemGroup.Horns:
                m_wheelMesh.gameObject.SetActive(false);
                m_decalHolder.SetActive(false);
                m_hornHolder.SetActive(true);
                m_aerialMesh.gameObject.SetActive(false);
                m_hornItem.SetUpButton(Color.blue, false, string.Empty, item.m_texture, item);
                // The horn holder must have a child named Front Image with an Image component.
                m_hornHolder.transform.Find("Front Image").GetComponent<Image>().material = m_rarityMaterials[(int)item.m_rarity];     
                break;
			// Other groups leave the previous visibility of all four previews unchanged.
			default:
				break;
		}

		// The effect is parented to this object but placed at the wheel preview's world position,
		// whichever preview is visible.
		var v = Instantiate(m_particleEffects[(int)item.m_rarity], transform, false);
		v.transform.position = m_wheelMesh.transform.position;
		v.SetActive(true);
	}

	private string SetString(string s)
	{
		// Returns the localized text, or logs a warning and returns the key itself when the lookup
		// comes back empty.
		string r = ScriptLocalization.Get(s);
		if (r == string.Empty)
		{
			Debug.LogWarning("Missing Loc: " + s);
			return s;
		}
		return r;
	}
}
