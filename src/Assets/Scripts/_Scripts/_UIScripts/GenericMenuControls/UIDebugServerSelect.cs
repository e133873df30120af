/*
 * Applies the checked debug options to Bootstrap's PhotonManager on click. Master options set the
 * server address from a fixed string or an input field, and room options set the join mode and
 * room name. Options are scanned in order, so if several are checked the last one wins.
 */
using UnityEngine;

public class UIDebugServerSelect : MonoBehaviour {

    [SerializeField]
    UIDebugServerOptions[] m_masterServerOptions;
    [SerializeField]
    public UIDebugServerOptions[] m_roomOptions;
	
    public void OnClick()
    {
        // Handle Master server connection
        foreach (var masterOption in m_masterServerOptions)
        {
            // A master option with a room behaviour only logs an error and changes nothing.
            if (masterOption.m_checked)
            {
                if (masterOption.m_behaviour == UIDebugServerOptions.Behaviour.SetMasterHard)
                {
                    Bootstrap.Instance.PhotonManager.MasterServerAddress = masterOption.m_stringValue;
                }
                else if (masterOption.m_behaviour == UIDebugServerOptions.Behaviour.SetMasterField)
                {
                    Bootstrap.Instance.PhotonManager.MasterServerAddress = masterOption.m_inputField.text;
                } 
                else
                {
                    Debug.LogError("Master server option has incorrect behaviour!");
                }
            }
        }

        // Handle Room connection
        foreach (var roomOption in m_roomOptions)
        {
            if (roomOption.m_checked)
            {
                // Private and public creation take the room name from the input field.
                // JoinRoomExisting leaves RoomName unchanged, and BestFit clears it. Master
                // behaviours reach default and are ignored.
                switch (roomOption.m_behaviour)
                {
                    case UIDebugServerOptions.Behaviour.SetRoomPrivate:
                        {
                            Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.CreatePrivate;
                            Bootstrap.Instance.PhotonManager.RoomName = roomOption.m_inputField.text;
                        }
                        break;
                    case UIDebugServerOptions.Behaviour.SetRoomPublic:
                        {
                            Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.CreatePublic;
                            Bootstrap.Instance.PhotonManager.RoomName = roomOption.m_inputField.text;
                        }
                        break;
                    case UIDebugServerOptions.Behaviour.JoinRoomExisting:
                        {
                            Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.JoinExisting;
                        }
                        break;
                    case UIDebugServerOptions.Behaviour.JoinRoomBest:
                        {
                            Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.BestFit;
                            Bootstrap.Instance.PhotonManager.RoomName = string.Empty;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
