/*
 * Drives the main menu scene. Start picks a landscape or portrait layout from the main camera's
 * aspect and subscribes to title-data and disconnect-reward callbacks on Bootstrap.Instance. It
 * also routes to the results, end-of-tutorial or username screens based on Bootstrap flags. Each
 * Update re-applies the layout when the aspect changes and eases the active layout's objects and
 * the showcase between their base position and base plus showroom offset along a curve, driven by
 * a countdown that the Enter/Exit showroom methods set. After an exit settles, one-time
 * new-content and news popups follow. The account-linking, naming and rate-me flows show popups
 * through the shared message manager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Facebook.Unity;

public class MenuController : MonoBehaviour {
	/// <summary>
	/// Serialized layout entry: the object, the resting position and Euler rotation that
	/// SetLandscape/SetPortrait apply, and the offset it slides by while the showroom is entered.
	/// </summary>
	[Serializable]
	public class MenuObjects	{
		public GameObject m_object;
		public Vector3 m_position;
		public Vector3 m_showroomOffset;
		public Vector3 m_rotation;
	}

	/// <summary>
	/// Only one of these two sets is active at a time, because SetLandscape and SetPortrait each
	/// enable one and disable the other.
	/// </summary>
	[SerializeField]
	MenuObjects[] m_landscapeObjects;
	[SerializeField]
	MenuObjects[] m_portraitObjects;
	[SerializeField]
	private InputField m_nameEntry;
	/// <summary>
	/// Animated the same way as the layout entries in Update, but in both orientations.
	/// </summary>
	[SerializeField]
	private MenuObjects m_showcase;
	[SerializeField]
	WallController m_wallController;
	[SerializeField]
	CarWellController m_carwellController;

	public UIBlockingMessageManager m_messageManager;
	[SerializeField]
	private UIMenuGenericMessagePopUp m_linkAccountsMessage;
	[SerializeField]
	private UIMenuGenericMessagePopUp m_rateMeMessage;
	[SerializeField]
	private UIMenuGenericMessagePopUp m_errorMessage;

	/// <summary>
	/// isLandscape chooses which object set Update animates and which set GetWallRotations reads
	/// from.
	/// </summary>
	protected bool isLandscape = true;
	/// <summary>
	/// Starts at 1, so the first Update with a non-square aspect re-applies the layout. An aspect
	/// of exactly 1 records the value but never switches layout.
	/// </summary>
	protected float currentAspect = 1;

	/// <summary>
	/// Stage of the rate-me dialog. AskedChecked is the first question and AskedHappy/AskedUnhappy
	/// are the follow-ups. NotAsked means no dialog is in progress, so the button callbacks do
	/// nothing.
	/// </summary>
	private enum RateMeStatus	{
		NotAsked, AskedChecked, AskedUnhappy, AskedHappy
	}
	
	[Header("Showroom Transition Variables")]
	[SerializeField]
	public UIShowroomController m_showroomController;
	[SerializeField]
	private AnimationCurve m_enterShowRoomCurve;
	[SerializeField]
	private AnimationCurve m_exitShowRoomCurve;
	[SerializeField]
	float m_showroomTransitionTime;

	/// <summary>
	/// Seconds left in the current slide, where zero means settled. Update derives progress from
	/// it, so setting it to zero jumps straight to the end pose.
	/// </summary>
	private float showroomTransitionTimer = 0;
	/// <summary>
	/// Direction of the slide and also whether the menu counts as being in the showroom.
	/// EnterShowroom and ExitShowroom check it to ignore repeated calls.
	/// </summary>
	private bool enteringShowroom = false;
	/// <summary>
	/// Set while the end-of-tutorial screen is shown. It suppresses OnTitleDataReceived popups
	/// until ExitShowroom clears it and replays the check.
	/// </summary>
	private bool isWaitingForTutorial = false;

	[SerializeField]
	GameObject m_backgroundLandscape;
	[SerializeField]
	GameObject m_backgroundPortrait;
	[SerializeField]
	UIContextualButton m_contextualButton;

	[SerializeField]
	[Header("New Stuff After Update")]
	GameObject[] m_newShopItemTags;

	private RateMeStatus m_rateMeStatus = RateMeStatus.NotAsked;
	/// <summary>
	/// True only while SetLandscape or SetPortrait is running; read through IsAspectChanging.
	/// </summary>
	private bool m_isAspectChanging = false;

	void Start()	{
		// The coroutine's short delay runs alongside the rest of Start rather than blocking it.
		StartCoroutine(StartTransition());

		// Sets the initial layout. An exactly square aspect applies neither, leaving the scene's
		// saved state.
		if (Camera.main.aspect > 1)	{
			SetLandscape();
		}
		else if (Camera.main.aspect < 1)	{
			SetPortrait();
		}

        // Everything below needs the shared Bootstrap; without it only the layout is set.
        if (Bootstrap.Instance != null)
        {
            // These handlers are removed in OnDestroy so they do not outlive this menu.
            Bootstrap.Instance.PlayfabManager.TitleDataReceivedCallack += OnTitleDataReceived;
            Bootstrap.Instance.PlayfabManager.DisconnectDataReceivedCallback += OnDisconnectDataReceived;
            Bootstrap.Instance.PlayfabManager.RetriggerDCCheck();
            Bootstrap.Instance.MasterPlaylist.Play("MainMenu", true, true);

            // Coming back from a match: jump to the results screen, then request title data and
            // the current car's stats.
            if (Bootstrap.Instance.m_goToRewardsList)
            {
                EnterEndGame();
                Bootstrap.Instance.PlayfabManager.RequestTitleData();
                Bootstrap.Instance.InventoryManager.UpdateStatsForCar(Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID);
            }
            // check for tutorial
            if (Bootstrap.Instance.m_tutorialJoinTeam != -1)
            {
                // Tutorial hand-off. The huge news timer keeps the news popup away, and the
                // update/maintenance popups in the else branch are skipped until ExitShowroom
                // replays them.
                EnterEndOfTutorialBuyScreen();

                isWaitingForTutorial = true;
                m_showNewsTimer = 1000000f;
            }
            else
            {
                if (Bootstrap.Instance.PlayfabManager.IsVersionDeprecated)
                {
                    m_messageManager.CreatePrefilledMessage(m_messageManager.m_updateRequired);
                }
                // Admins get an OK button on the maintenance popup; everyone else gets an empty
                // button label.
                if (Bootstrap.Instance.PlayfabManager.IsMaintenanceActive)
                {
                    if (Bootstrap.Instance.PlayfabManager.IsAdmin)
                    {
                        m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", "OK");
                    }
                    else
                    {
                        m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", string.Empty);
                    }
                }
            }
            
            // The flag is cleared before showing the popup, so the error appears once per
            // disconnect.
            if (Bootstrap.Instance.m_showDisconnectError)
            {
                Bootstrap.Instance.m_showDisconnectError = false;
                m_messageManager.CreateGenericMessage("Connection", "Error", "Player Disconnected", "OK");
                Bootstrap.Instance.PlayfabManager.RequestUserData();
            }
            // A missing nickname forces the username screen and hides its back button, so the
            // player cannot leave without setting one.
            if (Bootstrap.Instance.PlayfabManager.Nickname == string.Empty || Bootstrap.Instance.PlayfabManager.Nickname == null)	{
                Debug.LogWarning("No display name found");
			    m_showroomController.GoToSetUsername();
                m_showroomController.m_userNameBackButton.SetActive(false);	
            }
        }
	}

	/// <summary>
	/// Must mirror the subscriptions made in Start.
	/// </summary>
	void OnDestroy()	{
        if (Bootstrap.Instance != null)
        {
            Bootstrap.Instance.PlayfabManager.TitleDataReceivedCallack -= OnTitleDataReceived;
            Bootstrap.Instance.PlayfabManager.DisconnectDataReceivedCallback -= OnDisconnectDataReceived;
        }
    }

	/// <summary>
	/// Waits 0.05 s, then calls StartAnimating on Bootstrap's m_switchRTT and clears m_migrating.
	/// </summary>
	IEnumerator StartTransition()	{
		yield return new WaitForSeconds(0.05f);
        if (Bootstrap.Instance != null)
        {
            Bootstrap.Instance.m_switchRTT.StartAnimating();
            Bootstrap.Instance.m_migrating = false;
        }
	}

	/// <summary>
	/// Reconciles the visible blocking popup with the title data each time it arrives.
	/// Version-deprecated takes priority over maintenance, and a popup is replaced only when its
	/// style differs. A stale Version or Maintenance popup is dismissed once its condition clears.
	/// Nothing happens while the tutorial hand-off is pending.
	/// </summary>
	void OnTitleDataReceived()	{
        if (Bootstrap.Instance != null && !isWaitingForTutorial)
        {
            if (Bootstrap.Instance.PlayfabManager.IsVersionDeprecated)
            {
                if (m_messageManager.CurrMsgStyle != "Version")
                {
                    m_messageManager.DismissMessage(true);
                    m_messageManager.CreatePrefilledMessage(m_messageManager.m_updateRequired);
                }
            }
            else
            {
                if (m_messageManager.CurrMsgStyle == "Version")
                {
                    m_messageManager.DismissMessage(false);
                }

                if (Bootstrap.Instance.PlayfabManager.IsMaintenanceActive)
                {
                    if (m_messageManager.CurrMsgStyle != "Maintenance")
                    {
                        m_messageManager.DismissMessage(true);
                        if (Bootstrap.Instance.PlayfabManager.IsAdmin)
                        {
                            m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", "OK");
                        }
                        else
                        {
                            m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", string.Empty);
                        }
                    }
                }
                else
                {
                    if (m_messageManager.CurrMsgStyle == "Maintenance")
                    {
                        m_messageManager.DismissMessage(false);
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Shows the found-reward popup with coins on the first button and XP on the second; for
	/// example, coins 50 and xp 120 give "+50" and "+120".
	/// </summary>
	void OnDisconnectDataReceived(int xp, int coins)	{
		m_messageManager.m_foundReward.SetButtonText(string.Format("+{0}", coins));
		m_messageManager.m_foundReward.SetButton2Text(string.Format("+{0}", xp));
		m_messageManager.CreateGenericMessage(m_messageManager.m_foundReward);
	}
	
	/// <summary>
	/// Switches to the landscape set. It swaps backgrounds, resizes the car well, snaps each
	/// landscape object to its stored position and rotation, then resets the wall rotations.
	/// </summary>
	void SetLandscape()	{
		m_isAspectChanging = true;
		m_backgroundLandscape.SetActive(true);
		m_backgroundPortrait.SetActive(false);
		m_carwellController.SetSize(true);

		m_wallController.isRotatationVertical = true;
		// Converts a 45° horizontal field of view into Unity's vertical one: 2·atan(tan 22.5° /
		// aspect). At 16:9 (aspect ≈ 1.78) this is about 26.2°.
		Camera.main.fieldOfView = Mathf.Rad2Deg * 2 * Mathf.Atan(Mathf.Tan(0.5f * Mathf.Deg2Rad * 45) / Camera.main.aspect);

		foreach(MenuObjects mo in m_portraitObjects)	{
			mo.m_object.SetActive(false);
		}
		foreach(MenuObjects mo in m_landscapeObjects)	{
			mo.m_object.SetActive(true);
			mo.m_object.transform.position = mo.m_position;
			mo.m_object.transform.rotation = Quaternion.Euler(mo.m_rotation);
		}

		isLandscape = true;

		m_wallController.ResetRotations();
		m_isAspectChanging = false;
	}

	/// <summary>
	/// Shows a loading swirl, then links right away if already logged in, or logs in first and
	/// links from FBReturned. Both paths finish in LinkReturned.
	/// </summary>
	public void ConnectToFacebook()	{
		m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);
		if (Bootstrap.Instance.FacebookManager.IsLoggedIn)	{
			Bootstrap.Instance.PlayfabManager.LinkAccounts(LinkReturned);
		}
		else	{
			Bootstrap.Instance.FacebookManager.Login(FBReturned);
		}
	}

	/// <summary>
	/// Both force variants share LinkReturned as their completion handler, which dismisses the
	/// swirl.
	/// </summary>
	public void ForceLinkCurrentProfile()	{
		m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);
		Bootstrap.Instance.PlayfabManager.ForceLinkCurrentProfile(LinkReturned);
	}

	public void ShowConnectError()	{
		m_messageManager.CreateGenericMessage("Photon", "Error", "Could not connect to Photon", "OK");
	}

	public void ForceSwitchCurrentProfile()	{
		m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);
		Bootstrap.Instance.PlayfabManager.ForceSwitchCurrentProfile(LinkReturned);
	}
	/// <summary>
	/// needLink takes precedence: it replaces the swirl with the link-accounts prompt whatever
	/// success says.
	/// </summary>
	void LinkReturned(bool needLink, bool success)	{
		if (needLink)	{
			m_messageManager.DismissMessage(false);
			m_messageManager.CreatePrefilledMessage(m_linkAccountsMessage);
		}
		else	{
            m_messageManager.DismissMessage(false);
			if (success)	{
				m_messageManager.CreateGenericMessage("Account", "Hooray!", "Your account has been successfully linked!", "OK");
			}
			else	{
				m_messageManager.CreatePrefilledMessage(m_errorMessage);
			}
		}
	}

	void FBReturned(bool success)	{
		if (success)	{
			Bootstrap.Instance.PlayfabManager.LinkAccounts(LinkReturned);
		}
		else	{
			m_messageManager.CreatePrefilledMessage(m_errorMessage);
            m_messageManager.DismissMessage(false);
        }
	}

	/// <summary>
	/// Only 3 to 13 characters are accepted, so "Ab" and any 14-character name are rejected before
	/// a request is made. A valid name goes to AttemptSetNickname behind a loading swirl and is
	/// resolved in NameEntryComplete.
	/// </summary>
	public void SetName()	{
		string nickCandidate = m_nameEntry.text;

        if (nickCandidate.Length < 3)
        {
            m_messageManager.CreateGenericMessage("Name", "Invalid Name", "Too Short", "Try Again");
        }
        else if (nickCandidate.Length >= 14)
        {
            m_messageManager.CreateGenericMessage("Name", "Invalid Name", "Too Short", "Try Again");
        }
        else
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);
            Bootstrap.Instance.PlayfabManager.AttemptSetNickname(nickCandidate, NameEntryComplete);
        }
	}

	/// <summary>
	/// On success this leaves the showroom and dismisses the swirl. Any failure is reported to the
	/// player as a profanity rejection.
	/// </summary>
	void NameEntryComplete(string name, bool complete)	{
	
		if (complete)	{
            ExitShowroom();
			m_messageManager.DismissMessage(false);
		}	else	{
				m_messageManager.DismissMessage(false);
				m_messageManager.CreateGenericMessage("Name", "Invalid Name", "Profanity", "Try Again");
		}
	}
	
	/// <summary>
	/// Mirror of SetLandscape, with a fixed 45° vertical field of view and horizontal wall
	/// rotation.
	/// </summary>
	void SetPortrait()	{
		m_isAspectChanging = true;
		m_backgroundLandscape.SetActive(false);
		m_backgroundPortrait.SetActive(true);
		m_carwellController.SetSize(false);
		
		m_wallController.isRotatationVertical = false;
		Camera.main.fieldOfView = 45;

		foreach(MenuObjects mo in m_landscapeObjects)	{
			mo.m_object.SetActive(false);
		}
		foreach(MenuObjects mo in m_portraitObjects)	{
			mo.m_object.SetActive(true);
			mo.m_object.transform.position = mo.m_position;
			mo.m_object.transform.rotation = Quaternion.Euler(mo.m_rotation);
		}

		isLandscape = false;

		m_wallController.ResetRotations();
		m_isAspectChanging = false;
	}

    public bool IsAspectChanging
    {
        get
        {
            return m_isAspectChanging;
        }
    }

	/// <summary>
	/// Positive button of the rate-me popup. From the first question it asks the happy follow-up.
	/// From that follow-up it opens the store page, and from the unhappy follow-up it opens a
	/// prefilled support email. Those last two end the flow.
	/// </summary>
	public void RateMeHappy()	{
		switch (m_rateMeStatus)
		{
			case RateMeStatus.NotAsked:
                break;
            case RateMeStatus.AskedChecked:
				m_rateMeStatus = RateMeStatus.AskedHappy;
				m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Success", "Rate Us Success Yes", "Rate Us Success No");
				break;
            case RateMeStatus.AskedHappy:
				m_rateMeStatus = RateMeStatus.NotAsked;
				Bootstrap.Instance.OpenMarketPage();
                break;
            case RateMeStatus.AskedUnhappy:
                m_rateMeStatus = RateMeStatus.NotAsked;
                // Builds the mailto from the escaped nickname, player ID, device model and OS.
                // EscapeURL encodes spaces as '+', which a mailto URI does not read as a space, so
                // the fields that call Replace swap it for %20.
                string mailto = "mailto:support@helpdesk.example"
                                + "?subject=" + WWW.EscapeURL(Bootstrap.Instance.PlayfabManager.Nickname.ToString()).Replace("+", "%20") + ":%20" + WWW.EscapeURL("Feedback").Replace("+", "%20")
                                + "&body=%0A%0A---PlayerInfo---"
                                + "%0APlayer%20ID:%20" + WWW.EscapeURL(Bootstrap.Instance.PlayfabManager.PlayFabID.ToString())
                                + "%0APlatform:%20" + WWW.EscapeURL(SystemInfo.deviceModel).Replace("+", "%20")
                                + "%0AOS:%20" + WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20")
								+ "%0AppID:%20Crash%20Club";

                Application.OpenURL(mailto);
                break;
            default:
                break;
		}
	}

	/// <summary>
	/// Back button: either follow-up returns to the first question. At the first question, or with
	/// no flow running, it does nothing.
	/// </summary>
	public void RateMeBack()	{
		switch (m_rateMeStatus)
		{
			case RateMeStatus.NotAsked:
                break;
            case RateMeStatus.AskedChecked:
                break;
            case RateMeStatus.AskedHappy:
				m_rateMeStatus = RateMeStatus.AskedChecked;
				m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No");
				break;
            case RateMeStatus.AskedUnhappy:
				m_rateMeStatus = RateMeStatus.AskedChecked;
				m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No");                
                break;
            default:
                break;

        }
	}

	/// <summary>
	/// Negative button: from the first question it asks the unhappy follow-up. From either
	/// follow-up it ends the flow without acting.
	/// </summary>
	public void RateMeUnhappy()	{
		switch (m_rateMeStatus)
		{
			case RateMeStatus.NotAsked:
                break;
            case RateMeStatus.AskedChecked:
				m_rateMeStatus = RateMeStatus.AskedUnhappy;
				m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Fail", "Rate Us Fail Yes", "Rate Us Fail No");
				break;
            case RateMeStatus.AskedHappy:
				m_rateMeStatus = RateMeStatus.NotAsked;
                break;
            case RateMeStatus.AskedUnhappy:
                m_rateMeStatus = RateMeStatus.NotAsked;
                break;
            default:
                break;
        }
	}

	/// <summary>
	/// True while a showroom slide is still counting down.
	/// </summary>
	public bool IsTransitioning	{
		get
		{
			return showroomTransitionTimer > 0;
		}
	}

	/// <summary>
	/// Starts the rate-me flow only once while PlayerPrefs keeps the Rated key. The key is set and
	/// saved before the popup, so later calls return early even if the player never answers.
	/// </summary>
	public void KickOffRateMe()	{
		if (PlayerPrefs.GetInt("Rated",0) != 0)	{
			return;
		}
		PlayerPrefs.SetInt("Rated", 1);
		PlayerPrefs.Save();
		m_rateMeStatus = RateMeStatus.AskedChecked;
		m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No");
	}

	void Update()	{
		// Re-layouts only when the aspect changes.
		if (Camera.main.aspect != currentAspect)	{
			if (Camera.main.aspect > 1)	{
				SetLandscape();
			}
			else	if (Camera.main.aspect < 1)	{
				SetPortrait();
			}

			currentAspect = Camera.main.aspect;
		}

		// Progress rises from 0 to 1 as the timer counts down; for example, a transition time of
		// 0.5 s with 0.2 s left gives 0.6. At timer 0 it stays at 1, so settled objects are held
		// at the curve's end value every frame, and LerpUnclamped lets curve values outside 0–1
		// overshoot.
		float lerp = (m_showroomTransitionTime - showroomTransitionTimer) / m_showroomTransitionTime;
		if (isLandscape)	{
			foreach(MenuObjects mo in m_landscapeObjects)	{
				if (enteringShowroom)	{
					mo.m_object.transform.position = Vector3.LerpUnclamped(mo.m_position, mo.m_position + mo.m_showroomOffset, m_enterShowRoomCurve.Evaluate(lerp));
				}	else	{
					// The exit curve uses the same rising progress, so objects end at their base
					// position only if that curve ends at 0.
					mo.m_object.transform.position = Vector3.LerpUnclamped(mo.m_position, mo.m_position + mo.m_showroomOffset, m_exitShowRoomCurve.Evaluate(lerp));
				}
			}
		}
		else	{
			foreach(MenuObjects mo in m_portraitObjects)	{
				if (enteringShowroom)	{
					mo.m_object.transform.position = Vector3.LerpUnclamped(mo.m_position, mo.m_position + mo.m_showroomOffset, m_enterShowRoomCurve.Evaluate(lerp));
				}	else	{
					mo.m_object.transform.position = Vector3.LerpUnclamped(mo.m_position, mo.m_position + mo.m_showroomOffset, m_exitShowRoomCurve.Evaluate(lerp));
				}
			}
		}

		// The showcase follows the same curve in either orientation.
		if (enteringShowroom)	{
			m_showcase.m_object.transform.position = Vector3.LerpUnclamped(m_showcase.m_position, m_showcase.m_position + m_showcase.m_showroomOffset, m_enterShowRoomCurve.Evaluate(lerp));
		}	else	{
			m_showcase.m_object.transform.position = Vector3.LerpUnclamped(m_showcase.m_position, m_showcase.m_position + m_showcase.m_showroomOffset, m_exitShowRoomCurve.Evaluate(lerp));
		}
			
		// The timer is clamped at zero, so the block below runs on every settled frame, not just
		// once.
		showroomTransitionTimer -= Time.deltaTime;
		if (showroomTransitionTimer <= 0)	{
			showroomTransitionTimer = 0;
			
			// Runs again on each settled frame: after an exit it keeps calling DisableMenus, and
			// after an entry it keeps the car well hidden.
			if (!enteringShowroom)	{
				m_showroomController.DisableMenus();
			}
			else	{
				m_carwellController.gameObject.SetActive(false);
			}
            // We've finished the transition out of the showroom.
            // If this is the first time this update, show the new content message. 
            if (!enteringShowroom)
            {
				// Because this runs every settled frame, the saved pref is what limits the popup
				// and the shop tags to one showing.
				if (PlayerPrefs.GetInt("ShowUpdateContent", 0) == 0)
                {
					m_messageManager.CreatePrefilledMessage(m_messageManager.m_newContent);
                    foreach (var item in m_newShopItemTags)
                    {
                        item.SetActive(true);
                    }
					PlayerPrefs.SetInt("ShowUpdateContent", 1);
					PlayerPrefs.Save();
                }

				
				// The news countdown ticks only while out of the showroom. From its 0.5 s start it
				// fires about half a second after settling, and float.MaxValue then stops further
				// news popups for this menu.
				m_showNewsTimer -= Time.deltaTime;
				if (m_showNewsTimer < 0)
				{
					m_showNewsTimer = float.MaxValue;
					UpdateNews();
				}
            }
		}
	}

	/// <summary>
	/// Jumps into the showroom without animating (timer 0) and opens the results screen;
	/// EnterEndOfTutorialBuyScreen does the same for the tutorial screen.
	/// </summary>
	public void EnterEndGame()	{
		enteringShowroom = true;

		showroomTransitionTimer = 0;	

		m_showroomController.GoToResultsScreen();
	}

	public void EnterEndOfTutorialBuyScreen()
	{
		enteringShowroom = true;

		showroomTransitionTimer = 0;	

		m_showroomController.GoToEndOfTutorial();
	}

	/// <summary>
	/// Ignored when already in the showroom, so repeated taps don't restart the slide.
	/// </summary>
	public void EnterShowroom()	{
		if (!enteringShowroom)	{
			enteringShowroom = true;

			showroomTransitionTimer = m_showroomTransitionTime;
		}
	}
	/// <summary>
	/// Like EnterShowroom, but lands immediately at the end pose.
	/// </summary>
	public void SkipToInShowroom()	{
		enteringShowroom = true;
		
		showroomTransitionTimer = 0;
	}
	/// <summary>
	/// The slide and scene restoration run only when currently in the showroom. The level-up,
	/// rate-me, ad and user-data follow-up and the music replay run on every call.
	/// </summary>
	public void ExitShowroom()	{
	    if (enteringShowroom)	{
			enteringShowroom = false;
			showroomTransitionTimer = m_showroomTransitionTime;

			m_wallController.ResetCurrentCanvas();

			m_carwellController.gameObject.SetActive(true);
			
            m_showroomController.MoveJazzy();
			m_contextualButton.Start();
		}
		print ("exit showroom");

		// A pending level-up shows its popup and a blank showroom in place of the post-game
		// prompts.
		if (Bootstrap.Instance.PlayfabManager.NeedLevelUp)
		{
			print ("Creating level up message!");
			m_messageManager.CreatePrefilledMessage(m_messageManager.m_levelUp);
			m_showroomController.GoToBlankShowroom();
		} 
		else 
		
		{		
			// m_exitedShowroomYet limits the rate-me-or-interstitial choice and the ad reset to
			// the first exit without a pending level-up. Rate-me takes priority over the
			// interstitial.
			if (!m_exitedShowroomYet) {
				if (Bootstrap.Instance.PlayfabManager.ShowRateMeForUpgrade) {
					KickOffRateMe ();
				}
				else if (Bootstrap.Instance.AdManager.WantInterstitial) {
					Bootstrap.Instance.AdManager.ShowInterstitial ("AfterGame");
				}
				Bootstrap.Instance.AdManager.ResetAdPlayedSinceLastGame();
			}
			m_exitedShowroomYet = true;
			
			Bootstrap.Instance.PlayfabManager.RequestUserData ();
		}		
        // The flag is cleared before calling OnTitleDataReceived, so the update/maintenance check
        // that Start skipped runs now.
        if (isWaitingForTutorial)
        {
            isWaitingForTutorial = false;
            OnTitleDataReceived();
        }

		Bootstrap.Instance.MasterPlaylist.Play("MainMenu", true, true);
	}

	bool m_exitedShowroomYet = false;

	/// <summary>
	/// Returns the Euler rotation of element 0 of the active layout set, which must not be empty.
	/// </summary>
	public Vector3 GetWallRotations()	{
		if (isLandscape)	{
			return m_landscapeObjects[0].m_rotation;
		}
		return m_portraitObjects[0].m_rotation;
	}

    /// <summary>
    /// Seconds until news is shown once an exit has settled. Start may push it to 1,000,000 s, and
    /// it is set to float.MaxValue after firing.
    /// </summary>
    float m_showNewsTimer = 0.5f;
    /// <summary>
    /// Shows only the first unread news item, and only when there is at least one.
    /// </summary>
    public void UpdateNews()
    {
        if (Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null)
		{
	        if (Bootstrap.Instance.PlayfabManager.m_unreadNews.Count > 0)
	        {
	            StartCoroutine(ShowNews(Bootstrap.Instance.PlayfabManager.m_unreadNews[0]));
	        }
		}
    }

    /// <summary>
    /// Downloads the optional image first, yielding until the request completes. It then opens the
    /// news popup with title, text, an OK button and the texture, or a null texture when the image
    /// URL is empty or null.
    /// </summary>
    IEnumerator ShowNews(PlayfabManager.NewsItem news)
    {
        Texture t = null;
        if (!(news.m_image == string.Empty || news.m_image == null))
        {
            WWW www = new WWW(news.m_image);
            Debug.Log("Downloading " + news.m_image);
            yield return www;
            t = www.texture;
            www.Dispose();
            Debug.Log("Got image");
        }

        m_messageManager.CreateMessage(m_messageManager.m_news, news.m_title, news.m_text, "OK", null, t);
    }

    /// <summary>
    /// Forwards to PlayfabManager.ReadNews only when both Bootstrap and its PlayfabManager exist.
    /// </summary>
    public void ReadNews()
    {
		if (Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null)
		{
        	Bootstrap.Instance.PlayfabManager.ReadNews();
		}
    }
}
