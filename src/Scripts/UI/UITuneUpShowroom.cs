/*
 * Shows the current car in a tune-up showroom with its perk slots, and runs the paid upgrade
 * sequence. TuneUp prices the upgrade by rarity and checks currency. It then fires
 * PlayfabManager.UpgradeCar and starts TuneUpSequence at the same time. The server callback only
 * sets two flags, which the sequence polls after sliding the menu away. On success the car spins
 * up with particles and audio, the perk slots are rebuilt, and after a pause the car screen is
 * refreshed and the showroom is exited. OnEnable rebuilds the display car and resets positions for
 * another run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITuneUpShowroom : MonoBehaviour
{
    [SerializeField]
    private Car m_car;

    [SerializeField]
    private Car m_prefab;

    [SerializeField, Header("Perk Slots")]
    private GameObject m_perk;
    [SerializeField]
    private GameObject m_emptyPerk;

    [SerializeField]
    private RarityProperties[] m_rareProps;

    [SerializeField, Header("Sequence")]
    private Transform m_menu;
    [SerializeField]
    private Transform m_carHolder;
    [SerializeField]
    private AnimationCurve m_carSpinCurve;
    [SerializeField]
    private float m_spinUpTime;
    [SerializeField]
    private float m_spinUpAmount;
    [SerializeField]
    private CarRotationUI m_carRotator;
    [SerializeField]
    private GameObject m_loadingSwirl;
    [SerializeField]
    private UICameraShakeable m_cam;
    [SerializeField]
    private ForceEffect m_forceEffect;
    [SerializeField]
    private float m_moveMenuTime;
    [SerializeField]
    private AnimationCurve m_moveMenuCurve;
    [SerializeField]
    private UIYourCarScreen m_viewCarMenu;
    [SerializeField]
    private MenuController m_menuController;
    [SerializeField]
    private Vector3 m_attributesStartPos;
    [SerializeField]
    private Vector3 m_attributesEndPos;
    [SerializeField]
    private Transform m_attributes;

    [SerializeField, Header("Particles")]
    private GameObject m_finalParticles;
    [SerializeField]
    private Transform m_PFXNode;
    [SerializeField]
    private GameObject m_preGlowPFX;
    [SerializeField]
    private GameObject m_unlockPFX;
    /// <summary>
    /// Transform of the empty slot where the glow and unlock effects spawn. It is cleared in
    /// OnEnable and set by the first SetUpPerks after that, so it keeps pointing at the pre-upgrade
    /// slot through the rebuild.
    /// </summary>
    private Transform m_preGlowLocation;

    [SerializeField, Header("Error Handling")]
    private UIBlockingMessageManager m_messageManager;
    [SerializeField]
    private UIMenuGenericMessagePopUp m_errorMessage;

    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" }), Header("Audio Links")]
    private MasterAudioLink m_introAudioLink;
    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_boxExplodeAudioLink;
    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_boxGodRayAudioLink;

    /// <summary>
    /// PurchaseResult writes this flag and TuneUpSequence polls it; it is cleared before each
    /// request.
    /// </summary>
    private bool m_gotServerResult;
    private bool m_upgradeSuccess;

    /// <summary>
    /// Slot objects created by SetUpPerks, all destroyed and recreated on each call.
    /// </summary>
    List<GameObject> m_tags = new List<GameObject>();

    void OnEnable()
    {
        m_gotServerResult = false;

        m_attributes.localPosition = m_attributesStartPos;
        m_menu.localPosition = Vector3.zero;
        m_carHolder.localRotation = Quaternion.identity;
        m_carRotator.enabled = true;
        m_preGlowLocation = null;

        if (m_car != null && Bootstrap.Instance != null)
        {
            // Destroy is deferred to the end of the frame, so the old car's parent can still be
            // read on the next line when the replacement is created.
            Destroy(m_car.gameObject);

            var parent = m_car.transform.parent;
            m_car = Instantiate(m_prefab, parent, false);
            m_car.transform.localPosition = new Vector3(0, -0.189f, 0);
            m_car.InputEnabled = false;
            // The fresh instance is set up as a non-driving, kinematic local-player UI car built
            // from the current garage entry.
            m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
            m_car.SetLocalPlayer();
            m_car.ForUI = true;
            m_car.GetComponent<Rigidbody>().isKinematic = true;
            SetUpPerks();
        }
    }

    void SetUpPerks()
    {
        foreach (var t in m_tags)
        {
            Destroy(t);
        }

        m_tags.Clear();

        // The rarity colour index starts at the perk count and goes down once per filled slot.
        // With 2 perks, the perks at indices 1 and 0 get colours 2 and 1.
        var rarityIndex = Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count;

        // Makes one empty slot for each number from 3 down to one past the perk count. With 1
        // perk, slots 3 and 2 are made, each labelled with its number and the rarity name from
        // m_carValues at that index.
        for (int i = 3; i > Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count; i--)
        {
            var empty = Instantiate(m_emptyPerk, m_emptyPerk.transform.parent, false);
            empty.GetComponentInChildren<Text>().text = (string.Format(I2.Loc.ScriptLocalization.Get("Empty Perk"), i.ToString(), Bootstrap.Instance.InventoryManager.m_carValues[i].m_rarityProperties.m_name));
            empty.SetActive(true);
            empty.transform.SetAsFirstSibling();
            m_tags.Add(empty);
        }

        if (m_preGlowLocation == null)
        {
            // The last empty slot added is the one directly after the filled perks, so the effects
            // appear at the next slot an upgrade fills.
            m_preGlowLocation = m_tags[m_tags.Count - 1].transform;
        }

        // Perks are added in reverse and each is moved to first sibling, as the empties were. The
        // final order is perk 0, later perks, then empty slots in ascending number.
        for (int i = Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count - 1; i >= 0; i--)
        {
            var perk = Bootstrap.Instance.InventoryManager.GetPerk(Bootstrap.Instance.InventoryManager.CurrentCar.m_perks[i]);
            var t = Instantiate(m_perk, m_perk.transform.parent, false);
            t.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Perks/" + perk.m_displayDescription);
            t.SetActive(true);
            t.transform.SetAsFirstSibling();
            t.transform.Find("FrontImage").gameObject.GetComponent<Image>().color = m_rareProps[rarityIndex].m_color;
            // The back image uses the same rarity colour blended halfway toward black.
            t.transform.Find("BackImage").gameObject.GetComponent<Image>().color = Color.Lerp(Color.black, m_rareProps[rarityIndex].m_color, 0.5f);
            rarityIndex--;
            m_tags.Add(t);
        }
    }

    public void TuneUp()
    {
        string vc;
        uint p;

        var currentCar = Bootstrap.Instance.InventoryManager.CurrentCar;
        var currentRare = currentCar.Value.m_rarityIndex;

        // Rarities 0, 1 and 2 use the C, S and R upgrade prices; any higher rarity falls back to
        // the R price.
        switch (currentRare)
        {
            case 0:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_C.ToString(), out vc, out p);
                break;
            case 1:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_S.ToString(), out vc, out p);
                break;
            case 2:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_R.ToString(), out vc, out p);
                break;
            default:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_R.ToString(), out vc, out p);
                break;
        }

        // When the player lacks the currency, a prefilled message is shown and neither the request
        // nor the animation starts.
        if (!Bootstrap.Instance.PlayfabManager.HasCurrency(vc, (int)p))
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughCoins);
            return;
        }

        // The flag is cleared before the request is sent, so a fast callback cannot be overwritten
        // afterwards.
        m_gotServerResult = false;
        Bootstrap.Instance.PlayfabManager.UpgradeCar(currentCar.m_playfabID, PurchaseResult);
        // The animation runs while the request is in flight and only waits on the result after the
        // menu slide.
        StartCoroutine(TuneUpSequence());
    }

    void PurchaseResult(bool success, string a, string b, string c)
    {
        // Only the success flag is kept; the three strings are ignored.
        m_gotServerResult = true;
        m_upgradeSuccess = success;
    }

    IEnumerator TuneUpSequence()
    {
        m_introAudioLink.Play();
        float timer = 0;
        while (timer < m_moveMenuTime)
        {
            // Slides the menu 1500 units left while the attributes panel moves between its
            // configured positions, with both following the same curve.
            m_menu.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.left * 1500, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));
            m_attributes.localPosition = Vector3.LerpUnclamped(m_attributesStartPos, m_attributesEndPos, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));
            timer += Time.deltaTime;
            yield return null;
        }

        m_attributes.localPosition = m_attributesEndPos;
        m_loadingSwirl.SetActive(true);

        // Checks once per frame, at end of frame, and keeps waiting until PurchaseResult has set
        // the flag.
        while (!m_gotServerResult)
        {
            yield return new WaitForEndOfFrame();
        }

        // On failure an error message is shown, and StopAllCoroutines also halts any other
        // coroutine running on this component.
        if (!m_upgradeSuccess)
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_genericError);
            m_loadingSwirl.SetActive(false);
            StopAllCoroutines();
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        m_loadingSwirl.SetActive(false);
        m_carRotator.enabled = false;

        // PlayLoop fills this handle, which later stops the god-ray loop once the spin ends.
        MasterAudioLoopLink godRayLoop = default(MasterAudioLoopLink);
        m_boxGodRayAudioLink.PlayLoop(m_carHolder.transform, ref godRayLoop);
        
        var pfx = Instantiate(m_finalParticles, m_PFXNode.position, Quaternion.identity, m_PFXNode.parent);
        var pfxs = pfx.GetComponentsInChildren<ParticleSystem>();

        foreach (var p in pfxs)
        {
            // Only particle systems named "Puff" are recoloured, using the rarity colour at the
            // index equal to the current perk count.
            if (p.name == "Puff")
            {
                p.startColor = m_rareProps[Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count].m_color;
            }
        }

        var preGlowPfx = Instantiate(m_preGlowPFX, m_preGlowLocation.position, Quaternion.identity, m_PFXNode.parent);

        timer = 0;
        // The spin starts from the holder's current yaw and adds m_spinUpAmount degrees along the
        // curve. From 0 with 720, it turns two full rotations when the curve reaches 1.
        float initY = m_carHolder.localRotation.eulerAngles.y;

        while (timer < m_spinUpTime)
        {
            m_carHolder.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(initY, m_spinUpAmount + initY, m_carSpinCurve.Evaluate(timer / m_spinUpTime)), Vector3.up);
            timer += Time.deltaTime;
            yield return null;
        }
        
        // Yaw is set back to zero wherever the spin ended.
        m_carHolder.localRotation = Quaternion.AngleAxis(0, Vector3.up);
        // The old slots, including the one m_preGlowLocation points at, are destroyed only at the
        // end of this frame, so its position is still readable for the unlock effect below.
        SetUpPerks();
        m_cam.ApplyForceEffect(m_forceEffect, 2);
        m_carRotator.enabled = true;
        m_carRotator.AddRotationSpeed();
        godRayLoop.Stop();
        
        m_boxExplodeAudioLink.Play(m_carHolder.transform);

        var unlockPfx = Instantiate(m_unlockPFX, m_preGlowLocation.position, Quaternion.identity, m_PFXNode.parent);

        // The screen change waits 3.5 seconds; the three effect objects are destroyed only after
        // the showroom has been exited.
        yield return new WaitForSeconds(3.5f);

        m_viewCarMenu.SetupScreen(Bootstrap.Instance.InventoryManager.CurrentCar);
        m_menuController.ExitShowroom();

        Destroy(pfx);
        Destroy(preGlowPfx);
        Destroy(unlockPfx);

    }
}
