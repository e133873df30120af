/*
 * Hides the tick on every decal item under this menu, inactive ones included.
 */
using UnityEngine;

public class UIPartMenu : MonoBehaviour
{
	public void SetTicksOff()
	{
		foreach (UIDecalInventoryItem item in GetComponentsInChildren<UIDecalInventoryItem>(true))
		{
			item.m_tick.SetActive(false);
		}
	}
}
