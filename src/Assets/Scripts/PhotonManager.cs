/*
 * Connects to Photon, runs matchmaking and routes incoming network events to handlers registered
 * per event code. JoinRandomRoom connects with PlayFab credentials; OnConnectedToMaster joins the
 * lobby, and OnJoinedLobby pauses dispatch, then either walks the list of room-property filters
 * through TryJoinNewRoom and OnPhotonRandomJoinFailed or creates a debug room directly. When every
 * filter fails, CreateRoom publishes a room whose properties the filters can match. Events that
 * arrive while paused are queued and replayed in order by SetPaused(false). Disconnect clears a
 * flag so the following lobby join disconnects instead of matchmaking.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using PlayFab.ClientModels;

public class PhotonManager : Photon.PunBehaviour
{

    /// <summary>
    /// Bit flags allow regions to be combined; SetupLobbyRegionMode tests the AU and US bits one by
    /// one when the mode is neither Dev nor All.
    /// </summary>
    [FlagsAttribute]
    public enum PhotonLobbyMode
    {
        None = 0,
        RegionDev = 1 << 0,
        RegionAll = 1 << 1,
        RegionAU = 1 << 2,
        RegionUS = 1 << 3,
    }

    /// <summary>
    /// Handler signature: the Photon sender ID and the raw event content.
    /// </summary>
    public delegate void PhotonEvent(int sender, object data);

    /// <summary>
    /// Codes fall into numeric bands: server codes from 0, player codes from 48, debug codes from
    /// 96. OnEvent consumes Debug.VERSION itself and never passes it to handlers.
    /// </summary>
    public struct EvtCode
    {
        public struct Server
        {
            public const int CREATE_PLAYER = 0,
                             SPAWN_PLAYER = 1,
                             PLAYER_DEATH = 2,
                             KILLED_LEADER = 3,
                             RESPAWN_PLAYER = 4,
                             UNREGISTER_ROI = 5,
                             REMOVE_UPGRADE = 6,
                             PLAYER_REWARDS = 7,
                             RESPAWN_SMASHABLE = 8,
                             UPDATE_HEALTH = 9,
                             MIGRATE_REQUEST = 10,
                             MIGRATE_FINISHED = 11,
                             ASSIST_KILL = 12,
                             SPAWN_TOKEN = 13,
                             DAILY_GEMS = 14,
                             LEADERBOARD = 15,
                             LEADER_POSITION = 16,
                             MAP_UPDATE = 17,
                             MOVEMENT = 18,
                             FIRE_WEAPON = 19,
                             EQUIP_WEAPON = 20,
                             REMOVE_WEAPON = 21,
                             APPLY_UPGRADE = 22,
                             TOKEN_AMOUNT = 23,
                             SHOW_EMOJI = 24,
                             SEND_HEAL = 25,
                             SEND_TEAM_INFO = 26,
                             PURCHASE_INFO = 27,
                             REPORT_ERROR = 28,
                             STOP_BOOST = 29;
        }

        public struct Player
        {
            public const int MOVEMENT = 48,
                             FIRE_WEAPON = 49,
                             EQUIP_WEAPON = 50,
                             REMOVE_WEAPON = 51,
                             BUY_UPGRADE = 52,
                             TOKEN_COLLECT = 53,
                             SHOW_EMOJI = 54,
                             SEND_HEAL = 55,
                             REQUEST_TEAM_INFO = 56,
                             BUY_REPAIR = 57,
                             POLL_ROI = 58,
                             CHOOSE_TEAM = 59,
                             SELF_DESTRUCT = 60,
                             MIGRATE_RESPONSE = 61,
                             START_BOOST = 62,
                             REFILL_BOOST = 63,
                             BUY_LANDING = 64,
                             BUY_SHIELD = 65,
                             USE_SHOP = 66,
                             ROI_PULSE = 67,
                             GEM_COLLECT = 68,
                             PURCHASE_SELECT = 69,
                             PURCHASE_PREGAME = 70;
        }

        public struct Debug
        {
            public const int LIST_SPAWNERS = 96,
                             GET_ID = 97,
                             AI_SPAWN = 98,
                             AI_REMOVE = 99,
                             VERSION = 100,
                             NUKE_ROOM = 101,
                             ALWAYS_MISS = 102,
                             RESET_DAILY = 103,
                             APPLY_SHIELD = 104,
                             GIVE_TOKEN = 105,
                             CHECK_SMASHABLE = 106,
                             SMASHABLE_CHECKSUM = 107,
                             REPORT_PLAYER_LIST = 108;
        }
    }

    /// <summary>
    /// Chooses the branch in OnJoinedLobby: BestFit runs priority matchmaking, and the two Create
    /// modes make a room that differs only in visibility. JoinExisting matches no case in that
    /// switch.
    /// </summary>
    public enum DebugRoomMode
    {
        BestFit,
        CreatePrivate,
        CreatePublic,
        JoinExisting,
    }

    enum RoomType
    {
        JUVENILE,
        NEW_ROOM,
        OPTIMAL,
        ANY,
        OVERFILL
    }

    /// <summary>
    /// One event held back while paused, with the arguments OnEvent needs to replay it.
    /// </summary>
    class MessageQueueObject
    {
        public byte m_code;
        public int m_sender;
        public object m_content;

        public MessageQueueObject(byte code, object content, int sender)
        {
            m_code = code;
            m_content = content;
            m_sender = sender;
        }
    }

    /// <summary>
    /// Compared with the third element of the VERSION payload; a match clears ServerLoadError, and
    /// any other value becomes the error text.
    /// </summary>
    const string CORRECT_SERVER_LOAD_CODE = "ABCDEF";
    /// <summary>
    /// One multicast delegate per event code, maintained by AddEventHandler and RemoveEventHandler.
    /// </summary>
    Dictionary<byte, PhotonEvent> m_eventDictionary = new Dictionary<byte, PhotonEvent>();
    /// <summary>
    /// Set to RegionDev by SetupLobbyRegionMode during Start.
    /// </summary>
    PhotonLobbyMode m_lobbyMode = PhotonLobbyMode.RegionDev;
    /// <summary>
    /// Stored as the Version key in every priority filter and new room, so filters only match rooms
    /// created with the same value.
    /// </summary>
    [SerializeField] public int m_gameMatchVersion = 1;
    [SerializeField] string m_masterServerAddress = "203.0.113.10";
    bool m_paused = false;
    /// <summary>
    /// Threshold in milliseconds, compared by IsHighLatency with half the round-trip time.
    /// </summary>
    [SerializeField] float m_maxPing;
    /// <summary>
    /// An empty value is turned into null when creating rooms, so Photon assigns the name.
    /// </summary>
    string m_roomName = string.Empty;
    string m_serverVersion = string.Empty;
    [SerializeField] string m_roomId = string.Empty;
    /// <summary>
    /// Defaults to BestFit, the first enum value, until JoinMode is set.
    /// </summary>
    DebugRoomMode m_debugJoinMode;
    /// <summary>
    /// Ordered filters tried one after another; if they stay empty, TryJoinNewRoom goes straight to
    /// CreateRoom.
    /// </summary>
    Hashtable[] m_joinPriority = new Hashtable[0];
    Hashtable[] m_migratePriority = new Hashtable[0];
    /// <summary>
    /// Stays empty until a VERSION event reports a load code other than the expected one.
    /// </summary>
    string m_serverLoadError = string.Empty;
    [SerializeField] bool m_useFinalServer;
    RoomType m_tryingRoom = RoomType.ANY;
    /// <summary>
    /// Position in Priority of the filter being tried; TryJoinNewRoom resets it and each
    /// random-join failure advances it.
    /// </summary>
    int m_tryingIndex;
    /// <summary>
    /// Cleared by Disconnect. When false, the next OnJoinedLobby sets it back to true and
    /// disconnects.
    /// </summary>
    bool m_acceptLobby = true;

    /// <summary>
    /// Events received while paused, in arrival order.
    /// </summary>
    List<MessageQueueObject> m_messageQueue = new List<MessageQueueObject>();

    /// <summary>
    /// Reads m_migrating on every access, so a change during a matchmaking walk makes the current
    /// index apply to the other list.
    /// </summary>
    Hashtable[] Priority
    {
        get
        {
            return (Bootstrap.Instance.m_migrating ? m_migratePriority : m_joinPriority);
        }
    }

    /// <summary>
    /// Turns each JSON object in the PlayFab priority arrays into a Hashtable that holds the
    /// Version key plus one boolean per field. For example, {"Juvenile":true} becomes {Version:
    /// m_gameMatchVersion, Juvenile: true}. A null or empty array keeps the previous list. An entry
    /// must not contain a Version key, because Hashtable.Add throws on a duplicate key.
    /// </summary>
    public void BuildPriorities()
    {
        JSONObject priority = Bootstrap.Instance.PlayfabManager.GetJoinPriority();
        if (priority != null && priority.Count > 0)
        {
            m_joinPriority = new Hashtable[priority.Count];

            for (int i = 0; i < priority.Count; i++)
            {
                m_joinPriority[i] = new Hashtable
                {
                    {"Version", m_gameMatchVersion }
                };

                for (int j = 0; j < priority[i].Count; j++)
                {
                    m_joinPriority[i].Add(priority[i].keys[j], priority[i][j].AsBool);
                }
            }
        }

        // Same conversion for the list used during migration.
        JSONObject migratePriority = Bootstrap.Instance.PlayfabManager.GetMigratePriority();
        if (migratePriority != null && migratePriority.Count > 0)
        {
            m_migratePriority = new Hashtable[migratePriority.Count];

            for (int i = 0; i < migratePriority.Count; i++)
            {
                m_migratePriority[i] = new Hashtable
                {
                    {"Version", m_gameMatchVersion }
                };

                for (int j = 0; j < migratePriority[i].Count; j++)
                {
                    m_migratePriority[i].Add(migratePriority[i].keys[j], migratePriority[i][j].AsBool);
                }
            }
        }
    }

    /// <summary>
    /// Only logs the chosen regions.
    /// </summary>
    void SetupLobbyRegionMode()
    {
        m_lobbyMode = PhotonLobbyMode.RegionDev;

        if (m_lobbyMode == PhotonLobbyMode.None)
        {
            Debug.LogWarning("There is no region mode set!  Falling back to RegionDev");
            m_lobbyMode = PhotonLobbyMode.RegionDev;
        }


        if (m_lobbyMode == PhotonLobbyMode.RegionAll)
        {
            Debug.Log("Photon using region: ALL - for release");
        }
        else if (m_lobbyMode == PhotonLobbyMode.RegionDev)
        {
            Debug.Log("Photon using region: DEV - for development");
        }
        else
        {
            StringBuilder strBulder = new StringBuilder();

            if ((m_lobbyMode & PhotonLobbyMode.RegionAU) != 0)
            {
                strBulder.Append("AU, ");
            }

            if ((m_lobbyMode & PhotonLobbyMode.RegionUS) != 0)
            {
                strBulder.Append("US, ");
            }


            // Strips the trailing comma and space, so AU plus US logs "AU, US".
            Debug.Log("Photon using region(s): " + strBulder.ToString().Substring(0, strBulder.ToString().Length - 2));
        }
    }

    public string MasterServerAddress
    {
        set { m_masterServerAddress = value; }
    }

    public DebugRoomMode JoinMode
    {
        set { m_debugJoinMode = value; }
    }

    public string RoomName
    {
        set { m_roomName = value; }
    }

    public string ServerVersion
    {
        get { return m_serverVersion; }
    }

    public string ServerLoadError
    {
        get { return m_serverLoadError; }
    }

    /// <summary>
    /// Will intercept any messages and will delay them until paused is set to false if set to true
    /// </summary>
    public void SetPaused(bool paused)
    {
        m_paused = paused;

        // Unpausing replays each queued event through OnEvent in arrival order, then empties the
        // queue so no event is delivered twice.
        if (!m_paused)
        {
            foreach (var message in m_messageQueue)
            {
                OnEvent(message.m_code, message.m_content, message.m_sender);
            }
            m_messageQueue.Clear();
        }
    }

    /// <summary>
    /// Hooks OnEvent before any connection exists, so no event is missed.
    /// </summary>
    void Start()
    {
        PhotonNetwork.OnEventCall += OnEvent;

        SetupLobbyRegionMode();

        // Custom types get fixed codes 1 to 5; a peer needs the same code and serializer pair to
        // decode them.
        PhotonPeer.RegisterType(typeof(Spawner), (byte)1, Spawner.Serialize, Spawner.Deserialize);
        PhotonPeer.RegisterType(typeof(LeaderboardEntry), (byte)2, LeaderboardEntry.Serialize, LeaderboardEntry.Deserialize);
        PhotonPeer.RegisterType(typeof(Car.NetworkSyncPacket), (byte)3, Car.NetworkSyncPacket.Serialize, Car.NetworkSyncPacket.Deserialize);
        PhotonPeer.RegisterType(typeof(WeaponFireRequest), (byte)4, WeaponFireRequest.Serialize, WeaponFireRequest.Deserialize);
        PhotonPeer.RegisterType(typeof(WeaponFireResult), (byte)5, WeaponFireResult.Serialize, WeaponFireResult.Deserialize);

        // Priorities are built from PlayFab data at startup; calling BuildPriorities again
        // rebuilds them.
        BuildPriorities();
    }

    /// <summary>
    /// Custom authentication sends the PlayFab ID and auth token as username and token.
    /// </summary>
    void ConnectToMasterServer()
    {
        AuthenticationValues authValues = new AuthenticationValues();
        authValues.AuthType = CustomAuthenticationType.Custom;
        authValues.AddAuthParameter("username", Bootstrap.Instance.PlayfabManager.PlayFabID);
        authValues.AddAuthParameter("token", Bootstrap.Instance.PlayfabManager.AuthToken);
        PhotonNetwork.AuthValues = authValues;

        // With m_useFinalServer off, connects directly to the configured address on port 5055.
        // Otherwise it chooses TCP or UDP from PlayFab and connects through the server settings,
        // using the match version as the game version.
        if (!m_useFinalServer)
        {
            Debug.Log("Connecting to " + m_masterServerAddress);
            PhotonNetwork.ConnectToMaster(m_masterServerAddress, 5055, string.Empty, string.Empty);
        }
        else
        {
            PhotonNetwork.PhotonServerSettings.Protocol = (Bootstrap.Instance.PlayfabManager.UseTCP) ? ExitGames.Client.Photon.ConnectionProtocol.Tcp : ExitGames.Client.Photon.ConnectionProtocol.Udp;

            PhotonNetwork.ConnectUsingSettings(m_gameMatchVersion.ToString());
        }
    }

    public bool IsHighLatency
    {
        get
        {
            // One-way latency is estimated as half the round trip; a 300 ms round trip against an
            // m_maxPing of 120 gives 150 > 120, so true.
            return ((PhotonNetwork.networkingPeer.RoundTripTime / 2) > m_maxPing);
        }
    }

    private void OnEvent(byte eventcode, object content, int senderid)
    {
        // VERSION is handled before the pause check, so the server version and load error update
        // even while paused.
        if (eventcode == PhotonManager.EvtCode.Debug.VERSION)
        {
            object[] serverData = content as object[];
            // The payload is an object array: elements 0 and 1 are joined as "a:b", and element 2
            // is checked against the expected load code.
            m_serverVersion = string.Format("{0}:{1}", serverData[0], serverData[1]);
            m_serverLoadError = CORRECT_SERVER_LOAD_CODE.Equals(serverData[2]) ? string.Empty : (string)serverData[2];

            return;
        }
        else if (m_paused)
        {
            m_messageQueue.Add(new MessageQueueObject(eventcode, content, senderid));

            // These two codes enable the game scene while paused; the event itself still waits in
            // the queue until unpausing.
            if (PhotonManager.EvtCode.Server.PURCHASE_INFO == eventcode
                || PhotonManager.EvtCode.Server.SPAWN_PLAYER == eventcode)
            {
                Bootstrap.Instance.EnableGameScene();
            }
        }
        else if (m_eventDictionary.ContainsKey(eventcode))
        {
            // Handler exceptions are logged rather than thrown out of Photon's callback; delegates
            // after the throwing one in the same chain do not run for that event.
            try
            {
                m_eventDictionary[eventcode](senderid, content);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }

    /// <summary>
    /// Starts from null on first use, then combines handlers. Adding the same handler twice makes
    /// it run twice per event.
    /// </summary>
    public void AddEventHandler(byte eventcode, PhotonEvent eventHandler)
    {
        if (!m_eventDictionary.ContainsKey(eventcode))
        {
            m_eventDictionary.Add(eventcode, null);
        }

        m_eventDictionary[eventcode] = m_eventDictionary[eventcode] + eventHandler;
    }

    public void RemoveAllEventHandlers()
    {
        m_eventDictionary.Clear();
    }

    /// <summary>
    /// Removes one instance of the handler. When none remain, the entry is deleted so ContainsKey
    /// only reports codes that still have handlers. Unknown codes are ignored.
    /// </summary>
    public void RemoveEventHandler(byte eventcode, PhotonEvent eventHandler)
    {
        if (!m_eventDictionary.ContainsKey(eventcode)) return;

        m_eventDictionary[eventcode] = m_eventDictionary[eventcode] - eventHandler;

        if (m_eventDictionary[eventcode] == null)
        {
            m_eventDictionary.Remove(eventcode);
        }
    }

    //Quick Match
    public override void OnConnectedToMaster()
    {
        // Joining the lobby leads to OnJoinedLobby, where matchmaking starts.
        PhotonNetwork.JoinLobby();

        base.OnConnectedToMaster();
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.Log("Failed!");

        // Only the main menu is told about the failure; in other scenes it is just logged.
        if (SceneManagerHelper.ActiveSceneName == "mainMenu")
        {
            GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_FAILED);
        }
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();

        if (m_acceptLobby)
        {
            Bootstrap.Instance.m_goToRewardsList = false;
            PhotonNetwork.RemovePlayerCustomProperties(null);

            GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_JOINED_LOBBY);
            // From here, game events are held until SetPaused(false), so handlers do not receive
            // them before the room is joined and the game scene is up.
            SetPaused(true);

            switch (m_debugJoinMode)
            {
                case DebugRoomMode.BestFit:
                    TryJoinNewRoom();
                    break;

                case DebugRoomMode.CreatePublic:
                    // Debug rooms carry no custom lobby properties, unlike CreateRoom; the public
                    // and private versions differ only in IsVisible.
                    RoomOptions options = new RoomOptions()
                    {
                        MaxPlayers = Constant.MaxOverfill,
                        PlayerTtl = Constant.PlayerTTL,
                        EmptyRoomTtl = Constant.EmptyRoomTTL,
                        PublishUserId = false,
                    };
                    PhotonNetwork.CreateRoom(m_roomName == string.Empty ? null : m_roomName, options, null);
                    break;

                case DebugRoomMode.CreatePrivate:
                    RoomOptions options2 = new RoomOptions()
                    {
                        MaxPlayers = Constant.MaxOverfill,
                        PlayerTtl = Constant.PlayerTTL,
                        EmptyRoomTtl = Constant.EmptyRoomTTL,
                        PublishUserId = false,
                        IsVisible = false
                    };
                    PhotonNetwork.CreateRoom(m_roomName == string.Empty ? null : m_roomName, options2, null);
                    break;
            }
        }
        else
        {
            // Reached after Disconnect: the flag is restored for the next connection, and the
            // client disconnects instead of matchmaking.
            m_acceptLobby = true;
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Restarts the walk at the first filter; each failure comes back through
    /// OnPhotonRandomJoinFailed, which tries the next one. An expected max-players value of 0
    /// accepts rooms of any size.
    /// </summary>
    public void TryJoinNewRoom()
    {
        m_tryingIndex = 0;

        if (Priority.Length > 0)
        {
            PhotonNetwork.JoinRandomRoom(Priority[m_tryingIndex], 0);
        }
        else
        {
            CreateRoom();
        }
    }

    public void JoinRandomRoom()
    {
        // Only starts the connection; the random join follows after OnConnectedToMaster and
        // OnJoinedLobby.
        ConnectToMasterServer();
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        base.OnPhotonRandomJoinFailed(codeAndMsg);

        // With three filters, failures at indices 0, 1 and 2 raise the index to 3, and the third
        // failure leads to CreateRoom.
        m_tryingIndex++;

        if (Priority.Length > m_tryingIndex)
        {
            Debug.LogFormat("Attempting room priority {0}", m_tryingIndex);
            PhotonNetwork.JoinRandomRoom(Priority[m_tryingIndex], 0);
        }
        else
        {
            CreateRoom();
        }
    }

    /// <summary>
    /// A new room starts as New and not Juvenile, Optimal or Overfilled, with the match version and
    /// an empty ID. All six keys are listed for the lobby so random-join filters can match against
    /// them.
    /// </summary>
    void CreateRoom()
    {
        Debug.Log("Creating new room...");

        RoomOptions options = new RoomOptions()
        {
            MaxPlayers = Constant.MaxOverfill,
            PlayerTtl = Constant.PlayerTTL,
            EmptyRoomTtl = Constant.EmptyRoomTTL,
            PublishUserId = false,
            CustomRoomProperties = new Hashtable
            {
                {"New", true },
                {"Juvenile", false },
                {"Optimal", false },
                {"Overfilled", false },
                {"Version", m_gameMatchVersion },
                {"ID", string.Empty }
            },
            CustomRoomPropertiesForLobby = new string[] { "New", "Juvenile", "Optimal", "Overfilled", "Version", "ID" }
        };

        PhotonNetwork.CreateRoom(m_roomName == string.Empty ? null : m_roomName, options, null);
    }

    public void Disconnect()
    {
        m_acceptLobby = false;
        // Leaves the room rather than disconnecting directly; the disconnect happens in
        // OnJoinedLobby once the cleared flag is seen.
        PhotonNetwork.LeaveRoom();
    }

    public override void OnJoinedRoom()
    {
        // Stored in PlayerPrefs, so it persists across sessions once any room has been joined.
        PlayerPrefs.SetInt("PlayedAGame", 1);

        Debug.Log("Joined a room!");
        // Resets the room type after every successful join.
        m_tryingRoom = RoomType.JUVENILE;
        Bootstrap.Instance.PlayfabManager.SendHeadStarts();
        GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_JOINED_ROOM);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // While the local car is dead, the departure is ignored and the base handler is skipped,
        // so the remote car stays registered.
        if (Car.LocalPlayerCar != null && Car.LocalPlayerCar.IsDead)
        {
            return;
        }

        Car.RemoveNetworkPlayer(otherPlayer.ID, true);

        base.OnPhotonPlayerDisconnected(otherPlayer);
    }

    public override void OnDisconnectedFromPhoton()
    {
        // A time scale of zero returns early, which skips both the scene change and the reset of
        // the suppress flag.
        if (Time.timeScale == 0f)
        {
            return;
        }

        Debug.Log("Disconnected in scene " + SceneManagerHelper.ActiveSceneName);
        // In the game scene, the disconnect error is flagged unless the client was heading to the
        // rewards list, and the main menu loads unless loading is suppressed.
        if (SceneManagerHelper.ActiveSceneName == "game")
        {
            if (!Bootstrap.Instance.m_goToRewardsList)
            {
                Bootstrap.Instance.m_showDisconnectError = true;
            }
            if (!Bootstrap.Instance.m_supressDisconnectMainMenuLoad)
            {
                SceneManager.LoadSceneAsync("mainMenu");
            }
        }
        // The suppress flag is cleared after one disconnect, so it affects only that one.
        if (Bootstrap.Instance.m_supressDisconnectMainMenuLoad)
        {
            Bootstrap.Instance.m_supressDisconnectMainMenuLoad = false;
        }
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        // As on a failed connect, only the main menu raises PHOTON_FAILED, but here the base
        // handler is always called.
        if (SceneManagerHelper.ActiveSceneName == "mainMenu")
        {
            GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_FAILED);
        }
        base.OnConnectionFail(cause);
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // The new player's properties and nickname reach Car before the leaderboard rebuild; the
        // rebuild only runs in the game scene.
        Car.ReceivePropsSync(newPlayer.ID, newPlayer.customProperties);
        Car.AddNickname(newPlayer.ID, newPlayer.name);

        base.OnPhotonPlayerConnected(newPlayer);

        if (SceneManager.GetActiveScene().name == "game")
        {
            Game.Instance.UILeaderboardManager.RebuildScoreList();
        }
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // The payload is cast directly as [PhotonPlayer, Hashtable of changed properties], so any
        // other layout throws InvalidCastException.
        Car.ReceivePropsSync(((PhotonPlayer)playerAndUpdatedProps[0]).ID, (Hashtable)playerAndUpdatedProps[1]);
        Car.AddNickname(((PhotonPlayer)playerAndUpdatedProps[0]).ID, ((PhotonPlayer)playerAndUpdatedProps[0]).name);

        base.OnPhotonPlayerPropertiesChanged(playerAndUpdatedProps);

        if (SceneManager.GetActiveScene().name == "game")
        {
            Game.Instance.UILeaderboardManager.RebuildScoreList();
        }
    }
}
