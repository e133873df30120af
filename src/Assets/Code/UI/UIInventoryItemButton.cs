/*
 * Sets up one inventory button for an item and equips it on press. SetUpButton colours the front
 * image, darkens the back image to 60%, shows the item mesh, uses the locked material for unowned
 * items, and shows the new sticker only for items that are both owned and new. EquipItem unequips
 * the item's group when this button holds the unequip item; otherwise it equips the item and
 * clears the sticker. It then plays audio keyed by the group name.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIInventoryItemButton : MonoBehaviour {


	[SerializeField]
	private Text m_rarityText;
	[SerializeField]
	private Image m_frontImage;
	[SerializeField]
	private Image m_backImage;
	[SerializeField]
	private MeshFilter m_mesh;
	[SerializeField]
	private MeshRenderer m_meshRenderer;
	[SerializeField]
	private GameObject m_newSticker;
	[SerializeField]
	private Material m_lockedMaterial;
	[SerializeField]
	private GameObject m_warning;
	[SerializeField]
	private EquipItemProperties m_unequipItem;
	[MasterAudioBusGroup(new string[] { "Menu" })]
	[SerializeField]
	private MasterAudioCollection m_equipAudioLink;
	public EquipItemProperties m_item;

	[Header("Error Message")]
	[SerializeField]
	private UIBlockingMessageManager m_messageManager;

	public void SetUpButton(Color col, bool isSpecial, string specialString, Mesh mesh, EquipItemProperties item)
	{
		m_item = item;
		m_frontImage.color = col;
		m_backImage.color = new Color(col.r  * 0.6f,col.g * 0.6f,col.b*0.6f,1f);
		m_mesh.sharedMesh = mesh;

		m_rarityText.text = I2.Loc.ScriptLocalization.Get(specialString);

		// Only unowned items change material here; an owned item keeps whatever material the
		// renderer already has.
		if(!Bootstrap.Instance.InventoryManager.HasItem(item))
		{
			m_meshRenderer.sharedMaterial = m_lockedMaterial;
		}

		if(Bootstrap.Instance.InventoryManager.IsNew(item) && Bootstrap.Instance.InventoryManager.HasItem(item))
		{
			m_newSticker.SetActive(true);
		}else{
			m_newSticker.SetActive(false);
		}
		m_warning.SetActive(false);
	}

	public void EquipItem()
	{
		// The unequip entry is matched by reference against the configured m_unequipItem.
		if(m_item == m_unequipItem){
			Bootstrap.Instance.InventoryManager.UnequipItem(m_item.m_group);
		}else{
			Bootstrap.Instance.InventoryManager.EquipItem(m_item);
			m_newSticker.SetActive(false);
		}

		m_equipAudioLink.Play(m_item.m_group.ToString());
	}

}
