/*
 * Shows the car picked in the linked UICarSequence whenever it is enabled.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIUnlockedCar : MonoBehaviour
{

	[SerializeField]
	[Header("Heading")]
	private Text m_headingText;

	
	[SerializeField]
	[Header("Tags")]
	private UICarSequence m_sequence;

	private void OnEnable()
	{
		DisplayCarStats(m_sequence.m_carToShow);
	}

	private void DisplayCarStats(CarInstanceDefinition car)
	{
	}

	/// <summary>
	/// Returns the localized text, or logs a warning and returns the key itself when the lookup
	/// comes back empty.
	/// </summary>
	private string SetString(string s)
	{
		string r = ScriptLocalization.Get(s);
		if (r == string.Empty)
		{
			Debug.LogWarning("Missing Loc: " + s);
			return s;
		}
		return r;
	}
}
