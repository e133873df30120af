/*
 * Lets the player buy one more car slot with the "GM" currency. On enable it hides itself once the
 * inventory has reached its slot cap, and shows the next slot's price. AttemptPurchase checks the
 * balance locally, shows a loading swirl and hands BuySlot to the Playfab manager as a callback.
 * BuySlot then either clears the swirl and rebuilds the wall canvas, or shows the error pop-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarSlotManager : MonoBehaviour {

    [SerializeField]
    private Text m_priceText;

    [SerializeField]
    private WallController m_wallController;

    [SerializeField]
    private UIBlockingMessageManager m_blockingMessageManager;

    [SerializeField]
    private UIMenuGenericMessagePopUp m_error;

    private void OnEnable()
    {
        if (Bootstrap.Instance != null)
        {
            // Once owned slots reach the cap there is nothing left to buy, so the whole button
            // deactivates; the price text is still filled in.
            if (Bootstrap.Instance.InventoryManager.CarSlots >= Bootstrap.Instance.InventoryManager.MaxSlots)
            {
                this.gameObject.SetActive(false);
            }
            SetupPrice();
        }
    }

    private void SetupPrice()
    {
        if (Bootstrap.Instance != null)
        {
            m_priceText.text = Bootstrap.Instance.InventoryManager.NextSlotPrice.ToString();
        }
        else
        {
            // Without a Bootstrap there is no inventory to read a price from, so a dash is shown.
            m_priceText.text = "-";
        }
    }

    public void AttemptPurchase()
    {
        if (Bootstrap.Instance == null)
        {
            // With no Bootstrap the purchase cannot go ahead, so the generic error pop-up is
            // shown.
            m_blockingMessageManager.CreatePrefilledMessage(m_error);
            return;
        }

        //Check if we can afford, if not the cancel
        if (!Bootstrap.Instance.PlayfabManager.HasCurrency("GM", Bootstrap.Instance.InventoryManager.NextSlotPrice))
        {
            m_blockingMessageManager.CreatePrefilledMessage(m_blockingMessageManager.m_notEnoughGems);
            return;
        }

        //Now commit the purchase in Playfab
        m_blockingMessageManager.CreatePrefilledMessage(m_blockingMessageManager.m_loadingSwirlMessageTemplate);
        // BuySlot is passed as the completion callback and gets true or false once Playfab
        // answers.
        Bootstrap.Instance.PlayfabManager.BuySlot(BuySlot);
    }

    private void BuySlot(bool result)
    {
        if (result)
        {
            m_blockingMessageManager.DismissMessage(false);
            // Rebuilding the current wall canvas updates the slot count, and through OnEnable it
            // can hide this button once the cap is reached.
            m_wallController.ResetCurrentCanvas();
        }
        else
        {
            m_blockingMessageManager.CreatePrefilledMessage(m_error);
            m_blockingMessageManager.DismissMessage(false);
        }
    }
}
