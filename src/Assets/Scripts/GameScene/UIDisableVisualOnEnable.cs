/*
 * Deactivates the linked object each time this component is enabled.
 */
using UnityEngine;

public class UIDisableVisualOnEnable : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_toDisable;

	void OnEnable()
	{
		m_toDisable.SetActive(false);
	}


}
