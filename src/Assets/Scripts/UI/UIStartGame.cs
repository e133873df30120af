/*
 * Starts matchmaking from the menu. It shows the loading popup through the blocking message
 * manager, asks the Photon manager to join a random room, then plays menu audio keyed to the local
 * player's car.
 */
using UnityEngine;

public class UIStartGame : MonoBehaviour
{
	public UIBlockingMessageManager m_messageManager;

    [SerializeField]
    private UIMenuGenericMessagePopUp m_loadingScreen;

    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioCollection m_playAudioLink;



	public void JoinRandomRoom()
	{
        m_messageManager.CreatePrefilledMessage(m_loadingScreen);
		Bootstrap.Instance.PhotonManager.JoinRandomRoom();

        // The audio is skipped when no local car exists.
        if (Car.LocalPlayerCar != null) {
            m_playAudioLink.Play(Car.LocalPlayerCar.m_carDefinition.m_carMakeAndModel.m_audioKey);
        }
	}

}
