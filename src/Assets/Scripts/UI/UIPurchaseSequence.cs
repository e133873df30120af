using UnityEngine;
using System.Collections;

public class UIPurchaseSequence : MonoBehaviour
{
	[SerializeField]
	private GameObject m_unlockedPart;

	[SerializeField]
	private float m_revealDelay = 1.0f;

	// the prize box bought: AerialsV2, DecalsV2, WheelsV2 or HornsV2
	[SerializeField]
	private UIGetPrice.ItemID m_purchaseID;

	public EquipItemProperties m_itemToGive;

	private void OnEnable()
	{
		m_unlockedPart.SetActive(false);
		Bootstrap.Instance.PlayfabManager.PurchaseItemContainer(m_purchaseID.ToString(), GotItemFromServer);
	}

	private void GotItemFromServer(string itemId, bool success)
	{
		if (success)
		{
			m_itemToGive = Bootstrap.Instance.InventoryManager.FromID(itemId);
			StartCoroutine(Reveal());
		}
	}

	private IEnumerator Reveal()
	{
		yield return new WaitForSeconds(m_revealDelay);

		// the unlocked part shows m_itemToGive as it is enabled
		m_unlockedPart.SetActive(true);
	}
}
