/*
 * Moves the local car into the shop when it enters with tokens and is not already inside, then
 * after a short delay shows the shop menu, points the camera at the shop view and hides the shoot
 * button.
 */
using UnityEngine;
using System.Collections;

public class ShopEnterTrigger : MonoBehaviour 
{
	[SerializeField]
	private ShopUIController m_menuObject;

	[SerializeField]
	private Transform m_cameraPosition;

	[SerializeField]
	private Transform m_carPlacement;

	/// <summary>
	/// Counts overlapping enters by the local car so only the first starts entry; exits decrement
	/// it but never below zero.
	/// </summary>
	private int m_enteredCount;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == Tags.Player && other.GetComponent<Car>() == Car.LocalPlayerCar && Car.LocalPlayerCar.Tokens > 0 && Car.LocalPlayerCar.InShop == false)
		{			
			m_enteredCount ++;
			if (m_enteredCount == 1)
			{
				Car.LocalPlayerCar.EnterShop(m_carPlacement.position, m_carPlacement.rotation);
				Game.Instance.Camera.CancelEffects();

				StartCoroutine( LockToShop(0.4f) ); 
			}
		}
	}

	/// <summary>
	/// The 0.4 s wait follows EnterShop; if the car is marked for death by then, the menu and
	/// camera lock are skipped.
	/// </summary>
	private IEnumerator LockToShop( float time )
	{
		yield return new WaitForSeconds(time);
		if (!Car.LocalPlayerCar.IsMarkedForDeath)
		{
			m_menuObject.ShowMenu();
			Game.Instance.Camera.SetOverrideTarget(m_cameraPosition.gameObject);
			Game.Instance.SetShootButtonVisible(false);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == Tags.Player && other.GetComponent<Car>() == Car.LocalPlayerCar)
		{
			if (m_enteredCount > 0)
			{
				m_enteredCount --;
			}
		}
	}
}
