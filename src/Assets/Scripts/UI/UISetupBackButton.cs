/*
 * Shows only the back button at the given index, the first one by default on enable.
 */
using UnityEngine;

public class UISetupBackButton : MonoBehaviour
{
	[SerializeField] private GameObject[] m_backButtons;

	void OnEnable()
	{
		OverrideButton(0);
	}

	public void OverrideButton(int i)
	{
		foreach (GameObject go in m_backButtons)
			go.SetActive(false);

		m_backButtons[i].SetActive(true);
	}
}
