/*
 * Copies the bootstrap ticker text into a text field on Start and again whenever UpdateNews is
 * called. Without a ticker, the field keeps its current text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageOfTheDay : MonoBehaviour
{
    #region Unity inspector variables
    [SerializeField]
    private Text m_textField;
    #endregion

    #region Class routines
    // Use this for initialization
    private void Start()
    {
        UpdateNews();
    }

    public void UpdateNews()
    {
        if (Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null && Bootstrap.Instance.PlayfabManager.HaveTicker)
        {
            m_textField.text = Bootstrap.Instance.PlayfabManager.TickerBody;
        }
    }
    #endregion
}
