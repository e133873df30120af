using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J6 to J11, J36 and J40: the garage, the car shop, customising, perks, level-up prizes, the tutorial's free car and the debug tools,
// on a game booted to the main menu.
public class GarageTests : SceneTest
{
	/// <summary>
	/// The catalog ID of the compact car crate. Every car Boot gives is one item of it.
	/// </summary>
	const string Crate = "CHESTCARCompactV3";

	Bootstrap m_game;
	UIBlockingMessageManager m_messages;

	InventoryManager Inventory
	{
		get { return m_game.InventoryManager; }
	}

	PlayfabManager Account
	{
		get { return m_game.PlayfabManager; }
	}

	// A returning player (tutorial done, a nickname) whose garage holds these cars ("rarity perks slots": the rarity letter, the
	// perk names and the perk slot letters, kept in each car item's data as the game keeps it), with the coins, gems and XP given;
	// the title sells crates of compact cars (its other title data and catalog are each test's own); then the start (Launch).
	void Boot(string[] cars, int coins = 0, int gems = 0, int xp = 0, bool admin = false, Action<InventoryManager> content = null, bool tutorialDone = true)
	{
		// A crate costs 100 coins (CN); the shop tests read that price back as "100".
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = Crate, ItemClass = "Car", VirtualCurrencyPrices = new Dictionary<string, uint> { { "CN", 100 } } });
		PlayFabClientAPI.StandInVirtualCurrencies = new Dictionary<string, int> { { "CN", coins }, { "GM", gems }, { "XP", xp } };
		// One crate item for each car. The login callback below pairs the i-th inventory item with
		// the i-th car string.
		foreach (string car in cars)
		{
			PlayFabClientAPI.StandInNewPlayerItems.Add(Crate);
		}
		PlayerPrefs.SetString("PlayFabCustomID", "player");
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "player", CreateAccount = true }, login =>
		{
			if (admin)
			{
				// The admin flag goes into read-only data, not into the user data that holds the
				// tutorial flag.
				PlayFabClientAPI.StandInUpdateReadOnlyData(login.PlayFabId, new Dictionary<string, string> { { "Admin", "true" } });
			}
			// A new player's flag is written as "false" rather than left unset.
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "DoneTutorial", tutorialDone ? "true" : "false" } } }, null, null);
			PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = "Driver" }, null, null);
			PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), inventory =>
			{
				for (int i = 0; i < cars.Length; i++)
				{
					// The string is split on single spaces. "S Boost A" gives rarity S, perk Boost
					// and slot A. "S  A", with two spaces, gives an empty perk field and slot A.
					string[] car = cars[i].Split(' ');
					Dictionary<string, string> data = new Dictionary<string, string>
					{
						{ "Body", "Compact,0,0," + car[0] + "," + (car.Length > 2 ? car[2] : "") },
						{ "Components", "" },
						{ "Custom", i + ",0,-1,-1," + i + ",-1,-1,0,0" },
						{ "Facade", "0,0,0,1,2" },
						{ "Rarity", car[0] },
						{ "Perks", car.Length > 1 ? car[1] : "" }
					};
					PlayFabServerAPI.UpdateUserInventoryItemCustomData(new PlayFab.ServerModels.UpdateUserInventoryItemDataRequest { ItemInstanceId = inventory.Inventory[i].ItemInstanceId, Data = data }, null, null);
				}
			}, null);
		}, null);
		// Four frames for the chain of login, inventory and custom-data writes to finish before
		// the start reads the account.
		Engine.Frames(4);
		Launch(content);
	}

	// The start: its inventory prefab holds the four car rarities and the accessories and perks given. Booted to the main menu (or
	// the tutorial), whose camera and message manager are made.
	void Launch(Action<InventoryManager> content)
	{
		m_game = LoadingScene.Build();
		// The prefab is edited before Booted, so whatever the start makes from it carries these
		// values.
		InventoryManager prefab = Get<InventoryManager>(m_game, "m_inventoryManagerPrefab");
		string[] rarities = { "Common", "Special", "Rare", "Legendary" };
		prefab.m_carValues = new InventoryManager.CarValue[rarities.Length];
		for (int i = 0; i < rarities.Length; i++)
		{
			RarityProperties rarity = ScriptableObject.CreateInstance<RarityProperties>();
			rarity.m_name = rarities[i];
			// The sell XP is 100 per rarity step: Common 100, Special 200, Rare 300 and Legendary
			// 400. A sold Special car pays 200.
			rarity.m_sellXPValue = 100 * (i + 1);
			prefab.m_carValues[i] = new InventoryManager.CarValue { m_rarityProperties = rarity, m_rarityIndex = i };
		}
		if (content != null)
		{
			// Runs after the rarities are set and before the boot, so a test can add perks and
			// accessories to the prefab.
			content(prefab);
		}
		Booted(m_game);
		Engine.Frame();
		Make<Camera>("Main Camera").tag = "MainCamera";
		m_messages = Messages();
	}

	// The car item's data as the account keeps it (null: the account has no such item).
	Dictionary<string, string> Stored(CarInstanceDefinition car)
	{
		Dictionary<string, string> data = null;
		// Find gives null when no item has the car's ID; ?. then leaves the data null.
		PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result => data = result.Inventory.Find(item => item.ItemInstanceId == car.m_playfabID)?.CustomData, null);
		// One frame for the inventory reply that fills the data.
		Engine.Frame();
		return data;
	}

	// Builds a menu object as the scene holds it, its serialized fields set before it wakes: the game's parts it points at as the
	// test gives them, the rest (objects, texts, images, art) blank.
	static T Build<T>(string name, Action<T> fields = null, Transform parent = null) where T : Component
	{
		GameObject g = new GameObject(name, typeof(RectTransform));
		g.SetActive(false);
		if (parent != null)
		{
			g.transform.SetParent(parent, false);
		}
		T component = g.AddComponent<T>();
		List<FieldInfo> serialized = new List<FieldInfo>();
		// Walks from T up to MonoBehaviour, one declaring type at a time; DeclaredOnly takes each
		// field once. T must derive from MonoBehaviour, or the walk runs past object and fails.
		for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			serialized.AddRange(Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null));
		}
		// Values from before the test's setup, used below to tell whether the test replaced a
		// curve.
		object[] initial = serialized.ConvertAll(f => f.GetValue(component)).ToArray();
		if (fields != null)
		{
			fields(component);
		}
		for (int i = 0; i < serialized.Count; i++)
		{
			object value = serialized[i].GetValue(component);
			// The comparison is by reference, so a curve the test gave is kept. An untouched
			// curve, even a null one, becomes a straight 0-to-1 line.
			if (serialized[i].FieldType == typeof(AnimationCurve) && value == initial[i])
			{
				serialized[i].SetValue(component, Line());
			}
			else if (value == null)
			{
				// Blank can return null, which leaves the field empty.
				serialized[i].SetValue(component, Blank(serialized[i].FieldType, serialized[i].Name, g.transform));
			}
		}
		g.SetActive(true);
		return component;
	}

	// A blank part of a menu object: a child object (with the component asked for), a material or a data asset; null for the
	// game's own behaviours, which the test gives.
	static object Blank(Type type, string name, Transform parent)
	{
		// && binds before ||. This branch covers a GameObject, a Transform, or a concrete
		// component from outside the game's assembly, such as Text, Image or ParticleSystem.
		if (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly != typeof(Bootstrap).Assembly)
		{
			GameObject part = new GameObject(name, typeof(RectTransform));
			part.transform.SetParent(parent, false);
			// The part already has a RectTransform, so that type is fetched with GetComponent
			// instead of added a second time.
			return type == typeof(GameObject) ? part : type == typeof(Transform) ? part.transform : (object)(part.GetComponent(type) ?? part.AddComponent(type));
		}
		if (type == typeof(Material))
		{
			return new Material { name = name };
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
		{
			return typeof(ScriptableObject).GetMethod("CreateInstance").MakeGenericMethod(type).Invoke(null, null);
		}
		return null;
	}

	static AnimationCurve Line()
	{
		// A straight line, so an animation's progress equals its elapsed fraction.
		return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	}

	static Button3D Button(string name, Transform parent = null)
	{
		return Build<Button3D>(name, button =>
		{
			// The visual carries an Image and is given to the button before the button wakes.
			GameObject visual = new GameObject(name + "Visual", typeof(Image));
			visual.transform.SetParent(button.transform, false);
			Set(button, "m_buttonVisual", visual);
		}, parent);
	}

	// The menu's message manager, with a prefab of each of its popups.
	static UIBlockingMessageManager Messages()
	{
		GameObject g = new GameObject("Messages");
		// Inactive while the popup templates are set, so the manager wakes with all of them in
		// place.
		g.SetActive(false);
		UIBlockingMessageManager messages = g.AddComponent<UIBlockingMessageManager>();
		messages.m_genericMessageTemplate = Popup("Generic", messages);
		messages.m_loadingSwirlMessageTemplate = Popup("Loading", messages);
		messages.m_notEnoughCoins = Popup("NotEnoughCoins", messages);
		messages.m_notEnoughGems = Popup("NotEnoughGems", messages);
		messages.m_genericError = Popup("Error", messages);
		messages.m_levelUp = Popup("LevelUp", messages);
		g.SetActive(true);
		return messages;
	}

	static UIMenuGenericMessagePopUp Popup(string name, UIBlockingMessageManager messages)
	{
		UIMenuGenericMessagePopUp popup = GameObject.CreatePrefab(name).AddComponent<UIMenuGenericMessagePopUp>();
		Set(popup, "m_blockingMessageManager", messages);
		Set(popup, "m_PopInTime", 0.2f);
		Set(popup, "m_PopOutTime", 0.2f);
		foreach (string curve in new[] { "m_popInAnimation", "m_popOutAnimation", "m_backingFadeInAnimation", "m_backingFadeOutAnimation" })
		{
			Set(popup, curve, Line());
		}
		Set(popup, "m_button", Button("Button", popup.transform));
		Set(popup, "m_button2", Button("Button2", popup.transform));
		Placeholders.Fill(popup, 0);
		return popup;
	}

	// The popup shown now (the front of the queue), or null.
	UIMenuGenericMessagePopUp Shown()
	{
		Queue queue = Get<Queue>(m_messages, "m_messages");
		// Peek is called only when the queue is non-empty; the front of the queue is the popup on
		// screen.
		return queue.Count == 0 ? null : (UIMenuGenericMessagePopUp)queue.Peek();
	}

	static string Heading(UIMenuGenericMessagePopUp popup)
	{
		return Get<Text>(popup, "m_headingText").text;
	}

	// The menu's walls, the current one showing a canvas.
	static WallController Walls()
	{
		WallController walls = Build<WallController>("Walls");
		walls.m_currentCanvas = Build<CanvasController>("Canvas", canvas => Set(canvas, "m_wallController", walls), walls.transform);
		return walls;
	}

	// The main menu's controller and showroom, as far as entering and leaving the showroom goes.
	UIShowroomController MainMenu(WallController walls)
	{
		UIShowroomController showroom = null;
		MenuController menu = Build<MenuController>("MenuController", controller =>
		{
			// Built inside the controller's setup, so the showroom and the controller refer to
			// each other before the controller wakes.
			showroom = Build<UIShowroomController>("Showroom", room => Set(room, "m_menuController", controller));
			controller.m_showroomController = showroom;
			controller.m_messageManager = m_messages;
			Set(controller, "m_wallController", walls);
			Set(controller, "m_carwellController", Build<CarWellController>("CarWell"));
			Set(controller, "m_contextualButton", Build<UIContextualButton>("Contextual"));
			Set(controller, "m_showroomTransitionTime", 0.3f);
			// This assignment compiles only if MenuObjects is a reference type, so it sets the
			// showcase on the controller's own instance.
			Get<MenuController.MenuObjects>(controller, "m_showcase").m_object = new GameObject("Showcase");
		});
		return showroom;
	}

	static UICameraShakeable Shaker()
	{
		// The shaker needs a Camera on its own object.
		return Build<UICameraShakeable>("Shaker", shaker => shaker.gameObject.AddComponent<Camera>());
	}

	static GameObject Template(string name, params string[] images)
	{
		GameObject template = new GameObject(name);
		new GameObject("Text", typeof(Text)).transform.SetParent(template.transform, false);
		foreach (string image in images)
		{
			new GameObject(image, typeof(Image)).transform.SetParent(template.transform, false);
		}
		return template;
	}

	Car CarPrefab
	{
		get { return Get<Car>(m_game, "m_carPrefab"); }
	}

	// The paint gradients of the car's art (a column of shades for each of the 35 paints), baked as the editor bakes them.
	void PaintGradients()
	{
		// A texture 35 wide and 128 tall: one column per paint and one row per shade.
		Texture2D gradients = new Texture2D(35, 128);
		Color32[] pixels = gradients.GetPixels32();
		for (int i = 0; i < pixels.Length; i++)
		{
			// Pixel i lies in column i % 35 and row i / 35. Red is column × 7 (at most 238, so it
			// fits a byte) and green is the row. Pixel 36, for example, gives (7, 1, 0).
			pixels[i] = new Color32((byte)(i % 35 * 7), (byte)(i / 35), 0, 255);
		}
		gradients.SetPixels32(pixels);
		// Both the car prefab's and the inventory's visuals are baked, so the cars in the match
		// and the menu's own art agree.
		foreach (PropCarVisual visual in new[] { CarPrefab.PropVisual, Inventory.PropVisual })
		{
			visual.m_BRDFGradient = gradients;
			visual.Bake();
		}
	}

	static EquipItemProperties Accessory(string name, InventoryManager.ItemGroup group)
	{
		EquipItemProperties item = ScriptableObject.CreateInstance<EquipItemProperties>();
		item.name = name;
		item.m_group = group;
		item.m_sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		return item;
	}

	static PerkDefinition Perk(string name, PerkDefinition.Category category)
	{
		PerkDefinition perk = ScriptableObject.CreateInstance<PerkDefinition>();
		perk.name = name;
		perk.m_category = category;
		perk.m_displayDescription = name;
		perk.m_mesh = GameObject.CreatePrefab(name + "Badge");
		return perk;
	}

	// Puts accessories on one of the inventory prefab's lists ("m_wheelItems", "m_alwaysGiveList", ...).
	static void Add(InventoryManager inventory, string list, params EquipItemProperties[] items)
	{
		// The list is changed in place, so the field must already hold a list.
		Get<List<EquipItemProperties>>(inventory, list).AddRange(items);
	}

	// The showroom: the current car on its stand (the local player's car in the menu), and the switcher that slides cars on and off it.
	UISwitchCars Showroom()
	{
		UICarController stand = Build<UICarController>("CarStand", controller =>
		{
			Set(controller, "m_prefab", CarPrefab);
			// m_prefab is the prefab itself; m_car is an instance under the stand.
			Set(controller, "m_car", UnityEngine.Object.Instantiate(CarPrefab, controller.transform));
		});
		return Build<UISwitchCars>("SwitchCars", switcher =>
		{
			Set(switcher, "m_carStand", stand.transform);
			Set(switcher, "m_carController", stand);
			Set(switcher, "m_animTime", 0.5f);
			// A slide moves the stand out to x = 10 and back. Midway through, the stand's x is
			// above 0.
			Set(switcher, "m_offscreenX", 10f);
		});
	}

	// The garage screen: a car button (with the car it shows) and an empty slot, the templates of its list.
	UIMyCarsMenu Garage(UISwitchCars switcher)
	{
		return Build<UIMyCarsMenu>("MyCars", menu =>
		{
			// The templates live under this list object, and so does the empty slot.
			Transform list = new GameObject("List").transform;
			list.SetParent(menu.transform, false);
			Set(menu, "m_carListButton", Build<UICarListButton>("CarButton", button =>
			{
				Set(button, "m_car", UnityEngine.Object.Instantiate(CarPrefab, button.transform));
				Set(button, "m_imageGradient", Build<UIImageGradient>("Gradient", gradient => gradient.gameObject.AddComponent<Image>(), button.transform));
				Set(button, "m_myCarsMenu", menu);
				Set(button, "m_switchCars", switcher);
				Set(button, "m_yourCarScreen", Build<UIYourCarScreen>("YourCar"));
			}, list));
			Set(menu, "m_emptySlot", Build<UIEmptyCarSlot>("EmptySlot", null, list));
		});
	}

	static List<UICarListButton> Buttons(UIMyCarsMenu garage)
	{
		return Get<List<UICarListButton>>(garage, "m_buttons");
	}

	// The showroom's car screen (the car crate to buy, a car to view and sell): its menus, the crate, the crusher, the car on its
	// holder, the perk tags and the reward stamp.
	UICarSequence CarScreen()
	{
		PaintGradients();
		WallController walls = Walls();
		UIShowroomController showroom = MainMenu(walls);
		UICameraShakeable shaker = Shaker();
		return Build<UICarSequence>("CarScreen", sequence =>
		{
			GameObject holder = new GameObject("CarHolder");
			holder.transform.SetParent(sequence.transform, false);
			Set(sequence, "m_carHolder", holder);
			Set(sequence, "m_car", UnityEngine.Object.Instantiate(CarPrefab, holder.transform));
			Set(sequence, "m_carPrefab", CarPrefab);
			Set(sequence, "m_carRotator", Build<CarRotationUI>("Rotator"));
			Set(sequence, "m_showRoomController", showroom);
			Set(sequence, "m_wallController", walls);
			Set(sequence, "m_canvas", walls.m_currentCanvas);
			Set(sequence, "m_messageManager", m_messages);
			Set(sequence, "m_notEnoughSpaceMessage", Popup("NotEnoughSpace", m_messages));
			Set(sequence, "m_errorMessage", Popup("Error", m_messages));
			Set(sequence, "m_cameraShaker", shaker);
			// One rarity asset for each car value, in the order of m_carValues.
			Set(sequence, "m_rareProps", Array.ConvertAll(Inventory.m_carValues, value => value.m_rarityProperties));
			Set(sequence, "m_raritySignTexts", new[] { Make<Text>("RaritySign", sequence.transform) });
			Set(sequence, "m_perk", Template("Perk", "FrontImage", "BackImage"));
			Set(sequence, "m_emptyPerk", Template("EmptyPerk"));
			GameObject smash = new GameObject("SmashCar");
			Make<ParticleSystem>("DebrisColorize", smash.transform);
			Set(sequence, "m_smashCarPFX", smash);
			Set(sequence, "m_rewardStamp", Build<UIRewardStamp>("RewardStamp", stamp =>
			{
				Set(stamp, "m_backingColours", new[] { Color.blue, Color.yellow, Color.green });
				Set(stamp, "m_icons", new Sprite[3]);
				Set(stamp, "m_particles", new[] { new GameObject("XP"), new GameObject("Coins"), new GameObject("Gems") });
				Set(stamp, "m_cameraShake", shaker);
				Set(stamp, "m_animateTime", 0.5f);
				Set(stamp, "m_shakeTime", 0.1f);
			}, sequence.transform));
			Set(sequence, "m_moveMenuTime", 0.3f);
			Set(sequence, "m_crusherDownPos", Vector3.down);
			// The string array only sets the count: five category chance objects.
			Set(sequence, "m_categoryChances", Array.ConvertAll(new string[5], chance => new GameObject("Chances")));
			Set(sequence, "m_categoryColours", new Color[5]);
			Set(sequence, "m_uiPrice", Build<UIGetPrice>("Price", price => Set(price, "m_coinIcon", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)), sequence.transform));
		});
	}

	// The car shop showing its crate of compact cars with the crate's price.
	UICarSequence Shop()
	{
		UICarSequence screen = CarScreen();
		// The screen shows what index 0 gives it, which is the compact car crate.
		screen.SetUpScreen(0);
		UIGetPrice price = Get<UIGetPrice>(screen, "m_uiPrice");
		// Toggled so that its enable handling runs again now the screen is set up, and shows the
		// crate's price.
		price.gameObject.SetActive(false);
		price.gameObject.SetActive(true);
		return screen;
	}

	UICarSlotManager SlotOffer()
	{
		return Build<UICarSlotManager>("SlotOffer", slots =>
		{
			Set(slots, "m_wallController", Walls());
			Set(slots, "m_blockingMessageManager", m_messages);
			Set(slots, "m_error", Popup("SlotError", m_messages));
		});
	}

	// The customise menu's perk screen, and the wall it returns to.
	UIApplyPerk PerkScreen()
	{
		WallController walls = Walls();
		return Build<UIApplyPerk>("ApplyPerk", screen =>
		{
			Set(screen, "m_applyButton", Button("Apply", screen.transform));
			Set(screen, "m_myPerks", Build<UIMyPerks>("MyPerks", perks => Set(perks, "m_perkLocations", new[] { new GameObject("Slot0").transform, new GameObject("Slot1").transform })));
			Set(screen, "m_cameraShake", Shaker());
			Set(screen, "m_messages", m_messages);
			Set(screen, "m_canvas", Build<CanvasController>("PerksCanvas", canvas => Set(canvas, "m_wallController", walls)));
			Set(screen, "m_animationTime", 0.5f);
			Set(screen, "m_animationTimeStart", 0.5f);
		});
	}

	// The showroom's tune-up screen: the current car on show with its perk tags, and the menu it leaves for when done.
	UITuneUpShowroom TuneUpScreen()
	{
		UIShowroomController showroom = MainMenu(Walls());
		return Build<UITuneUpShowroom>("TuneUp", screen =>
		{
			Set(screen, "m_prefab", CarPrefab);
			Set(screen, "m_car", UnityEngine.Object.Instantiate(CarPrefab, screen.transform));
			Set(screen, "m_carRotator", Build<CarRotationUI>("Rotator"));
			Set(screen, "m_perk", Template("Perk", "FrontImage", "BackImage"));
			Set(screen, "m_emptyPerk", Template("EmptyPerk"));
			Set(screen, "m_rareProps", Array.ConvertAll(Inventory.m_carValues, value => value.m_rarityProperties));
			Set(screen, "m_cam", Shaker());
			Set(screen, "m_viewCarMenu", Build<UIYourCarScreen>("YourCar"));
			Set(screen, "m_menuController", Get<MenuController>(showroom, "m_menuController"));
			Set(screen, "m_messageManager", m_messages);
			Set(screen, "m_moveMenuTime", 0.3f);
			Set(screen, "m_spinUpTime", 0.5f);
		});
	}

	// A prize of a level on the level-up menu: its padlock and the prize, and the button to choose it.
	UICheckForLevel LevelPrize(LevelRewardProperties reward, GameObject locked, GameObject unlocked, Button3D button)
	{
		return Build<UICheckForLevel>("LevelPrize", check =>
		{
			Set(check, "m_levelReward", reward);
			Set(check, "m_locked", new[] { locked });
			Set(check, "m_unlocked", new[] { unlocked });
			Set(check, "m_button", button);
			Set(check, "m_hasExplodeSequence", true);
			Set(check, "m_cam", Shaker());
		});
	}

	static LevelRewardProperties Reward(int level)
	{
		LevelRewardProperties reward = ScriptableObject.CreateInstance<LevelRewardProperties>();
		reward.name = "GoldWheels";
		reward.m_unlocksAtLevel = level;
		return reward;
	}

	// The player's game in a room of the local server; the events it sends there.
	List<byte> InRoom()
	{
		Resources.Put("Constant", ScriptableObject.CreateInstance<Constant>());
		List<byte> sent = new List<byte>();
		// Records the code of every event raised in the room. The handler stays attached for the
		// rest of the run.
		PhotonNetwork.OnEventCall += (code, content, sender) => sent.Add(code);
		m_game.PhotonManager.JoinRandomRoom();
		Engine.Frames(10);
		return sent;
	}

	// Three quick taps on the debug button for the smashables; the current car, repainted, uploaded from the debug personaliser.
	void UseDebugTools()
	{
		UIDebugSmashables button = Build<UIDebugSmashables>("DebugSmashables", debug =>
		{
			// The three taps below are the count this button waits for.
			Set(debug, "m_numberOfClicks", 3);
			Set(debug, "m_clickTime", 0.5f);
		});
		for (int tap = 0; tap < 3; tap++)
		{
			button.Clicked();
			Engine.Frames(5);
		}
		// Paint 9 is set just before the upload. The admin test finds "9," stored, and the refused
		// player keeps "0,".
		Inventory.CurrentCar.m_color = 9;
		Build<UIDebugPersonalize>("DebugPersonalize").UploadCar();
		Engine.Frames(3);
	}

	// J6: the garage lists the cars, the current one highlighted, and the free slots.
	[Fact]
	public void TheGarageListsTheCarsAndTheFreeSlots()
	{
		// Three slots and two cars leave exactly one empty slot.
		PlayFabClientAPI.StandInTitleData["StartingSlots"] = "3";
		Boot(new[] { "C", "C" });

		UIMyCarsMenu garage = Garage(Showroom());
		Engine.Frames(2);

		List<UICarListButton> buttons = Buttons(garage);
		Assert.Equal(2, buttons.Count);
		// The first car is the current one at boot, so only its button is highlighted.
		Assert.True(Get<Image>(buttons[0], "m_highlight").gameObject.activeSelf);
		Assert.False(Get<Image>(buttons[1], "m_highlight").gameObject.activeSelf);
		Assert.Single(Get<List<UIEmptyCarSlot>>(garage, "m_emptySlots"));
	}

	// J6: a car moved up the list is stored in its new place.
	[Fact]
	public void ACarMovedUpIsSavedInItsNewPlace()
	{
		Boot(new[] { "C", "C" });
		UIMyCarsMenu garage = Garage(Showroom());
		List<UICarListButton> buttons = Buttons(garage);
		CarInstanceDefinition second = Inventory.CarList[1];

		garage.EnableEdit();
		buttons[1].SwitchUp();
		garage.SaveCarOrder();
		Engine.Frames(3);

		Assert.True(buttons[1].transform.GetSiblingIndex() < buttons[0].transform.GetSiblingIndex());
		// Field 4 of Custom is the garage place: the moved car is stored at 0 and the other at 1.
		Assert.Equal("0", Stored(second)["Custom"].Split(',')[4]);
		Assert.Equal("1", Stored(Inventory.CarList[0])["Custom"].Split(',')[4]);
	}

	// J6: the first car cannot go up, nor the last down.
	[Fact]
	public void TheEndsOfTheListDoNotMoveOut()
	{
		Boot(new[] { "C", "C" });
		UIMyCarsMenu garage = Garage(Showroom());
		List<UICarListButton> buttons = Buttons(garage);

		garage.EnableEdit();
		// Moving the first car up and the last car down are both no-ops.
		buttons[0].SwitchUp();
		buttons[1].SwitchDown();
		garage.SaveCarOrder();
		Engine.Frames(3);

		Assert.Equal(0, garage.GetGarageIndex(Inventory.CarList[0]));
		Assert.Equal(1, garage.GetGarageIndex(Inventory.CarList[1]));
		Assert.Equal("0", Stored(Inventory.CarList[0])["Custom"].Split(',')[4]);
	}

	// J6: the car chosen in the garage becomes the current car, kept with the account, and slides onto the stand.
	[Fact]
	public void TheCarChosenSlidesOntoTheStand()
	{
		Boot(new[] { "C", "C" });
		UISwitchCars switcher = Showroom();
		Transform stand = Get<Transform>(switcher, "m_carStand");
		List<UICarListButton> buttons = Buttons(Garage(switcher));
		CarInstanceDefinition second = Inventory.CarList[1];

		buttons[1].SwitchCar();
		Engine.RunFor(0.25f);
		// At 0.25 s, half of the 0.5 s slide, the stand is out to the right.
		Assert.True(stand.localPosition.x > 0f);
		Engine.RunFor(1.5f);

		Assert.Same(second, Inventory.CurrentCar);
		Assert.Same(second, Car.LocalPlayerCar.m_carDefinition);
		Assert.Equal(0f, stand.localPosition.x);
		// Rereads the account, so the choice is shown to survive a reload.
		Account.RequestUserData();
		Engine.Frames(4);
		Assert.Same(second, Inventory.CurrentCar);
	}

	// J6 with J16: a player on the second of two cars who switches to the profile of a Facebook user, which has one car, drives that car.
	[Fact]
	public void SwitchingToAFacebookProfileWithFewerCarsDrivesItsCar()
	{
		string theirs = null;
		// The Facebook account is made first, with its one crate item. The lists are then cleared
		// so that Boot's own items start empty.
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = Crate, ItemClass = "Car" });
		PlayFabClientAPI.StandInNewPlayerItems.Add(Crate);
		PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = "fb-token", CreateAccount = true }, login => PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), inventory =>
		{
			theirs = inventory.Inventory[0].ItemInstanceId;
			PlayFabServerAPI.UpdateUserInventoryItemCustomData(new PlayFab.ServerModels.UpdateUserInventoryItemDataRequest { ItemInstanceId = theirs, Data = new Dictionary<string, string> { { "Body", "Compact,0,0,C," }, { "Custom", "0,0,-1,-1,0,-1,-1,0,0" }, { "Facade", "0,0,0,1,2" } } }, null, null);
		}, null), null);
		Engine.Frames(4);
		PlayFabClientAPI.StandInCatalog.Clear();
		PlayFabClientAPI.StandInNewPlayerItems.Clear();
		Boot(new[] { "C", "C" });
		UISwitchCars switcher = Showroom();
		Buttons(Garage(switcher))[1].SwitchCar();
		Engine.RunFor(1.5f);
		MenuController menu = Get<MenuController>(MainMenu(Walls()), "m_menuController");
		// The profile switch reads this Facebook login.
		FB.StandInLogIn("fb-user", "fb-token");

		menu.ForceSwitchCurrentProfile();
		Engine.RunFor(1f);

		Assert.Equal(1, Inventory.CarCount);
		Assert.Equal(theirs, Inventory.CurrentCar.m_playfabID);
	}

	// J6: choosing the current car again changes nothing.
	[Fact]
	public void ChoosingTheCurrentCarDoesNothing()
	{
		Boot(new[] { "C", "C" });
		UISwitchCars switcher = Showroom();
		Car shown = Car.LocalPlayerCar;
		List<UICarListButton> buttons = Buttons(Garage(switcher));

		// Car 0 is already current, so there is no slide and the car on show stays the same
		// object.
		buttons[0].SwitchCar();
		Engine.RunFor(0.25f);

		Assert.Equal(0f, Get<Transform>(switcher, "m_carStand").localPosition.x);
		Assert.Same(shown, Car.LocalPlayerCar);
	}

	// J7: the car viewed from the garage is shown with its rarity; sold, it is crushed, leaves the account and pays its XP.
	[Fact]
	public void ACarViewedIsShownAndSoldForXP()
	{
		// The Boost perk is added to the prefab's perks so that the name stored on the car
		// resolves.
		Boot(new[] { "C", "S Boost A" }, content: inventory => inventory.Perks.Add(Perk("Boost", PerkDefinition.Category.Attack)));
		UISwitchCars switcher = Showroom();
		UICarSequence screen = CarScreen();
		List<UICarListButton> buttons = Buttons(Garage(switcher));
		Set(buttons[1], "m_carSequence", screen);
		Set(buttons[1], "m_menuController", Get<UIShowroomController>(screen, "m_showRoomController"));
		CarInstanceDefinition sold = Inventory.CarList[1];

		buttons[1].ViewCar();
		Engine.Frames(3);
		Assert.Equal("Special", Get<Text[]>(screen, "m_raritySignTexts")[0].text);
		Assert.Equal("Perks/Boost", Get<List<GameObject>>(screen, "m_perkObjects")[0].GetComponentInChildren<Text>().text);
		Assert.True(Get<GameObject>(screen, "m_sellButton").activeSelf);

		screen.SellButtonPressed();
		Engine.RunFor(5f);

		Assert.Equal(1, Inventory.CarCount);
		Assert.Null(Inventory.Find(sold.m_playfabID));
		Assert.Null(Stored(sold));
		// Once the current car is sold, the remaining car becomes current.
		Assert.Same(Inventory.CarList[0], Inventory.CurrentCar);
		// 200 is the Special rarity's sell XP.
		Assert.Equal(200, Account.GetCurrency("XP"));
		Assert.False(Get<GameObject>(screen, "m_carHolder").activeSelf);
	}

	// J7: the only car cannot be sold.
	[Fact]
	public void TheOnlyCarCannotBeSold()
	{
		Boot(new[] { "C" });
		UICarSequence screen = CarScreen();

		screen.SellButtonPressed();
		Engine.Frames(2);

		Assert.Equal("Cannot Sell Car", Heading(Shown()));
		Assert.Equal(1, Inventory.CarCount);
		Assert.NotNull(Stored(Inventory.CurrentCar));
	}

	// J8: a crate bought opens into a new car, built and kept with the account, for the crate's price.
	[Fact]
	public void ACrateBoughtOpensIntoANewCar()
	{
		PlayFabClientAPI.StandInTitleData["StartingSlots"] = "2";
		// 150 coins less the crate's 100 leaves 50. The slot count of 2 leaves room beside the one
		// car.
		Boot(new[] { "C" }, coins: 150);
		UICarSequence screen = Shop();
		UIGetPrice price = Get<UIGetPrice>(screen, "m_uiPrice");
		Assert.Equal("100", Get<Text>(price, "m_priceString").text);
		Assert.Same(Get<Sprite>(price, "m_coinIcon"), Get<Image>(price, "m_icon").sprite);

		screen.BeginSequence();
		// Fifteen seconds cover the whole crate-opening sequence.
		Engine.RunFor(15f);

		Assert.Equal(2, Inventory.CarCount);
		Assert.Equal(50, Account.GetCurrency("CN"));
		CarInstanceDefinition built = Inventory.CarList[1];
		Assert.Same(built, screen.m_carToShow);
		Assert.StartsWith("Compact,", Stored(built)["Body"]);
		Assert.True(Get<GameObject>(screen, "m_postPurchaseMenu").activeSelf);
		Assert.False(Get<GameObject>(screen, "m_chestMesh").activeSelf);
	}

	// J8: a crate is not opened where the garage has no free slot, nor where the coins are short.
	[Fact]
	public void ACrateIsNotBoughtIntoAFullGarage()
	{
		// With no StartingSlots the garage has one slot (the slot test buys a second from one),
		// which the one car already fills.
		Boot(new[] { "C" }, coins: 500);

		Shop().BeginSequence();
		Engine.Frames(2);

		Assert.Equal("NotEnoughSpace(Clone)", Shown().name);
		Assert.Equal(500, Account.GetCurrency("CN"));
		Assert.Equal(1, Inventory.CarCount);
	}

	[Fact]
	public void ACrateIsNotBoughtWithoutItsPrice()
	{
		PlayFabClientAPI.StandInTitleData["StartingSlots"] = "2";
		// 99 coins is one short of the crate's 100.
		Boot(new[] { "C" }, coins: 99);

		Shop().BeginSequence();
		Engine.Frames(2);

		Assert.Equal("NotEnoughCoins(Clone)", Shown().name);
		Assert.Equal(99, Account.GetCurrency("CN"));
		Assert.Equal(1, Inventory.CarCount);
	}

	// J8: a garage slot is bought with gems (10, the title's default first price), the wait popup closes and the wall is shown again.
	[Fact]
	public void AGarageSlotIsBoughtWithGems()
	{
		Boot(new[] { "C" }, gems: 15);
		UICarSlotManager offer = SlotOffer();
		Assert.Equal("10", Get<Text>(offer, "m_priceText").text);

		offer.AttemptPurchase();
		Engine.RunFor(1f);

		Assert.Equal(2, Inventory.CarSlots);
		// 15 gems less the slot's 10 leaves 5.
		Assert.Equal(5, Account.Gems);
		Assert.Null(Shown());
		// the slot is kept with the account
		Account.RequestUserData();
		Engine.Frames(4);
		Assert.Equal(2, Inventory.CarSlots);
	}

	[Fact]
	public void AGarageSlotIsNotBoughtWithoutItsGems()
	{
		// 9 gems is one short of the first slot's 10.
		Boot(new[] { "C" }, gems: 9);

		SlotOffer().AttemptPurchase();
		Engine.RunFor(1f);

		Assert.Equal("NotEnoughGems(Clone)", Shown().name);
		Assert.Equal(1, Inventory.CarSlots);
		Assert.Equal(9, Account.Gems);
	}

	[Fact]
	public void NoSlotIsOfferedOnceTheGarageHasTheMost()
	{
		// The default single slot already equals this maximum, so no slot is on offer.
		PlayFabClientAPI.StandInTitleData["MaxSlots"] = "1";
		Boot(new[] { "C" }, gems: 100);

		Assert.False(SlotOffer().gameObject.activeSelf);
	}

	// J9: a paint and wheels chosen go on the current car and on the car on show: repainted, the wheels fitted with a puff of
	// particles; the paint's highlight moves to it. An aerial put on and taken off again is off. The account keeps them for the next
	// start.
	[Fact]
	public void APaintAndWheelsChosenDressTheCar()
	{
		EquipItemProperties gold = null;
		EquipItemProperties aerial = Accessory("Aerial1", InventoryManager.ItemGroup.Aerials);
		EquipItemProperties noAerial = Accessory("NoAerial", InventoryManager.ItemGroup.Aerials);
		Action<InventoryManager> content = inventory =>
		{
			// the last of the wheels the car's art has, owned; an aerial owned
			List<EquipItemProperties> wheels = inventory.GetItemList(InventoryManager.ItemGroup.Wheels);
			// The last wheels the prefab lists; being on the always-give list makes them owned.
			gold = wheels[wheels.Count - 1];
			Add(inventory, "m_alwaysGiveList", gold, aerial);
			Add(inventory, "m_aerialItems", aerial);
		};
		Boot(new[] { "C" }, content: content);
		PaintGradients();
		Showroom();
		Transform palette = new GameObject("Palette").transform;
		UIColorSelectButton paint = Build<UIColorSelectButton>("Paint7", button =>
		{
			button.m_colourIndex = 7;
			button.m_colorImage = Make<Image>("Swatch", button.transform);
			button.m_colorImage.gameObject.AddComponent<UIImageGradient>();
			Set(button, "m_propVisual", Inventory.PropVisual);
		}, palette);
		UIShowSelectedColour highlight = Build<UIShowSelectedColour>("Highlight", show => Set(show, "m_parents", new[] { palette }));
		Set(paint, "m_showSelectedColour", highlight);
		UIInventoryItemButton wheels = Build<UIInventoryItemButton>(gold.name, button => button.m_item = gold);
		UIInventoryItemButton aerialOn = Build<UIInventoryItemButton>(aerial.name, button => button.m_item = aerial);
		UIInventoryItemButton aerialOff = Build<UIInventoryItemButton>(noAerial.name, button =>
		{
			button.m_item = noAerial;
			Set(button, "m_unequipItem", noAerial);
		});
		Engine.Frames(5);

		paint.Select();
		Assert.StartsWith("7,", Stored(Inventory.CurrentCar)["Custom"]);
		wheels.EquipItem();
		Engine.Frames(2);

		Assert.Equal(7, Inventory.CurrentCar.m_color);
		Assert.Equal(7 / 64f + 1 / 128f, Get<Material>(Car.LocalPlayerCar, "m_carPaintMaterial").GetFloat("_BRDFIndex"), 5);
		Assert.Same(paint.m_colorImage.transform, Get<Transform>(highlight, "m_highlight").parent);
		Assert.True(Inventory.IsEquipped(gold));
		Assert.Equal(Inventory.CurrentCar.m_wheels, Car.LocalPlayerCar.m_carDefinition.m_wheels);
		Assert.NotNull(Car.LocalPlayerCar.GetWheel(CarWheel.Index.FrontLeft).Node.Find("m_wheelEquipParticle(Clone)"));

		aerialOn.EquipItem();
		Assert.True(Inventory.IsEquipped(aerial));
		aerialOff.EquipItem();
		Engine.Frames(2);

		int fitted = Inventory.CurrentCar.m_wheels;
		// Relaunched with the same content, so the prefab's lists match and the stored indices
		// resolve to the same items.
		Relaunch();
		Launch(content);
		Assert.Equal(7, Inventory.CurrentCar.m_color);
		Assert.Equal(fitted, Inventory.CurrentCar.m_wheels);
		// -1 means no aerial.
		Assert.Equal(-1, Inventory.CurrentCar.m_aerial);
	}

	// J9: an accessory the player does not own stays off the car.
	[Fact]
	public void AnAccessoryNotOwnedIsNotEquipped()
	{
		EquipItemProperties locked = Accessory("GoldWheels", InventoryManager.ItemGroup.Wheels);
		// These wheels are listed but not on the always-give list, so the player does not own
		// them.
		Boot(new[] { "C" }, content: inventory => Add(inventory, "m_wheelItems", locked));
		UIInventoryItemButton button = Build<UIInventoryItemButton>("GoldWheels", b => b.m_item = locked);

		button.EquipItem();

		Assert.Equal(0, Inventory.CurrentCar.m_wheels);
		Assert.False(Inventory.IsEquipped(locked));
	}

	// J9: with no car on show, a decal owned still goes on the current car and comes off it again, kept with the account.
	[Fact]
	public void ADecalIsPutOnAndTakenOffWithNoCarOnShow()
	{
		EquipItemProperties decal = Accessory("Flames", InventoryManager.ItemGroup.Decals);
		EquipItemProperties noDecal = Accessory("NoDecal", InventoryManager.ItemGroup.Decals);
		Boot(new[] { "C" }, content: inventory =>
		{
			Add(inventory, "m_decalItems", decal);
			Add(inventory, "m_alwaysGiveList", decal);
		});
		UIInventoryItemButton on = Build<UIInventoryItemButton>(decal.name, button => button.m_item = decal);
		UIInventoryItemButton off = Build<UIInventoryItemButton>(noDecal.name, button =>
		{
			button.m_item = noDecal;
			Set(button, "m_unequipItem", noDecal);
		});

		on.EquipItem();
		Assert.True(Inventory.IsEquipped(decal));
		off.EquipItem();

		Assert.Equal(-1, Inventory.CurrentCar.m_decal);
		// Field 3 of Custom is the decal; -1 means none.
		Assert.Equal("-1", Stored(Inventory.CurrentCar)["Custom"].Split(',')[3]);
	}

	// J9: a horn owned goes on the car; its tick moves to it and the horn's emoji is shown.
	[Fact]
	public void AHornOwnedIsEquippedAndShown()
	{
		EquipItemProperties[] horns = { Accessory("Trumpet", InventoryManager.ItemGroup.Horns), Accessory("Klaxon", InventoryManager.ItemGroup.Horns) };
		Boot(new[] { "C" }, content: inventory =>
		{
			Add(inventory, "m_hornItems", horns);
			Add(inventory, "m_alwaysGiveList", horns);
		});
		UIPartMenu menu = Build<UIPartMenu>("Horns");
		UIShowHorn display = Build<UIShowHorn>("HornDisplay", d => Set(d, "m_animTime", 0.5f));
		UIDecalInventoryItem[] buttons = Array.ConvertAll(horns, horn => Build<UIDecalInventoryItem>(horn.name, b =>
		{
			b.m_item = horn;
			Set(b, "m_isHorn", true);
			Set(b, "m_partMenu", menu);
			Set(b, "m_displayHorn", display);
		}, menu.transform));

		buttons[1].EquipItem();
		Engine.Frame();

		// m_horn is the horn's index in the Horns list.
		Assert.Equal(Inventory.GetItemList(InventoryManager.ItemGroup.Horns).IndexOf(horns[1]), Inventory.CurrentCar.m_horn);
		Assert.False(buttons[0].m_tick.activeSelf);
		Assert.True(buttons[1].m_tick.activeSelf);
		Assert.Same(horns[1].m_sprite, Get<Image>(display, "m_emoji").sprite);
	}

	// J10: a perk goes into a free slot of its kind on the car, kept with the account.
	[Fact]
	public void APerkAppliedGoesOnTheCar()
	{
		PerkDefinition boost = Perk("Boost", PerkDefinition.Category.Attack);
		// "S  A" has no perks and one empty slot, A.
		Boot(new[] { "S  A" }, content: inventory => inventory.Perks.Add(boost));
		Showroom();
		UIApplyPerk screen = PerkScreen();
		Engine.Frames(5);

		screen.SetUpScreen(boost);
		Assert.False(Get<Button3D>(screen, "m_applyButton").isDisabled);
		screen.ApplyPerk();
		Engine.RunFor(4f);

		Assert.Contains("Boost", Inventory.CurrentCar.m_perks);
		Assert.Contains(boost, Car.LocalPlayerCar.Perks);
		Assert.Equal("Boost", Stored(Inventory.CurrentCar)["Perks"]);
	}

	// J10: a perk the car has, or one with no free slot of its kind, cannot be applied.
	[Fact]
	public void APerkDuplicatedOrWithoutASlotCannotBeApplied()
	{
		PerkDefinition boost = Perk("Boost", PerkDefinition.Category.Attack);
		PerkDefinition rockets = Perk("Rockets", PerkDefinition.Category.Attack);
		// Boost already fills the car's only slot, A. Rockets is an Attack perk too, so it finds
		// no free slot of its kind.
		Boot(new[] { "S Boost A" }, content: inventory => inventory.Perks.AddRange(new[] { boost, rockets }));
		Showroom();
		UIApplyPerk screen = PerkScreen();
		Engine.Frames(5);

		screen.SetUpScreen(boost);
		Assert.True(Get<Button3D>(screen, "m_applyButton").isDisabled);
		Assert.Equal("Perks/Duplicate Perk", Get<Text>(screen, "m_statusText").text);

		screen.SetUpScreen(rockets);
		Assert.True(Get<Button3D>(screen, "m_applyButton").isDisabled);
		Assert.Equal("Perks/No Slot", Get<Text>(screen, "m_statusText").text);
	}

	// J10: a tune-up, at its catalog price, raises the car a rarity and adds a perk slot, kept with the account.
	[Fact]
	public void ATuneUpRaisesTheCarsRarity()
	{
		// The tune-up of a C car costs 50 coins; 80 less 50 leaves 30.
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = "UPGRADECAR_C", VirtualCurrencyPrices = new Dictionary<string, uint> { { "CN", 50 } } });
		Boot(new[] { "C" }, coins: 80);
		UITuneUpShowroom tuneUp = TuneUpScreen();

		tuneUp.TuneUp();
		Engine.RunFor(6f);

		Assert.Equal("S", Inventory.CurrentCar.m_rarity);
		// A C car has no perk slots, so the tune-up leaves it exactly one.
		Assert.Equal(1, Inventory.CurrentCar.m_perkSlots.Length);
		Assert.Equal(30, Account.GetCurrency("CN"));
		Assert.Equal("S", Stored(Inventory.CurrentCar)["Rarity"]);
		Assert.Null(Shown());
	}

	// J10: a tune-up the coins do not cover is not started.
	[Fact]
	public void ATuneUpNeedsItsCoins()
	{
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = "UPGRADECAR_C", VirtualCurrencyPrices = new Dictionary<string, uint> { { "CN", 50 } } });
		Boot(new[] { "C" }, coins: 49);
		UITuneUpShowroom tuneUp = TuneUpScreen();

		tuneUp.TuneUp();
		Engine.RunFor(1f);

		Assert.Equal("NotEnoughCoins(Clone)", Shown().name);
		Assert.Equal("C", Inventory.CurrentCar.m_rarity);
		Assert.Equal(49, Account.GetCurrency("CN"));
	}

	// J11: a prize is locked below its level; on reaching it the padlock explodes, once, and after that the prize is just unlocked.
	[Fact]
	public void APrizeIsLockedBelowItsLevel()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		// 150 XP passes only the first threshold of [100,250]; 260 passes both. The prize unlocks
		// at level 2.
		Boot(new[] { "C" }, xp: 150);
		GameObject locked = new GameObject("Padlock");
		GameObject unlocked = new GameObject("Prize");
		Button3D button = Button("Choose");

		LevelPrize(Reward(2), locked, unlocked, button);
		Engine.Frames(2);

		Assert.True(locked.activeSelf);
		Assert.False(unlocked.activeSelf);
		Assert.True(button.isDisabled);
	}

	[Fact]
	public void ThePadlockOfAPrizeReachedExplodesOnce()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		Boot(new[] { "C" }, xp: 260);
		GameObject locked = new GameObject("Padlock");
		GameObject unlocked = new GameObject("Prize");
		Button3D button = Button("Choose");

		UICheckForLevel check = LevelPrize(Reward(2), locked, unlocked, button);
		Engine.Frames(2);
		Assert.True(locked.activeSelf);
		Assert.True(button.isDisabled);
		// Four seconds cover the padlock's explode sequence.
		Engine.RunFor(4f);
		Assert.False(locked.activeSelf);
		Assert.True(unlocked.activeSelf);
		Assert.False(button.isDisabled);

		// Re-enabled to run its check again; the padlock stays gone, with no second explosion.
		check.gameObject.SetActive(false);
		check.gameObject.SetActive(true);
		Engine.Frames(2);
		Assert.False(locked.activeSelf);
		Assert.True(unlocked.activeSelf);
	}

	// J11: a level reached and not yet announced shows the level-up popup, once.
	[Fact]
	public void ALevelReachedIsAnnouncedOnce()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		// 150 XP passes the first threshold, so a level-up is due.
		Boot(new[] { "C" }, xp: 150);
		UIShowroomController showroom = MainMenu(Walls());
		UICheckForLevel check = LevelPrize(Reward(2), new GameObject("Padlock"), new GameObject("Prize"), Button("Choose"));
		check.m_messageManager = m_messages;
		check.m_menuController = Get<MenuController>(showroom, "m_menuController");

		check.CheckAgain();
		Engine.Frames(2);
		Assert.Equal("LevelUp(Clone)", Shown().name);
		m_messages.DismissMessage();
		Engine.RunFor(0.5f);

		check.CheckAgain();
		Engine.RunFor(0.5f);
		Assert.Null(Shown());
	}

	// J11: a category the player's level has reached asks for its unlock: the spotlight finds its button, the progress bar fills and
	// the padlock goes, once; shown again, the category stays unlocked.
	[Fact]
	public void ACategoryReachedLosesItsPadlockOnce()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		Boot(new[] { "C" }, xp: 260);
		MenuController menu = Get<MenuController>(MainMenu(Walls()), "m_menuController");
		Button3D back = Button("Back");
		UICategoryUnlockManager unlocks = Build<UICategoryUnlockManager>("Unlocks", manager =>
		{
			Set(manager, "m_wallController", Get<WallController>(menu, "m_wallController"));
			Set(manager, "m_menuController", menu);
			Set(manager, "m_backButton", back);
			Set(manager, "m_spotlightAnimateTimeIn", 0.3f);
			Set(manager, "m_spotlightAnimateTimeOut", 0.3f);
		});
		RectTransform spotlight = Get<RectTransform>(unlocks, "m_spotlight");
		UICarBuyButton sedan = Build<UICarBuyButton>("Sedan", button =>
		{
			Set(button, "m_unlockManager", unlocks);
			Set(button, "m_unlocksAtLevel", 2);
			Set(button, "m_tickupTime", 0.3f);
			Set(button, "m_padlockRemoveTime", 0.3f);
		});

		Engine.RunFor(0.5f);
		Assert.True(spotlight.gameObject.activeSelf);
		// The back button is disabled while the spotlight shows.
		Assert.False(back.enabled);
		Engine.RunFor(5f);
		Assert.False(sedan.PadlockItem.gameObject.activeSelf);
		Assert.Equal(1f, Get<Image>(sedan, "m_progressBar").fillAmount);
		Assert.False(spotlight.gameObject.activeSelf);
		Assert.True(back.enabled);

		sedan.gameObject.SetActive(false);
		sedan.gameObject.SetActive(true);
		Engine.RunFor(0.5f);
		Assert.False(spotlight.gameObject.activeSelf);
		Assert.False(sedan.PadlockItem.gameObject.activeSelf);
	}

	// J11: a prize box bought from the title's catalog shows the accessory it granted, which the account keeps for the next start and
	// the accessories page counts when it opens again; one already owned shows "Try Again".
	[Fact]
	public void APrizeBoxBoughtGivesTheAccessoryTheAccountKeeps()
	{
		EquipItemProperties aerial = Accessory("Aerial1", InventoryManager.ItemGroup.Aerials);
		Action<InventoryManager> content = inventory =>
		{
			Add(inventory, "m_aerialItems", aerial);
			// every player has the plain aerial and no decal
			Add(inventory, "m_alwaysGiveList", inventory.GetItemList(InventoryManager.ItemGroup.Aerials)[0], inventory.GetItemList(InventoryManager.ItemGroup.Decals)[0]);
		};
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = "Aerial1", ItemClass = "Aerial" });
		// The prize box bundles Aerial1 for 50 coins. The 100 coins given pay for two boxes.
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem
		{
			ItemId = "AerialsV2",
			VirtualCurrencyPrices = new Dictionary<string, uint> { { "CN", 50 } },
			Bundle = new CatalogItemBundleInfo { BundledItems = new List<string> { "Aerial1" } }
		});
		Boot(new[] { "C" }, coins: 100, content: content);
		GameObject part = new GameObject("UnlockedPart");
		part.SetActive(false);
		UIPurchaseSequence box = Build<UIPurchaseSequence>("PrizeBox", b =>
		{
			Set(b, "m_unlockedPart", part);
			Set(b, "m_purchaseID", UIGetPrice.ItemID.AerialsV2);
		});
		UIUnlockedPart unlocked = Build<UIUnlockedPart>("Part", p =>
		{
			Set(p, "m_sequence", box);
			Set(p, "m_rarity", new[] { ScriptableObject.CreateInstance<RarityProperties>() });
			Set(p, "m_particleEffects", new[] { new GameObject("Sparkle") });
		}, part.transform);
		UIAccessoriesUnlocked accessories = Build<UIAccessoriesUnlocked>("Accessories");
		// The box buys on waking; 1.5 s lets the purchase answer.
		Engine.RunFor(1.5f);
		Assert.Equal("New Accessory", Get<Text>(unlocked, "m_headingText").text);
		Assert.Equal(50, Account.GetCurrency("CN"));
		accessories.gameObject.SetActive(false);
		accessories.gameObject.SetActive(true);
		Assert.Equal(1f / 7f, accessories.m_completionRatio);

		box.gameObject.SetActive(false);
		box.gameObject.SetActive(true);
		Engine.RunFor(1.5f);
		Assert.Equal("Try Again", Get<Text>(unlocked, "m_headingText").text);
		// The second box still costs its 50 coins even though it grants nothing new.
		Assert.Equal(0, Account.GetCurrency("CN"));

		Relaunch();
		// The relaunch uses the same content, so the stored accessory resolves to the same aerial.
		Launch(content);
		Assert.True(Inventory.HasItem(aerial));
	}

	// J36: a new player in the tutorial reaches the map, which opens the club choice; the club joined, the tutorial AIs come and, beaten,
	// end the training. Left for the main menu, the tutorial's car screen opens the free car: built, kept with the account, the tutorial
	// stored as done, so that the next start goes to the main menu.
	[Fact]
	public void TheTutorialsClubLeadsToTheFreeCarAndTheTutorialIsDone()
	{
		// The new account gets one crate item. Boot adds none for an empty car list, and the free
		// car is built into this item.
		PlayFabClientAPI.StandInNewPlayerItems.Add(Crate);
		Boot(new string[0], tutorialDone: false);
		// Passing this test's own start skips GameScene's returning-player join.
		Game game = GameScene.Build(m_game);
		game.m_AISpawnersTutorial = new[] { new GameObject("Spawner 0"), new GameObject("Spawner 1"), new GameObject("Spawner 2") };
		UIMenuGenericMessagePopUp choice = Popup("ChooseClub", m_messages);
		Build<UISelectClubBonus>("Clubs", clubs =>
		{
			Set(clubs, "m_clubs", Array.ConvertAll(new int[3], i => Build<UIClubSelectButton>("Club", club => club.m_teamProps = ScriptableObject.CreateInstance<TeamProperties>())));
			Set(clubs, "m_menuPopUp", choice);
			Set(clubs, "m_button3D", Button("Join"));
			Set(clubs, "m_isTutorial", true);
		}, choice.transform);
		ChooseTeamMapObject map = Build<ChooseTeamMapObject>("ChooseTeam", m =>
		{
			Set(m, "m_messageManager", m_messages);
			Set(m, "m_chooseTeam", choice);
		});

		// Sent by hand with a collider on the player's car, as the physics trigger would send it.
		map.SendMessage("OnTriggerEnter", Car.LocalPlayerCar.gameObject.AddComponent<BoxCollider>());
		Engine.Frames(2);
		UISelectClubBonus shown = Shown().GetComponentInChildren<UISelectClubBonus>();
		shown.SelectClub(1);
		shown.JoinClub();
		Engine.RunFor(1f);
		Assert.Equal(1, m_game.m_tutorialJoinTeam);
		Car[] opponents = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Car>(), c => c.IsAI);
		Assert.Equal(4, opponents.Length);
		Array.ForEach(opponents, c => c.IsDead = true);
		game.CheckTutorialAIDead();
		Assert.True(Get<GameObject>(game, "m_trainingComplete").activeSelf);

		game.LeaveTutorial();
		Engine.Frames(2);
		m_messages.m_tutorialComplete = Popup("TutorialComplete", m_messages);
		UICarSequence screen = CarScreen();
		Set(Get<UIShowroomController>(screen, "m_showRoomController"), "m_buyCar", screen.gameObject);
		UIGetTutorialCar buttons = Build<UIGetTutorialCar>("GetCar");
		Engine.Frames(2);
		Assert.True(Get<GameObject>(buttons, "m_tutorialButton").activeSelf);
		screen.BeginSequenceTutorial();
		Engine.RunFor(15f);

		Assert.Equal(1, Inventory.CarCount);
		Assert.Same(Inventory.CarList[0], screen.m_carToShow);
		Assert.StartsWith("Compact,", Stored(Inventory.CarList[0])["Body"]);
		Relaunch();
		// A fresh start after the tutorial is stored as done.
		Booted(LoadingScene.Build());
		Assert.Equal("mainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	// J36: another car that reaches the map first leaves the club choice and the tutorial AIs for the player's own car.
	[Fact]
	public void AnotherCarOnTheMapLeavesTheClubChoiceForThePlayersCar()
	{
		Boot(new string[0], tutorialDone: false);
		Game game = GameScene.Build(m_game);
		game.m_AISpawnersTutorial = new[] { new GameObject("Spawner 0"), new GameObject("Spawner 1") };
		UIMenuGenericMessagePopUp choice = Popup("ChooseClub", m_messages);
		ChooseTeamMapObject map = Build<ChooseTeamMapObject>("ChooseTeam", m =>
		{
			Set(m, "m_messageManager", m_messages);
			Set(m, "m_chooseTeam", choice);
		});
		// This AI car enters the map before the player's car does.
		Car other = game.AIManager.CreateTutorialAI(0, game.m_AISpawnersTutorial[0].transform);
		Engine.Frames(2);

		map.SendMessage("OnTriggerEnter", other.gameObject.AddComponent<BoxCollider>());
		map.SendMessage("OnTriggerEnter", Car.LocalPlayerCar.gameObject.AddComponent<BoxCollider>());
		Engine.Frames(2);

		Assert.Equal("ChooseClub(Clone)", Shown().name);
		Assert.Equal(3, Array.FindAll(UnityEngine.Object.FindObjectsOfType<Car>(), c => c.IsAI).Length);
	}

	// J40: an admin's debug tools reach the server: the taps ask it to check the smashables (event 106), the car is uploaded as
	// edited; a player who is no admin is refused both.
	[Fact]
	public void AnAdminsDebugToolsReachTheServer()
	{
		Boot(new[] { "C" }, admin: true);
		List<byte> sent = InRoom();

		UseDebugTools();

		Assert.Contains((byte)106, sent);
		Assert.StartsWith("9,", Stored(Inventory.CurrentCar)["Custom"]);
	}

	[Fact]
	public void TheDebugToolsRefuseAPlayerWhoIsNoAdmin()
	{
		Boot(new[] { "C" });
		List<byte> sent = InRoom();

		UseDebugTools();

		Assert.True(Logged(LogType.Log, "No Admin rights"));
		Assert.DoesNotContain((byte)106, sent);
		// The refused player keeps paint 0, the value Boot stored for the first car.
		Assert.StartsWith("0,", Stored(Inventory.CurrentCar)["Custom"]);
	}

	// J40: the debug personaliser cycles the parts of the car on show.
	[Fact]
	public void TheDebugPersonaliserCyclesTheCarsParts()
	{
		Boot(new[] { "C" });
		Showroom();
		Engine.Frames(5);
		UIDebugPersonalize debug = Build<UIDebugPersonalize>("DebugPersonalize");

		// Three steps from 0 come back to 0, so the suspension cycles through three settings.
		debug.NextSuspension();
		Assert.Equal(1, Inventory.CurrentCar.m_suspension);
		debug.NextSuspension();
		debug.NextSuspension();
		Assert.Equal(0, Inventory.CurrentCar.m_suspension);
		debug.NextDecal();
		Assert.Equal(0, Inventory.CurrentCar.m_decal);
		// From decal 0, Count more steps run through the last index and wrap to -1, no decal.
		for (int decal = 1; decal <= Inventory.GetItemList(InventoryManager.ItemGroup.Decals).Count; decal++)
		{
			debug.NextDecal();
		}
		Assert.Equal(-1, Inventory.CurrentCar.m_decal);
	}

	// J40: the debug reroll puts a new car on the stand, turned as the stand turns its car.
	[Fact]
	public void TheDebugRerollTurnsTheNewCarAsTheStandDoes()
	{
		Boot(new[] { "C" });
		UICarController stand = Get<UICarController>(Showroom(), "m_carController");
		Engine.Frames(2);

		stand.Reload();

		// The stand's car is turned 135° about up from the stand's parent; the check allows one
		// degree either way.
		Quaternion turned = Get<Transform>(stand, "m_parent").rotation * Quaternion.AngleAxis(135f, Vector3.up);
		Assert.True(Quaternion.Angle(turned, Get<Car>(stand, "m_car").transform.rotation) < 1f);
	}

	// J40: the tuning in the title data ("Constants", {"ID":value,...}) is imported as it arrives: the constants it names change, the
	// others keep their values.
	[Fact]
	public void TuningInTheTitleDataReplacesTheConstantsItNames()
	{
		// MaxDailyGems is not named, so it keeps its value of 5.
		PlayFabClientAPI.StandInTitleData["Constants"] = "{\"MaxHP\":150,\"BoostMax\":5,\"FstPlcPntMul\":0.3}";

		Boot(new[] { "C" });

		Assert.Equal(150f, Constant.MaxHealth);
		Assert.Equal(5, Constant.BoostsMax);
		Assert.Equal(0.3f, Constant.FirstPlacePointsMultiplier);
		Assert.Equal(5, Constant.MaxDailyGems);
	}
}
