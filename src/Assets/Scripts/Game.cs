using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The in-game manager of the "game" and "tutorial" scenes: the local player's car, the HUD, the object pools, the region-of-interest
// grid, the weapons and upgrades the scene registers, the leader, the shops, and death and leaving.
public class Game : MonoBehaviour
{
	static Game m_instance;

	public static Game Instance
	{
		get { return m_instance; }
	}

	[Header("Scene")]
	[SerializeField]
	private GameCamera m_camera;
	[SerializeField]
	private Car m_carPrefab;
	[SerializeField]
	private AIManager m_AIManager;
	[SerializeField]
	private RoadManager m_roadManager;
	public GameObject[] m_AISpawnersTutorial;

	[Header("HUD")]
	[SerializeField]
	private CanvasGroup m_hud;
	[SerializeField]
	private Button3D m_boostButton;
	public UIButtonSlideOnOff m_fireButton;
	[SerializeField]
	private UIMessageManager m_messageManager;
	[SerializeField]
	private UILeaderboardManager m_leaderboardManager;
	[SerializeField]
	private UINearbyPlayers m_nearbyPlayers;
	[SerializeField]
	private UICarLabels m_carLabels;
	[SerializeField]
	private UIHitDamageMessages m_hitDamageHandler;
	[SerializeField]
	private UIHitDamageMessages m_wreckedPointHandler;
	[SerializeField]
	private UIDamageFeedback m_damageFeedback;
	public UIMiniMap m_miniMap;
	public UIEmojiPopUps m_emojiPopups;
	public UIWeaponAmmo m_onscreenAmmo;
	[SerializeField]
	private GameObject m_shopCompass;
	[SerializeField]
	private GameObject m_migrateSpinner;
	[SerializeField]
	private GameObject m_trainingComplete;
	[SerializeField]
	private UISelectClubBonus m_clubSelect;
	[SerializeField]
	private LeaderBonusManager m_leaderBonusManager;

	[Header("Regions of interest")]
	public float m_ROISize = 50f;
	public Vector3 m_ROIOffset;
	public Vector2 m_ROICount = Vector2.one;

	[Header("Weapons and upgrades")]
	public List<WeaponProperties> m_registeredWeapons = new List<WeaponProperties>();
	public List<Upgrade> m_registeredUpgrades = new List<Upgrade>();
	// by server ID: the first level of each upgrade the server can give, permanent and timed
	[SerializeField]
	private Upgrade[] m_serverUpgrades = new Upgrade[0];
	[SerializeField]
	private Upgrade[] m_serverTimedUpgrades = new Upgrade[0];

	[Header("Shops")]
	[SerializeField]
	private ShopLaunchSequencer[] m_shops = new ShopLaunchSequencer[0];
	public Transform m_shopDestinationList;

	[Header("Death")]
	[SerializeField]
	private float m_menuAfterDeathTime = 4f;

	[HideInInspector]
	public int m_bonusTeam = -1;

	Dictionary<GameObject, Stack<GameObject>> m_pools = new Dictionary<GameObject, Stack<GameObject>>();
	Dictionary<int, PhotonManager.PhotonEvent> m_serverEvents = new Dictionary<int, PhotonManager.PhotonEvent>();
	bool m_gotSpawnMessage;
	bool m_migrateQueued;
	bool m_leavingForMenu;

	public GameCamera Camera { get { return m_camera; } }
	public Car CarPrefab { get { return m_carPrefab; } }
	public PropCarMakeModelList CarMakeModelList { get { return Bootstrap.Instance.CarMakeModelList; } }
	public AIManager AIManager { get { return m_AIManager; } }
	public RoadManager RoadManager { get { return m_roadManager; } }
	public Button3D BoostButton { get { return m_boostButton; } }
	public UIMessageManager UIMessageManager { get { return m_messageManager; } }
	public UILeaderboardManager UILeaderboardManager { get { return m_leaderboardManager; } }
	public UINearbyPlayers UINearbyPlayers { get { return m_nearbyPlayers; } }
	public UICarLabels UICarLabels { get { return m_carLabels; } }
	public UIHitDamageMessages UIHitDamageHandler { get { return m_hitDamageHandler; } }
	public UIHitDamageMessages UIWreckedPointHandler { get { return m_wreckedPointHandler; } }
	public UIDamageFeedback UIDamageFeedback { get { return m_damageFeedback; } }
	public bool GotSpawnMessage { get { return m_gotSpawnMessage; } }
	public bool MigrateQueued { get { return m_migrateQueued; } }

	public bool BoostButtonEnabled
	{
		get { return m_boostButton.gameObject.activeSelf; }
		set { m_boostButton.gameObject.SetActive(value); }
	}

	void Awake()
	{
		m_instance = this;
	}

	void Start()
	{
		Car car = Instantiate<Car>(m_carPrefab);
		car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		car.SetLocalPlayer();
		m_camera.SetTarget(car);
		// the HUD reads the local player's car as it comes on
		m_hud.gameObject.SetActive(true);
		if (Bootstrap.Instance.PhotonManager != null)
		{
			m_serverEvents = ServerEvents();
			foreach (KeyValuePair<int, PhotonManager.PhotonEvent> serverEvent in m_serverEvents)
			{
				Bootstrap.Instance.PhotonManager.AddEventHandler((byte)serverEvent.Key, serverEvent.Value);
			}
			// the server's messages queued while the scene loaded reach their handlers now
			Bootstrap.Instance.PhotonManager.SetPaused(false);
		}
	}

	void Update()
	{
		// the cars this client drives, the player's and its AIs, send their state to the server
		foreach (Car car in Car.LocalCars)
		{
			car.TrySendNetwork();
		}
	}

	void OnDestroy()
	{
		if (Bootstrap.Exists && Bootstrap.Instance.PhotonManager != null)
		{
			foreach (KeyValuePair<int, PhotonManager.PhotonEvent> serverEvent in m_serverEvents)
			{
				Bootstrap.Instance.PhotonManager.RemoveEventHandler((byte)serverEvent.Key, serverEvent.Value);
			}
		}
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	// The game server's events (PhotonManager.EvtCode.Server) that the game receives, each with the layout of its data.
	Dictionary<int, PhotonManager.PhotonEvent> ServerEvents()
	{
		return new Dictionary<int, PhotonManager.PhotonEvent>
		{
			// [actor, view ID, the AI's car (CarInstanceDefinition.Serialize; null for a player's car), upgrades (QueueUpgrades' bits)]
			{ PhotonManager.EvtCode.Server.CREATE_PLAYER, OnCreatePlayer },
			// [view ID, spawn point x, y, z, heading (floats), unread, score]
			{ PhotonManager.EvtCode.Server.SPAWN_PLAYER, OnSpawnPlayer },
			// [view ID, the killers' view IDs (int[]), score, leaderboard position]
			{ PhotonManager.EvtCode.Server.PLAYER_DEATH, (sender, data) => CarOf(data).KillWhenHit((int[])Args(data)[1], (int)Args(data)[2], (int)Args(data)[3]) },
			// [view ID]
			{ PhotonManager.EvtCode.Server.RESPAWN_PLAYER, (sender, data) => CarOf(data).ResetHealth() },
			// [view ID, server time of the last sync to show (float; -1: now)]
			{ PhotonManager.EvtCode.Server.UNREGISTER_ROI, (sender, data) => CarOf(data).DeregisterForROI((float)Args(data)[1]) },
			// [view ID, upgrade CRC]
			{ PhotonManager.EvtCode.Server.REMOVE_UPGRADE, (sender, data) => CarOf(data).RemoveUpgrade(GetUpgrade((uint)(int)Args(data)[1])) },
			// [players in the game, coins, XP, XP per kill, reward lists' server IDs (int[]), what was done for each (int[])]
			{ PhotonManager.EvtCode.Server.PLAYER_REWARDS, OnPlayerRewards },
			// smashable index (int; -1: all)
			{ PhotonManager.EvtCode.Server.RESPAWN_SMASHABLE, OnRespawnSmashable },
			// [view ID, health (byte, quarters left: 0-3)]
			{ PhotonManager.EvtCode.Server.UPDATE_HEALTH, (sender, data) => CarOf(data).SetDesiredHealth((byte)Args(data)[1]) },
			// none
			{ PhotonManager.EvtCode.Server.MIGRATE_REQUEST, (sender, data) => m_migrateQueued = true },
			// [wrecked car's view ID, view ID of the car that helped]
			{ PhotonManager.EvtCode.Server.ASSIST_KILL, (sender, data) => CarOf(data).SetAssistKill((int)Args(data)[1]) },
			// the indices of the smashables holding today's gems (short[])
			{ PhotonManager.EvtCode.Server.DAILY_GEMS, OnDailyGems },
			// the cars in leaderboard order (LeaderboardEntry[])
			{ PhotonManager.EvtCode.Server.LEADERBOARD, OnLeaderboard },
			// [leader bonus time in full (float), server time it is given (ms), reward, reward count]
			{ PhotonManager.EvtCode.Server.LEADER_POSITION, (sender, data) => m_leaderBonusManager.RegisterReward((float)Args(data)[0], (int)Args(data)[1], (string)Args(data)[2], (int)Args(data)[3]) },
			// [view ID, sync packet (Car.NetworkSyncPacket)]
			{ PhotonManager.EvtCode.Server.MOVEMENT, (sender, data) => CarOf(data).ReceiveTransform((Car.NetworkSyncPacket)Args(data)[1]) },
			// [shooter's view ID, target's view ID, WeaponFireResult]
			{ PhotonManager.EvtCode.Server.FIRE_WEAPON, (sender, data) => CarOf(data).Weapon.FireNetworkRemote((int)Args(data)[1], (WeaponFireResult)Args(data)[2]) },
			// [view ID, weapon CRC]
			{ PhotonManager.EvtCode.Server.EQUIP_WEAPON, OnEquipWeapon },
			// [view ID]
			{ PhotonManager.EvtCode.Server.REMOVE_WEAPON, (sender, data) => CarOf(data).RemoveWeaponNetwork() },
			// [view ID, upgrade CRC]
			{ PhotonManager.EvtCode.Server.APPLY_UPGRADE, (sender, data) => CarOf(data).AddNetworkUpgrade((uint)(int)Args(data)[1]) },
			// [healer's view ID, target's view ID, server time (ms), health, points, units per heal]
			{ PhotonManager.EvtCode.Server.SEND_HEAL, (sender, data) => CarOf(data).m_currentHealer.HealNetworkRemote((int)Args(data)[1], (int)Args(data)[2], (int)Args(data)[3], (int)Args(data)[4], (int)Args(data)[5]) },
			// [full club (-1: none), bonus club, tokens, weapon CRC, upgrade CRC] (0: none given)
			{ PhotonManager.EvtCode.Server.SEND_TEAM_INFO, (sender, data) => m_clubSelect.SetUpScreen((int)Args(data)[0], (int)Args(data)[1], (int)Args(data)[2], (uint)(int)Args(data)[3], (uint)(int)Args(data)[4]) },
			// [view ID]
			{ PhotonManager.EvtCode.Server.STOP_BOOST, (sender, data) => CarOf(data).StopBoosting() },
		};
	}

	static object[] Args(object data)
	{
		return (object[])data;
	}

	// The car of the view ID that the event's data starts with.
	static Car CarOf(object data)
	{
		return Car.GetByViewID((int)Args(data)[0]);
	}

	void OnCreatePlayer(int sender, object data)
	{
		object[] args = Args(data);
		Car car = Instantiate<Car>(m_carPrefab);
		if (args[2] == null)
		{
			car.RegisterAsNetworkCar((int)args[0], (int)args[1], true, true);
		}
		else
		{
			// an AI car: driven here if this client asked for it, else moved by the server's syncs
			bool local = (int)args[0] == PhotonNetwork.player.ID;
			car.RegisterAsNetworkCar((int)args[0], (int)args[1], !local, false);
			CarInstanceDefinition definition = new CarInstanceDefinition((string)args[2]);
			car.transform.position = definition.m_AI_SpawnPos;
			if (local)
			{
				car.SetAI(definition);
			}
			else
			{
				car.SetAIRemote(definition);
			}
			car.UpdateFromGarageInfo(definition);
		}
		car.QueueUpgrades((int)args[3]);
	}

	void OnSpawnPlayer(int sender, object data)
	{
		m_gotSpawnMessage = true;
		Car car = Car.LocalPlayerCar;
		if (!car.IsNetworked)
		{
			car.RegisterAsNetworkCar(PhotonNetwork.player.ID, (int)Args(data)[0], false, true);
			Bootstrap.Instance.AdManager.PlayGameForInterstitial();
			Bootstrap.Instance.AdManager.LoadIntersitial();
		}
		car.FinishedSpawn(Args(data));
	}

	void OnPlayerRewards(int sender, object data)
	{
		object[] args = Args(data);
		RewardManager rewards = Bootstrap.Instance.RewardManager;
		int[] lists = (int[])args[4];
		int[] done = (int[])args[5];
		for (int i = 0; i < lists.Length; i++)
		{
			RewardList list = System.Array.Find(rewards.m_rewardListList, l => l.m_serverID == lists[i]);
			rewards.m_rewardsToGive.Add(new RewardInstance { m_reward = list.FindWithValue(done[i]), m_whatYouDid = done[i], m_playersInGame = (int)args[0] });
		}
		rewards.CoinReward = (int)args[1];
		rewards.XPReward = (int)args[2];
		rewards.XPPerKill = (int)args[3];
	}

	void OnRespawnSmashable(int sender, object data)
	{
		if ((int)data == -1)
		{
			SmashableMaster.Instance.RespawnAll();
		}
		else
		{
			SmashableMaster.Instance.Respawn((int)data);
		}
	}

	void OnDailyGems(int sender, object data)
	{
		foreach (short index in (short[])data)
		{
			SmashableMaster.Instance.MarkGemSpawner(index);
		}
	}

	void OnLeaderboard(int sender, object data)
	{
		LeaderboardEntry[] entries = (LeaderboardEntry[])data;
		for (int i = 0; i < entries.Length; i++)
		{
			Car car = Car.GetByViewID(entries[i].m_viewID);
			if (car != null)
			{
				car.SetScoreRemote(entries[i].m_score);
				car.LeaderboardUpdate((byte)(i + 1));
			}
		}
		m_leaderboardManager.UpdatePlayerCarPosition(Car.LocalPlayerCar.LeaderboardPosition);
		m_leaderboardManager.RebuildScoreList();
	}

	void OnEquipWeapon(int sender, object data)
	{
		Car car = CarOf(data);
		WeaponProperties weapon = GetWeapon((uint)(int)Args(data)[1]);
		if (car.Weapon != null && car.Weapon.Definition == weapon)
		{
			car.RefreshWeapon();
		}
		else
		{
			car.GiveWeapon(weapon, true);
		}
	}

	public void HideMigrateSpinner()
	{
		if (m_migrateSpinner != null)
		{
			m_migrateSpinner.SetActive(false);
		}
	}

	public void SetShootButtonVisible(bool visible)
	{
		if (visible)
		{
			m_fireButton.ShowButton();
		}
		else
		{
			m_fireButton.HideButton();
		}
	}

	public void EnableShopCompass()
	{
		m_shopCompass.SetActive(true);
	}

	// Pooling

	public GameObject PooledInstantiate(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		bool created;
		return PooledInstantiate(prefab, parent, position, rotation, out created);
	}

	GameObject PooledInstantiate(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, out bool created)
	{
		Stack<GameObject> pool;
		created = !m_pools.TryGetValue(prefab, out pool) || pool.Count == 0;
		if (created)
		{
			return Instantiate(prefab, position, rotation, parent);
		}
		GameObject instance = pool.Pop();
		instance.transform.SetParent(parent);
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		instance.SetActive(true);
		return instance;
	}

	// Takes an instance from the prefab's pool, which returns itself there when its SelfReturnToPool's time is up.
	public T TryPooledInstantiateSelfReturn<T>(T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
	{
		if (prefab == null)
		{
			return null;
		}
		bool created;
		GameObject instance = PooledInstantiate(prefab.gameObject, parent, position, rotation, out created);
		SelfReturnToPool selfReturn = instance.GetComponent<SelfReturnToPool>();
		if (created && selfReturn != null)
		{
			selfReturn.Prefab = prefab.transform;
		}
		return instance.GetComponent<T>();
	}

	public void PooledDestroy(GameObject prefab, GameObject instance)
	{
		Stack<GameObject> pool;
		if (!m_pools.TryGetValue(prefab, out pool))
		{
			pool = new Stack<GameObject>();
			m_pools.Add(prefab, pool);
		}
		instance.SetActive(false);
		pool.Push(instance);
	}

	// Regions of interest: the town is a grid of m_ROICount squares of m_ROISize, starting at m_ROIOffset.

	public Vector2 PositionToROI(Vector3 position)
	{
		int x = Mathf.Clamp((int)((position.x - m_ROIOffset.x) / m_ROISize), 0, (int)(m_ROICount.x - 1));
		int z = Mathf.Clamp((int)((position.z - m_ROIOffset.z) / m_ROISize), 0, (int)(m_ROICount.y - 1));
		return new Vector2(x, z);
	}

	// Weapons and upgrades

	public WeaponProperties GetWeapon(string name)
	{
		return m_registeredWeapons.Find(w => w.name == name);
	}

	public WeaponProperties GetWeapon(uint crc)
	{
		return m_registeredWeapons.Find(w => w.CRC == crc);
	}

	public Upgrade GetUpgrade(uint crc)
	{
		return m_registeredUpgrades.Find(u => u.CRC == crc);
	}

	public Upgrade GetUpgrade(int serverID, int serverLevel, bool timed)
	{
		Upgrade[] upgrades = timed ? m_serverTimedUpgrades : m_serverUpgrades;
		if (serverID < 0 || serverID >= upgrades.Length)
		{
			return null;
		}
		Upgrade upgrade = upgrades[serverID];
		for (int level = 1; level < serverLevel && upgrade != null; level++)
		{
			upgrade = upgrade.m_nextLevel;
		}
		return upgrade;
	}

	// The leader: the car first on the leaderboard

	Car Leader
	{
		get { return Car.m_allCarsList.Find(c => c != null && c.LeaderboardPosition == 1 && !c.IsDead); }
	}

	public bool HaveLeaderPosition
	{
		get { return Leader != null; }
	}

	public Vector3 LeaderPosition
	{
		get
		{
			Car leader = Leader;
			return leader != null ? leader.transform.position : Vector3.zero;
		}
	}

	public bool AmILeader
	{
		get { return Car.LocalPlayerCar != null && Leader == Car.LocalPlayerCar; }
	}

	// Shops

	public ShopLaunchSequencer FindNearestShop(Vector3 position)
	{
		ShopLaunchSequencer nearest = null;
		float nearestDistance = float.MaxValue;
		foreach (ShopLaunchSequencer shop in m_shops)
		{
			float distance = Vector3.Distance(shop.transform.position, position);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = shop;
			}
		}
		return nearest;
	}

	// Death and leaving

	public void GoToDeathCam()
	{
		m_camera.SetKillerCar(Car.LocalPlayerCar.GetKillerCar());
	}

	public void GoToMenuAfterDeath()
	{
		if (m_leavingForMenu)
		{
			return;
		}
		m_leavingForMenu = true;
		Bootstrap.Instance.m_goToRewardsList = true;
		StartCoroutine(LeaveForMenu(m_menuAfterDeathTime));
	}

	IEnumerator LeaveForMenu(float delay)
	{
		yield return new WaitForSeconds(delay);
		Bootstrap.Instance.m_supressDisconnectMainMenuLoad = true;
		Bootstrap.Instance.AdManager.DisconnectedCleanly = true;
		Bootstrap.Instance.PhotonManager.Disconnect();
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("mainMenu");
	}

	public void CheckTutorialAIDead()
	{
		if (!Car.m_allCarsList.Exists(c => c != null && c.IsAI && !c.IsDead))
		{
			m_trainingComplete.SetActive(true);
		}
	}

	public void LeaveTutorial()
	{
		Bootstrap.Instance.FinishTutorial();
	}

	public void StartHUDFade(float delay, float time)
	{
		StartCoroutine(FadeHUD(delay, time));
	}

	IEnumerator FadeHUD(float delay, float time)
	{
		yield return new WaitForSeconds(delay);
		for (float timer = 0f; timer < time; timer += Time.deltaTime)
		{
			m_hud.alpha = 1f - timer / time;
			yield return null;
		}
		m_hud.alpha = 0f;
	}
}
