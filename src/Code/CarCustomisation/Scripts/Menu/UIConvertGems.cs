/*
 * Requests a currency purchase by ID and reports the result with pop-ups.
 */
using UnityEngine;

public class UIConvertGems : MonoBehaviour {

    [SerializeField]
    protected UIBlockingMessageManager m_messageManager;

    [SerializeField]
    protected UIMenuGenericMessagePopUp m_errorMessage;

    [SerializeField]
    protected UIMenuGenericMessagePopUp m_successMessage;

    public void ConvertGems(string ID)
    {
        // A false return means the purchase never started, which is reported as not enough gems.
        // Otherwise PurchaseCallback chooses success or error.
        if (!Bootstrap.Instance.PlayfabManager.TryPurchaseCurrency(ID, PurchaseCallback))
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughGems);
        }
    }

    public void PurchaseCallback(bool success)
    {
        m_messageManager.CreatePrefilledMessage(success ? m_successMessage : m_errorMessage);
    }

}
