using UnityEngine;
using System.Collections;

public class UIPurchaseSequence : MonoBehaviour
{
	[SerializeField]
	private GameObject m_unlockedPart;

	[SerializeField]
	private float m_revealDelay = 1.0f;

	public EquipItemProperties m_itemToGive;

	private void OnEnable()
	{
		m_unlockedPart.SetActive(false);
		m_itemToGive = Bootstrap.Instance.InventoryManager.Random();
		StartCoroutine(Reveal());
	}

	private IEnumerator Reveal()
	{
		yield return new WaitForSeconds(m_revealDelay);

		// the unlocked part shows m_itemToGive as it is enabled
		m_unlockedPart.SetActive(true);
	}
}
