/*
 * Shows the gem tutorial message once per device, when the "GemTutorial2" key is unset and
 * HasCurrency("GM", 1) holds. Otherwise it joins a random room, and it always joins one when there
 * is no Bootstrap.
 */
using UnityEngine;

public class UIGemTutorial : MonoBehaviour
{
    [SerializeField] UIBlockingMessageManager m_messages;
    [SerializeField] UIStartGame m_startGame;

    public void Check()
    {
        if( Bootstrap.Instance != null )
        {
            if( !PlayerPrefs.HasKey("GemTutorial2") &&
                Bootstrap.Instance.PlayfabManager.HasCurrency("GM", 1) )
            {
                m_messages.CreatePrefilledMessage(m_messages.m_gemTutorial);
                // Saving the key at once stops the message from appearing again.
                PlayerPrefs.SetInt("GemTutorial2", 1);
                PlayerPrefs.Save();
            }
            else
            {
                m_startGame.JoinRandomRoom();
            }
        }
        else
        {
            m_startGame.JoinRandomRoom();
        }
    }
}
