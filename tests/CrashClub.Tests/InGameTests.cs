/*
 * Exercises the in-game systems of the game scene end to end: rewards from the server, the leader
 * crown and bonus, AI cars and roads, the shop and its cannon, HUD labels and counters, camera,
 * music, audio, settings, ROI analysis and the tutorial. Static builders at the top make scene
 * objects the way the scene file would. Each builder creates a hidden GameObject, adds components
 * with fields set from name and value pairs, then activates it so Awake and Start see those
 * fields. Tests drive the code through server events, direct calls or simulated trigger messages.
 * They advance time with Engine and assert on component state, logs and toast text.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The in-game jobs, in the game scene (GameScene) where they need the local car: J14 the server's rewards, J28 leader crown and bonus,
// J29 AI cars and roads, J30 shop and cannon, J32 HUD overlays, J33 game camera, J34 audio, music and settings, J35 ROI analysis,
// J36 tutorial.
public class InGameTests : SceneTest
{
	static Bootstrap Boot()
	{
		// After booting from the loading scene, one more frame lets its objects start before the
		// test uses them.
		Bootstrap bootstrap = Booted(LoadingScene.Build());
		Engine.Frame();
		return bootstrap;
	}

	// An object of the scene: its fields (name, value, …) are set before it wakes, as the scene file's are.
	static T Load<T>(string name, params object[] fields) where T : Component
	{
		// The GameObject starts inactive so every field is set before its components wake.
		GameObject g = Hidden(name);
		T component = Add<T>(g, fields);
		g.SetActive(true);
		return component;
	}

	static T Add<T>(GameObject g, params object[] fields) where T : Component
	{
		T component = g.AddComponent<T>();
		// Fields come as name, value pairs: fields[0] is a field name, fields[1] its value, and so
		// on. An odd count would index past the end.
		for (int i = 0; i < fields.Length; i += 2)
		{
			Set(component, (string)fields[i], fields[i + 1]);
		}
		return component;
	}

	static AnimationCurve Line(float from, float to)
	{
		// Both keyframes use the slope to - from as their in and out tangents, so the curve is the
		// straight line from (0, from) to (1, to). For example, Line(0, 1) returns t itself and
		// Line(1, 1) a constant 1.
		return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from));
	}

	static GameObject Hidden(string name)
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);
		return g;
	}

	// The HUD's toasts: the message template (a line, a two-line box, an icon on a backing, a shine) and the icons.
	static UIMessageManager Toasts(Game game)
	{
		GameObject message = GameObject.CreatePrefab("Message");
		// The template's line, box, shine, texts, icon and backing are named child parts, each
		// assigned to the template by field name.
		UIMessageTemplate template = Add<UIMessageTemplate>(message, "m_singleLine", Part("Line", message), "m_multiLine", Part("Lines", message), "shine", Part("Shine", message),
			"m_singleLineText", Part("Line Text", message).AddComponent<Text>(), "m_multiLineTextMajor", Part("Major", message).AddComponent<Text>(),
			"m_multiLineTextMinor", Part("Minor", message).AddComponent<Text>(), "m_icon", Part("Icon", message).AddComponent<Image>(), "m_backingImage", Part("Backing", message).AddComponent<Image>());
		// One sprite slot per MessageSprite value, all left empty, because no test checks the
		// icons.
		Sprite[] icons = new Sprite[System.Enum.GetValues(typeof(UIMessageManager.MessageSprite)).Length];
		UIMessageManager toasts = Load<UIMessageManager>("Toasts", "m_templateMessage", template, "m_messageTime", 2f, "m_maxScale", 1f, "m_sprites", icons,
			"m_xScale", Line(1f, 1f), "m_yScale", Line(1f, 1f), "m_shineX", Line(0f, 1f));
		// Registered on the game, so toasts raised through the game reach this manager.
		Set(game, "m_messageManager", toasts);
		return toasts;
	}

	static GameObject Part(string name, GameObject parent)
	{
		GameObject part = new GameObject(name);
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	static bool Toasted(UIMessageManager toasts, string message)
	{
		// Searches the Text components under the manager for one showing exactly this message. A
		// toast is found by its text alone.
		return System.Array.Exists(toasts.GetComponentsInChildren<Text>(), t => t.text == message);
	}

	// Another player's car, made as the game makes the tutorial's opponents, at the given place.
	static Car OtherCar(Vector3 position)
	{
		Transform spawner = new GameObject("Spawner").transform;
		// The tutorial AI is placed at the spawner's position. Two frames let it wake before it is
		// used.
		spawner.position = position;
		Car car = Game.Instance.AIManager.CreateTutorialAI(1, spawner);
		Engine.Frames(2);
		return car;
	}

	// J14

	static RewardList Rewards(int serverID, RewardDefinition reward)
	{
		RewardList list = ScriptableObject.CreateInstance<RewardList>();
		// The event's server IDs select reward lists by this number.
		list.m_serverID = serverID;
		list.m_rewards = new[] { reward };
		return list;
	}

	[Fact]
	public void TheServersRewardsAreKeptForTheResults()
	{
		GameScene.Build();
		RewardManager rewards = Bootstrap.Instance.RewardManager;
		RewardDefinition rank = ScriptableObject.CreateInstance<RewardDefinition>();
		rank.m_function = RewardDefinition.Function.AtLeast;
		rank.m_value = 5;
		rewards.m_pointsReward.m_function = RewardDefinition.Function.AtLeast;
		// The points reward is listed under server ID 1 and the rank reward under 2, so the IDs
		// [1, 2] in the event pick them in that order.
		rewards.m_rewardListList = new[] { Rewards(1, rewards.m_pointsReward), Rewards(2, rank) };

		// The asserts below read this payload as follows: 8 players in game, 120 coins, 70 XP and
		// 10 XP per kill. Then come the two reward list IDs and what was done for each, 1200 and
		// 6.
		Server(PhotonManager.EvtCode.Server.PLAYER_REWARDS, new object[] { 8, 120, 70, 10, new[] { 1, 2 }, new[] { 1200, 6 } });

		Assert.Equal(new[] { rewards.m_pointsReward, rank }, rewards.m_rewardsToGive.Select(r => r.m_reward));
		Assert.Equal(new[] { 1200, 6 }, rewards.m_rewardsToGive.Select(r => r.m_whatYouDid));
		Assert.All(rewards.m_rewardsToGive, r => Assert.Equal(8, r.m_playersInGame));
		Assert.Equal(new[] { 120, 70, 10 }, new[] { rewards.CoinReward, rewards.XPReward, rewards.XPPerKill });
	}

	// J28

	[Fact]
	public void TheCarThatTakesTheLeadWearsTheCrownAndIsToldSo()
	{
		Game game = GameScene.Build();
		UIMessageManager toasts = Toasts(game);
		Car car = Car.LocalPlayerCar;

		// A leaderboard in which the local car alone holds the top score, 120.
		Server(PhotonManager.EvtCode.Server.LEADERBOARD, new[] { new LeaderboardEntry { m_viewID = car.NetworkViewID, m_score = 120 } });
		Engine.Frames(2);

		// The position text holds the key and the place, "Positions/1".
		Assert.Equal("Positions/1", Get<Text>(game.UILeaderboardManager, "m_playerPositionText").text);
		Assert.True(car.IsMonster);
		Assert.True(Get<Transform>(car, "m_crownInstance").gameObject.activeSelf);
		Assert.True(Toasted(toasts, "You Are In The Lead"));
		Assert.True(game.AmILeader);
	}

	[Fact]
	public void TheCrownArrowPointsAtAnotherLeaderAndHidesWhenILead()
	{
		Game game = GameScene.Build();
		Toasts(game);
		// The other car starts 100 m straight ahead along z.
		Car leader = OtherCar(new Vector3(0, 0, 100));
		RectTransform screen = Make<RectTransform>("Screen");
		Image arrow = Make<Image>("Arrow");
		UICrownNavigation navigation = Load<UICrownNavigation>("Crown Navigation", "m_images", new[] { arrow }, "m_border", 50f, "m_smoothing", 1f);
		navigation.transform.SetParent(screen, false);

		// Ranking the other car first makes it the leader the arrow points at.
		leader.LeaderboardUpdate(1);
		Engine.Frames(2);
		// the leader is straight ahead: the arrow is at the top edge of the screen
		Assert.True(arrow.enabled);
		Assert.InRange(navigation.transform.localPosition.x, -1f, 1f);
		// With a border of 50 the arrow sits 50 units inside the top edge, at Screen.height / 2 -
		// 50 from the centre.
		Assert.Equal(Screen.height / 2 - 50f, navigation.transform.localPosition.y, 1);

		// The other car drops to second and the local car leads, so there is nothing to point at.
		leader.LeaderboardUpdate(2);
		Car.LocalPlayerCar.LeaderboardUpdate(1);
		Engine.Frames(2);
		Assert.False(arrow.enabled);
	}

	[Fact]
	public void TheLeaderBonusTimerFillsThenTheBonusIsGivenAndHidden()
	{
		Game game = GameScene.Build();
		GameObject panel = Hidden("Panel");
		GameObject given = Hidden("Given");
		Image fill = Make<Image>("Fill");
		Text reward = Make<Text>("Reward");
		UILeaderBonus ui = Load<UILeaderBonus>("UILeaderBonus", "m_panel", panel, "m_timerFill", fill, "m_rewardText", reward, "m_givenMessage", given, "m_hideAfterGiven", 2f);
		Set(game, "m_leaderBonusManager", Load<LeaderBonusManager>("LeaderBonusManager", "m_UIElement", ui));

		// The bonus ends 4000 ms after the current server time and pays 50 Coins, which the panel
		// shows as "+50 Coins".
		Server(PhotonManager.EvtCode.Server.LEADER_POSITION, new object[] { 10f, PhotonNetwork.ServerTimestamp + 4000, "Coins", 50 });
		Assert.True(panel.activeSelf);
		Assert.Equal("+50 Coins", reward.text);

		// Two seconds in, the fill is part way, between 0.75 and 0.85, and the given message is
		// still hidden.
		Engine.RunFor(2f);
		Assert.InRange(fill.fillAmount, 0.75f, 0.85f);
		Assert.False(given.activeSelf);

		// At 4.1 s the 4 s end has passed, so the given message shows and the fill is full.
		Engine.RunFor(2.1f);
		Assert.True(given.activeSelf);
		Assert.Equal(1f, fill.fillAmount);

		// Two seconds later, matching m_hideAfterGiven, the panel hides.
		Engine.RunFor(2f);
		Assert.False(panel.activeSelf);
	}

	// J29

	[Fact]
	public void AIPlayersAreRequestedFromTheServerWhichMakesThemAndAWeaponAIIsOfAnotherClub()
	{
		Game game = GameScene.Build();
		List<CarInstanceDefinition> requested = new List<CarInstanceDefinition>();
		// Captures each AI spawn request the client sends and decodes it back into a car
		// definition.
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			if (code == (byte)PhotonManager.EvtCode.Debug.AI_SPAWN)
			{
				requested.Add(new CarInstanceDefinition((string)content));
			}
		};

		game.AIManager.CreateAIPlayers(2, Car.AIBehaviour.Normal);
		// The requests are not sent at once; 1.1 s lets both go out.
		Engine.RunFor(1.1f);
		Assert.Equal(2, requested.Count);
		Assert.All(requested, d => Assert.Equal("Compact", d.m_carMakeAndModel.name));

		game.AIManager.CreateWeaponAI();
		Engine.Frames(2);
		// The weapon AI adds a third request, on a club other than the local car's.
		Assert.Equal(3, requested.Count);
		Assert.NotEqual(Car.LocalPlayerCar.Team, requested[2].m_team);
		// IsSpawnForTarget reads true once after a weapon AI request and false on the next read.
		Assert.True(game.AIManager.IsSpawnForTarget);
		Assert.False(game.AIManager.IsSpawnForTarget);

		// the server makes this client's AI, driven here, and another client's, moved by the server, each at the spawn point it adds
		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { PhotonNetwork.player.ID, 5001, SpawnAt(requested[0], new Vector3(10, 0, -20)), 0 });
		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { 7, 7001, SpawnAt(requested[1], new Vector3(-30, 0, 40)), 0 });
		Car mine = Car.GetByViewID(5001);
		Car theirs = Car.GetByViewID(7001);
		Assert.True(mine.IsAI && mine.IsLocal);
		Assert.Contains(mine, Car.LocalCars);
		Assert.True(theirs.IsAI && !theirs.IsLocal);
		// the AI driven here has set off from its spawn point
		Assert.InRange(Vector3.Distance(new Vector3(10, 0, -20), mine.transform.position), 0f, 1f);
		// The car the server moves stays exactly where it was spawned.
		Assert.Equal(new Vector3(-30, 0, 40), theirs.transform.position);
	}

	[Fact]
	public void AnAIDrivenHereTurnsAwayFromTheWallItSees()
	{
		GameScene.Build();
		string requested = null;
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			if (code == (byte)PhotonManager.EvtCode.Debug.AI_SPAWN)
			{
				requested = (string)content;
			}
		};
		Game.Instance.AIManager.CreateAIPlayers(1, Car.AIBehaviour.Normal);
		Engine.RunFor(1.1f);

		// one AI with a wall ahead and to its left, another with a wall ahead and to its right, both heading along z
		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { PhotonNetwork.player.ID, 5001, SpawnAt(new CarInstanceDefinition(requested), Vector3.zero), 0 });
		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { PhotonNetwork.player.ID, 5002, SpawnAt(new CarInstanceDefinition(requested), new Vector3(100, 0, 0)), 0 });
		// Walls centred at x -3.25 and 103.25, 7.5 wide and 6 m ahead. The first spans x -7 to 0.5
		// before the car at 0, mostly to its left. The second spans 99.5 to 107 before the car at
		// 100, mostly to its right.
		foreach (float x in new[] { -3.25f, 103.25f })
		{
			GameObject wall = new GameObject("Wall", typeof(BoxCollider));
			wall.layer = Layers.Walls;
			wall.transform.position = new Vector3(x, 1, 6);
			wall.GetComponent<BoxCollider>().size = new Vector3(7.5f, 4, 1);
		}
		Engine.RunFor(0.3f);

		// The first car turns to a yaw of 20° to 90°, away from the wall on its left. The second
		// turns to -20° to -90°.
		Assert.InRange(Mathf.DeltaAngle(0f, Car.GetByViewID(5001).transform.rotation.eulerAngles.y), 20f, 90f);
		Assert.InRange(Mathf.DeltaAngle(0f, Car.GetByViewID(5002).transform.rotation.eulerAngles.y), -90f, -20f);
	}

	[Fact]
	public void EachSpawnerOfTheTownIsRegistered()
	{
		// two spawners of the town, one of them 500 m along z
		PlayerSpawner near = Make<PlayerSpawner>("Spawner");
		near.transform.position = new Vector3(12.5f, 0, 0);
		Make<PlayerSpawner>("Spawner").transform.position = new Vector3(12, 0, 500);
		// Registering both spawners as they wake must raise no exception.
		Engine.Frame();
		Assert.False(Logged(LogType.Exception, ""));

		// Once the near spawner is destroyed, only the one at 500 m is left, so a random pick must
		// return it.
		Object.Destroy(near.gameObject);
		Engine.Frame();
		Assert.Equal(new Vector3(12, 0, 500), PlayerSpawner.GetRandomSpawner().position);
	}

	// J29: an AI car that has no paint nor club (-1), and a part more than this client's model of it has, is made as it comes.
	[Fact]
	public void AnAIWithoutPaintOrClubAndWithAPartUnknownHereIsMade()
	{
		Game game = GameScene.Build();
		CarInstanceDefinition requested = null;
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			if (code == (byte)PhotonManager.EvtCode.Debug.AI_SPAWN)
			{
				requested = new CarInstanceDefinition((string)content);
			}
		};
		game.AIManager.CreateAIPlayers(1, Car.AIBehaviour.Normal);
		Engine.RunFor(1.1f);
		// -1 for paint and club, and an extra part id 0 appended after the parts requested.
		requested.m_color = -1;
		requested.m_team = -1;
		requested.m_components = requested.m_components.Concat(new[] { 0 }).ToArray();

		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { PhotonNetwork.player.ID, 5001, SpawnAt(requested, Vector3.zero), 0 });

		Car car = Car.GetByViewID(5001);
		Assert.Equal(-1, car.m_carDefinition.m_color);
		Assert.Equal(-1, car.m_carDefinition.m_team);
		// The car keeps -1 for both but drops the extra part, so it holds one part fewer than was
		// sent.
		Assert.Equal(requested.m_components.Length - 1, car.m_carDefinition.m_components.Length);
	}

	[Fact]
	public void AnAIAtAJunctionWhoseRoadsAllLieBehindItDrivesOn()
	{
		GameScene.Build();
		Car ai = OtherCar(Vector3.zero);
		// 5.1 s lets the AI set off and drive before it meets the junction.
		Engine.RunFor(5.1f);
		// the physics engine reports the AI entering a junction's helper, whose one road leads back the way it came
		AIRoadHelper junction = new GameObject("Junction", typeof(BoxCollider)).AddComponent<AIRoadHelper>();
		// The only direction offered is the car's heading plus 180°, straight behind it.
		junction.m_possibleDirections = new[] { ai.transform.rotation.eulerAngles.y + 180f };

		ai.SendMessage("OnTriggerEnter", junction.GetComponent<Collider>());
		Engine.Frame();

		Assert.False(Logged(LogType.Exception, ""));
	}

	// The AI's car as the server sends it back: what was asked for, with the spawn point the server picked.
	static string SpawnAt(CarInstanceDefinition requested, Vector3 at)
	{
		// The serialized definition loses its closing brace and gains AI_X, AI_Y and AI_Z fields
		// for the spawn point, then the brace again.
		return requested.Serialize().TrimEnd('}') + ",\"AI_X\":" + at.x + ",\"AI_Y\":" + at.y + ",\"AI_Z\":" + at.z + "}";
	}

	[Fact]
	public void RoadsAreReadFromTheirNodesAndABadNodeIsLoggedAndSkipped()
	{
		Transform roads = new GameObject("Roads").transform;
		// High Street runs 100 m along z from the origin. Road_Broken is given two names, which
		// the manager logs as an error and skips. Lamp is a node whose name lacks the Road_
		// prefix.
		GameScene.Road(roads, "Road_High", Vector3.zero, new Vector3(0, 0, 100), "High Street");
		GameScene.Road(roads, "Road_Broken", new Vector3(50, 0, 0), new Vector3(150, 0, 0), "Market Street", "Mill Lane");
		GameScene.Road(roads, "Lamp", new Vector3(0, 0, 50), new Vector3(10, 0, 50), "Bulb");
		RoadManager manager = Load<RoadManager>("RoadManager", "m_roadInfo", roads);

		Engine.Frame();

		// heading 10° just beside High Street: its name, and the road's heading to correct to
		Assert.Equal("High Street", manager.GetRoadName(new Vector3(2, 0, 50), 10f, 5f));
		// High Street heads 0°, within the 30° limit of the car's 10° heading, so the correction
		// is to 0°.
		Assert.Equal(0f, manager.GetCorrectionAngle(new Vector3(2, 0, 50), 10f, 5f, 30f));
		Assert.True(Logged(LogType.Error, "Node Road_Broken is a road but has 2 children!"));
		// (100, 0, 1) lies along Road_Broken, but that road was skipped, so there is no name.
		Assert.Equal("", manager.GetRoadName(new Vector3(100, 0, 1), 90f, 5f));
		// (5, 0, 50) is 5 m off High Street, heading across it, with only 1 m to search, so there
		// is no name.
		Assert.Equal("", manager.GetRoadName(new Vector3(5, 0, 50), 90f, 1f));
	}

	// J30

	// A 3D button: its visual, an image with a text.
	static Button3D Button(string name, Transform parent)
	{
		// Hidden until the visual is set, then activated.
		GameObject button = Hidden(name);
		button.transform.SetParent(parent, false);
		GameObject visual = Part("Visual", button);
		visual.AddComponent<Image>();
		Part("Text", visual).AddComponent<Text>();
		Button3D button3D = Add<Button3D>(button, "m_buttonVisual", visual);
		button.SetActive(true);
		return button3D;
	}

	// A shop of the town at (100, 0, 0): its entrance, its menu offering three registered weapons, its launch spring, and one cannon
	// destination over a road (the destination drops itself to the ground below it).
	static ShopEnterTrigger Shop(Game game)
	{
		GameObject shop = new GameObject("Shop");
		shop.transform.position = new Vector3(100, 0, 0);
		// The launcher's platform and spring are parts of the shop at (100, 0, 0).
		ShopLaunchSequencer launcher = Load<ShopLaunchSequencer>("Launcher", "m_launchPlatform", Part("Platform", shop), "m_launchSpring", Part("Spring", shop));
		launcher.transform.SetParent(shop.transform, false);
		GameObject[] weapons = new GameObject[3];
		for (int i = 0; i < weapons.Length; i++)
		{
			WeaponProperties weapon = ScriptableObject.CreateInstance<WeaponProperties>();
			weapon.name = "Weapon" + i;
			// Each weapon is registered with the game and offered by a button that holds it.
			game.m_registeredWeapons.Add(weapon);
			weapons[i] = Part(weapon.name, shop);
			weapons[i].AddComponent<TempWeaponButtonThing>().m_weapon = weapon;
		}
		GameObject clock = Part("Clock", shop);
		ShopUIController menu = Load<ShopUIController>("Shop Menu", "m_warningCanvas", Part("Warning", shop).AddComponent<CanvasGroup>(), "m_clock", Part("Fill", clock).AddComponent<Image>(),
			"m_shopVisual", Part("Visual", shop).transform, "m_roofAnimator", Part("Roof", shop).AddComponent<Animator>(), "m_doneButton", Part("Done", shop),
			"m_launchCamera", Part("Launch Camera", shop), "m_carSpringPlacement", Part("Spring Placement", shop).transform, "m_launchSequencer", launcher,
			"m_weaponButtons", weapons, "m_upgradeButtons", new GameObject[0], "m_repairButton", Part("Repair", shop));
		menu.transform.SetParent(shop.transform, false);
		// A road below (-300, 1, 30). The destination, placed 4 m above it, drops onto it; the
		// shop test checks it at y 1.
		GameScene.Road(new Vector3(-300, 1, 30));
		Load<CannonDestination>("Destination", "m_shop", launcher).transform.position = new Vector3(-300, 5, 30);
		return Load<ShopEnterTrigger>("Entrance", "m_menuObject", menu, "m_cameraPosition", Part("Shop View", shop).transform, "m_carPlacement", Part("Car Placement", shop).transform);
	}

	// The price button of one offer, on the shop's menu.
	static UIButtonCheckForTokens Offer(ShopEnterTrigger shop, int cost)
	{
		ShopUIController menu = Get<ShopUIController>(shop, "m_menuObject");
		Button3D button = Button("Offer", menu.transform);
		// Deactivated while the token check and its fields are added, so it wakes with its cost,
		// shop and price parts set.
		button.gameObject.SetActive(false);
		UIButtonCheckForTokens offer = Add<UIButtonCheckForTokens>(button.gameObject, "m_tokenCost", cost, "m_shop", menu, "m_priceText", Part("Price", button.gameObject).AddComponent<Text>(),
			"m_priceObject", Part("Price Tag", button.gameObject), "m_tick", Part("Tick", button.gameObject));
		button.gameObject.SetActive(true);
		return offer;
	}

	// The physics engine reports the local car's body driving into a trigger. (The host's blank Car prefab has no body collider and
	// no Player tag, which the real prefab has: they are given here.)
	static void DriveInto(Component trigger)
	{
		Car car = Car.LocalPlayerCar;
		car.tag = Tags.Player;
		// An existing collider is reused; only a car without one gets a box collider.
		Collider body = car.GetComponent<Collider>() ?? car.gameObject.AddComponent<BoxCollider>();
		trigger.SendMessage("OnTriggerEnter", body);
	}

	[Fact]
	public void TheShopOffersWeaponsForTokensThenFiresTheCarToItsDestinationWhereItLands()
	{
		Game game = GameScene.Build();
		ShopEnterTrigger shop = Shop(game);
		ShopUIController menu = Get<ShopUIController>(shop, "m_menuObject");
		UIButtonCheckForTokens offer = Offer(shop, 1);
		Car car = Car.LocalPlayerCar;
		// Two tokens are enough to enter and leave one after buying the one-token offer.
		car.AddTokens(2);

		DriveInto(shop);
		// Half a second lets the car be placed and the menu open.
		Engine.RunFor(0.5f);
		Assert.True(menu.gameObject.activeSelf);
		Assert.True(car.InShop);
		GameObject[] weapons = Get<GameObject[]>(menu, "m_weaponButtons");
		Assert.Contains(weapons, w => w.activeSelf);

		offer.SpendToken();
		Assert.Equal(1, car.Tokens);
		// Once a token is spent, the done button shows.
		Assert.True(Get<GameObject>(menu, "m_doneButton").activeSelf);
		Upgrade nitro = ScriptableObject.CreateInstance<Upgrade>();
		nitro.m_time = 1f;
		game.m_registeredUpgrades.Add(nitro);
		// The upgrade's 1 s is only counted from landing, which the end of the test checks.
		menu.GiveUpgrade(nitro);
		menu.BuyShield();

		// to the spring (1.5 s), turned to face the destination (1 s), a wait (0.3 s), fired up (0.5 s) and across (1 s)
		menu.Done();
		// 4.5 s covers the 1.5 + 1 + 0.3 + 0.5 + 1 = 4.3 s sequence.
		Engine.RunFor(4.5f);
		// The destination spawned at y 5 has dropped onto the road at y 1.
		Assert.Equal(new Vector3(-300, 1, 30), Object.FindObjectOfType<CannonDestination>().transform.position);
		Assert.False(car.InShop);
		Assert.Equal(-300f, car.transform.position.x, 0);
		Assert.Equal(30f, car.transform.position.z, 0);
		// The car takes no input while in flight.
		Assert.False(car.InputEnabled);

		// the physics engine drops the falling car onto the road, where it lands
		car.transform.position = new Vector3(car.transform.position.x, 1f, car.transform.position.z);
		Engine.Frames(2);
		Assert.True(car.InputEnabled);
		Assert.True(car.HasShield);
		// the upgrade bought in the shop starts its time on landing
		Engine.RunFor(1.1f);
		Assert.False(car.HasUpgrade(nitro));
	}

	[Fact]
	public void WithoutTokensTheCarIsToldAndKeptOutAndOffersBeyondItsTokensAreDisabled()
	{
		Game game = GameScene.Build();
		UIMessageManager toasts = Toasts(game);
		ShopEnterTrigger shop = Shop(game);
		ShopUIController menu = Get<ShopUIController>(shop, "m_menuObject");
		UIButtonCheckForTokens dear = Offer(shop, 2);
		UIButtonCheckForTokens cheap = Offer(shop, 1);
		Car car = Car.LocalPlayerCar;

		// The block trigger is driven into first; with no tokens the shop then refuses the car and
		// toasts the reason.
		DriveInto(Load<ShopBlockTrigger>("Shop Block"));
		DriveInto(shop);
		Engine.RunFor(0.5f);
		Assert.True(Toasted(toasts, "Not Enough Tokens"));
		Assert.False(menu.gameObject.activeSelf);
		Assert.False(car.InShop);

		// With one token, the two-token offer is disabled and the one-token offer is not.
		car.AddTokens(1);
		DriveInto(shop);
		Engine.RunFor(0.5f);
		Assert.True(dear.GetComponent<Button3D>().isDisabled);
		Assert.False(cheap.GetComponent<Button3D>().isDisabled);
	}

	// J32

	// The HUD's car labels as the scene sets them: shown within 60 m, taken off past 80 m, with the clubs' badges.
	static UICarLabels Labels(Game game)
	{
		UICarLabels labels = game.UICarLabels;
		Set(labels, "m_renderDistance", 60f);
		UICarLabelTemplate template = Get<UICarLabelTemplate>(labels, "m_labelTemplate");
		Set(template, "m_teams", Bootstrap.Instance.InventoryManager.m_teams);
		Set(template, "m_removeDistance", 80f);
		return labels;
	}

	static UICarLabelTemplate Label(UICarLabels labels, Car car)
	{
		// Returns the label whose car is the given one, or null when there is none.
		return System.Array.Find(labels.GetComponentsInChildren<UICarLabelTemplate>(), l => l.myCar == car);
	}

	[Fact]
	public void ANearbyCarGetsANameLabelAndAMarkerPointingAtIt()
	{
		Game game = GameScene.Build();
		UICarLabels labels = Labels(game);

		Car near = OtherCar(new Vector3(20, 0, 0));
		Engine.Frames(2);

		Assert.Equal(near.Nickname, Label(labels, near).m_carName.text);
		// The marker made for the car is found as a clone of the marker template.
		UINearbyPlayerItem marker = System.Array.Find(game.UINearbyPlayers.GetComponentsInChildren<UINearbyPlayerItem>(), m => m.name.EndsWith("(Clone)"));
		// the car is to the right of the camera's view: the marker turns to point right
		Assert.Equal(270f, marker.transform.localRotation.eulerAngles.z, 0);
	}

	[Fact]
	public void FarAndInShopCarsAreNotLabelled()
	{
		Game game = GameScene.Build();
		UICarLabels labels = Labels(game);
		Car far = OtherCar(new Vector3(0, 0, 100));
		Car shopping = OtherCar(new Vector3(10, 0, 0));
		// A car waiting in a shop is left unlabelled even at 10 m.
		shopping.SetNetworkShopAction(Car.KinematicState.Waiting);
		Car leaving = OtherCar(new Vector3(0, 0, 30));
		Engine.Frames(2);
		Assert.Null(Label(labels, far));
		Assert.Null(Label(labels, shopping));
		Assert.NotNull(Label(labels, leaving));

		// 90 m is past the 80 m removal distance, so the label that was shown at 30 m is removed.
		leaving.transform.position = new Vector3(0, 0, 90);
		Engine.Frames(2);

		Assert.Null(Label(labels, leaving));
	}

	[Fact]
	public void TheCurrencyTextTicksUpToTheNewBalance()
	{
		Bootstrap bootstrap = Boot();
		Text amount = Make<Text>("Amount");
		UICurrencyText coins = Load<UICurrencyText>("Coins", "m_currencyID", "CN", "m_text", amount);
		Engine.Frame();
		// Before any currency change the text reads 0.
		Assert.Equal("0", amount.text);

		bootstrap.PlayfabManager.AddCurrency("CN", 300);
		Engine.RunFor(0.15f);
		// 0.15 s into the count-up the text shows between 1 and 299 and the text is scaled above
		// 1.
		Assert.InRange(int.Parse(amount.text), 1, 299);
		Assert.True(coins.transform.localScale.x > 1f);

		Engine.RunFor(1f);
		Assert.Equal("300", amount.text);
		Assert.Equal(Vector3.one, coins.transform.localScale);

		// changed again while it ticks up, enlarged: it ends at its own size
		bootstrap.PlayfabManager.AddCurrency("CN", 300);
		Engine.RunFor(0.15f);
		bootstrap.PlayfabManager.AddCurrency("CN", 200);
		Engine.RunFor(1f);
		Assert.Equal("800", amount.text);
		Assert.Equal(Vector3.one, coins.transform.localScale);
	}

	[Fact]
	public void ThePlayersFlairsShowOnceTheServerGivesOne()
	{
		Bootstrap bootstrap = Boot();
		GameObject holder = Hidden("Flairs");
		Image flair = Make<Image>("Flair", holder.transform);
		Add<UIFlairHolder>(holder, "m_autoFillLocal", true, "m_flairs", new[] { flair });
		holder.SetActive(true);
		Engine.Frame();
		// With no flair in the user data, the flair image stays hidden.
		Assert.False(flair.gameObject.activeInHierarchy);

		// The read-only data gains Flair "1", and the next user-data request brings it in.
		PlayFab.PlayFabClientAPI.StandInUpdateReadOnlyData(bootstrap.PlayfabManager.PlayFabID, new Dictionary<string, string> { { "Flair", "1" } });
		bootstrap.PlayfabManager.RequestUserData();
		Engine.Frames(4);

		Assert.True(flair.gameObject.activeInHierarchy);
	}

	// J33

	// The game scene, with the camera's weapon range bounds on their own holder, which the camera keeps on the car.
	static Game GameWithCamera()
	{
		Game game = GameScene.Build();
		Transform weaponRange = new GameObject("Weapon Range").transform;
		foreach (string bounds in new[] { "m_weaponRangeColliderPortrait", "m_weaponRangeColliderLandscape" })
		{
			// The portrait and landscape weapon range bounds are moved off the camera onto a
			// holder of their own.
			Get<CarWeaponBounds>(game.Camera, bounds).transform.SetParent(weaponRange, false);
		}
		return game;
	}

	[Fact]
	public void TheCameraFollowsTheCarAndMovesToTheShopView()
	{
		Game game = GameWithCamera();
		Car car = Car.LocalPlayerCar;
		Transform camera = game.Camera.transform;

		car.transform.position = new Vector3(100, 0, 50);
		Engine.Frames(2);
		// with no ground under it the car is airborne, so the camera is between its stopped (26.5) and jumping (30) distance
		Assert.InRange(Vector3.Distance(camera.position, car.transform.position), 26.5f, 30f);
		// The car faces +z, so the camera sits more than 15 m behind it on z and looks straight at
		// it.
		Assert.True(camera.position.z < car.transform.position.z - 15f);
		Assert.True(Vector3.Distance(camera.forward, (car.transform.position - camera.position).normalized) < 0.01f);

		// Turned to face +x, after 3 s the camera is behind the car on x and level with it on z.
		car.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
		Engine.RunFor(3f);
		Assert.True(camera.position.x < car.transform.position.x - 15f);
		Assert.Equal(car.transform.position.z, camera.position.z, 0);

		Transform shopView = new GameObject("Shop View").transform;
		shopView.position = new Vector3(0, 10, 0);
		// With a linear override curve, the camera is exactly at the shop view once the lerp time
		// plus 0.1 s has passed.
		game.Camera.CommonProperties.m_overrideLerpCurve = Line(0f, 1f);
		game.Camera.SetOverrideTarget(shopView.gameObject);
		Engine.RunFor(game.Camera.CommonProperties.m_overrideLerpTime + 0.1f);
		Assert.Equal(shopView.position, camera.position);
	}

	// A force effect that widens the field of view for a second, and may shake the view too.
	static ForceEffect Push(int priority, float fieldOfView, bool shake)
	{
		ForceEffect effect = ScriptableObject.CreateInstance<ForceEffect>();
		effect.m_priority = priority;
		effect.m_hasPushCamera = true;
		effect.m_hasPushFOV = true;
		effect.m_pushFOVOffset = fieldOfView;
		effect.m_pushTime = 1f;
		effect.m_pushCurve = Line(1f, 1f);
		effect.m_hasRumbleCamera = shake;
		effect.m_rumbleTime = 1f;
		effect.m_intensityCurve = Line(1f, 1f);
		return effect;
	}

	[Fact]
	public void AWeakerForceEffectIsIgnoredWhileAStrongerOneShakesTheCamera()
	{
		Camera camera = GameWithCamera().Camera.Camera;
		GameCamera gameCamera = Game.Instance.Camera;
		float still = camera.fieldOfView;

		// The priority 2 push widens the view by 10° and shakes it. The priority 1 push of 30°
		// arrives while the first runs and is ignored.
		gameCamera.ApplyForceEffect(Push(2, 10f, true), 1f);
		gameCamera.ApplyForceEffect(Push(1, 30f, false), 1f);
		Engine.Frames(10);
		// 10° more across the portrait screen is about 17.7° more from top to bottom
		Assert.Equal(17.7f, camera.fieldOfView - still, 0);
		// The shake shows as a non-zero off-centre term in the projection matrix.
		Assert.NotEqual(0f, camera.projectionMatrix.m02);

		Engine.RunFor(1.2f);
		// After 1.2 s both 1 s effects have ended, and the field of view and projection are back
		// where they started.
		Assert.Equal(still, camera.fieldOfView, 3);
		Assert.Equal(Matrix4x4.identity, camera.projectionMatrix);
		// With nothing stronger running, the 30° push now applies, 40° to 60° more from top to
		// bottom.
		gameCamera.ApplyForceEffect(Push(1, 30f, false), 1f);
		Engine.Frames(2);
		Assert.InRange(camera.fieldOfView - still, 40f, 60f);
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
		// After 1.5 s, InGame plays on the main controller at volume 0.5.
		Assert.Equal(0.5f, main.PlaylistVolume);

		// With false as the second argument, the shop music goes on the sub controller. Half a
		// second in, the main is fading, between 0.1 and 0.4.
		playlist.Play("GameShop", false);
		Engine.RunFor(0.5f);
		Assert.InRange(main.PlaylistVolume, 0.1f, 0.4f);
		Assert.Equal("GameShop", sub.PlaylistName);
		Engine.RunFor(3f);
		// Three seconds later the main is paused rather than stopped, and the sub plays at 0.5.
		Assert.Equal(PlaylistController.PlaylistStates.Paused, main.PlaylistState);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, sub.PlaylistState);
		Assert.Equal(0.5f, sub.PlaylistVolume);

		// Back to InGame, the main plays again at 0.5 and the sub stops.
		playlist.Play("InGame");
		Engine.RunFor(3f);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, main.PlaylistState);
		Assert.Equal(0.5f, main.PlaylistVolume);
		Assert.Equal(PlaylistController.PlaylistStates.Stopped, sub.PlaylistState);
	}

	[Fact]
	public void TheShopsMusicPlaysWhenNoMainPlaylistWasAskedForBefore()
	{
		MasterPlaylist playlist = Boot().MasterPlaylist;
		PlaylistController sub = playlist.transform.Find("Sub").GetComponent<PlaylistController>();

		// The shop music plays on the sub controller even though no main playlist was asked for.
		playlist.Play("GameShop", false);
		Engine.RunFor(1.5f);

		Assert.Equal(PlaylistController.PlaylistStates.Playing, sub.PlaylistState);
		Assert.Equal("GameShop", sub.PlaylistName);
	}

	[Fact]
	public void TheEngineLoopsItsIdleSoundAndTheLeadersOwn()
	{
		Game game = GameScene.Build();
		Toasts(game);
		Car car = Car.LocalPlayerCar;
		// The car's audio key "compact" selects IdleCompact from the idle list, and "firstPlace"
		// selects IdleLeader.
		car.m_carDefinition.m_carMakeAndModel.m_audioKey = "compact";
		MasterAudioCollection idle = Get<PropCarAudio>(car, "m_propAudio").m_engineIdle;
		idle.m_audioList.Add(new MasterAudioCollection.AudioParamLink { m_param = "compact", m_audioId = "IdleCompact" });
		idle.m_audioList.Add(new MasterAudioCollection.AudioParamLink { m_param = "firstPlace", m_audioId = "IdleLeader" });
		// Cleared so only sounds played from here on are counted.
		MasterAudio.SoundsPlayed.Clear();

		Engine.Frames(30);
		// Over 30 frames the idle sound starts once; it loops rather than being started again.
		Assert.Equal(new[] { "IdleCompact" }, MasterAudio.SoundsPlayed.FindAll(s => s.StartsWith("Idle")));

		// Taking first place starts the leader's idle once, and the normal one is not started
		// again.
		car.LeaderboardUpdate(1);
		Engine.Frames(30);
		Assert.Equal(new[] { "IdleCompact", "IdleLeader" }, MasterAudio.SoundsPlayed.FindAll(s => s.StartsWith("Idle")));
	}

	/// <summary>
	/// Two distinct one-pixel sprites, so the asserts can tell on from off by reference.
	/// </summary>
	readonly Sprite m_on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
	readonly Sprite m_off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

	UIToggleButton Toggle(UIToggleButton.ToggleType type, string saveID, Image icon, params object[] fields)
	{
		// The base fields come first, so any fields passed in are set after them.
		object[] all = new object[] { "m_toggleType", type, "m_saveID", saveID, "m_icon", icon, "m_onSprite", m_on, "m_offSprite", m_off };
		return Load<UIToggleButton>(saveID, all.Concat(fields).ToArray());
	}

	[Fact]
	public void SettingTogglesSaveTheirPrefs()
	{
		// The pref starts at 1, so the horn toggle shows on.
		PlayerPrefs.SetInt("AllowHorns", 1);
		Image hornIcon = Make<Image>("HornIcon");
		UIToggleButton horns = Toggle(UIToggleButton.ToggleType.PLAYER_PREF, "AllowHorns", hornIcon);
		Image musicIcon = Make<Image>("MusicIcon");
		UIToggleButton music = Toggle(UIToggleButton.ToggleType.MUTE_MUSIC, "", musicIcon);
		Assert.Same(m_on, hornIcon.sprite);
		Assert.Same(m_on, musicIcon.sprite);

		horns.Toggle();
		music.Toggle();

		// Toggling flips the pref from 1 to 0 and the icon to off. The music toggle mutes the
		// music.
		Assert.Equal(0, PlayerPrefs.GetInt("AllowHorns"));
		Assert.Same(m_off, hornIcon.sprite);
		Assert.True(PersistentAudioSettings.MusicMuted);
		Assert.Same(m_off, musicIcon.sprite);
	}

	[Fact]
	public void AMuteSwitchSetOffMutesItsOwnSoundAlone()
	{
		Image musicIcon = Make<Image>("MusicIcon");
		UIToggleButton music = Toggle(UIToggleButton.ToggleType.MUTE_MUSIC, "", musicIcon);

		// Switching off mutes only the music; the mixer mute stays unset, null.
		music.ToggleValue(false);
		Assert.True(PersistentAudioSettings.MusicMuted);
		Assert.Null(PersistentAudioSettings.MixerMuted);
		Assert.Same(m_off, musicIcon.sprite);

		music.ToggleValue(true);
		Assert.False(PersistentAudioSettings.MusicMuted);
		Assert.Same(m_on, musicIcon.sprite);
	}

	[Fact]
	public void AMissingPrefTakesTheDefault()
	{
		Image hornIcon = Make<Image>("HornIcon");
		// No AllowHorns pref exists, so the default 0 is written and shown as off.
		Toggle(UIToggleButton.ToggleType.PLAYER_PREF, "AllowHorns", hornIcon, "m_default", 0);
		Text sensitivityText = Make<Text>("SensitivityText");
		// The default 1 picks Normal, 1f. Two toggles step to High and then wrap round to Low,
		// 0.5f.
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

	// J35

	[Fact]
	public void TheAnalyserFindsTheSquaresOfGroundTheCameraSeesAndTheVisualiserDrawsThem()
	{
		Game game = GameScene.Build();
		// The ROI grid starts at (-100, 0, -100) and has 4 by 4 squares.
		game.m_ROIOffset = new Vector3(-100, 0, -100);
		game.m_ROICount = new Vector2(4, 4);
		// the ground of four squares, (1, 1) to (2, 2), meeting at the corner of square (2, 2); the car high over that square, where its
		// camera sees no ground: the analyser stands it on each point of the square's grid, which see the ground around them
		GameScene.Road(Vector3.zero).size = new Vector3(100, 1, 100);
		Car.LocalPlayerCar.transform.position = new Vector3(25, 1000, 25);
		ROIDataSet data = ScriptableObject.CreateInstance<ROIDataSet>();

		// Loading the analyser runs the analysis at once, with a grid division of 2 and 20 camera
		// checks, and fills the data set before the asserts below.
		Load<ROIAnalyser>("ROIAnalyser", "m_dataSet", data, "m_gridDivision", 2, "m_cameraChecks", 20);
		Assert.All(data.m_data, m => Assert.Equal(new Vector2(2, 2), m.source));
		Assert.Equal(new[] { new Vector2(1, 1), new Vector2(1, 2), new Vector2(2, 1), new Vector2(2, 2) }, data.m_data.Select(m => m.match).OrderBy(m => m.x).ThenBy(m => m.y));

		// the editor draws the gizmos of the selected square
		ROIVisualiser visualiser = Load<ROIVisualiser>("ROIVisualiser", "m_dataSet", data, "m_x", 2, "m_z", 2);
		Gizmos.Cubes.Clear();
		// OnDrawGizmos is not public, so it is called through reflection.
		typeof(ROIVisualiser).GetMethod("OnDrawGizmos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(visualiser, null);
		// One cube per matched square, centred at ±25 on x and z.
		Assert.Equal(new[] { new Vector3(-25, 0, -25), new Vector3(-25, 0, 25), new Vector3(25, 0, -25), new Vector3(25, 0, 25) }, Gizmos.Cubes.ConvertAll(c => c.center).OrderBy(c => c.x).ThenBy(c => c.z));
	}

	// J36

	static UIMenuGenericMessagePopUp Popup(string name, UIBlockingMessageManager manager)
	{
		return Load<UIMenuGenericMessagePopUp>(name, "m_BlockingImage", Make<Image>(name + " Backing"), "m_MessageRect", Make<RectTransform>(name + " Rect"), "m_blockingMessageManager", manager);
	}

	// The tutorial's end: the training-complete screen, hidden until the tutorial AIs are beaten, over its pop-up.
	static UITrainingComplete TrainingComplete(Game game, InputField name, Image backing)
	{
		// The two templates are pop-ups with no manager of their own.
		UIBlockingMessageManager messages = Load<UIBlockingMessageManager>("Messages", "m_genericMessageTemplate", Popup("Template", null), "m_loadingSwirlMessageTemplate", Popup("Swirl", null));
		UIMenuGenericMessagePopUp window = Popup("Training Complete Window", messages);
		// The window is registered with the manager as a generic message.
		messages.CreateGenericMessage(window);
		GameObject screen = Hidden("Training Complete");
		Set(game, "m_trainingComplete", screen);
		// The backing colours are white, then red, and a refused name leaves the backing red. The
		// shake curve rises to 1 halfway and falls back to 0.
		return Add<UITrainingComplete>(screen, "m_allDone", Make<RectTransform>("All Done"), "m_nameEntry", Make<RectTransform>("Name Entry"), "m_animCurve", Line(0f, 1f),
			"m_inputField", name, "m_infoBacking", backing, "m_infoText", Make<Text>("Info"), "m_tryAgainInfo", "Try Again", "m_backingColors", new[] { Color.white, Color.red },
			"m_loadingSwirl", Hidden("Swirl"), "m_submitButton", new GameObject("Submit"), "m_messageWindow", window,
			"m_shakeCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
	}

	[Fact]
	public void TheTutorialHintsFadeInTheBoostHintBringsTheBoostButtonAndTheTapHintGoesAgain()
	{
		Game game = GameScene.Build();
		// The boost button starts disabled so the boost hint can be seen enabling it.
		game.BoostButtonEnabled = false;
		CanvasGroup boostHint = Make<CanvasGroup>("Boost Hint Group");
		UITutorialBoost boost = Load<UITutorialBoost>("Boost Hint", "m_fadeUpTime", 0.5f, "m_fadeDownTime", 0.5f, "m_canvasGroup", boostHint);
		CanvasGroup tapHint = Make<CanvasGroup>("Tap Hint Group");
		Transform hand = Make<RectTransform>("Hand");
		UITutorialTap tap = Load<UITutorialTap>("Tap Hint", "m_hand", hand, "m_fadeUpTime", 0.5f, "m_fadeDownTime", 0.5f, "m_canvasGroup", tapHint,
			"m_handPositions", new[] { Vector2.zero, new Vector2(0, -50) }, "m_handAnimateTime", 1f);

		boost.ShowTutorial();
		tap.ShowTutorial();
		// 0.75 s is past both 0.5 s fade-ins: both hints are fully shown, the boost button is on
		// and the hand has reached its second position.
		Engine.RunFor(0.75f);

		Assert.True(game.BoostButtonEnabled);
		Assert.Equal(1f, boostHint.alpha);
		Assert.Equal(1f, tapHint.alpha);
		Assert.Equal(new Vector3(0, -50, 0), hand.localPosition);
		// shown for 7 s, then faded out over 0.5 s
		Engine.RunFor(7.5f);
		Assert.Equal(0f, tapHint.alpha);
		// The boost hint stays shown after the tap hint has gone.
		Assert.Equal(1f, boostHint.alpha);
	}

	[Fact]
	public void TheTraineeWhoBeatTheTutorialAIsNamesThemselvesAndLeavesForTheMainMenu()
	{
		Game game = GameScene.Build();
		InputField name = Make<InputField>("Name");
		UITrainingComplete complete = TrainingComplete(game, name, Make<Image>("Backing"));
		UIMenuGenericMessagePopUp window = Get<UIMenuGenericMessagePopUp>(complete, "m_messageWindow");

		// With the tutorial AIs beaten, the training-complete screen becomes active.
		game.CheckTutorialAIDead();
		Assert.True(complete.isActiveAndEnabled);
		// Moves on to the name entry.
		complete.NextScreen();
		Engine.RunFor(0.5f);
		name.text = "Rookie";
		complete.NameSubmitted();
		Engine.Frames(3);

		Assert.Equal("Rookie", Bootstrap.Instance.PlayfabManager.Nickname);
		// The pop-up window has been destroyed, which Unity's == reports as null.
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

		// A two-letter name, which is refused.
		name.text = "Al";
		complete.NameSubmitted();
		Engine.RunFor(0.25f);
		// A quarter of a second into the shake, the backing is more than 10 units to the left.
		Assert.True(backing.transform.localPosition.x < -10f);
		Engine.RunFor(0.5f);

		// The shake ends back at the origin. The backing is red, the try-again text shows and the
		// scene does not change.
		Assert.Equal(Vector3.zero, backing.transform.localPosition);
		Assert.Equal(Color.red, backing.color);
		Assert.Equal("Try Again", info.text);
		Assert.True(info.gameObject.activeSelf);
		Assert.Equal("game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}
}
