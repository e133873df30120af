/*
 * Shows a message in white that fades to transparent over m_fadeTime seconds and then deactivates
 * its object; SetText reactivates it and restarts the fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadingText : MonoBehaviour
{
	[SerializeField]
	private Text m_text;
	[SerializeField]
	private float m_fadeTime;

	private float fadeTimer;

	void Start ()
	{
		if (m_text == null)
		{
			Debug.LogError("Text in FadingText on component " + gameObject.name + " is not set");
			return;
		}
	}
	

	void Update () 
	{
		if (m_text == null)
			return;

		// Clamping lets the timer reach m_fadeTime exactly so the equality test ends the fade;
		// e.g. with a 2 second fade, alpha is 0.5 after 1 second.
		fadeTimer = Mathf.Min(fadeTimer + Time.deltaTime, m_fadeTime);
		m_text.color = new Color(1, 1, 1, 1 - fadeTimer / m_fadeTime);
		if(fadeTimer == m_fadeTime)
		{
			gameObject.SetActive(false);
		}
	}

	public void SetText(string s)
	{
		if (m_text == null)
		{
			Debug.LogError("Text in FadingText on component " + gameObject.name + " is not set");
			return;
		}

		gameObject.SetActive(true);
		m_text.text = s;
		fadeTimer = 0;
	}

}
