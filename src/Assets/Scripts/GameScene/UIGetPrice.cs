/*
 * On enable, shows the price for the chosen item with a coin or gem icon. For SellCar it instead
 * shows the XP from GetTrashXP for the rarity of the car in the car sequence, with the XP icon.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIGetPrice : MonoBehaviour 
{
	/// <summary>
	/// Member names are passed through ToString as item ids, so renaming one changes the lookup.
	/// Unity stores enum fields by number, so inserting members shifts saved selections.
	/// </summary>
	public enum ItemID
{
	CHESTNormal = 0,
	CHESTSuper = 1,
	UNUSED2,
	UNUSED3,
	GOLD1 , //gold package 1
	GOLD2,
	SellCar,


	ADD_PERK,

	CHESTCARCommonV2,
	CHESTCARSuperV2,
	CHESTCARRareV2,
	CHESTCARLegendaryV2,
	AerialsV2,
	DecalsV2,
	WheelsV2,
	HornsV2,
	GOLD3,
	CHESTCARCompactV3,
	CHESTCARSedanV3,
	CHESTCARUtilityV3,
	CHESTCAROldSchoolV3,
	CHESTCARSportsV3,
	UPGRADECAR_C,
	UPGRADECAR_S,
	UPGRADECAR_R
}
	[SerializeField]
	public ItemID  m_itemID;

	[SerializeField]
	private Text m_priceString;

	[SerializeField]
	private Image m_icon;

	[SerializeField]
	private Sprite m_coinIcon;

	[SerializeField]
	private Sprite m_gemIcon;

	[SerializeField]
	[Header("Sell Car")]
	private UICarSequence m_carSequence;

	[SerializeField]
	private Sprite m_XPIcon;


	void OnEnable()
	{
		if(Bootstrap.Instance == null)
		{
			return;
		}
		
		uint price = 0;
		string cc = string.Empty;
		 if(m_itemID == ItemID.SellCar)
		 {
			 m_icon.sprite = m_XPIcon;
			 m_priceString.text = "+ " + string.Format("{0:n0}",Bootstrap.Instance.PlayfabManager.GetTrashXP(m_carSequence.m_carToShow.Value.m_rarityIndex));
		 }
		else
		{
			Bootstrap.Instance.PlayfabManager.GetPriceForItem(m_itemID.ToString(), out cc, out price);
			m_priceString.text = string.Format("{0:n0}",price);

			// Currency codes other than "CN" and "GM" leave the icon as it was.
			if(cc == "CN")
			{
				m_icon.sprite = m_coinIcon;
			}
			else if(cc == "GM")
			{
				m_icon.sprite = m_gemIcon;
			}
		}
	}
}
