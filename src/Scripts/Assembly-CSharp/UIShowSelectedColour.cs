/*
 * Moves a highlight onto the colour button that matches the current car's colour. OnEnable gathers
 * the buttons that are direct children of the listed parents and schedules the highlight update
 * 0.2 seconds later. With no match the highlight stays where it was; with several matches the last
 * one wins.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIShowSelectedColour : MonoBehaviour 
{
	[SerializeField]
	private Transform m_highlight;
	[SerializeField]
	private Transform[] m_parents;

	private List<UIColorSelectButton> m_colorButtons = new List<UIColorSelectButton>();

	private void OnEnable()
	{
		Invoke ("UpdateHighlight", 0.2f);
		m_colorButtons.Clear ();
		foreach(var p in m_parents)
			foreach (Transform t in p) {
				UIColorSelectButton b = t.GetComponent<UIColorSelectButton> ();
				if (b != null)
					m_colorButtons.Add (b);
			}
	}

	public void UpdateHighlight()
	{
		foreach (UIColorSelectButton b in m_colorButtons) {
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_color == b.m_colourIndex) {
				m_highlight.SetParent (b.m_colorImage.transform, false);
			}
		}
	}
}
