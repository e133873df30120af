/*
 * Shows a "Not Enough Tokens" message when the local car enters with no tokens, then mutes repeats
 * for two seconds until ResetActive, invoked by name, re-arms it.
 */
using UnityEngine;

public class ShopBlockTrigger : MonoBehaviour {

	private bool m_isActive = true;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == Car.LocalPlayerCar.gameObject)
		{
			if (Car.LocalPlayerCar.Tokens == 0 && m_isActive)
			{
				Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.TOKEN, Car.LocalPlayerCar.PropCurrency.m_tokenMessageColor, "Not Enough Tokens");
				m_isActive = false;
				Invoke( "ResetActive", 2f );
			}
		}
	}


	private void ResetActive()
	{
		m_isActive = true;
	}
}
