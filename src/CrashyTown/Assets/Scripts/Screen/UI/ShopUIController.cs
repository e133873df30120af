/*
 * Runs the shop shown during a match. ShowMenu picks a random set of weapon, upgrade and extra
 * buttons for the local player's car, animates the shop visual in and starts an optional pick
 * timer. Purchase handlers spend tokens, change the car or raise Photon events. Done, or the timer
 * running out, calls StartAnimatingPlayer, which picks a landing spot, hands the car and camera to
 * the launch sequencer and animates the shop out. The object hides itself in Awake and again once
 * the out-animation finishes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopUIController : MonoBehaviour
{
    /// <summary>
    /// Where the car is launched after the shop. It is reset to Random each time the buttons are
    /// randomised and changed by the landing purchases.
    /// </summary>
    private enum LaunchDestination
    {
        Random,
        Leader,
        Safest
    }

    [SerializeField]
    private float m_timeToPick;
    [SerializeField]
    private CanvasGroup m_warningCanvas;
    [SerializeField]
    private AnimationCurve m_warningScale;
    [SerializeField]
    private AnimationCurve m_warningAlpha;
    [SerializeField]
    private float m_warningScaleLoopTime;
    [SerializeField]
    private Image m_clock;
    /// <summary>
    /// Fraction of the pick time after which the warning starts. For example, 0.75 with a 20 s
    /// timer starts it at 15 s.
    /// </summary>
    [Range(0, 1), SerializeField]
    private float m_warningStart;

    [Header("Animate In And Out")]
    [SerializeField]
    private Transform m_shopVisual;
    [SerializeField]
    private Vector3 m_startPos;
    [SerializeField]
    private Vector3 m_endPos;
    [SerializeField]
    private Vector3 m_startRot;
    [SerializeField]
    private Vector3 m_endRot;
    [SerializeField]
    private AnimationCurve m_moveInCurve;
    [SerializeField]
    private AnimationCurve m_rotateInCurve;
    [SerializeField]
    private AnimationCurve m_moveOutCurve;
    [SerializeField]
    private AnimationCurve m_rotateOutCurve;
    [SerializeField]
    private Animator m_roofAnimator;
    [SerializeField]
    private float m_animateInTime;
    [SerializeField]
    private float m_animateOutTime;
    [SerializeField]
    private GameObject m_doneButton;
    [Header("Launch sequence")]
    [SerializeField]
    private GameObject m_launchCamera;
    [SerializeField]
    private Transform m_carSpringPlacement;
    [SerializeField]
    private ShopLaunchSequencer m_launchSequencer;
    [SerializeField]
    private GameObject[] m_weaponButtons;
    [SerializeField]
    private GameObject[] m_upgradeButtons;
    [SerializeField]
    private GameObject m_repairButton;
    [SerializeField]
    private GameObject m_damageButton;
    [SerializeField]
    private GameObject m_refillBoostButton;
    [SerializeField]
    private GameObject m_shieldButton;
    [SerializeField]
    private GameObject m_landLeaderButton;
    [SerializeField]
    private GameObject m_landSafeButton;
    [SerializeField]
    private CanvasGroup m_shopCanvasGroup;
    [MasterAudioBusGroup("Shop")]
    [SerializeField]
    private MasterAudioLink m_menuAppearAudioLink;
    [MasterAudioBusGroup("Shop")]
    [SerializeField]
    private MasterAudioLink m_purchaseAudioLink;
    [MasterAudioBusGroup("Shop")]
    [SerializeField]
    private MasterAudioLink m_warningAudioLink;

    private LaunchDestination m_launchDestination;
    /// <summary>
    /// Set by Done. It ends the pick timer's loop.
    /// </summary>
    private bool m_isSelected;
    private GameObject m_firingDest;
    /// <summary>
    /// The shown weapon button nearest the top of its parent, clicked automatically if time runs
    /// out with nothing bought.
    /// </summary>
    private GameObject m_topWeapon;

    private void Awake()
    {
        // The shop stays hidden until ShowMenu activates it.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // The Done button stays hidden until something is bought.
        m_doneButton.SetActive(false);
    }

    public void GiveWeapon(string name)
    {
        var weapon = Game.Instance.GetWeapon(name);
        Car.LocalPlayerCar.GiveWeapon(weapon);
    }

    public void Repair()
    {
        // A repair bought at zero health also scores the closeCall combo for this object. The
        // event carries the car's network view ID and is sent reliably.
        if (Car.LocalPlayerCar.Health == 0)
        {
          Bootstrap.Instance.ComboManager.AddCombo("closeCall", gameObject.GetInstanceID());
        }
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.BUY_REPAIR, Car.LocalPlayerCar.NetworkViewID, true, RaiseEventOptions.Default);
    }

    public void RefillBoost()
    {
        Car.LocalPlayerCar.RefillBoostAmmo();
    }

    public void GiveUpgrade(Upgrade upgrade)
    {
        Car.LocalPlayerCar.AddUpgrade(upgrade);
    }

    /// <summary>
    /// Deducts cost tokens from the car and removes one leaderboard token per token, then reveals
    /// Done. A cost of 0 removes none but still shows Done.
    /// </summary>
    public void BuyAThing(int cost)
    {
        Car.LocalPlayerCar.UseTokens(cost);

        for (int c = 0; c < cost; c++)
        {
            Game.Instance.UILeaderboardManager.RemoveToken();
        }

        m_doneButton.SetActive(true);
        m_purchaseAudioLink.Play();
    }

    /// <summary>
    /// Locks in the choice. The canvas group, when present, stops taking clicks so nothing else can
    /// be bought.
    /// </summary>
    public void Done()
    {
        m_isSelected = true;
        StartAnimatingPlayer();
        if (m_shopCanvasGroup != null)
        {
            m_shopCanvasGroup.blocksRaycasts = false;
            m_shopCanvasGroup.interactable = false;
        }
    }

    public void CompletedShop()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The buttons are randomised before the object is shown. The timer runs only when m_timeToPick
    /// is non-zero; with zero, the clock and warning are hidden and no timeout fires.
    /// </summary>
    public void ShowMenu()
    {
        DoRandomise();
        gameObject.SetActive(true);
        m_isSelected = false;
        m_roofAnimator.SetTrigger("Open");
        StartCoroutine(AnimateIn());
        if (m_timeToPick != 0.0f)
        {
            StartCoroutine(StartTimer());
        }
        else
        {
            m_clock.transform.parent.gameObject.SetActive(false);
            m_warningCanvas.alpha = 0.0f;
        }

        if (m_shopCanvasGroup != null)
        {
            m_shopCanvasGroup.blocksRaycasts = true;
            m_shopCanvasGroup.interactable = true;
        }

        m_menuAppearAudioLink.Play(transform);
        Bootstrap.Instance.MasterPlaylist.Play("GameShop", false, true);
    }

    /// <summary>
    /// Hides every button, then shows at least one weapon and, room allowing, one upgrade. It adds
    /// a repair when network health is 2 or less, and sometimes a boost refill.
    /// </summary>
    public void DoRandomise()
    {
        m_launchDestination = LaunchDestination.Random;

        foreach (GameObject current in m_weaponButtons)
        {
            current.SetActive(false);
        }

        foreach (GameObject current in m_upgradeButtons)
        {
            current.SetActive(false);
        }

        m_repairButton.SetActive(false);
        // A null refill button means a layout without the boost, shield and landing extras, so all
        // of them are skipped together.
        if (m_refillBoostButton != null)
        {
            m_refillBoostButton.SetActive(false);
            m_shieldButton.SetActive(false);
            m_landSafeButton.SetActive(false);
            m_landLeaderButton.SetActive(false);
        }

        int numWeapons = 1;
        int numUpgrades = 1;
        int repairs = Car.LocalPlayerCar.NetworkHealth <= 2 ? 1 : 0;
        int refillBoost = 0;
        //tokens doesnt matter here because tokens need to land before can e bought
        if (m_refillBoostButton != null)
        {
            // A refill is offered only when boost ammo is 1 or less and a random roll passes the
            // car's refill chance.
            refillBoost = Car.LocalPlayerCar.BoostAmmo <= 1 && Random.Range(0f, 1f) <= Car.LocalPlayerCar.PropWeapons.m_chanceOfRefillBoost ? 1 : 0;
        }

        // cant guarantee two upgrades and a repair, so let's balance half the time
        if (numWeapons + numUpgrades + repairs < 3)
        {
            if (Random.Range(0, 2) == 0 && Car.LocalPlayerCar.Tokens == 1)
            {
                numWeapons++;
            }
            else
            {
                numUpgrades++;
            }
        }

        // A refill takes an upgrade slot. Without a repair the offer ends as 2 weapons plus
        // refill, or 1 weapon, 1 upgrade and refill.
        if (refillBoost == 1)
        {
            numUpgrades--;
            m_refillBoostButton.SetActive(true);
        }

        if (repairs == 1)
        {
            m_repairButton.SetActive(true);
        }

        // The array is cloned so that removing entries never touches the serialized array.
        var weaponButtons = (GameObject[])m_weaponButtons.Clone();
        // The weapon the car already carries is dropped from the pool, matched by definition. Only
        // the first match is removed.
        if (Car.LocalPlayerCar.HasWeapon)
        {
            var buttonsList = new System.Collections.Generic.List<GameObject>(weaponButtons);
            int index = -1;
            for (int i = 0; i < buttonsList.Count; i++)
            {
                if (buttonsList[i].GetComponent<TempWeaponButtonThing>().m_weapon == Car.LocalPlayerCar.Weapon.Definition)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                buttonsList.RemoveAt(index);
                weaponButtons = buttonsList.ToArray();
            }
        }

        // Only weapons registered with the game stay in the pool.
        var actualWeaponButtons = new System.Collections.Generic.List<GameObject>();
        foreach (var weaponButton in weaponButtons)
        {
            var target = weaponButton.GetComponent<TempWeaponButtonThing>().m_weapon;
            if (Game.Instance.m_registeredWeapons.Contains(target))
            {
                actualWeaponButtons.Add(weaponButton);
            }
        }
        weaponButtons = actualWeaponButtons.ToArray();

        var potentialUpgrades = new System.Collections.Generic.List<GameObject>();
        foreach (GameObject button in m_upgradeButtons)
        {
            // The damage upgrade needs a weapon. Any upgrade qualifies only if its "Front Image"
            // child has a helper whose upgrade the car can still take.
            if (button == m_damageButton && !Car.LocalPlayerCar.HasWeapon) continue;

            var front = button.transform.FindChild("Front Image");
            if (front != null)
            {
                var helper = front.GetComponent<TempUpgradeButtonHelper>();
                if (helper != null && Car.LocalPlayerCar.IsUpgradeAvailable(helper.m_upgrade))
                {
                    potentialUpgrades.Add(button);
                }
            }
        }

        // Landing near the leader is offered from leaderboard position 4 onwards, but only while a
        // leader position exists and no migration is queued.
        if (Car.LocalPlayerCar.LeaderboardPosition >= 4 && Game.Instance.HaveLeaderPosition && !Game.Instance.MigrateQueued && m_refillBoostButton != null)
        {
            potentialUpgrades.Add(m_landLeaderButton);
        }

        if (!Car.LocalPlayerCar.HasShield && m_refillBoostButton != null)
        {
            potentialUpgrades.Add(m_shieldButton);
        }

        // Spare upgrade slots become weapon slots. For example, 2 upgrade slots with 1 candidate
        // becomes 1 upgrade and one extra weapon.
        while (numUpgrades > potentialUpgrades.Count)
        {
            numWeapons++;
            numUpgrades--;
        }

        //learned new selection method from mm2
        RandomExtensions.Shuffle(new System.Random(), weaponButtons); // SHUFFLE!!!
        // m_topWeapon is chosen as the shown weapon with the lowest sibling index, starting from a
        // value larger than the indices.
        int lowestIndex = 1000;
        for (int i = 0; i < numWeapons; ++i)
        {
            weaponButtons[i].SetActive(true);
            if (weaponButtons[i].transform.GetSiblingIndex() < lowestIndex)
            {
                m_topWeapon = weaponButtons[i];
                lowestIndex = weaponButtons[i].transform.GetSiblingIndex();
            }
        }

        // The weapon array must hold at least numWeapons entries, and this list at least
        // numUpgrades.
        var upgradeButtons = potentialUpgrades.ToArray();
        RandomExtensions.Shuffle(new System.Random(), upgradeButtons);
        for (int i = 0; i < numUpgrades; ++i)
        {
            upgradeButtons[i].SetActive(true);
        }
    }

    /// <summary>
    /// Counts up to m_timeToPick while nothing is selected and drains the clock fill from 1 to 0.
    /// Past m_warningStart it pulses the warning scale and plays the warning sound once per loop.
    /// </summary>
    private IEnumerator StartTimer()
    {
        var timer = 0.0f;
        // Starting at a full loop makes the first warning frame exceed the loop time, so the sound
        // plays at once.
        var warningLooptimer = m_warningScaleLoopTime; //start warining immediately
        m_warningCanvas.alpha = 0.0f;

        while (timer < m_timeToPick && !m_isSelected)
        {
            if (timer / m_timeToPick > m_warningStart)
            {
                warningLooptimer += Time.deltaTime;
                if (warningLooptimer > m_warningScaleLoopTime)
                {
                    m_warningAudioLink.Play();
                    warningLooptimer = 0.0f;
                }
                m_warningCanvas.alpha = m_warningAlpha.Evaluate(timer - ((m_timeToPick * m_warningStart) / m_timeToPick));
                m_warningCanvas.transform.localScale = Vector3.one * m_warningScale.Evaluate(warningLooptimer / m_warningScaleLoopTime);
            }

            m_clock.fillAmount = 1 - timer / m_timeToPick;
            timer += Time.deltaTime;
            yield return null;
        }

        m_warningCanvas.alpha = 0.0f;

        // If nothing was bought, the top weapon button's events fire as an automatic pick. Either
        // way, a timeout without Done then launches the player.
        if (!m_doneButton.activeSelf)
        {
            m_topWeapon.transform.Find("Front Image").GetComponent<Button3D>().FireEvents();
        }

        if (!m_isSelected)
        {
            StartAnimatingPlayer();
        }
    }

    /// <summary>
    /// Eases the shop visual from the start pose to the end pose over m_animateInTime, with
    /// separate move and rotate curves. LerpUnclamped lets the curves overshoot. At the end it
    /// snaps to the final pose and closes the roof.
    /// </summary>
    private IEnumerator AnimateIn()
    {
        float timer = 0.0f;
        var start = Quaternion.Euler(m_startRot);
        var end = Quaternion.Euler(m_endRot);
        while (timer < m_animateInTime)
        {
            m_shopVisual.localPosition = Vector3.LerpUnclamped(m_startPos, m_endPos, m_moveInCurve.Evaluate(timer / m_animateInTime));
            m_shopVisual.localRotation = Quaternion.LerpUnclamped(start, end, m_rotateInCurve.Evaluate(timer / m_animateInTime));
            timer += Time.deltaTime;
            yield return null;
        }

        m_roofAnimator.SetTrigger("Close");
        m_shopVisual.localPosition = m_endPos;
        m_shopVisual.localRotation = end;
    }

    /// <summary>
    /// Both landing purchases raise the same BUY_LANDING event with no payload. Only the stored
    /// destination differs.
    /// </summary>
    public void SetDestLeader()
    {
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.BUY_LANDING, null, true, RaiseEventOptions.Default);
        m_launchDestination = LaunchDestination.Leader;
    }

    public void SetDestSafe()
    {
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.BUY_LANDING, null, true, RaiseEventOptions.Default);
        m_launchDestination = LaunchDestination.Safest;
    }

    public void BuyShield()
    {
        PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.BUY_SHIELD, null, true, RaiseEventOptions.Default);
        Car.LocalPlayerCar.QueueShield();
    }

    public void StartAnimatingPlayer()
    {
        // The car is made kinematic so physics does not fight the sequencer moving it to the
        // spring.
        Car.LocalPlayerCar.GetComponent<Rigidbody>().isKinematic = true;
        switch (m_launchDestination)
        {
            case LaunchDestination.Random:
                m_firingDest = m_launchSequencer.GetRandomDest();
                break;
            case LaunchDestination.Leader:
                m_firingDest = m_launchSequencer.GetNearestLeaderDest();
                break;
            case LaunchDestination.Safest:
                m_firingDest = m_launchSequencer.GetRandomDest();
                break;
        }

        Game.Instance.Camera.SetOverrideTarget(m_launchCamera);
        m_launchSequencer.StartMovePlayerToSpring(m_carSpringPlacement.transform.position, m_firingDest);
        // The camera switches to the launch camera, the spring move starts towards the chosen
        // destination, and the in-game playlist resumes.
        Bootstrap.Instance.MasterPlaylist.Play("InGame", true, true);
        StartCoroutine(AnimateOut());
    }

    /// <summary>
    /// Waits 3.5 s, then plays the in-animation in reverse. It snaps to the start pose and
    /// deactivates the shop through CompletedShop.
    /// </summary>
    private IEnumerator AnimateOut()
    {
        yield return new WaitForSeconds(3.5f);
        float timer = 0.0f;
        var start = Quaternion.Euler(m_startRot);
        var end = Quaternion.Euler(m_endRot);
        while (timer < m_animateOutTime)
        {
            m_shopVisual.localPosition = Vector3.LerpUnclamped(m_endPos, m_startPos, m_moveOutCurve.Evaluate(timer / m_animateOutTime));
            m_shopVisual.localRotation = Quaternion.LerpUnclamped(end, start, m_rotateOutCurve.Evaluate(timer / m_animateOutTime));
            timer += Time.deltaTime;
            yield return null;
        }

        m_shopVisual.localPosition = m_startPos;
        m_shopVisual.localRotation = start;
        CompletedShop();
    }
}
