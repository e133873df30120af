/*
 * Runs the car box screen. It sets up the price item and colours for a car category, buys or
 * claims a car from the server, and plays a scripted reveal: a crusher smashes the box, then the
 * car is assembled piece by piece before the post-purchase menu slides in. BeginSequence and
 * BeginSequenceTutorial start the UnlockSequence coroutine and a server request together; the
 * request's callback fills m_carToShow and raises m_gotServerResult, which the coroutine polls.
 * CarBuilder schedules staggered MovePart coroutines and returns how long they take, while
 * SetUpCar fills the name, condition text, perk rows and rarity signs from m_carToShow. The same
 * screen also shows an owned car, sells it with a crusher animation, and resets or replays the
 * purchase view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UICarSequence : MonoBehaviour
{
    [SerializeField, Header ("Major Menu Part HookUps")]
    private GameObject m_prePurchaseMenu;
    /// <summary>
    /// Rest position of the pre-purchase menu, captured in Awake; the slide animations and Reset
    /// bring the menu back here.
    /// </summary>
    private Vector3 m_prePurchaseMenuPos;
    [SerializeField]
    private GameObject m_chestMesh;
    [SerializeField]
    private GameObject m_carDisplayMenuPart;
    [SerializeField]
    private UIShowroomController m_showRoomController;
    [SerializeField]
    private Tesseract m_tesseract;
    [SerializeField]
    private RarityProperties[] m_rareProps;

    [Header("Perk Hooksups")]
    [SerializeField]
    private GameObject m_perk;
    [SerializeField]
    private GameObject m_emptyPerk;
    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioCollection m_perkAudioLink;

    [Header("View Car Hookups")]
    [SerializeField]
    private CarRotationUI m_carRotator;
    [SerializeField]
    private Image m_logo;
    [SerializeField]
    private Text m_carName;
    [SerializeField]
    private Car m_car;
    [SerializeField]
    private Car m_carPrefab;
    [SerializeField]
    private GameObject m_carHolder;
    [SerializeField]
    private GameObject m_postPurchaseMenu;
    /// <summary>
    /// Rest position of the post-purchase menu, captured in Awake and used as the target of its
    /// slide-in.
    /// </summary>
    private Vector3 m_postPurchaseMenuPos;
    [SerializeField]
    private Text m_carInfo;
    [SerializeField]
    private GameObject m_loadingSwirl;

    [Header("Error Handling")]
    [SerializeField]
    private UIBlockingMessageManager m_messageManager;
    [SerializeField]
    private UIMenuGenericMessagePopUp m_errorMessage;
    [SerializeField]
    private UIMenuGenericMessagePopUp m_notEnoughSpaceMessage;
    [SerializeField]
    private UIMenuGenericMessagePopUp m_tuteFailed;

    [Header("Canvas Controller HookUp")]
    [SerializeField]
    private CanvasGroup m_canvasGroup;

    [Header("Sell Menu Return")]
    [SerializeField]
    private WallController m_wallController;
    [SerializeField]
    private CanvasController m_canvas;

    [Header("AnimationSettings")]
    [SerializeField]
    private AnimationCurve m_moveMenuCurve;
    [SerializeField]
    private float m_moveMenuTime;
    /// <summary>
    /// Local position the menus slide out to; AgainAnim uses its negation as the entry point on the
    /// opposite side.
    /// </summary>
    [SerializeField]
    private Vector3 m_moveMenuOffset;
    [SerializeField]
    private float m_openItemAfterTime;
    [SerializeField]
    private float m_waitAfterGlow;
    [SerializeField]
    private float m_slideMenuAfterTime;
    [SerializeField]
    private Material m_windshieldMaterial;
    /// <summary>
    /// Windshield material taken off the car in CarBuilder and put back in SetColour, so both must
    /// run in that order on the same car.
    /// </summary>
    private Material m_originalWindshieldMaterial;
    /// <summary>
    /// True while UpdateSuspension is stepping the car's suspension each frame; SetColour clears it
    /// to end that loop.
    /// </summary>
    private bool m_isInSequence;

    [SerializeField]
    private UnityEngine.UI.Image[] m_raritySignBackings;
    [SerializeField]
    private UnityEngine.UI.Text[] m_raritySignTexts;

    [SerializeField]
    private Transform m_rarityHolder;

    [SerializeField, Header("AgainSettings")]
    private float m_againTime;

    [SerializeField, Header("SmashStuff")]
    private UICameraShakeable m_cameraShaker;
    [SerializeField]
    private ForceEffect m_componentHit;
    [SerializeField]
    private ForceEffect m_paintHit;
    [SerializeField]
    private ForceEffect m_suspensionHit;

    [SerializeField, Header("Particles")]
    private GameObject m_finalParticles;
    [SerializeField]
    private GameObject m_rarityParticles;
    [SerializeField]
    private Transform[] m_rarityParticleLocations;
    [SerializeField]
    private GameObject m_tesseractBluePFX;
    [SerializeField]
    private GameObject m_smashCarPFX;
    [SerializeField]
    private Transform m_basePositionNode;
    [SerializeField]
    private GameObject m_crusherLiftPFX;

    [Header("Button References")]
    [SerializeField]
    private GameObject m_againButton;
    [SerializeField]
	private GameObject m_sellButton;
    
    [Header("Category Colours")]
    [SerializeField]
    private Material m_buyButtonMaterial;
    [SerializeField]
    private Material m_shippingContainerMaterial;
    [SerializeField]
    private Color[] m_categoryColours;
    [SerializeField]
    private GameObject[] m_categoryChances;
    [SerializeField]
    private Text[] m_boxText;

    [SerializeField, Header("Car Crusher")]
    private GameObject m_crusher;
    /// <summary>
    /// Raised crusher position; both crush animations start from it, and Reset and ViewCar put the
    /// crusher back here.
    /// </summary>
    [SerializeField]
    private Vector3 m_crusherUpPos;
    [SerializeField]
    private Vector3 m_crusherDownPos;
    [SerializeField]
    private AnimationCurve m_crusherUpCurve;

    [SerializeField]
    private UIRewardStamp m_rewardStamp;

    [SerializeField, Header("Super Car Switches")]
    private UIGetPrice m_uiPrice;
    [SerializeField]
    private Text m_headingText;
    [SerializeField]
    private Text m_descriptionText;

    /// <summary>
    /// Item ID string used for the price lookup and the purchase call; SetUpScreen sets it from the
    /// category.
    /// </summary>
    public string m_purchaseID;

    /// <summary>
    /// Car used by the reveal, the info panel and the sell path; BeginSequence sets it to null and
    /// the server callbacks fill it.
    /// </summary>
    public CarInstanceDefinition m_carToShow;

    [SerializeField, Header("Audio Links"), MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_introAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu3D")]
    private MasterAudioLink m_crusherDownAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu3D")]
    private MasterAudioLink m_crusherHitAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu3D")]
    private MasterAudioLink m_crusherUpAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioCollection m_carPieceAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_finaleAudioLink;
    [SerializeField, MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_sellRewardAudioLink;

    /// <summary>
    /// Records whether the car being sold is the one currently driven, so AttemptSell knows which
    /// car to select after the removal.
    /// </summary>
    private bool m_sellingCurrentCar;

    /// <summary>
    /// Perk rows built by SetUpCar; UnlockSequence and ViewCar turn them on, and ClearObjects
    /// destroys them.
    /// </summary>
    private List<GameObject> m_perkObjects = new List<GameObject>();
    /// <summary>
    /// Empty-perk placeholder rows built by SetUpCar; ViewCar hides them and ClearObjects destroys
    /// them.
    /// </summary>
    private List<GameObject> m_perkBackingObjects = new List<GameObject>();

    private List<UICarTag> m_tagList = new List<UICarTag>();

    /// <summary>
    /// Reward stamps cloned by SellSequence, kept here so ClearObjects can destroy them on the next
    /// run.
    /// </summary>
    private List<UIRewardStamp> m_stamps = new List<UIRewardStamp>();

    /// <summary>
    /// ID sent with the removal request, kept for AttemptSell because that callback only receives a
    /// success flag.
    /// </summary>
    private string m_sellingCarID = string.Empty;

    public int m_carLevel;

    /// <summary>
    /// Raised by the server callbacks; UnlockSequence waits on it before it builds the car.
    /// </summary>
    private bool m_gotServerResult = false;

    private void Awake()
    {
        // The positions are cached before any animation moves the menus, and all later code treats
        // them as home positions.
        m_prePurchaseMenuPos = m_prePurchaseMenu.transform.localPosition;
        m_postPurchaseMenuPos = m_postPurchaseMenu.transform.localPosition;
    }

    public void SetUpScreen(int carLevel)
    {
        // carLevel indexes m_categoryChances and m_categoryColours directly, so it must be valid
        // in both arrays. The switch maps 0 to 4 to the five category items and sends any other
        // value to the compact item.
        m_carLevel = carLevel;
        foreach (var item in m_categoryChances)
        {
            item.SetActive(false);
        }
        // Only the chance panel for the chosen category stays visible.
        m_categoryChances[carLevel].SetActive(true);
        string categoryName;
        switch (carLevel)
        {
            case 0:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCARCompactV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCARCompactV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Compact");
                break;
            case 1:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCARSedanV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCARSedanV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Sedan");
                break;
            case 2:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCARUtilityV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCARUtilityV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Utility");
                break;
            case 3:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCAROldSchoolV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCAROldSchoolV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Old School");
                break;
            case 4:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCARSportsV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCARSportsV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Sports");
                break;
            default:
                m_uiPrice.m_itemID = UIGetPrice.ItemID.CHESTCARCompactV3;
                m_purchaseID = UIGetPrice.ItemID.CHESTCARCompactV3.ToString();
                categoryName = I2.Loc.ScriptLocalization.Get("Compact");
                break;
        }
        // SetColor writes into these Material objects, so every renderer that shares them takes
        // the category colour.
        m_buyButtonMaterial.SetColor("_ColorGradient1", m_categoryColours[carLevel]);
        m_shippingContainerMaterial.SetColor("_MainTint", m_categoryColours[carLevel]);
        // The localised format string gets the category name as its first argument, e.g. the
        // "Sedan" translation for carLevel 1.
        m_headingText.text = string.Format(I2.Loc.ScriptLocalization.Get("Buy Car Category"), categoryName);        
        foreach (var item in m_boxText)
        {
            item.text = string.Format(I2.Loc.ScriptLocalization.Get("Car Box Contents"), categoryName);
        }

        m_carRotator.SnapToRotation(-210);
    }

    private void ClearObjects()
    {
        // Destroys the stamps and perk rows left by earlier runs and empties the lists, so
        // SetUpCar and SellSequence start from empty lists.
        foreach (var item in m_stamps)
        {
            Destroy(item.gameObject);
        }
        m_stamps.Clear();
        foreach (var item in m_perkObjects)
        {
            Destroy(item);
        }
        m_perkObjects.Clear();
        foreach (var item in m_perkBackingObjects)
        {
            Destroy(item);
        }
        m_perkBackingObjects.Clear();
    }

    private void OnEnable()
    {
        // If Bootstrap does not exist yet, enabling returns without clearing or setting up
        // anything.
        if (Bootstrap.Instance == null)
            return;

        ClearObjects();

        // When m_tutorialJoinTeam holds any value other than -1, the screen is set up for category
        // 0, the compact box.
        if (Bootstrap.Instance.m_tutorialJoinTeam != -1)
            SetUpScreen(0);

        m_rarityHolder.gameObject.SetActive(false);
    }

    public void BeginSequence()
    {
        // Refuses to start when the car count has reached the slot count; for example, 5 cars in 5
        // slots only shows the not-enough-space message.
        if (Bootstrap.Instance.InventoryManager.CarCount >= Bootstrap.Instance.InventoryManager.CarSlots)
        {
            m_messageManager.CreatePrefilledMessage(m_notEnoughSpaceMessage);
            return;
        }

        string priceType;
        uint priceAmount;
        // The price type and amount come from the price lookup for m_purchaseID. If the player
        // lacks the amount, type "CN" is reported as missing coins and any other type as missing
        // gems.
        Bootstrap.Instance.PlayfabManager.GetPriceForItem(m_purchaseID, out priceType, out priceAmount);
        
        
        if (!Bootstrap.Instance.PlayfabManager.HasCurrency(priceType, (int)priceAmount))
        {
            if (priceType == "CN")
            {
                m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughCoins);
            }
            else
            {
                m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughGems);
            }

            return;
        }

        ClearObjects();
        
        // The reveal starts before the purchase request, so the menu slides away while the server
        // answers. With a positive m_moveMenuTime, the coroutine yields in its slide loop before
        // it reads m_carToShow or m_gotServerResult, so the resets on the next lines happen first.
        StartCoroutine(UnlockSequence(false));

        m_carToShow = null;
        m_gotServerResult = false;
        Bootstrap.Instance.PlayfabManager.PurchaseCarContainer(m_purchaseID, GotItemFromServer);
    }

    public void BeginSequenceTutorial()
    {
        // Follows the same flow as BeginSequence without the slot or currency checks; the tutorial
        // completion call returns the granted car.
        StartCoroutine(UnlockSequence(true));

        m_carToShow = null;
        m_gotServerResult = false;
        Bootstrap.Instance.PlayfabManager.FinishTutorial(GotItemForTutorial);
    }

    public void RetryTutorial()
    {
        // Sends the tutorial request again after a failure. The UnlockSequence started earlier is
        // still polling m_gotServerResult, so a later success resumes it.
        m_loadingSwirl.SetActive(true);
        Bootstrap.Instance.PlayfabManager.FinishTutorial(GotItemForTutorial);
    }

    public void GotItemForTutorial(string[] data, bool success)
    {
        // Only success raises m_gotServerResult, and data[0] is the ID of the granted car looked
        // up in the inventory. On failure the flag stays false and UnlockSequence keeps waiting
        // behind the failure message.
        if (success)
        {
            m_carToShow = Bootstrap.Instance.InventoryManager.Find(data[0]);
            m_gotServerResult = true;
        }
        else
        {
            m_loadingSwirl.SetActive(false);
            m_messageManager.CreatePrefilledMessage(m_tuteFailed);
        }
    }

    public void GotItemFromServer(string[] data, bool success)
    {
        if (success)
        {
            m_carToShow = Bootstrap.Instance.InventoryManager.Find(data[0]);
        }

        // The flag is raised on failure too. A failure leaves m_carToShow null, which
        // UnlockSequence reports with the error message.
        m_gotServerResult = true;
    }

    /// <summary>
    /// Plays the purchase reveal in order: slide the pre-purchase menu out, wait for the server,
    /// drop the crusher on the box, lift it, assemble the car over the time CarBuilder returns,
    /// slide the post-purchase menu in and pop the perks in one by one. Raycasts on the canvas
    /// group stay blocked until the last step.
    /// </summary>
    IEnumerator UnlockSequence(bool isTutuorial)
    {
        float timer = 0;
        m_canvasGroup.blocksRaycasts = false;
        m_introAudioLink.Play();
        while (timer < m_moveMenuTime)
        {
            // LerpUnclamped lets curve values outside 0 to 1 overshoot the path. The loop ends
            // without snapping to the offset, and the menu is deactivated a few steps later.
            m_prePurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_prePurchaseMenuPos, m_moveMenuOffset, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        m_carRotator.GoToRotation(45);
        
        m_loadingSwirl.SetActive(true);
        // Polls once per frame until a callback raises m_gotServerResult. If the car is still null
        // at that point, it shows the error message, and StopAllCoroutines ends this and every
        // other coroutine on the component.
        while (true)
        {
            if (!m_gotServerResult)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                if (m_carToShow == null)
                {
                    m_messageManager.CreatePrefilledMessage(m_errorMessage);
                    m_loadingSwirl.SetActive(false);
                    StopAllCoroutines();
                    yield break;
                }
                else
                {
                    break;
                }
            }
        }
        
        m_loadingSwirl.SetActive(false);

        m_prePurchaseMenu.SetActive(false);
        m_carRotator.sequencing = true;
        m_carHolder.SetActive(true);
        // The holder is parked 100 units up while SetUpCar rebuilds the car; CarBuilder moves it
        // back to zero after its part coroutines have hidden the pieces.
        m_carHolder.transform.localPosition = Vector3.up * 100;
        SetUpCar();

        yield return new WaitForSeconds(1f);

        
        //anim down
        m_crusherDownAudioLink.Play(m_crusher.transform);
        timer = 0;
        // The drop is a 0.1 s linear lerp. The crusher is then snapped to the down position
        // because the last frame's ratio stays below 1.
        float crushTime = 0.1f;
        while (timer < crushTime)
        {
            m_crusher.transform.localPosition = Vector3.Lerp(m_crusherUpPos, m_crusherDownPos, timer / crushTime);

            timer += Time.deltaTime;
            yield return null;
        }
        m_crusher.transform.localPosition = m_crusherDownPos;
        // The chest mesh is hidden at the moment of impact, together with the shake and the
        // tesseract effect under the car holder.
        m_chestMesh.SetActive(false);
        m_cameraShaker.ApplyForceEffect(m_paintHit);

        GameObject.Instantiate(m_tesseractBluePFX, m_basePositionNode.position, Quaternion.identity, m_carHolder.transform);

        yield return new WaitForSeconds(1f);

        GameObject.Instantiate(m_crusherLiftPFX, m_crusher.transform.position, Quaternion.identity, m_crusher.transform);
        m_crusherUpAudioLink.Play(m_crusher.transform);
        //anim up slowly
        timer = 0;
        // The lift takes 1.2 s and follows m_crusherUpCurve instead of a straight line.
        crushTime = 1.2f;
        while (timer < crushTime)
        {
            m_crusher.transform.localPosition = Vector3.Lerp(m_crusherDownPos, m_crusherUpPos, m_crusherUpCurve.Evaluate(timer / crushTime));
            timer += Time.deltaTime;
            yield return null;
        }

        m_car.transform.localRotation = Quaternion.Euler(Vector3.up * 90);
        
        // CarBuilder only schedules the part coroutines and returns their total duration. This
        // wait keeps the menu from appearing before the car is assembled.
        yield return new WaitForSeconds(CarBuilder());

        m_car.enabled = true;

        m_postPurchaseMenu.SetActive(true);
        // The post-purchase menu starts at the slide offset and eases back to its cached home
        // position.
        m_postPurchaseMenu.transform.localPosition = m_moveMenuOffset;

        if (isTutuorial)
        {
            m_againButton.SetActive(false);
        }
        
        timer = 0;
        while (timer < m_moveMenuTime)
        {
            m_postPurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_moveMenuOffset, m_postPurchaseMenuPos, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        // Each perk row appears 0.5 s after the previous one, with a shake and the i-th clip of
        // m_perkAudioLink; three perks take 1.5 s.
        for (int i = 0; i < m_perkObjects.Count; i++)
        {
            yield return new WaitForSeconds(0.5f);
            m_perkObjects[i].SetActive(true);
            m_cameraShaker.ApplyForceEffect(m_componentHit);
            m_perkAudioLink.Play(i);
        }

        m_canvasGroup.blocksRaycasts = true;
        if (!isTutuorial)
        {
            // Input comes back only here, after the last perk. A normal purchase grants the
            // achievement and the tutorial shows its completion message instead.
            Achievement.Give(Achievement.CAR_CREATOR);
        }
        else
        {
            m_messageManager.CreateGenericMessage(m_messageManager.m_tutorialComplete);
        }
    }

    public void Reset()
    {
        // Restores the pre-purchase layout: menus at their cached positions, chest shown, car
        // hidden, crusher raised, Again shown, Sell hidden and input unblocked.
        m_prePurchaseMenu.SetActive(true);
        m_chestMesh.SetActive(true);
        m_postPurchaseMenu.SetActive(false);
        m_car.gameObject.SetActive(false);
        m_carRotator.CancelFocus();
        m_prePurchaseMenu.transform.localPosition = m_prePurchaseMenuPos;
        m_postPurchaseMenu.transform.localPosition = m_postPurchaseMenuPos;
        m_againButton.SetActive(true);
		m_sellButton.SetActive(false);
        m_crusher.transform.localPosition = m_crusherUpPos;

        m_canvasGroup.blocksRaycasts = true;
    }

    public void Again()
    {
        StartCoroutine(AgainAnim());
    }

    /// <summary>
    /// Swaps back to the purchase view. A clone of the car display part, carrying the current
    /// rotation angle, slides out with the post-purchase menu. Meanwhile the real display part, now
    /// showing the chest instead of the car, slides in with the pre-purchase menu from the opposite
    /// side.
    /// </summary>
    IEnumerator AgainAnim()
    {
        float timer = 0;
        m_prePurchaseMenu.SetActive(true);
        m_prePurchaseMenu.transform.localPosition = -m_moveMenuOffset;
        m_canvasGroup.blocksRaycasts = false;

        // Passing false keeps the clone's local transform equal to the original's under the same
        // parent, so it starts exactly where the real part was.
        var mimic = GameObject.Instantiate(m_carDisplayMenuPart, m_carDisplayMenuPart.transform.parent, false);
        mimic.GetComponentInChildren<CarRotationUI>().rotationAngle = m_carRotator.rotationAngle;
        m_carDisplayMenuPart.transform.localPosition = -m_moveMenuOffset;
        m_car.gameObject.SetActive(false);
        m_rarityHolder.gameObject.SetActive(false);
        m_chestMesh.SetActive(true);

        var origCarPosition = mimic.transform.localPosition;
        while (timer < m_againTime)
        {
            var ratio = (timer / m_againTime);

            mimic.transform.localPosition = Vector3.LerpUnclamped(origCarPosition, m_moveMenuOffset, m_moveMenuCurve.Evaluate(ratio));
            m_postPurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_postPurchaseMenuPos, m_moveMenuOffset, m_moveMenuCurve.Evaluate(ratio));
            // All four lerps share one curve value, so the outgoing and incoming parts move in
            // step.
            m_carDisplayMenuPart.transform.localPosition = Vector3.LerpUnclamped(-m_moveMenuOffset, origCarPosition, m_moveMenuCurve.Evaluate(ratio));
            m_prePurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(-m_moveMenuOffset,m_prePurchaseMenuPos, m_moveMenuCurve.Evaluate(ratio));
            timer += Time.deltaTime;
            yield return null;
        }

        // The positions are snapped because the last ratio stays below 1; the clone is then
        // destroyed and Reset restores the remaining state.
        m_postPurchaseMenu.transform.localPosition = m_moveMenuOffset;
        m_carDisplayMenuPart.transform.localPosition = origCarPosition;
        m_prePurchaseMenu.transform.localPosition = m_prePurchaseMenuPos;
        Destroy(mimic);
        m_canvasGroup.blocksRaycasts = true;
        Reset();
    }

    public void ViewCar()
    {
        // the car the garage list asks to see (UICarListButton.ViewCar), else the current car
        m_carToShow = m_carToShow ?? Bootstrap.Instance.InventoryManager.CurrentCar;
        // Shows an owned car in its finished state without the reveal: Sell replaces Again, the
        // post-purchase menu is placed at the origin, every perk row is shown and every
        // placeholder hidden.
        foreach (var item in m_raritySignBackings)
        {
            item.color = m_carToShow.Value.m_rarityProperties.m_color;
        }
        foreach (var item in m_raritySignTexts)
        {
            item.text = I2.Loc.ScriptLocalization.Get(m_carToShow.Value.m_rarityProperties.m_name);
        }

        m_againButton.SetActive(false);
		m_sellButton.SetActive(true);
        m_carRotator.SnapToRotation(-140);
        m_carHolder.SetActive(true);
        SetUpCar();
        m_prePurchaseMenu.SetActive(false);
        m_chestMesh.SetActive(false);
        m_postPurchaseMenu.SetActive(true);
        m_postPurchaseMenu.transform.localPosition = Vector3.zero;
        m_canvasGroup.blocksRaycasts = true;
        m_crusher.transform.localPosition = m_crusherUpPos;

        foreach (var item in m_perkObjects)
        {
            item.SetActive(true);
        }
        foreach (var item in m_perkBackingObjects)
        {
            item.SetActive(false);
        }
    }

    public void SetUpCar()
    {
        // Replaces m_car with a fresh prefab instance under the same parent and configures it for
        // display from m_carToShow. It then rebuilds the name, condition text, perk rows and
        // rarity signs.
        var parentTransform = m_car.transform.parent;
        Destroy(m_car.gameObject);
        m_car = GameObject.Instantiate(m_carPrefab, new Vector3(0, -0.189f, 0), Quaternion.AngleAxis(135, Vector3.up), parentTransform);
        // Instantiate's position argument is in world space, so the local height of -0.189 is set
        // again relative to the parent.
        m_car.transform.localPosition = new Vector3(0, -0.189f, 0);
        m_car.SetLocalPlayer();
        m_car.InputEnabled = false;
        m_car.UpdateFromGarageInfo(m_carToShow);
        m_car.SetLocalPlayer();
        m_car.ForUI = true;
        // A kinematic body keeps physics from moving the display car.
        m_car.GetComponent<Rigidbody>().isKinematic = true;


        m_logo.sprite = m_carToShow.m_carMakeAndModel.m_brandLogo;
        string makePre = m_carToShow.m_carMakeAndModel.m_localisationName + " Pre";
        string makePost = m_carToShow.m_carMakeAndModel.m_localisationName + " Post";
        makePre = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + makePre);
        makePost = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + makePost);

        string[] part1 = makePre.Split(',');
        string[] part2 = makePost.Split(',');

        // Each localised list is split on commas and indexed modulo its length. With "A,B,C" as
        // the first list and m_namePart1 = 7, 7 % 3 = 1 picks "B", and the two parts are joined
        // without a separator.
        m_carName.text = part1[m_carToShow.m_namePart1 % part1.Length] + part2[m_carToShow.m_namePart2 % part2.Length];

        foreach (var item in m_tagList)
        {
            Destroy(item.gameObject);
        }
        m_tagList.Clear();
        m_carInfo.text = string.Empty;
        string owners;
        // Owner count maps to a condition label: 0 is Brand New and 5 is Well Worn, and any value
        // outside 0 to 5 also falls back to Well Worn.
        switch (m_carToShow.m_owners)
        {
            case 0:
                owners = I2.Loc.ScriptLocalization.Get("Brand New");
                break;
            case 1:
                owners = I2.Loc.ScriptLocalization.Get("Near New");
                break;
            case 2:
                owners = I2.Loc.ScriptLocalization.Get("2nd Hand");
                break;
            case 3:
                owners = I2.Loc.ScriptLocalization.Get("Minor Scratches");
                break;
            case 4:
                owners = I2.Loc.ScriptLocalization.Get("Minor Damage");
                break;
            case 5:
                owners = I2.Loc.ScriptLocalization.Get("Well Worn");
                break;
            default:
                owners = I2.Loc.ScriptLocalization.Get("Well Worn");
                break;
        }

        m_carInfo.text += owners;
        // Only the Lowered and Raised heights add text; any other suspension value adds nothing.
        if (m_carToShow.m_suspension == (int)PropCarSuspension.SuspensionHeight.Lowered)
        {
            m_carInfo.text += ", " + I2.Loc.ScriptLocalization.Get("Lowered Suspension");
        }
        if (m_carToShow.m_suspension == (int)PropCarSuspension.SuspensionHeight.Raised)
        {
            m_carInfo.text += ", " + I2.Loc.ScriptLocalization.Get("Raised Suspension");
        }
        // m_windshield indexes the inventory's windshield colour table, and that entry's name is
        // localised into the info text.
        var windshield = Bootstrap.Instance.InventoryManager.m_windshieldColors[m_carToShow.m_windshield];
        m_carInfo.text += ", " + I2.Loc.ScriptLocalization.Get(windshield.m_name);

        Bootstrap.Instance.InventoryManager.DebugDumpPoints(m_carToShow);

        // The perks are read from Car.LocalPlayerCar's definition after m_car has been set as
        // local player. rareIndex starts at the perk count and counts down.
        var rareIndex = Car.LocalPlayerCar.m_carDefinition.m_perks.Count;
        // Builds one placeholder per perk, labelled with i + 1 and the rarity name of
        // m_carValues[i + 1]. Because each one is moved to first sibling, they end up in reverse
        // order, e.g. 2, 1, 0 for three perks.
        for (int i = 0; i < Car.LocalPlayerCar.m_carDefinition.m_perks.Count; i++)
        {
            var go = GameObject.Instantiate(m_emptyPerk, m_emptyPerk.transform.parent, false);
            go.GetComponentInChildren<Text>().text = string.Format(I2.Loc.ScriptLocalization.Get("Empty Perk"), (i + 1).ToString(), Bootstrap.Instance.InventoryManager.m_carValues[i + 1].m_rarityProperties.m_name);            
            go.SetActive(true);
            go.transform.SetAsFirstSibling();
            m_perkBackingObjects.Add(go);
        }

        // Perks are built from last to first, and each is moved to first sibling, so they end up
        // in order above the placeholders. Perk i gets m_rareProps[i + 1]; with three perks the
        // hierarchy is perk0, perk1, perk2, placeholder2, placeholder1, placeholder0, and perk0 is
        // coloured by m_rareProps[1].
        for (int i = Car.LocalPlayerCar.m_carDefinition.m_perks.Count - 1; i >= 0; i--)
        {
            var perkDef = Bootstrap.Instance.InventoryManager.GetPerk(Car.LocalPlayerCar.m_carDefinition.m_perks[i]);
            var go = GameObject.Instantiate(m_perk, m_perk.transform.parent, false);
            go.GetComponentInChildren<UnityEngine.UI.Text>().text = I2.Loc.ScriptLocalization.Get("Perks/" + perkDef.m_displayDescription);
            go.transform.SetAsFirstSibling();
            go.transform.Find("FrontImage").gameObject.GetComponent<UnityEngine.UI.Image>().color = m_rareProps[rareIndex].m_color;
            // The back image uses the rarity colour halfway toward black.
            go.transform.Find("BackImage").gameObject.GetComponent<UnityEngine.UI.Image>().color = Color.Lerp(Color.black, m_rareProps[rareIndex].m_color, 0.5f);
            rareIndex--;
            m_perkObjects.Add(go);
        }

        // The rarity signs take the colour and localised name of the car's rarity.
        foreach (var item in m_raritySignBackings)
        {
            item.color = m_carToShow.Value.m_rarityProperties.m_color;
        }
        foreach (var item in m_raritySignTexts)
        {
            item.text = I2.Loc.ScriptLocalization.Get(m_carToShow.Value.m_rarityProperties.m_name);
        }
        
    }

    public void SellButtonPressed()
    {
        // With fewer than two cars the sale is refused with a message; otherwise SellCar runs.
        if (Bootstrap.Instance.InventoryManager.CarCount < 2)
        {
            m_messageManager.CreateGenericMessage("Car", "Cannot Sell Car", "You cannot sell your only car! Buy more cars in the shop.", "OK", null);
        }
        else
        {
            SellCar();
        }
    }

    public void SellCar()
    {
        // Returns without doing anything when the current car has an empty ID.
        if (Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID == string.Empty)
        {
            return;
        }

        if(Bootstrap.Instance.InventoryManager.CarCount == 1)
        {
            m_messageManager.CreateGenericMessage("Car", "Cannot Sell Car", "You cannot sell your only car! Buy more cars in the shop.", "OK", null);
            Debug.Log("Cannot sell last car!");
        }
        else
        {
            // The car sold is m_carToShow, which may differ from the current car; this comparison
            // decides what AttemptSell selects afterwards.
            m_sellingCurrentCar = m_carToShow.m_playfabID == Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID;
            m_sellingCarID = m_carToShow.m_playfabID;
            m_loadingSwirl.SetActive(true);
            Bootstrap.Instance.PlayfabManager.RemoveInventoryItem(m_carToShow.m_playfabID, AttemptSell);
            // Input stays blocked until AttemptSell runs.
            m_canvasGroup.blocksRaycasts = false;
        }
    }

    public void SelectCar()
    {
        // The selection is sent to the server first and then applied to the local inventory.
        Bootstrap.Instance.PlayfabManager.SelectCar(m_carToShow.m_playfabID);
        Bootstrap.Instance.InventoryManager.SelectCar(m_carToShow.m_playfabID);
    }

    void AttemptSell(bool success)
    {
        // On success, the current ID is read before RemoveCar. Selling another car then reselects
        // the car being driven, while selling the driven car switches to the first car. On
        // failure, the error message is shown and input is unblocked; the swirl is hidden either
        // way.
        if (success)
        {
            Debug.LogWarning("Sold car!!!");
            var currentCarID = Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID;
            Bootstrap.Instance.InventoryManager.RemoveCar(m_sellingCarID);
            if (m_sellingCurrentCar)
            {
                Bootstrap.Instance.InventoryManager.DriveFirstCar();
            }
            else
            {
                Bootstrap.Instance.InventoryManager.SelectCar(currentCarID);
            }
            StartCoroutine(SellSequence());
        }
        else
        {
            Debug.LogWarning("Failed to sell car");
            m_messageManager.CreatePrefilledMessage(m_errorMessage);
            m_canvasGroup.blocksRaycasts = true;
        }
        m_loadingSwirl.SetActive(false);
    }

    /// <summary>
    /// Crushes the sold car: a 0.1 s crusher drop, the holder hidden, smash effects, then a reward
    /// stamp after 1 s. After another 2.5 s it unblocks input, leaves the showroom and returns to
    /// the wall menu.
    /// </summary>
    IEnumerator SellSequence()
    {
        m_crusherDownAudioLink.Play(m_crusher.transform);
        float timer = 0;
        float crushTime = 0.1f;
        while (timer < crushTime)
        {
            m_crusher.transform.localPosition = Vector3.Lerp(m_crusherUpPos, m_crusherDownPos, timer / crushTime);

            timer += Time.deltaTime;
            yield return null;
        }
        m_crusher.transform.localPosition = m_crusherDownPos;
        m_carHolder.SetActive(false);
        m_cameraShaker.ApplyForceEffect(m_paintHit);

        var smashCarPFX = GameObject.Instantiate(m_smashCarPFX, m_basePositionNode, false);
        Texture2D gradientTexture = m_car.PropVisual.m_BRDFGradient;
        var textureWidth = gradientTexture.width;
        // The debris colour is the pixel at row 120, column m_color of the car's gradient texture,
        // because GetPixels32 is row-major. For example, width 256 and colour 3 give index 30723;
        // SetColour uses the same lookup.
        smashCarPFX.transform.FindChild("DebrisColorize").GetComponentInChildren<ParticleSystem>().startColor = gradientTexture.GetPixels32()[(textureWidth * 120) + m_car.m_carDefinition.m_color];

        yield return new WaitForSeconds(1f);

        var rs = GameObject.Instantiate(m_rewardStamp, m_rewardStamp.transform.parent, false);
        rs.gameObject.SetActive(true);
        // A clone of the stamp template shows the trash XP for the car's rarity index; adding it
        // to m_stamps lets ClearObjects destroy it later.
        rs.ShowStamp(0, Bootstrap.Instance.PlayfabManager.GetTrashXP(m_carToShow.Value.m_rarityIndex));
        m_stamps.Add(rs);
        m_sellRewardAudioLink.Play();

        yield return new WaitForSeconds(2.5f);

        m_canvasGroup.blocksRaycasts = true;
        m_showRoomController.ExitShowroom();
        m_wallController.GoToWallByMenu(m_canvas);
    }

    float CarBuilder()
    {
        // The real colour and owner count are saved, zeroed out for a rebuild with the swapped
        // windshield, then written back. The rebuild shows the car with colour -1 and owners 0,
        // and SetColour's later rebuild applies the stored values.
        var color = m_car.m_carDefinition.m_color;
        var owners = m_car.m_carDefinition.m_owners;
        m_originalWindshieldMaterial = m_car.GetMaterial("CarWindshield");
        m_car.ReplaceMaterial("CarWindshield", m_windshieldMaterial);
        m_car.m_carDefinition.m_color = -1;
        m_car.m_carDefinition.m_owners = 0;
        m_car.UpdateFromGarageInfo(m_car.m_carDefinition);
        m_car.m_carDefinition.m_color = color;
        m_car.m_carDefinition.m_owners = owners;

        // The car component stays disabled while the parts fly in; UnlockSequence and SetColour
        // enable it again.
        m_car.enabled = false;

        // Each spring starts 16 units above its place and lands at 1.0, 1.2, 1.4 and 1.6 s.
        StartCoroutine(MovePart(m_car.SuspensionSpring(0), m_car.SuspensionSpring(0).localPosition + (Vector3.up * 16f), 1, 20, "spring"));
        StartCoroutine(MovePart(m_car.SuspensionSpring(1), m_car.SuspensionSpring(1).localPosition + (Vector3.up * 16f), 1.2f, 20, "spring"));
        StartCoroutine(MovePart(m_car.SuspensionSpring(2), m_car.SuspensionSpring(2).localPosition + (Vector3.up * 16f), 1.4f, 20, "spring"));
        StartCoroutine(MovePart(m_car.SuspensionSpring(3), m_car.SuspensionSpring(3).localPosition + (Vector3.up * 16f), 1.6f, 20, "spring"));

        // The axles come in from behind and in front at 0.1 and 0.5 s, before the springs.
        StartCoroutine(MovePart(m_car.BackAxle(), m_car.BackAxle().localPosition + (Vector3.back * 16f), 0.1f, 45, "axle"));
        StartCoroutine(MovePart(m_car.FrontAxle(), m_car.FrontAxle().localPosition + (Vector3.forward * 16f), 0.5f, 45, "axle"));

        // The wheels come in from the sides at 2.2 to 2.8 s, and per-frame suspension updates
        // start at 3.2 s.
        StartCoroutine(MovePart(m_car.GetWheel(CarWheel.Index.BackLeft).Node, m_car.GetWheel(CarWheel.Index.BackLeft).Node.localPosition + (Vector3.left * 16f), 2.2f, 45, "wheel"));
        StartCoroutine(MovePart(m_car.GetWheel(CarWheel.Index.FrontRight).Node, m_car.GetWheel(CarWheel.Index.FrontRight).Node.localPosition + (Vector3.right * 16f), 2.4f, 45, "wheel"));
        StartCoroutine(MovePart(m_car.GetWheel(CarWheel.Index.FrontLeft).Node, m_car.GetWheel(CarWheel.Index.FrontLeft).Node.localPosition + (Vector3.left * 16f), 2.6f, 45, "wheel"));
        StartCoroutine(MovePart(m_car.GetWheel(CarWheel.Index.BackRight).Node, m_car.GetWheel(CarWheel.Index.BackRight).Node.localPosition + (Vector3.right * 16f), 2.8f, 45, "wheel"));
        StartCoroutine(UpdateSuspension(3.2f));

        StartCoroutine(MovePart(m_car.Body, m_car.Body.localPosition + (Vector3.up * 16f), 3.6f, 0, "body"));

        // Optional components land 0.75 s apart from 4.7 s, and only the ones present take a slot.
        // With all five present, they land at 4.7, 5.45, 6.2, 6.95 and 7.7 s.
        var gap = 0.75f;
        var startdelay = 4.7f;
        var i = 0;
        if (m_car.Component(0) != null)
        {
            StartCoroutine(MovePart(m_car.Component(0), m_car.Component(0).localPosition + (Vector3.up * 16f), startdelay + gap * i, 60, "bonnet"));
            i++;
        }
        if (m_car.Component(1) != null)
        {
            StartCoroutine(MovePart(m_car.Component(1), m_car.Component(1).localPosition + (Vector3.back * 16f), startdelay + gap * i, -45, "spoiler"));
            i++;
        }
        if (m_car.Component(2) != null)
        {
            StartCoroutine(MovePart(m_car.Component(2), m_car.Component(2).localPosition + (Vector3.down * 16f), startdelay + gap * i, -5, "sideskirts"));
            i++;
        }
        if (m_car.Component(3) != null)
        {
            StartCoroutine(MovePart(m_car.Component(3), m_car.Component(3).localPosition + (Vector3.back * 16f), startdelay + gap * i, -50, "exhaust"));
            i++;
        }
        if (m_car.Component(4) != null)
        {
            StartCoroutine(MovePart(m_car.Component(4), m_car.Component(4).localPosition + (Vector3.forward * 16f), startdelay + gap * i, 45, "headlights"));
            i++;
        }

        // Here the start position is the absolute local point Vector3.up * 5 rather than an offset
        // from the current position.
        StartCoroutine(MovePart(m_rarityHolder, Vector3.up * 5f, startdelay + gap * i, 0, "bonnet"));
        i++;
        startdelay += 0.65f;

        // After the extra 0.65 s, the colour finale comes one slot later. With all five components
        // that is 5.35 + 0.75 * 6 = 9.85 s, and with none it is 6.1 s.
        StartCoroutine(SetColour(startdelay + gap * i, 20));
        i++;

        m_carHolder.transform.localPosition = Vector3.zero;

        // Returns 1.5 s past the colour finale: 11.35 s with all five components and 7.6 s with
        // none.
        return startdelay + gap * (i + 1);
    }

    /// <summary>
    /// Flies one part into place. The current local position is the landing spot, and the part is
    /// hidden and moved to startPos at once. After the delay it turns the rotator to the given
    /// angle, shows the part, moves it in over 0.4 s, snaps it, then shakes the camera and plays
    /// the audio key.
    /// </summary>
    IEnumerator MovePart(Transform t, Vector3 startPos, float delay, float rotation, string audioKey)
    {
        t.gameObject.SetActive(false);
        Vector3 endPos = t.localPosition;
        float timer = 0;
        float moveTime = 0.4f;

        t.localPosition = startPos;
        // The 0.1 s lead before the turn is clamped at zero, so a part with delay 0.1 turns the
        // rotator immediately.
        yield return new WaitForSeconds(Mathf.Max(delay - 0.1f, 0));
        // Every part turns the rotator to its own angle, so the latest part to start decides the
        // view.
        m_carRotator.GoToRotation(rotation);
        yield return new WaitForSeconds(0.1f);
        t.gameObject.SetActive(true);

        while (timer < moveTime)
        {
            t.localPosition = Vector3.LerpUnclamped(startPos, endPos, timer / moveTime);

            timer += Time.deltaTime;
            yield return null;
        }
        m_cameraShaker.ApplyForceEffect(m_componentHit);
        t.localPosition = endPos;
        m_carPieceAudioLink.Play(audioKey, t);
        // Only parts with delay above 3.5 s, the body and everything after it, push the suspension
        // along the direction they travelled.
        if (delay > 3.5f)
        {
            Car.LocalPlayerCar.ApplyForceEffect(m_suspensionHit, endPos - startPos, 0.7f);
        }
    }

    IEnumerator UpdateSuspension(float delay)
    {
        // After the delay, this calls UpdateSuspension every frame until SetColour clears
        // m_isInSequence.
        yield return new WaitForSeconds(delay);
        m_isInSequence = true;
        while (m_isInSequence)
        {            
            m_car.UpdateSuspension();
            yield return null;
        }
    }

    IEnumerator SetColour(float delay, float rotation)
    {
        // Runs the finale after the delay: it ends the suspension loop, re-enables the car,
        // restores the saved windshield material, rebuilds from the definition whose real colour
        // CarBuilder restored, then shakes the camera and spawns particles.
        yield return new WaitForSeconds(delay);
        m_isInSequence = false;
        m_car.enabled = true;
        m_carRotator.AddRotationSpeed();
        m_car.ReplaceMaterial("BlankWindshield", m_originalWindshieldMaterial);
        m_car.UpdateFromGarageInfo(m_car.m_carDefinition);
        m_cameraShaker.ApplyForceEffect(m_paintHit);
        Car.LocalPlayerCar.ApplyForceEffect(m_suspensionHit, 1f);
        var pfx = GameObject.Instantiate(m_finalParticles, m_car.transform.position + Vector3.up * 1f, Quaternion.identity, m_car.transform.parent);
        var pfxs = pfx.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in pfxs)
        {
            Texture2D gradientTexture = m_car.PropVisual.m_BRDFGradient;
            var textureWidth = gradientTexture.width;
            // Each particle system takes the same gradient pixel as the smash debris: row 120,
            // column m_color.
            p.startColor = gradientTexture.GetPixels32()[(textureWidth * 120) + m_car.m_carDefinition.m_color];
        }
        m_finaleAudioLink.Play();
   }

    IEnumerator PlayRarityPFX(float delay)
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < 2; i++)
        {
            var pfx = GameObject.Instantiate(m_rarityParticles, m_rarityParticleLocations[i].position, Quaternion.identity, m_car.transform.parent);
            var pfxs = pfx.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in pfxs)
            {
                p.startColor = m_carToShow.Value.m_rarityProperties.m_color;
            }
        }
    }
}
