/*
 * Drives one head-start offer button in the menu. On enable it resets the button's visuals, shows
 * the price, and disables the button when the price is above the player's "CN" balance. For the
 * weapon reward it also picks one of four weapon meshes at random, once per component lifetime.
 * Select either spends currency or, when the price is zero, plays a rewarded video whose
 * AdCallback grants the reward. Both paths register the reward with PlayfabManager and end in
 * VisualSelect, which shows the tick and locks the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class UIHeadStartButton:MonoBehaviour
{
	[SerializeField]
	private Text m_priceText;
	[SerializeField]
	private Text m_heading;
	[SerializeField]
	private Button3D m_button;
	[SerializeField]
	private GameObject m_tick,m_highlight,m_price;
	[SerializeField]
	private PlayfabManager.HeadStartRewards m_reward;
	[SerializeField]
	private GameObject[]	m_weaponMeshes;
	[SerializeField]
	private Text			m_selectedTotalText;
	[SerializeField]
	private MenuController	m_controller;
	private int				m_randomWeapon;
	private uint			m_weaponID;
	private bool			m_randomised;
	private void OnEnable()
	{
		// Returning early skips the whole reset, so re-enabling during an aspect change keeps the
		// current selected or unselected visuals.
		if(m_controller.IsAspectChanging){
			return;
		}
		m_price.SetActive(true);
		m_tick.SetActive(false);
		m_highlight.SetActive(false);
		m_button.isDisabled = false;

		if(m_priceText != null)
		{
			m_priceText.text = Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward).ToString();
			// Only a strictly higher price disables the button; a price equal to the balance still
			// allows buying.
			if(Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward) > Bootstrap.Instance.PlayfabManager.GetCurrency("CN"))
			{
				m_button.isDisabled = true;
			}
		}
		// m_randomised keeps the first pick for every later enable, so the heading, mesh and
		// m_weaponID stay the same across menu visits.
		if(m_reward == PlayfabManager.HeadStartRewards.Weapon && !m_randomised){
			foreach(GameObject go in m_weaponMeshes)
			{
				go.SetActive(false);
			}
			// The integer Range excludes its maximum and gives 0 to 3, matching the four switch
			// cases, so m_weaponMeshes needs at least four entries.
			m_randomWeapon = UnityEngine.Random.Range (0, 4);
			m_weaponMeshes[m_randomWeapon].SetActive(true);

			switch(m_randomWeapon)
			{
			    case 0:
					m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"),I2.Loc.ScriptLocalization.Get("Rockits"));
					m_weaponID = 675734480;
					break;
				case 1:
					m_heading.text =string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"),I2.Loc.ScriptLocalization.Get("Blaster"));
					m_weaponID = 1953399378;
					break;
				case 2:
					m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"),I2.Loc.ScriptLocalization.Get("Laser"));
					m_weaponID = 1653779300;
					break;
				case 3:
					m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"),I2.Loc.ScriptLocalization.Get("Peashooter"));
					m_weaponID = 2770249735;
					break;
				default:
					break;

			}
			m_randomised = true;
		}

		// A shield that was already requested shows as selected again when the button is
		// re-enabled.
		if(m_reward == PlayfabManager.HeadStartRewards.Shield && Bootstrap.Instance.PlayfabManager.HeadStartHaveShield)
		{
			VisualSelect();
		}
	}

	public void Select()
	{
		// A zero price means the offer is paid for by watching an ad instead of currency.
		if(Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward) != 0){
			// Currency is taken by adding the negated price.
			Bootstrap.Instance.PlayfabManager.AddCurrency("CN",-Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward));
			Bootstrap.Instance.PlayfabManager.AddHeadStartReward(m_reward,m_weaponID.ToString());
			VisualSelect();
		}
		else
		{
			Bootstrap.Instance.AdManager.ShowRewardedVideoAd(Bootstrap.Instance.PlayfabManager.PlacementForHeadstart(m_reward),AdCallback);
		}

	}

	private void VisualSelect()
	{
		m_price.SetActive(false);
		m_tick.SetActive(true);
		m_highlight.SetActive(true);
		m_button.isDisabled = true;
		m_selectedTotalText.text = I2.Loc.ScriptLocalization.GetFormat("Head Start Status", Bootstrap.Instance.PlayfabManager.HeadStartsRequested);
	}

	/// <summary>
	/// A failed ad grants nothing and leaves the button selectable.
	/// </summary>
	public void AdCallback(bool success)
	{
		if(success)
		{
			Bootstrap.Instance.PlayfabManager.AddHeadStartReward(m_reward,m_weaponID.ToString());
			VisualSelect();
		}
	}
}
