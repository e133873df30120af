/*
 * Each time the object is enabled, it shows a random car's brand logo and a name joined from one
 * localized prefix piece and one localized suffix piece.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarNameAndLogo : MonoBehaviour
{
    [SerializeField] private CarMakeAndModel[] m_cars;
    [SerializeField] private Image m_logo;
    [SerializeField] private Text m_name;
    [SerializeField] private RarityProperties[] m_rarityProps;
    [SerializeField] private int m_maxRarity;
    [SerializeField] private int m_minRarity;

    private void OnEnable()
    {
        
        int chosenCar = Random.Range(0, m_cars.Length);
        // The integer overload excludes the upper bound, so m_maxRarity itself is never picked.
        int rarity = Random.Range(m_minRarity, m_maxRarity);

        m_logo.sprite = m_cars[chosenCar].m_brandLogo;

        string prePostNameChoiceC = m_cars[chosenCar].m_localisationName + " Pre";
        string prePostNameChoiceM = m_cars[chosenCar].m_localisationName + " Post";

        // The keys take the form "Car Name Builder/<m_localisationName> Pre" or " Post".
        prePostNameChoiceC = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + prePostNameChoiceC);
        prePostNameChoiceM = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + prePostNameChoiceM);

        string[] nameBitsC = prePostNameChoiceC.Split(char.Parse(","));
        string[] nameBitsM = prePostNameChoiceM.Split(char.Parse(","));

        string fullName = "";
        // A roll of 0–99 taken modulo the piece count picks a piece; with 3 pieces, a roll of 47
        // gives index 2.
        fullName += nameBitsC[Random.Range(0, 100)% nameBitsC.Length];
        fullName += nameBitsM[Random.Range(0, 100) % nameBitsM.Length];

        m_name.text = fullName;
    }
}
