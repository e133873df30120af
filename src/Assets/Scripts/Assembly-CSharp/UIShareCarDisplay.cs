/*
 * Shows one car from the player's garage, chosen by a fixed slot number, on a share screen. On
 * enable, the placeholder is replaced by a non-interactive kinematic copy of the prefab. The entry
 * at the configured slot drives that car's look, wheel angle and rarity labels. A slot past the
 * end of the list leaves the new car unconfigured and shows grey with an empty-garage label.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIShareCarDisplay : MonoBehaviour 
{
	[SerializeField]
	private Car m_car;
	[SerializeField]
	private Car m_prefab = null;
	[SerializeField]
	private Image[] m_rarityImages = null;
	[SerializeField]
	private Text[] m_rarityText;
	[SerializeField]
	private int m_carToLoad;
	[SerializeField]
	private float m_wheelAngle;

	private List<CarInstanceDefinition> m_carList = new List<CarInstanceDefinition>();

	private void OnEnable()
	{
		if (m_car != null && Bootstrap.Instance != null) {
			Destroy (m_car.gameObject);
			m_carList = new List<CarInstanceDefinition> (Bootstrap.Instance.InventoryManager.CarList);
			// Sorting by garage index makes the slot number follow garage order rather than
			// inventory order.
			m_carList = m_carList.OrderBy (x => x.m_garageIndex).ToList ();
			print (m_carList.Count);
			var parent = m_car.transform.parent;
			m_car = Instantiate (m_prefab, parent, false);
			m_car.transform.localPosition = new Vector3 (0f, -0.189f, 0f);
			m_car.InputEnabled = false;
			if (m_carToLoad < m_carList.Count) {
				m_car.m_steerOverride = m_wheelAngle;
				m_car.UpdateFromGarageInfo (m_carList[m_carToLoad]);
				foreach (var ri in m_rarityImages)
					ri.color = m_carList[m_carToLoad].Value.m_rarityProperties.m_color;
				foreach (var rc in m_rarityText)
					rc.text = ScriptLocalization.Get (m_carList[m_carToLoad].Value.m_rarityProperties.m_name);
			} else {
				foreach (var ri in m_rarityImages)
					ri.color = Color.gray;
				foreach (var rc in m_rarityText)
					rc.text = ScriptLocalization.Get ("Garage Share Empty");
			}
			m_car.ForUI = true;
			m_car.GetComponent<Rigidbody> ().isKinematic = true;
		}
	}
}
