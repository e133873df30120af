using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A summary listener that should be on an object that has a range on the ground (so that it doesn't collide with cars or has a layer that
/// only collides with ground
/// </summary>
[RequireComponent(typeof(Collider))]
public class MainPlayerRange : MonoBehaviour 
{
    [SerializeField]
    private UnityEvent m_onEnter;
    
    [SerializeField]
    private UnityEvent m_onExit;
	
	/// <summary>
	/// A collider entered this trigger, 
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		// Only the local player's car fires the events. If Car.LocalPlayerCar is null, this line
		// throws.
		if(other.gameObject == Car.LocalPlayerCar.gameObject)
		{
			m_onEnter.Invoke();
		}
	}
	
	/// <summary>
	/// Uses the same check as enter, so exit fires only for the local car.
	/// </summary>
	private void OnTriggerExit(Collider other)
	{
		if(other.gameObject == Car.LocalPlayerCar.gameObject)
		{
			m_onExit.Invoke();
		}
	}
}
