/*
 * Swaps the shown car model for one built from the stored car and destroys the old model.
 */
using UnityEngine;

public class UILoadDisplayCar : MonoBehaviour
{
	private Car m_car;

	public void UpdateCar(StoredCar storedCar)
	{
		if (m_car != null)
		{
			Destroy(m_car.gameObject);
		}
		m_car = storedCar.CarInstanceDefinition.CreateForUI(transform);
	}
}
