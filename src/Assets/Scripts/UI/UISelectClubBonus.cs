/*
 * Drives the club choice popup. SetUpScreen stores the bonus team on Game and moves that club
 * first with its bonus tag. It colours the heading and banners, disables a full club and moves it
 * last, and adds one bonus tab for each token, weapon or upgrade reward. SelectClub stores the
 * pick and recolours the join button. JoinClub sends the choice over Photon, applies it to the
 * local car, and in the tutorial also starts driving and spawns AI for the other teams before
 * dismissing the popup. OnEnable destroys tabs made earlier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UISelectClubBonus : MonoBehaviour 
{
	[SerializeField] private UIClubSelectButton[] m_clubs;
	[SerializeField] private UIMenuGenericMessagePopUp m_menuPopUp;
	[SerializeField] private UIBonusTab m_bonusTab;

	[Header("UI Stuff")]
	[SerializeField] private Text m_heading;

	[SerializeField] private Image m_bannerBacking;
	[SerializeField] private Image m_startWithBacking;

	[Header("Button Stuff")]
	[SerializeField] private Image m_buttonFront;
	[SerializeField] private Text m_buttonText;
	[SerializeField] private GameObject m_button;
	[SerializeField] private Button3D m_button3D;
	[SerializeField] private GameObject m_bonus;

	[Header("Tutorial")]
	[SerializeField] private Upgrade m_upgrade;
	/// <summary>
	/// In the tutorial the template tab is not hidden on enable, and JoinClub also grants an
	/// upgrade, starts the car and spawns AI.
	/// </summary>
	[SerializeField] private bool m_isTutorial;

	/// <summary>
	/// Tab clones made by SetUpScreen; OnEnable destroys them so enabling the popup again does not
	/// stack old tabs.
	/// </summary>
	private List<UIBonusTab> m_tabList = new List<UIBonusTab>();

	/// <summary>
	/// Stays -1 until SelectClub runs; JoinClub then falls back to club 0.
	/// </summary>
	private int teamSelected = -1;

	void OnEnable()
	{
		print("renabled i guess?");

		if (!m_isTutorial)
		{
			m_bonusTab.gameObject.SetActive(false);
		}

		foreach (UIBonusTab tab in m_tabList)
		{
			Destroy(tab.gameObject);
		}

		m_tabList.Clear();
		m_button.SetActive(false);
	}

	public void SelectClub(int i)
	{
		teamSelected = i;
		m_buttonFront.color = m_clubs[i].m_teamProps.m_largeButtonColor;
		string teamName = ScriptLocalization.Get(m_clubs[i].m_teamProps.m_teamName);
		string join = ScriptLocalization.Get("Join Club");
		m_buttonText.text = string.Format(join, teamName);
		m_button3D.ResetColour(m_clubs[i].m_teamProps.m_largeButtonColor);
		// Turning the button off and on re-runs its enable handling even when it is already shown.
		m_button.SetActive(false);
		m_button.SetActive(true);
		print("team selected: " + i + "  bonus team:   >>" + transform.GetInstanceID().ToString());

		if (i == Game.Instance.m_bonusTeam)
		{
			m_bonus.SetActive(true);
		}
		else
		{
			m_bonus.SetActive(false);
		}
	}

	public void JoinClub()
	{
		if (teamSelected == -1)
		{
			teamSelected = 0;
		}

		// Sends the team index to other players as a reliable event before the local car
		// definition is updated and uploaded.
		PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.CHOOSE_TEAM, teamSelected, true, RaiseEventOptions.Default);
		Car.LocalPlayerCar.m_carDefinition.m_team = teamSelected;

		Car.LocalPlayerCar.UpdateFromGarageInfo(Car.LocalPlayerCar.m_carDefinition);
		Car.LocalPlayerCar.m_carDefinition.UploadCustomToPlayfab();

		// Only club 0 in the tutorial receives m_upgrade.
		if (teamSelected == 0 && m_isTutorial)
		{
			Car.LocalPlayerCar.AddUpgrade(m_upgrade, false, true);
		}

		if (m_isTutorial)
		{
			Bootstrap.Instance.m_tutorialJoinTeam = teamSelected;
			Car.LocalPlayerCar.InputEnabled = true;
			Car.LocalPlayerCar.StartAccelerating();
			// Indices 0 to 2 are walked and one tutorial AI spawns for each club not chosen, so
			// choosing 1 spawns AI for 0 and 2 at their tutorial spawners.
			for (int i = 0; i < 3; ++i)
			{
				if (i != teamSelected)
				{
					Game.Instance.AIManager.CreateTutorialAI(i,Game.Instance.m_AISpawnersTutorial[i].transform);

				}
			}
		}
		Bootstrap.Instance.MasterPlaylist.Play("InGame", true, true);
		m_menuPopUp.Dismiss();
	}

	public void SetUpScreen(int lockedTeam, int bonusTeam, int tokensToGive, uint weaponTogive, uint upgradeToGive)
	{
		Game.Instance.m_bonusTeam = bonusTeam;
		print("set bonus team:    >>" + transform.GetInstanceID().ToString());

		// Every club is reset first so tags and disabled state from an earlier setup do not carry
		// over.
		foreach (UIClubSelectButton club in m_clubs)
		{
			club.m_button.isDisabled = false;
			club.m_bonusTag.SetActive(false);
			club.m_fullTag.SetActive(false);
		}

		// Sibling order sets the layout order; if lockedTeam equals bonusTeam, the later
		// SetAsLastSibling wins.
		m_clubs[bonusTeam].transform.SetAsFirstSibling();
		m_clubs[bonusTeam].m_bonusTag.SetActive(true);

		string bonusTeamString = ScriptLocalization.Get(m_clubs[bonusTeam].m_teamProps.m_teamName);
		string tutorialMessage = ScriptLocalization.Get("Start Bonus Heading");
		m_heading.text = string.Format(tutorialMessage, bonusTeamString);

		m_startWithBacking.color = m_clubs[bonusTeam].m_teamProps.m_largeButtonColor;

		// bottom Banner
		m_bannerBacking.color = m_clubs[bonusTeam].m_teamProps.m_largeButtonColor;

		// A value of -1 means no club is full.
		if (lockedTeam > -1)
		{
			m_clubs[lockedTeam].transform.SetAsLastSibling();
			m_clubs[lockedTeam].m_button.isDisabled = true;
			m_clubs[lockedTeam].m_fullTag.SetActive(true);
		}

		// Each reward above zero gets its own tab clone, registered in m_tabList for cleanup.
		if (tokensToGive > 0)
		{
			UIBonusTab tab = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
			print("BONUS TAB: " + tab);
			tab.m_text.text = string.Format(ScriptLocalization.Get("Tokens Formatted"), tokensToGive);
			m_tabList.Add(tab);
			tab.gameObject.SetActive(true);

			// Set a bonus Thing
		}
		if (weaponTogive > 0)
		{
			string weaponString = ScriptLocalization.Get(Game.Instance.GetWeapon(weaponTogive).m_bottomGetString);
			UIBonusTab tab = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
			tab.m_text.text = weaponString;
			m_tabList.Add(tab);
			tab.gameObject.SetActive(true);

			// Same for this one
		}
		if (upgradeToGive > 0)
		{
			string upgradeString = ScriptLocalization.Get(Game.Instance.GetUpgrade(upgradeToGive).m_nameString);
			UIBonusTab tab = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
			tab.m_text.text = upgradeString;
			m_tabList.Add(tab);
			tab.gameObject.SetActive(true);

		}
	}

}
