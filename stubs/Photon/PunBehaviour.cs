// Stand-in for Photon PUN classic's script base classes (namespace Photon): PhotonNetwork sends PUN's callbacks by name to every live
// MonoBehaviour; PunBehaviour declares the ones the game's scripts override as public virtual.
namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}

	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToMaster()
		{
		}

		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
		}

		public virtual void OnConnectionFail(DisconnectCause cause)
		{
		}

		public virtual void OnDisconnectedFromPhoton()
		{
		}

		public virtual void OnJoinedLobby()
		{
		}

		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
		{
		}

		public virtual void OnJoinedRoom()
		{
		}

		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
		}

		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
		{
		}

		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
		}
	}
}
