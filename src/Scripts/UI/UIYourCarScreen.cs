/*
 * Fills the car screen with the brand logo, a name built from localised parts, and the rarity
 * colour and name on every backing and text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIYourCarScreen : MonoBehaviour
{
	[SerializeField]
	private Image m_logo;

	[SerializeField]
	private Text m_carName;

	[SerializeField]
	private Image[] m_rarityBackings;

	[SerializeField]
	private Text[] m_rarityTexts;

	public void SetupScreen(CarInstanceDefinition car)
	{
		m_logo.sprite = car.m_carMakeAndModel.m_brandLogo;

		string preName = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + car.m_carMakeAndModel.m_localisationName + " Pre");
		string postName = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + car.m_carMakeAndModel.m_localisationName + " Post");

		string[] preChoices = preName.Split(',');
		string[] postChoices = postName.Split(',');

		// Each localised string is a comma list, and the name indices wrap by modulo. Example: pre
		// "A,B,C" and m_namePart1 7 give index 1, "B". The two parts are joined with no space.
		m_carName.text = preChoices[car.m_namePart1 % preChoices.Length] + postChoices[car.m_namePart2 % postChoices.Length];

		RarityProperties rarityProperties = car.Value.m_rarityProperties;
		foreach (Image backing in m_rarityBackings)
		{
			backing.color = rarityProperties.m_color;
		}
		foreach (Text rarityText in m_rarityTexts)
		{
			rarityText.text = I2.Loc.ScriptLocalization.Get(rarityProperties.m_name);
		}
	}
}
