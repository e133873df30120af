/*
 * When Escape is released, shows the configured popup and disables this object, so further presses
 * are ignored until it is re-enabled.
 */
using UnityEngine;

public class UIAndroidQuitCaller : MonoBehaviour
{
    [SerializeField]
    private UIMenuGenericMessagePopUp m_message;
    [SerializeField]
    private UIBlockingMessageManager m_manager;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
			m_manager.CreatePrefilledMessage(m_message);
			gameObject.SetActive(false);
        }
    }
}
