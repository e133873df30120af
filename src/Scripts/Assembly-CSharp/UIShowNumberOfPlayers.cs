/*
 * Each frame counts live cars, adding one for the local player when their car is not live, and
 * rewrites the localised label only when the count changes.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class UIShowNumberOfPlayers : MonoBehaviour 
{
	[SerializeField]
	private Text m_text;

	/// <summary>
	/// Starts at -1 so that the first frame always writes the label.
	/// </summary>
	private int m_cachedValue = -1;

	private void Update()
	{
		var numPlayers = 0;
		var localPlayerAlive = false;
		for (int i = 0; i < Car.m_allCarsList.Count; i++) {
			var car = Car.m_allCarsList [i];
			if (car.IsLive == true) {
				numPlayers++;
				if (car == Car.LocalPlayerCar)
					localPlayerAlive = true;
			}
		}
		if (localPlayerAlive == false)
			numPlayers++;
		if (numPlayers != m_cachedValue) {
			m_cachedValue = numPlayers;
			m_text.text = string.Format (ScriptLocalization.Get ("Number Of Players"), numPlayers);
		}
	}
}
