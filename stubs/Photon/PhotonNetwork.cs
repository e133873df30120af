// Stand-in for Photon PUN classic (the game's server): one local room on this machine. Connect, lobby and room calls answer on a later
// frame with PUN's callbacks, sent by name to every live MonoBehaviour as PUN does; RaiseEvent comes back to the local OnEventCall as a
// remote client would get it (the local server hands every event to the one client there); room properties are kept. As the game's
// server it sends a client that joins a room its SPAWN_PLAYER; a test playing the server raises the others (StandInServerEvent).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	enum State { Disconnected, Connecting, OnMaster, InLobby, Joining, Joined, Leaving, Returning, Disconnecting }

	// The one room of the local server: kept while someone is in it, and for its EmptyRoomTtl after.
	sealed class LocalRoom
	{
		public string name;
		public byte maxPlayers;
		public bool visible;
		public int playerTtl, emptyRoomTtl;
		public Hashtable properties;
		public string[] lobbyProperties;
		public int players, lastActor, lastViewID;
		public float emptySince;

		public bool Alive { get { return players > 0 || (Time.realtimeSinceStartup - emptySince) * 1000f < emptyRoomTtl; } }

		// JoinRandomRoom's matchmaking: open to the lobby, not full, and the expected values among the properties the lobby lists.
		public bool Matches(Hashtable expected, byte expectedMaxPlayers)
		{
			if (!visible || (maxPlayers != 0 && players >= maxPlayers) || (expectedMaxPlayers != 0 && expectedMaxPlayers != maxPlayers))
				return false;
			if (expected != null)
				foreach (KeyValuePair<object, object> e in expected)
					if (Array.IndexOf(lobbyProperties, e.Key) < 0 || !Equals(properties[e.Key], e.Value))
						return false;
			return true;
		}
	}

	const short NoRandomMatchFound = 32760;
	const short GameIdAlreadyExists = 32766;
	const string BestRegionKey = "PUNCloudBestRegion";

	public delegate void EventCallback(byte eventCode, object content, int senderId);
	public static EventCallback OnEventCall;
	public static AuthenticationValues AuthValues;
	public static ServerSettings PhotonServerSettings = new ServerSettings();
	public static readonly PhotonPeer networkingPeer = new PhotonPeer();

	static State s_state;
	static State s_stateBeforeJoin;
	static LocalRoom s_room;
	static bool s_inRoom;
	static int s_visit;
	static int s_generation;

	public static PhotonPlayer player { get; private set; } = new PhotonPlayer();

	public static int ServerTimestamp { get { return (int)(Time.realtimeSinceStartup * 1000f); } }

	// Forgets the connection, the room, OnEventCall, the registered types and the local player: a fresh client and server, for a test.
	public static void ResetStandIn()
	{
		s_generation++;
		s_state = State.Disconnected;
		s_room = null;
		s_inRoom = false;
		OnEventCall = null;
		AuthValues = null;
		PhotonServerSettings = new ServerSettings();
		player = new PhotonPlayer();
		networkingPeer.RoundTripTime = 0;
		PhotonPeer.ResetTypes();
	}

	public static void OverrideBestCloudServer(CloudRegionCode region)
	{
		if (region == CloudRegionCode.none)
			PlayerPrefs.DeleteKey(BestRegionKey);
		else
			PlayerPrefs.SetString(BestRegionKey, region.ToString());
	}

	// Any address reaches the local server; it has no authentication service, so AuthValues are accepted as they are.
	public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion)
	{
		return Connect("ConnectToMaster");
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		return Connect("ConnectUsingSettings");
	}

	static bool Connect(string caller)
	{
		if (s_state != State.Disconnected)
		{
			Debug.LogWarning(caller + "() was called while the client is not disconnected. State: " + s_state);
			return false;
		}
		s_state = State.Connecting;
		Later(State.Connecting, () =>
		{
			s_state = State.OnMaster;
			Send("OnConnectedToMaster", null);
		});
		return true;
	}

	public static void Disconnect()
	{
		if (s_state == State.Disconnected || s_state == State.Disconnecting)
			return;
		s_state = State.Disconnecting;
		Later(State.Disconnecting, () =>
		{
			s_state = State.Disconnected;
			ExitRoom();
			Send("OnDisconnectedFromPhoton", null);
		});
	}

	static bool OnMasterServer(string caller)
	{
		if (s_state == State.OnMaster || s_state == State.InLobby)
			return true;
		Debug.LogError(caller + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	public static bool JoinLobby()
	{
		if (!OnMasterServer("JoinLobby"))
			return false;
		int generation = s_generation;
		Later(() =>
		{
			if (generation != s_generation || (s_state != State.OnMaster && s_state != State.InLobby))
				return;
			s_state = State.InLobby;
			Send("OnJoinedLobby", null);
		});
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (!OnMasterServer("JoinRandomRoom"))
			return false;
		Hashtable expected = StringKeys(expectedCustomRoomProperties);
		BeginJoin();
		Later(State.Joining, () =>
		{
			if (s_room != null && s_room.Alive && s_room.Matches(expected, expectedMaxPlayers))
				EnterRoom(false);
			else
				JoinFailed("OnPhotonRandomJoinFailed", NoRandomMatchFound, "No match found");
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!OnMasterServer("CreateRoom"))
			return false;
		RoomOptions options = roomOptions ?? new RoomOptions();
		LocalRoom room = new LocalRoom
		{
			name = roomName ?? Guid.NewGuid().ToString(),
			maxPlayers = options.MaxPlayers,
			visible = options.IsVisible,
			playerTtl = options.PlayerTtl,
			emptyRoomTtl = options.EmptyRoomTtl,
			properties = (Hashtable)PhotonPeer.Pack(StringKeys(options.CustomRoomProperties) ?? new Hashtable())(),
			lobbyProperties = (string[])(options.CustomRoomPropertiesForLobby ?? new string[0]).Clone(),
		};
		BeginJoin();
		Later(State.Joining, () =>
		{
			if (s_room != null && s_room.Alive && s_room.name == room.name)
				JoinFailed("OnPhotonCreateRoomFailed", GameIdAlreadyExists, "A game with the specified id already exist.");
			else
			{
				s_room = room;
				EnterRoom(true);
			}
		});
		return true;
	}

	static void BeginJoin()
	{
		s_stateBeforeJoin = s_state;
		s_state = State.Joining;
	}

	static void JoinFailed(string callback, short code, string message)
	{
		s_state = s_stateBeforeJoin;
		Send(callback, new object[] { code, message });
	}

	static void EnterRoom(bool created)
	{
		s_state = State.Joined;
		s_inRoom = true;
		s_visit++;
		s_room.players++;
		player.ID = ++s_room.lastActor;
		if (created)
			Send("OnCreatedRoom", null);
		Send("OnJoinedRoom", null);
		// the server spawns the player: view ID, the origin as spawn point (x, y, z), heading, an unread item, score (Game reads it)
		StandInServerEvent(1, new object[] { ++s_room.lastViewID, 0f, 0f, 0f, 0f, null, 0 });
	}

	static void ExitRoom()
	{
		if (!s_inRoom)
			return;
		s_inRoom = false;
		if (--s_room.players == 0)
			s_room.emptySince = Time.realtimeSinceStartup;
		player.ID = -1;
		Send("OnLeftRoom", null);
	}

	// Leaving goes back to the master server: OnLeftRoom, then OnConnectedToMaster on the frame after.
	public static bool LeaveRoom()
	{
		if (s_state != State.Joined)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + s_state);
			return false;
		}
		s_state = State.Leaving;
		Later(State.Leaving, () =>
		{
			s_state = State.Returning;
			ExitRoom();
			Later(State.Returning, () =>
			{
				s_state = State.OnMaster;
				Send("OnConnectedToMaster", null);
			});
		});
		return true;
	}

	// Deletes the local player's custom properties (all of them for null), on this client only, as PUN does.
	public static void RemovePlayerCustomProperties(string[] customPropertiesToDelete)
	{
		if (customPropertiesToDelete == null || customPropertiesToDelete.Length == 0)
		{
			player.customProperties = new Hashtable();
			return;
		}
		foreach (string key in customPropertiesToDelete)
			player.customProperties.Remove(key);
	}

	// The content is serialized now and rebuilt for the receiver; the local OnEventCall gets it on a later frame, while still in the room.
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		if (s_state != State.Joined || eventCode >= 200)
		{
			Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
			return false;
		}
		Deliver(eventCode, eventContent, player.ID);
		return true;
	}

	// The server's own event to the client in the room (sender 0), as the game's server raises it; for a test playing the server.
	public static void StandInServerEvent(byte eventCode, object eventContent)
	{
		Deliver(eventCode, eventContent, 0);
	}

	static void Deliver(byte eventCode, object eventContent, int sender)
	{
		Func<object> content = PhotonPeer.Pack(eventContent);
		int visit = s_visit;
		Later(() =>
		{
			if (s_inRoom && visit == s_visit && OnEventCall != null)
				OnEventCall(eventCode, content(), sender);
		});
	}

	// Custom properties have string keys only; PUN drops the others.
	internal static Hashtable StringKeys(Hashtable table)
	{
		if (table == null)
			return null;
		Hashtable result = new Hashtable();
		foreach (KeyValuePair<object, object> e in table)
			if (e.Key is string)
				result[e.Key] = e.Value;
		return result;
	}

	// Runs an answer of the server on the next frame (a reset in between drops it); an exception is logged, as Unity does.
	static void Later(Action action)
	{
		int generation = s_generation;
		Engine.NextFrame(() =>
		{
			if (generation != s_generation)
				return;
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		});
	}

	// An answer to the operation that put the client into this state: dropped if something else changed the state first.
	static void Later(State expected, Action action)
	{
		Later(() =>
		{
			if (s_state == expected)
				action();
		});
	}

	// PUN's SendMonoMessage: the method by name on every GameObject with a live MonoBehaviour.
	static void Send(string method, object argument)
	{
		List<GameObject> targets = new List<GameObject>();
		foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			if (!targets.Contains(b.gameObject))
				targets.Add(b.gameObject);
		foreach (GameObject g in targets)
			if (g != null)
				g.SendMessage(method, argument, SendMessageOptions.DontRequireReceiver);
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; } = -1;
	public string name { get; set; } = "";
	public Hashtable customProperties { get; internal set; } = new Hashtable();
}
