// Stand-in for Photon PUN classic's option and value types (global namespace): what the game passes to PhotonNetwork, kept as given.
using System;
using ExitGames.Client.Photon;

public class RoomOptions
{
	public byte MaxPlayers;
	public int PlayerTtl;
	public int EmptyRoomTtl;
	public bool PublishUserId;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
}

// Only the default lobby exists on the local server.
public class TypedLobby
{
}

public class RaiseEventOptions
{
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();

	public byte SequenceChannel;
}

public enum CustomAuthenticationType : byte
{
	Custom = 0,
}

public class AuthenticationValues
{
	public CustomAuthenticationType AuthType { get; set; }
	public string AuthGetParameters { get; set; }

	public virtual void AddAuthParameter(string key, string value)
	{
		string ampersand = string.IsNullOrEmpty(AuthGetParameters) ? "" : "&";
		AuthGetParameters = string.Format("{0}{1}{2}={3}", AuthGetParameters, ampersand, Uri.EscapeDataString(key), Uri.EscapeDataString(value));
	}
}

public enum CloudRegionCode
{
	none = 4,
}

// The local server never drops or refuses the client, so no cause is ever given.
public enum DisconnectCause
{
}

public class ServerSettings
{
	public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
}

public class SceneManagerHelper
{
	public static string ActiveSceneName { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }
}
