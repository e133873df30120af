using UnityEngine;

public class UIMyPerks : MonoBehaviour
{
	// one per perk slot of the car, in the car's slot order
	[SerializeField]
	private Transform[] m_perkLocations;

	public Transform GetPerkLocation(PerkDefinition.Category category)
	{
		return m_perkLocations[Car.LocalPlayerCar.FindFirstFreePerkSlot(category)];
	}
}
