using UnityEngine;
using System;
#if !UNITY_WINRT || UNITY_EDITOR || UNITY_WP8 || UNITY_NETFX_CORE
using UnityEngine.Purchasing;
#endif 
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PlayFab.ClientModels;
using PlayFab;

public class UIIAPHandler : MonoBehaviour{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private Text m_priceText;
	[SerializeField]
	private string m_formatString = string.Empty;
	[SerializeField]
	private UIBlockingMessageManager m_blockingMessageManager;
	[SerializeField]
	private CanvasController m_gotoCanvas;

	public void StartPurchase()
	{
		m_blockingMessageManager.CreatePrefilledMessage(m_blockingMessageManager.m_loadingSwirlMessageTemplate);
		Bootstrap.Instance.Purchaser.BuyProductID(m_id,FinishedReceipt,Failed);
	}

	private void VisualDismissBlocker()
	{
		m_blockingMessageManager.DismissMessage();
	}

	private void Failed()
	{
		VisualDismissBlocker();
		m_blockingMessageManager.CreateGenericMessage("Purchase","Error","Purchase Failed","OK");
	}

	private void OnEnable()
	{
		if(Bootstrap.Instance != null && Bootstrap.Instance.Purchaser.IsInitialized() && m_priceText != null)
		{
			if(m_formatString == string.Empty){
				m_priceText.text = Bootstrap.Instance.Purchaser.GetLocalisedPrice(m_id);
			}else{
				m_priceText.text = I2.Loc.ScriptLocalization.GetFormat(m_formatString,Bootstrap.Instance.Purchaser.GetLocalisedPrice(m_id));
			}
		}
	}

	private void FinishedReceipt(Product result){

		Bootstrap.Instance.PlayfabManager.ValidateReceipt(result.receipt,result.metadata.isoCurrencyCode,result.metadata.localizedPrice,(int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id,"GM"),OnSuccess,OnError);

	}

	void OnSuccess(object notUsed)
	{
		VisualDismissBlocker();
		m_blockingMessageManager.ClearErrorMessages();
		if(m_gotoCanvas != null)
		{
			WallController.instance.GoToWallByMenu(m_gotoCanvas);
		}

		int cash = (int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id,"CN");
		if(cash != 0)
		{
			Bootstrap.Instance.PlayfabManager.AddCurrency("CN",cash);
		}

		int gold = (int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id,"GM");
		if(gold != 0)
		{
			Bootstrap.Instance.PlayfabManager.AddCurrency("GM",gold);
		}

		if(m_id.Equals("com.drasatec.crashclub.starterpack"))
		{
			PlayerPrefs.SetString("StarterPackAvailable",string.Empty);
			PlayerPrefs.Save();
		}
	}

	public void OnError(object notUsed, PlayFab.PlayFabError error)
	{
		VisualDismissBlocker();
		m_blockingMessageManager.CreateGenericMessage("Purchase","Error","Purchase Failed","OK");
	}
}
