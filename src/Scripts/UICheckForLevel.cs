/*
 * Sets a level-gated reward's look each time it is enabled: once Bootstrap exists, Update runs a
 * single check against the player's XP level and shows the locked objects, the unlocked objects,
 * or a one-time unlock animation. The animation plays only when the level is reached, the sequence
 * is enabled, the current car passes the rarity check, and no PlayerPrefs key made of the reward
 * name plus "seq" exists yet. ExplodeSequence writes that key, so later checks go straight to the
 * unlocked state. CheckAgain clears the set-up flag to rerun the check, then routes to a level-up
 * message, the starter pack wall or the rate-me flow.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICheckForLevel : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_unlocked;
    [SerializeField]
    private GameObject[] m_locked;
    [SerializeField]
    private LevelRewardProperties m_levelReward;
    [SerializeField]
    private Text m_levelNumber;
    [SerializeField]
    private Button3D m_button;
    [SerializeField]
    private CanvasController m_starterpackMenu;

    public UIBlockingMessageManager m_messageManager;
    public MenuController m_menuController;

    [Header("ExplodeSequence")]
    [SerializeField]
    private bool m_hasExplodeSequence;
    [SerializeField]
    private bool m_ignoreIfLegendaryCar;
    [SerializeField]
    private GameObject m_inputBlocker;
    [SerializeField]
    private UIResetScroll m_scroll;
    [SerializeField]
    private Transform m_scrollTo;
    [SerializeField]
    private Transform m_lockTransform;
    [SerializeField]
    private GameObject m_preExplodePFX;
    [SerializeField]
    private GameObject m_explodePFX;
    [SerializeField]
    private UICameraShakeable m_cam;
    [SerializeField]
    private ForceEffect m_cameraShake;
    [SerializeField]
    private Vector3 m_preGlowOffset;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_audioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_startAudioLink;

    /// <summary>
    /// False until Update has applied a state. OnEnable and CheckAgain reset it so the lock check
    /// runs again on the next frame.
    /// </summary>
    private bool m_isSetUp;


    private void OnEnable()
    {
        m_isSetUp = false;
    }

    private void Update()
    {
        // Does nothing until Bootstrap exists. The flag is set before any branch runs, so the
        // check happens once per reset.
        if (Bootstrap.Instance == null || m_isSetUp) return;
        m_isSetUp = true;
        bool canShowAnim = true;

        // When m_ignoreIfLegendaryCar is set and the current car's rarity index is above 2, the
        // animation is skipped. A reached level then falls to the final branch and shows unlocked
        // at once.
        if (m_ignoreIfLegendaryCar&& Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityIndex > 2)
            canShowAnim = false;

        // All four conditions must hold for the animation. If the key exists, the sequence is off
        // or the car blocks it, a reached level shows the plain unlocked state instead.
        if (m_levelReward.m_unlocksAtLevel <= Bootstrap.Instance.PlayfabManager.XPLevel
            && !PlayerPrefs.HasKey(m_levelReward.name + "seq")
            && m_hasExplodeSequence
            && canShowAnim)
        {
            // Starts from the locked look with the button disabled, so the coroutine can visibly
            // swap to unlocked and re-enable the button.
            for (int i = 0; i < m_locked.Length; i++)
            {
                m_locked[i].SetActive(true);
            }
            for (int i = 0; i < m_unlocked.Length; i++)
            {
                m_unlocked[i].SetActive(false);
            }
            if (m_levelNumber != null)
            {
                // Shows the unlock level plus one, for example m_unlocksAtLevel 4 displays "5".
                m_levelNumber.text = (m_levelReward.m_unlocksAtLevel + 1).ToString();
            }
            if (m_button != null)
            {
                m_button.isDisabled = true;
            }
            StartCoroutine(ExplodeSequence());
        }
        else if (m_levelReward.m_unlocksAtLevel > Bootstrap.Instance.PlayfabManager.XPLevel)
        {
            // Player is below the unlock level: show the locked objects and disable the button.
            for (int i = 0; i < m_locked.Length; i++)
            {
                m_locked[i].SetActive(true);
            }
            for (int i = 0; i < m_unlocked.Length; i++)
            {
                m_unlocked[i].SetActive(false);
            }
            if (m_button != null)
            {
                m_button.isDisabled = true;
            }
        }
        else
        {
            // Level reached and the animation is not wanted or was already seen: show the unlocked
            // objects and enable the button.
            for (int i = 0; i < m_locked.Length; i++)
            {
                m_locked[i].SetActive(false);
            }
            for (int i = 0; i < m_unlocked.Length; i++)
            {
                m_unlocked[i].SetActive(true);
            }
            if (m_button != null)
            {
                m_button.isDisabled = false;
            }
        }
        // Runs after every branch, so the label is refreshed on each rerun even when m_levelNumber
        // was not touched above.
        if (m_levelNumber != null)
        {
            m_levelNumber.text = (m_levelReward.m_unlocksAtLevel + 1).ToString();
        }
    }

    /// <summary>
    /// Clearing m_isSetUp here makes the next Update re-evaluate the lock state with the current
    /// level. A pending level-up wins: it shows the level-up message and a blank showroom.
    /// Otherwise the showroom is exited and, if Bootstrap exists, the starter pack is checked
    /// before rate-me.
    /// </summary>
    public void CheckAgain()
    {
        Debug.Log("Checking again");
        m_isSetUp = false;
        if (Bootstrap.Instance.PlayfabManager.NeedLevelUp)
        {
            print("levelup");
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_levelUp);
            m_menuController.m_showroomController.GoToBlankShowroom();
        }
        else
        {
            m_menuController.ExitShowroom();
            if (Bootstrap.Instance != null)
            {
                if (Bootstrap.Instance.PlayfabManager.ShouldShowStarterPack)
                {
                    // Records the XP level at which the starter pack was shown, plus a UTC expiry
                    // MaxStarterPackTime minutes ahead stored as a string. Save flushes both
                    // before the wall changes.
                    PlayerPrefs.SetInt("StarterPackSeen", Bootstrap.Instance.PlayfabManager.XPLevel);
                    PlayerPrefs.SetString("StarterPackAvailable", System.DateTime.UtcNow.AddMinutes(Bootstrap.Instance.PlayfabManager.MaxStarterPackTime).ToString());
                    PlayerPrefs.Save();
                    WallController.instance.GoToWallByMenu(m_starterpackMenu);
                }
                else if (Bootstrap.Instance.PlayfabManager.IsAtRateMeLevel)
                {
                    m_menuController.KickOffRateMe();
                }
            }
        }
    }

    public void CheckForLevelUpTutorial()
    {
        // Shows the tutorial message only at XP level exactly 1, and only if Bootstrap exists.
        if (Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager.XPLevel == 1)
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_levelUpTutorial);
        }
       
    }

    public void CheckForStarterPack()
    {
    }

    /// <summary>
    /// The input blocker stays on for the whole run, about 3.25 seconds. Timeline: reset scroll,
    /// wait 0.5s, play start audio and spawn the glow at the lock position plus m_preGlowOffset,
    /// wait 1.75s, spawn the explosion, then unlock, shake and play audio, and unblock after 1s.
    /// Both effects are parented to this object.
    /// </summary>
    private System.Collections.IEnumerator ExplodeSequence()
    {
        m_inputBlocker.SetActive(true);
        if (m_scroll != null)
        {
            m_scroll.ResetPosition();
        }

        yield return new WaitForSeconds(0.500f);
        m_startAudioLink.Play();

        GameObject pfx = Instantiate(m_preExplodePFX, transform, false);
        pfx.transform.position = m_lockTransform.position + m_preGlowOffset;
        yield return new WaitForSeconds(1.75f);
        pfx = Instantiate(m_explodePFX, transform, false);
        pfx.transform.position = m_lockTransform.position;
        // Writing the key at the moment of the explosion means later checks skip the animation and
        // show the unlocked state directly.
        PlayerPrefs.SetString(m_levelReward.name + "seq", "Seen");
        PlayerPrefs.Save();

        for (int i = 0; i < m_locked.Length; i++)
        {
            m_locked[i].SetActive(false);
        }
        for (int i = 0; i < m_unlocked.Length; i++)
        {
            m_unlocked[i].SetActive(true);
        }
        if (m_button != null)
        {
            m_button.isDisabled = false;
        }

        m_cam.ApplyForceEffect(m_cameraShake, 1f);
        m_audioLink.Play();
        yield return new WaitForSeconds(1.0f);
        m_inputBlocker.SetActive(false);

    }

}
