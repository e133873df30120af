using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The in-game jobs: J28 leader bonus, J29 roads, J32 HUD, J34 audio and settings.
public class InGameTests : SceneTest
{
	static Bootstrap Boot()
	{
		Bootstrap bootstrap = LoadingScene.Build();
		for (int frame = 0; frame < 300 && bootstrap.PhotonManager == null; frame++)
		{
			Engine.Frame();
		}
		Engine.Frame();
		return bootstrap;
	}

	// An object of the scene: its fields (name, value, …) are set before it wakes, as the scene file's are.
	static T Load<T>(string name, params object[] fields) where T : Component
	{
		GameObject g = Hidden(name);
		T component = Add<T>(g, fields);
		g.SetActive(true);
		return component;
	}

	static T Add<T>(GameObject g, params object[] fields) where T : Component
	{
		T component = g.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
		{
			Set(component, (string)fields[i], fields[i + 1]);
		}
		return component;
	}

	static AnimationCurve Line(float from, float to)
	{
		return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
	}

	static GameObject Hidden(string name)
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);
		return g;
	}

	// J28

	[Fact]
	public void TheLeaderBonusTimerFillsThenTheBonusIsGivenAndHidden()
	{
		GameObject panel = Hidden("Panel");
		GameObject given = Hidden("Given");
		Image fill = Make<Image>("Fill");
		Text reward = Make<Text>("Reward");
		UILeaderBonus ui = Load<UILeaderBonus>("UILeaderBonus", "m_panel", panel, "m_timerFill", fill, "m_rewardText", reward, "m_givenMessage", given, "m_hideAfterGiven", 2f);
		LeaderBonusManager manager = Load<LeaderBonusManager>("LeaderBonusManager", "m_UIElement", ui);

		manager.RegisterReward(10f, PhotonNetwork.ServerTimestamp + 4000, "Coins", 50);
		Assert.True(panel.activeSelf);
		Assert.Equal("+50 Coins", reward.text);

		Engine.RunFor(2f);
		Assert.InRange(fill.fillAmount, 0.75f, 0.85f);
		Assert.False(given.activeSelf);

		Engine.RunFor(2.1f);
		Assert.True(given.activeSelf);
		Assert.Equal(1f, fill.fillAmount);

		Engine.RunFor(2f);
		Assert.False(panel.activeSelf);
	}

	// J29

	static void Road(Transform roads, string node, Vector3 from, Vector3 to, params string[] ends)
	{
		Transform road = new GameObject(node).transform;
		road.SetParent(roads, false);
		road.position = from;
		foreach (string end in ends)
		{
			Transform marker = new GameObject(end).transform;
			marker.SetParent(road, false);
			marker.position = to;
		}
	}

	[Fact]
	public void RoadsAreReadFromTheirNodesAndABadNodeIsLoggedAndSkipped()
	{
		Transform roads = new GameObject("Roads").transform;
		Road(roads, "Road_High", Vector3.zero, new Vector3(0, 0, 100), "High Street");
		Road(roads, "Road_Broken", new Vector3(50, 0, 0), new Vector3(150, 0, 0), "Market Street", "Mill Lane");
		Road(roads, "Lamp", new Vector3(0, 0, 50), new Vector3(10, 0, 50), "Bulb");
		RoadManager manager = Load<RoadManager>("RoadManager", "m_roadInfo", roads);

		Engine.Frame();

		// heading 10° just beside High Street: its name, and the road's heading to correct to
		Assert.Equal("High Street", manager.GetRoadName(new Vector3(2, 0, 50), 10f, 5f));
		Assert.Equal(0f, manager.GetCorrectionAngle(new Vector3(2, 0, 50), 10f, 5f, 30f));
		Assert.True(Logged(LogType.Error, "Node Road_Broken is a road but has 2 children!"));
		Assert.Equal("", manager.GetRoadName(new Vector3(100, 0, 1), 90f, 5f));
		Assert.Equal("", manager.GetRoadName(new Vector3(5, 0, 50), 90f, 1f));
	}

	// J32

	[Fact]
	public void TheCurrencyTextTicksUpToTheNewBalance()
	{
		Bootstrap bootstrap = Boot();
		Text amount = Make<Text>("Amount");
		UICurrencyText coins = Load<UICurrencyText>("Coins", "m_currencyID", "CN", "m_text", amount);
		Engine.Frame();
		Assert.Equal("0", amount.text);

		bootstrap.PlayfabManager.AddCurrency("CN", 300);
		Engine.RunFor(0.15f);
		Assert.InRange(int.Parse(amount.text), 1, 299);
		Assert.True(coins.transform.localScale.x > 1f);

		Engine.RunFor(1f);
		Assert.Equal("300", amount.text);
		Assert.Equal(Vector3.one, coins.transform.localScale);
	}

	// J35

	[Fact]
	public void TheROIVisualiserDrawsACubeOnEachSquareSeenFromItsOwn()
	{
		Load<Game>("Game", "m_ROISize", 50f, "m_ROIOffset", new Vector3(-100, 0, -100), "m_ROICount", new Vector2(4, 4));
		ROIDataSet data = ScriptableObject.CreateInstance<ROIDataSet>();
		data.m_data.Add(new ROIDataSet.ROIMatch { source = new Vector2(1, 2), match = new Vector2(1, 2) });
		data.m_data.Add(new ROIDataSet.ROIMatch { source = new Vector2(1, 2), match = new Vector2(3, 0) });
		data.m_data.Add(new ROIDataSet.ROIMatch { source = new Vector2(0, 0), match = new Vector2(2, 2) });
		ROIVisualiser visualiser = Load<ROIVisualiser>("ROIVisualiser", "m_dataSet", data, "m_x", 1, "m_z", 2);
		Gizmos.Cubes.Clear();

		// the editor draws the gizmos of the selected square
		typeof(ROIVisualiser).GetMethod("OnDrawGizmos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(visualiser, null);

		Assert.Equal(new[] { new Vector3(-25, 0, 25), new Vector3(75, 0, -75) }, Gizmos.Cubes.ConvertAll(c => c.center));
		Assert.All(Gizmos.Cubes, c => Assert.Equal(Vector3.one * 6.5f, c.size));
	}

	// J36

	static UIMenuGenericMessagePopUp Popup(string name, UIBlockingMessageManager manager)
	{
		return Load<UIMenuGenericMessagePopUp>(name, "m_BlockingImage", Make<Image>(name + " Backing"), "m_MessageRect", Make<RectTransform>(name + " Rect"), "m_blockingMessageManager", manager);
	}

	// The tutorial's end: the training-complete screen, hidden until the tutorial AIs are beaten, over its pop-up.
	static UITrainingComplete TrainingComplete(Game game, InputField name, Image backing)
	{
		UIBlockingMessageManager messages = Load<UIBlockingMessageManager>("Messages", "m_genericMessageTemplate", Popup("Template", null), "m_loadingSwirlMessageTemplate", Popup("Swirl", null));
		UIMenuGenericMessagePopUp window = Popup("Training Complete Window", messages);
		messages.CreateGenericMessage(window);
		GameObject screen = Hidden("Training Complete");
		Set(game, "m_trainingComplete", screen);
		return Add<UITrainingComplete>(screen, "m_allDone", Make<RectTransform>("All Done"), "m_nameEntry", Make<RectTransform>("Name Entry"), "m_animCurve", Line(0f, 1f),
			"m_inputField", name, "m_infoBacking", backing, "m_infoText", Make<Text>("Info"), "m_tryAgainInfo", "Try Again", "m_backingColors", new[] { Color.white, Color.red },
			"m_loadingSwirl", Hidden("Swirl"), "m_submitButton", new GameObject("Submit"), "m_messageWindow", window,
			"m_shakeCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
	}

	[Fact]
	public void TheTraineeWhoBeatTheTutorialAIsNamesThemselvesAndLeavesForTheMainMenu()
	{
		Game game = GameScene.Build();
		InputField name = Make<InputField>("Name");
		UITrainingComplete complete = TrainingComplete(game, name, Make<Image>("Backing"));
		UIMenuGenericMessagePopUp window = Get<UIMenuGenericMessagePopUp>(complete, "m_messageWindow");

		game.CheckTutorialAIDead();
		Assert.True(complete.isActiveAndEnabled);
		complete.NextScreen();
		Engine.RunFor(0.5f);
		name.text = "Rookie";
		complete.NameSubmitted();
		Engine.Frames(3);

		Assert.Equal("Rookie", Bootstrap.Instance.PlayfabManager.Nickname);
		Assert.True(window == null);
		Assert.Equal("mainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ABadNameShakesTheBoxAndStaysInTheTutorial()
	{
		Game game = GameScene.Build();
		InputField name = Make<InputField>("Name");
		Image backing = Make<Image>("Backing");
		UITrainingComplete complete = TrainingComplete(game, name, backing);
		Text info = Get<Text>(complete, "m_infoText");
		game.CheckTutorialAIDead();

		name.text = "Al";
		complete.NameSubmitted();
		Engine.RunFor(0.25f);
		Assert.True(backing.transform.localPosition.x < -10f);
		Engine.RunFor(0.5f);

		Assert.Equal(Vector3.zero, backing.transform.localPosition);
		Assert.Equal(Color.red, backing.color);
		Assert.Equal("Try Again", info.text);
		Assert.True(info.gameObject.activeSelf);
		Assert.Equal("game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	// J34

	[Fact]
	public void MusicCrossfadesToTheShopAndBack()
	{
		MasterPlaylist playlist = Boot().MasterPlaylist;
		PlaylistController main = playlist.transform.Find("Main").GetComponent<PlaylistController>();
		PlaylistController sub = playlist.transform.Find("Sub").GetComponent<PlaylistController>();

		playlist.Play("InGame");
		Engine.RunFor(1.5f);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, main.PlaylistState);
		Assert.Equal("InGame", main.PlaylistName);
		Assert.Equal(0.5f, main.PlaylistVolume);

		playlist.Play("GameShop", false);
		Engine.RunFor(0.5f);
		Assert.InRange(main.PlaylistVolume, 0.1f, 0.4f);
		Assert.Equal("GameShop", sub.PlaylistName);
		Engine.RunFor(3f);
		Assert.Equal(PlaylistController.PlaylistStates.Paused, main.PlaylistState);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, sub.PlaylistState);
		Assert.Equal(0.5f, sub.PlaylistVolume);

		playlist.Play("InGame");
		Engine.RunFor(3f);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, main.PlaylistState);
		Assert.Equal(0.5f, main.PlaylistVolume);
		Assert.Equal(PlaylistController.PlaylistStates.Stopped, sub.PlaylistState);
	}

	readonly Sprite m_on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
	readonly Sprite m_off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

	UIToggleButton Toggle(UIToggleButton.ToggleType type, string saveID, Image icon, params object[] fields)
	{
		object[] all = new object[] { "m_toggleType", type, "m_saveID", saveID, "m_icon", icon, "m_onSprite", m_on, "m_offSprite", m_off };
		return Load<UIToggleButton>(saveID, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(all, fields)));
	}

	[Fact]
	public void SettingTogglesSaveTheirPrefs()
	{
		PlayerPrefs.SetInt("AllowHorns", 1);
		Image hornIcon = Make<Image>("HornIcon");
		UIToggleButton horns = Toggle(UIToggleButton.ToggleType.PLAYER_PREF, "AllowHorns", hornIcon);
		Image musicIcon = Make<Image>("MusicIcon");
		UIToggleButton music = Toggle(UIToggleButton.ToggleType.MUTE_MUSIC, "", musicIcon);
		Assert.Same(m_on, hornIcon.sprite);
		Assert.Same(m_on, musicIcon.sprite);

		horns.Toggle();
		music.Toggle();

		Assert.Equal(0, PlayerPrefs.GetInt("AllowHorns"));
		Assert.Same(m_off, hornIcon.sprite);
		Assert.True(PersistentAudioSettings.MusicMuted);
		Assert.Same(m_off, musicIcon.sprite);
	}

	[Fact]
	public void AMissingPrefTakesTheDefault()
	{
		Image hornIcon = Make<Image>("HornIcon");
		Toggle(UIToggleButton.ToggleType.PLAYER_PREF, "AllowHorns", hornIcon, "m_default", 0);
		Text sensitivityText = Make<Text>("SensitivityText");
		UIToggleButton sensitivity = Toggle(UIToggleButton.ToggleType.CYCLE_OPTIONS, "InputSensitivity", null, "m_text", sensitivityText, "m_default", 1,
			"m_optionAmount", new[] { 0.5f, 1f, 2f }, "m_optionText", new[] { "Low", "Normal", "High" });

		Assert.Equal(0, PlayerPrefs.GetInt("AllowHorns", -1));
		Assert.Same(m_off, hornIcon.sprite);
		Assert.Equal(1f, PlayerPrefs.GetFloat("InputSensitivity"));
		Assert.Equal("Normal", sensitivityText.text);

		sensitivity.Toggle();
		sensitivity.Toggle();
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("InputSensitivity"));
		Assert.Equal("Low", sensitivityText.text);
	}
}
