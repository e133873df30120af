/*
 * One-time token purchase button. Each enable resets it to show its price. Update disables it
 * while the local car has fewer tokens than m_tokenCost. SpendToken charges the shop once and
 * swaps the price for a tick.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonCheckForTokens : MonoBehaviour
{
    private Button3D m_button;

    [SerializeField]
    private int m_tokenCost;

    [SerializeField]
    private ShopUIController m_shop;

    [SerializeField]
    private Text m_priceText;

    [SerializeField]
    private GameObject m_priceObject;

    [SerializeField]
    private GameObject m_tick;

    private bool m_isSelected;

    private void OnEnable()
    {
        m_isSelected = false;
        m_priceText.text = m_tokenCost.ToString();
        m_priceObject.SetActive(true);
        m_tick.SetActive(false);
        GetComponent<Button3D>().isDisabled = false;
    }

    private void OnDisable()
    {
        // Clearing the cache makes the next Update fetch the button again and re-enable it before
        // any token check runs.
        m_button = null;
    }

    private void Update()
    {
        if (m_button == null)
        {
            m_button = GetComponent<Button3D>();
            m_button.isDisabled = false;
        }
        else if (Car.LocalPlayerCar.Tokens < m_tokenCost && !m_isSelected)
        {
            m_button.isDisabled = true;
        }
    }

    public void SpendToken()
    {
        // Repeat presses after a purchase are ignored until the next OnEnable.
        if (m_isSelected)
        {
            return;
        }
        m_shop.BuyAThing(m_tokenCost);
        m_isSelected = true;
        m_priceObject.SetActive(false);
        m_tick.SetActive(true);
        GetComponent<Button3D>().isDisabled = true;
    }
}
