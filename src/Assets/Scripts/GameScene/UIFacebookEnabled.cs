/*
 * On enable, shows the connect button when the account has no Facebook link and the connected
 * button when it has one, hiding the other. Either reference may be unassigned, and nothing
 * changes without a Bootstrap instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFacebookEnabled : MonoBehaviour
{
    [SerializeField]
    private GameObject m_facebookConnectButton;

    [SerializeField]
    private GameObject m_connectedButton;

    void OnEnable()
    {
        if (Bootstrap.Instance == null)
        {
            return;
        }

        if (!Bootstrap.Instance.PlayfabManager.IsFacebookLinked)
        {
            if (m_facebookConnectButton != null)
            {
                m_facebookConnectButton.SetActive(true);
            }

            if (m_connectedButton != null)
            {
                m_connectedButton.SetActive(false);
            }
        }
        else
        {
            if (m_facebookConnectButton != null)
            {
                m_facebookConnectButton.SetActive(false);
            }

            if (m_connectedButton != null)
            {
                m_connectedButton.SetActive(true);
            }
        }
    }
}
