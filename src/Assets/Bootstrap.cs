/*
 * Bootstrap makes itself the static singleton, creates the manager objects from prefabs, and
 * starts loading the main menu scene in the background without showing it. When PlayFab's
 * read-only data arrives, CreatePhotonManager either shows the waiting main menu or loads the
 * tutorial, records the app version in PlayerPrefs, and then creates the Photon manager. Other
 * code reaches the managers through read-only properties on Instance. The game scene follows the
 * same pattern: PhotonJoinedRoom starts loading it and EnableGameScene shows it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
	[SerializeField]
	private PlayfabManager m_playfabManagerPrefab;
	private PlayfabManager m_playfabManagerInstance;

	[SerializeField]
	private FacebookManager m_facebookManagerPrefab;
	private FacebookManager m_facebookManagerInstance;

	[SerializeField]
	private PhotonManager m_photonManagerPrefab;
	private PhotonManager m_photonManagerInstance;

	[SerializeField]
	private InventoryManager m_inventoryManagerPrefab;
	private InventoryManager m_inventoryManagerInstance;

	[SerializeField]
	private RewardManager m_rewardManagerPrefab;
	private RewardManager m_rewardManagerInstance;

	[SerializeField]
	private DarkTonic.MasterAudio.MasterAudio m_masterAudioPrefab;
	private DarkTonic.MasterAudio.MasterAudio m_masterAudioInstance;

	[SerializeField]
	private MasterPlaylist m_masterPlaylistPrefab;
	private MasterPlaylist m_masterPlaylistInstance;

	[SerializeField]
	private ComboManager m_comboManagerPrefab;
	private ComboManager m_comboManagerInstance;

	[SerializeField]
	private AdManager m_adManagerPrefab;
	private AdManager m_adManagerInstance;

    public Purchaser Purchaser;

	[SerializeField]
	public PropCarMakeModelList m_carMakeModelList;

	[HideInInspector]
	public bool m_goToRewardsList = false;

	[HideInInspector]
	public bool m_showDisconnectError = false;

	[HideInInspector]
	public bool m_migrating = false;

	[HideInInspector]
	public CarInstanceDefinition m_killerDefinition;

	[SerializeField]
	private Car m_carPrefab;

	[SerializeField]
	public SwitchRTT m_switchRTT;

	[SerializeField]
	public int m_overrideScore = -1;

	public int m_tutorialJoinTeam = -1;

	public PlayfabManager PlayfabManager
	{
		get{return m_playfabManagerInstance;}
	}

	public FacebookManager FacebookManager
	{
		get{return m_facebookManagerInstance;}
	}

	public PhotonManager PhotonManager
	{
		get{return m_photonManagerInstance;}
	}

	public InventoryManager InventoryManager
	{
		get{return m_inventoryManagerInstance;}
	}

	public RewardManager RewardManager
	{
		get{return m_rewardManagerInstance;}
	}

	public DarkTonic.MasterAudio.MasterAudio MasterAudio
	{
		get{return m_masterAudioInstance;}
	}

	public MasterPlaylist MasterPlaylist
	{
		get{return m_masterPlaylistInstance;}
	}

	public ComboManager ComboManager
	{
		get{return m_comboManagerInstance;}
	}

	public AdManager AdManager
	{
		get{return m_adManagerInstance;}
	}

	/// <summary>
	/// Adds the clone to the DeleteSceneObjects keep list so it is not removed with scene objects.
	/// Giving it the prefab's name drops Unity's "(Clone)" suffix. A null parent leaves the object
	/// at the scene root, which is how MasterAudio and MasterPlaylist are placed.
	/// </summary>
	private T CreateInstance<T>(T prefab, DeleteSceneObjects deleteSceneObjects, Transform parent) where T : MonoBehaviour
	{
		var inst = Instantiate<T>(prefab);
		deleteSceneObjects.AddToKeepList(inst.gameObject);
		inst.transform.SetParent(parent);
		inst.gameObject.name = prefab.name;
		return inst;
	}

	/// <summary>
	/// Looks up DeleteSceneObjects on this object itself. SetParent with false keeps the prefab's
	/// local transform under the new parent instead of its world position.
	/// </summary>
	public GameObject CreateInstance(GameObject prefab, Transform parent)
	{
		var inst = Instantiate (prefab);
		GetComponent<DeleteSceneObjects> ().AddToKeepList (inst);
		inst.gameObject.name = prefab.name;
		inst.transform.SetParent(parent, false);
		return inst;
	}

	public PropCarMakeModelList CarMakeModelList
	{
		get
		{
			return m_carMakeModelList;
		}
	}

	/// <summary>
	/// Set only in Start, so it is null before then and Exists returns false.
	/// </summary>
	static private Bootstrap m_instance;

	public static Bootstrap Instance
	{
		get
		{
			return m_instance;
		}
	}

	public static bool Exists
	{
		get{return m_instance != null;}
	}

	// Use this for initialization
	private void Start ()
	{
		// Assigned before the component check below, so Instance is set even if that check returns
		// early.
		m_instance = this;
		Application.targetFrameRate = 60;
		DeleteSceneObjects deleteSceneObjects = GetComponent<DeleteSceneObjects>();
		// Returning here means no managers are created and no scene is loaded.
		if (deleteSceneObjects == null)
		{
			Debug.LogError("Where is loading's DeleteSceneObject component?");
			return;
		}
		// The stored date is written with ToString and read back with Parse. If today is at least
		// one whole day later, for example stored on day 10 and now day 11 so Days is 1, the
		// Photon region override is cleared and today is stored. On the same day Days is 0 and
		// nothing changes.
		System.DateTime regionReset = System.DateTime.Now.Date;
		if (PlayerPrefs.HasKey("RegionResetDate"))
		{
			System.DateTime nextReset = System.DateTime.Parse(PlayerPrefs.GetString("RegionResetDate"));
			if (regionReset.Subtract(nextReset).Days > 0)
			{
				PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
				PlayerPrefs.SetString("RegionResetDate", regionReset.ToString());
			}
		}
		else
		{
			PlayerPrefs.SetString("RegionResetDate", regionReset.ToString());
		}
		// The handler is subscribed before PlayfabManager is created, so it is in place whenever
		// that event is raised.
		GlobalEvents.Subscribe(GlobalEvents.Events.PLAYFAB_GOT_READONLY_DATA, CreatePhotonManager);
		m_playfabManagerInstance = CreateInstance<PlayfabManager>(m_playfabManagerPrefab, deleteSceneObjects, transform);
		m_inventoryManagerInstance = CreateInstance<InventoryManager>(m_inventoryManagerPrefab, deleteSceneObjects, transform);
		m_rewardManagerInstance = CreateInstance<RewardManager>(m_rewardManagerPrefab, deleteSceneObjects, transform);
		m_facebookManagerInstance = CreateInstance<FacebookManager>(m_facebookManagerPrefab, deleteSceneObjects, transform);
		m_masterAudioInstance = CreateInstance<DarkTonic.MasterAudio.MasterAudio>(m_masterAudioPrefab, deleteSceneObjects, null);
		m_masterPlaylistInstance = CreateInstance<MasterPlaylist>(m_masterPlaylistPrefab, deleteSceneObjects, null);
		m_comboManagerInstance = CreateInstance<ComboManager>(m_comboManagerPrefab, deleteSceneObjects, transform);
		m_adManagerInstance = CreateInstance<AdManager>(m_adManagerPrefab, deleteSceneObjects, transform);
		// The scene stays inactive until CreatePhotonManager or FinishTutorial sets
		// allowSceneActivation to true.
		m_mainMenuLoadAsync = SceneManager.LoadSceneAsync("mainMenu");
		m_mainMenuLoadAsync.allowSceneActivation = false;
		Achievement.Init();
	}

	private void CancelError()
	{
	}

	public Car CreateCarForUI(CarInstanceDefinition def, Transform parent)
	{
		if (def == null)
		{
			return null;
		}
		// The car has input turned off and a kinematic Rigidbody, so neither the player nor
		// physics moves it.
		Car car = Object.Instantiate(m_carPrefab, parent);
		car.InputEnabled = false;
		car.UpdateFromGarageInfo(def);
		car.ForUI = true;
		car.GetComponent<Rigidbody> ().isKinematic = true;
		return car;
	}

	public void OpenMarketPage()
	{
		Application.OpenURL("market://details?id=com.drasatec.crashclub");
	}

	public void TryReconnect()
	{
		// If Photon already exists, nothing happens. A login is retried only when PlayFab exists
		// but is not connected.
		if (m_photonManagerInstance != null)
		{
		}
		else if (m_playfabManagerInstance != null)
		{
			if (m_playfabManagerInstance.Connected)
			{
				Debug.LogError("We are trying to reconnect, but Photon is null and Playfab is connected.  Something has gone horribly wrong!");
			}
			else
			{
				m_playfabManagerInstance.TryLogin();
			}
		}
		else
		{
			Debug.LogError("Neither Playfab nor Photon exists.  Something has gone horribly wrong!");
		}
	}

	public void DebugGoToTutorial()
	{
		SceneManager.LoadScene("tutorial");
	}

	public void FinishTutorial()
	{
		// If null, the waiting load has already been shown, so a new load starts. On the tutorial
		// path CreatePhotonManager leaves it set, so here the waiting main menu is shown.
		if (m_mainMenuLoadAsync == null)
		{
			SceneManager.LoadSceneAsync("mainMenu");
		}
		else
		{
			m_mainMenuLoadAsync.allowSceneActivation = true;
			m_mainMenuLoadAsync = null;
		}
	}

	void OnApplicationPause(bool isPaused)
	{
		// Passes the pause state on to the ad SDK.
		IronSource.Agent.onApplicationPause(isPaused);
	}

	AsyncOperation m_mainMenuLoadAsync;

	public bool m_supressDisconnectMainMenuLoad = false;

	private void CreatePhotonManager ()
	{
		if(m_playfabManagerInstance.DoneTutorial)
		{
			m_mainMenuLoadAsync.allowSceneActivation =  true;
			m_mainMenuLoadAsync = null;
			// If the stored version is lower, for example 1.02 stored and 1.03 running, the new
			// version is saved and the update-content and rating counters are reset to 0.
			if(PlayerPrefs.GetFloat("LastVersion", 0) < GetVersion)
			{
				PlayerPrefs.SetFloat("LastVersion", GetVersion);
				PlayerPrefs.SetInt ("ShowUpdateContent", 0);
				PlayerPrefs.SetInt("RateMeGames", 0);
				PlayerPrefs.SetInt("Rated", 0);
				PlayerPrefs.Save();
			}
		}
		else
		{
			// A first run goes to the tutorial and sets ShowUpdateContent to 1 instead of 0.
			SceneManager.LoadScene("tutorial");
			PlayerPrefs.SetFloat("LastVersion", GetVersion);
			PlayerPrefs.SetInt ("ShowUpdateContent", 1);
			PlayerPrefs.Save();
		}
		// Created on both paths, after the scene choice.
		m_photonManagerInstance = CreateInstance<PhotonManager>(m_photonManagerPrefab, GetComponent<DeleteSceneObjects>(), transform);
	}

	public void PhotonJoinedRoom()
	{
		// The scene loads now but is shown only when EnableGameScene is called.
		m_gameLoader = SceneManager.LoadSceneAsync("game");
		m_gameLoader.allowSceneActivation = false;
	}

	AsyncOperation m_gameLoader;

	public void EnableGameScene()
	{
		// The null check makes repeated calls harmless.
		if (m_gameLoader != null)
		{
			m_gameLoader.allowSceneActivation = true;
			m_gameLoader = null;
		}
	}

	public void CheckPlayfabError()
	{
		if (PlayfabManager.m_connectError == PlayFab.PlayFabErrorCode.AccountBanned)
		{
			GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_BANNED);
		}
	}

	/// <summary>
	/// Each dot-separated part is divided by a growing power of 100. For example, "1.2.3" gives 1 +
	/// 2/100 + 3/10000 = 1.0203. Order between versions holds only while each part after the first
	/// stays below 100, and every part must parse as a number.
	/// </summary>
	public float GetVersion
	{
		get
		{
			float version = 0;
			float divisor = 1;
			string[] versionArray = Application.version.Split ('.');
			for (int i = 0; i < versionArray.Length; i++)
			{
				version += float.Parse (versionArray [i]) / divisor;
				divisor *= 100;
			}
			return version;
		}
	}
}
