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
		if (Bootstrap.Instance.PhotonManager != null)
		{
			Bootstrap.Instance.PhotonManager.AddEventHandler((byte)PhotonManager.EvtCode.Server.SPAWN_PLAYER, OnSpawnPlayer);
			Bootstrap.Instance.PhotonManager.AddEventHandler((byte)PhotonManager.EvtCode.Server.MIGRATE_REQUEST, OnMigrateRequest);
			// the server's messages queued while the scene loaded reach their handlers now
			Bootstrap.Instance.PhotonManager.SetPaused(false);
		}
	}

	void OnDestroy()
	{
		if (Bootstrap.Exists && Bootstrap.Instance.PhotonManager != null)
		{
			Bootstrap.Instance.PhotonManager.RemoveEventHandler((byte)PhotonManager.EvtCode.Server.SPAWN_PLAYER, OnSpawnPlayer);
			Bootstrap.Instance.PhotonManager.RemoveEventHandler((byte)PhotonManager.EvtCode.Server.MIGRATE_REQUEST, OnMigrateRequest);
		}
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	void OnSpawnPlayer(int sender, object data)
	{
		m_gotSpawnMessage = true;
		Car.LocalPlayerCar.FinishedSpawn((object[])data);
	}

	void OnMigrateRequest(int sender, object data)
	{
		m_migrateQueued = true;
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
		CarInstanceDefinition killer = Bootstrap.Instance.m_killerDefinition;
		m_camera.SetKillerCar(killer == null ? null : Car.m_allCarsList.Find(c => c != null && c.m_carDefinition == killer));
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
