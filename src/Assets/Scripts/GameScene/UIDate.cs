/*
 * On start, writes the account creation date as a short date string into this object's Text, using
 * m_format.
 */
using UnityEngine;
using I2.Loc;

public class UIDate : MonoBehaviour {

	public string m_format = "Member since {0}";

	// Use this for initialization
	void Start () 
	{
		if(Bootstrap.Instance != null)
		GetComponent<UnityEngine.UI.Text>().text = string.Format(m_format, Bootstrap.Instance.PlayfabManager.AccountCreated.ToShortDateString());
	}
}
