/*
 * One entry in a car list. SetUpButton fills a display car, a logo, rarity colours and a generated
 * name from a car definition. The button handlers open the showroom for this car, make it the
 * current car, or reorder it within the garage. EnableSwitch shows the up and down arrows based on
 * the car's garage index. SwitchUp and SwitchDown move this entry's sibling position only after
 * UIMyCarsMenu accepts the swap.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UICarListButton : MonoBehaviour {

    [SerializeField]
    [Header ("CarDisplayHookups")]
    private Car m_car;
    [SerializeField]
    private Car m_prefab;
    [Header("UI Hookups")]
    [SerializeField]
    private Image m_carLogo;
    [SerializeField]
    private Text m_carName;
    [SerializeField]
    [Header ("Rarity Hookups")]
    private Image m_backing;
    [SerializeField]
    private Image m_infoPanel;
    [SerializeField]
    private Image m_rarityBacking;
    [SerializeField]
    private Text m_rarityText;
    [SerializeField]
    private UIImageGradient m_imageGradient;
    [Header("Button Connections")]
    [SerializeField]
    private UIShowroomController m_menuController;
    [SerializeField]
    private UICarSequence m_carSequence;
    [SerializeField]
    private Image m_highlight;
    [Header("Switch Stuff")]
    [SerializeField]
    private GameObject m_upButton;
    [SerializeField]
    private GameObject m_downButton;
    [SerializeField]
    private UIMyCarsMenu m_myCarsMenu;
    [SerializeField]
    private UISwitchCars m_switchCars;
    [SerializeField]
    private UIYourCarScreen m_yourCarScreen;

    private string m_carNameString;
    private CarInstanceDefinition m_myCar;
    private int m_myGarageIndex;

    public void SetUpButton(CarInstanceDefinition car, bool isMyCar, int garageIndex)
    {
        // The arrows start hidden; EnableSwitch decides later which of them to show.
        DisableSwitch();
        m_myGarageIndex = garageIndex;
        m_car.InputEnabled = false;
        m_car.UpdateFromGarageInfo(car);
        m_car.ForMaskedUIList = true;
        m_car.ForUI = true;
        m_car.GetComponent<Rigidbody>().isKinematic = true;
        m_carLogo.sprite = car.m_carMakeAndModel.m_brandLogo;

        RarityProperties rarityProperties = car.Value.m_rarityProperties;
        m_rarityText.text = I2.Loc.ScriptLocalization.Get(rarityProperties.m_name);
        m_rarityBacking.color = rarityProperties.m_color;

        Color c = Car.LocalPlayerCar.GetBottomBRDFColor(car.m_color);
        Color c2 = Car.LocalPlayerCar.GetTextColor(car.m_color);

        // The button is coloured with the rarity colour and uses white for its text and logo.
        c = car.Value.m_rarityProperties.m_color;
        c2 = Color.white;

        // The gradient ends are the rarity colour darkened 30% and 15% toward black. The info
        // panel uses the rarity colour at half alpha.
        m_imageGradient.SetColors(Color.Lerp(c, Color.black, 0.3f), Color.Lerp(c, Color.black, 0.15f));
        m_carName.color = c2;
        m_backing.color = c;
        c.a = 0.5f;
        m_infoPanel.color = c;
        m_carLogo.color = c2;
        m_carName.color = c2;

        m_myCar = car;

        // Base Name
        string preName = car.m_carMakeAndModel.m_localisationName + " Pre";
        string postName = car.m_carMakeAndModel.m_localisationName + " Post";

        preName = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + preName);
        postName = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + postName);

        // Each localised Pre and Post entry is a comma-separated list, and the car's two name
        // parts each pick one item by modulo. For example, name part 4 over a three-item list
        // takes item 1.
        string[] preChoices = preName.Split(',');
        string[] postChoices = postName.Split(',');

            m_carNameString = preChoices[car.m_namePart1 % preChoices.Length] + postChoices[car.m_namePart2 % postChoices.Length];

        m_carName.text = m_carNameString;

            if (isMyCar)
            {
                m_highlight.gameObject.SetActive(true);
            }
            else
                m_highlight.gameObject.SetActive(false);
    }

    public void ViewCar()
    {
        // m_carToShow must be set before ViewCar so that the sequence shows this car.
        m_menuController.GoToShowroom(m_carSequence.gameObject);
        m_carSequence.m_carToShow = m_myCar;
        m_carSequence.ViewCar();
    }

    public void SwitchCar()
    {
        m_switchCars.SwitchCar(m_myCar);
        m_yourCarScreen.SetupScreen(m_myCar);
    }

    public void EnableSwitch()
    {
        // A garage index of -1 from SetUpButton keeps the arrows hidden.
        if (m_myGarageIndex == -1)
            return;

        // The index is read again because reordering changes it. Index 0 shows only the down
        // arrow, the last index shows only the up arrow, and any other index shows both. With a
        // single car, the index-0 case wins and only the down arrow shows.
        m_myGarageIndex = m_myCarsMenu.GetGarageIndex(m_myCar);

        if (m_myGarageIndex == 0)
        {
            m_downButton.SetActive(true);
            m_upButton.SetActive(false);
        }
        else if (m_myGarageIndex == m_myCarsMenu.m_carList.Count -1)
        {
            m_upButton.SetActive(true);
            m_downButton.SetActive(false);
        }
        else
        {
            m_upButton.SetActive(true);
            m_downButton.SetActive(true);
        }
    }

    public void DisableSwitch()
    {
        m_upButton.SetActive(false);
        m_downButton.SetActive(false);
    }

    public void SwitchUp()
    {
        if (m_myCarsMenu.SwitchUp(m_myCar))
        {
            // The entry moves only when the menu reports that the swap happened, so the on-screen
            // order follows the menu's list.
            transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);
            m_myCarsMenu.EnableEdit();
        }
    }

    public void SwitchDown()
    {
        if (m_myCarsMenu.SwitchDown(m_myCar))
        {
            transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            m_myCarsMenu.EnableEdit();
        }
    }
}
