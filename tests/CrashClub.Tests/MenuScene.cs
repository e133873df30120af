using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

// The scene "mainMenu" as Unity loads it after "loading": a returning player booted through LoadingScene and logged in, then the
// menu's objects with their serialized fields set as the scene file sets them. Shared by MenuTests, StoreTests and OnlineTests.
public abstract class MenuScene : SceneTest
{
	protected const string PlayerId = "returning-player";

	// The player's account as stored before this start: the tutorial done, the car the tutorial gave (a common compact), a nickname,
	// coins, gems and XP, and what the server wrote in its read-only data; then the start and the log-in.
	protected static Bootstrap Boot(string nickname = "Driver", int coins = 0, int gems = 0, int xp = 0, Dictionary<string, string> server = null, bool tutorialDone = true)
	{
		// Both entries are added before the log-in so that creating the account grants the player
		// this car.
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem { ItemId = "CHESTCARCompactV3", ItemClass = "Car" });
		PlayFabClientAPI.StandInNewPlayerItems.Add("CHESTCARCompactV3");
		// Stores the same id the account is created under below, so the stored id and the account
		// match.
		PlayerPrefs.SetString("PlayFabCustomID", PlayerId);
		// CreateAccount makes the account on this first log-in.
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = PlayerId, CreateAccount = true }, login =>
		{
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "DoneTutorial", tutorialDone ? "true" : "false" } } }, null, null);
			// Inventory[0] is the compact granted on account creation, the only item given here.
			// An empty inventory would throw. The custom data is the car's stored build.
			PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), inventory => PlayFabServerAPI.UpdateUserInventoryItemCustomData(new PlayFab.ServerModels.UpdateUserInventoryItemDataRequest
			{
				ItemInstanceId = inventory.Inventory[0].ItemInstanceId,
				Data = new Dictionary<string, string> { { "Body", "Compact,0,0,C," }, { "Components", "" }, { "Custom", "0,0,-1,-1,0,-1,-1,0,0" }, { "Facade", "0,0,0,1,2" }, { "Rarity", "C" }, { "Perks", "" } }
			}, null, null), null);
			// With no server data, the read-only data is left as it is.
			if (server != null)
			{
				PlayFabClientAPI.StandInUpdateReadOnlyData(login.PlayFabId, server);
			}
			// A null nickname leaves the account without a display name.
			if (nickname != null)
			{
				PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = nickname }, null, null);
			}
			// Each currency is added even when its amount is 0.
			foreach (KeyValuePair<string, int> currency in new Dictionary<string, int> { { "CN", coins }, { "GM", gems }, { "XP", xp } })
			{
				PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = currency.Key, Amount = currency.Value }, null, null);
			}
		}, null);
		// Gives the log-in and the writes queued in its callback frames to finish before the
		// loading scene starts, so the boot finds the account as stored.
		Engine.Frames(4);

		Bootstrap bootstrap = Booted(LoadingScene.Build());
		// Two frames after the boot, so that the scene's Start has run as well as its Awake.
		Engine.Frames(2);
		return bootstrap;
	}

	// An item of the title's catalog: its price (none for a real-money pack) and the currency it holds.
	protected static void Catalog(string itemId, string currency, uint price, string bundledCurrency, uint amount)
	{
		PlayFabClientAPI.StandInCatalog.Add(new CatalogItem
		{
			ItemId = itemId,
			VirtualCurrencyPrices = currency == null ? null : new Dictionary<string, uint> { { currency, price } },
			Bundle = new CatalogItemBundleInfo { BundledVirtualCurrencies = new Dictionary<string, uint> { { bundledCurrency, amount } } }
		});
	}

	protected class MainMenu
	{
		public GameObject Root;
		public Camera Camera;
		public MenuController Controller;
		public UIBlockingMessageManager Messages;
		public UIShowroomController Showroom;
		public WallController Wall;
		public GameObject Portrait, ResultsMenu, UsernameMenu, UsernameBack, BlankShowroom, NewShopTag;
		public InputField NameEntry;

		// The scene becomes active: Awake and OnEnable now, Start on the next frame.
		public MainMenu Open()
		{
			Root.SetActive(true);
			Engine.Frames(2);
			return this;
		}
	}

	// The menu scene, not active yet: the camera, the message manager with its popups, the wall of menus, the car well, the
	// showroom with its menus, and MenuController.
	protected static MainMenu Menu()
	{
		MainMenu scene = new MainMenu { Root = new GameObject("MainMenu") };
		// The root is made inactive before any component is added, so Awake and OnEnable wait
		// until Open, after every serialized field below is set.
		scene.Root.SetActive(false);
		Transform root = scene.Root.transform;
		scene.Camera = Make<Camera>("Main Camera", root);
		scene.Camera.tag = "MainCamera";
		scene.Messages = Messages(root);

		scene.Wall = Make<WallController>("Wall", root);
		Set(scene.Wall, "m_rotationTime", 0.5f);
		Set(scene.Wall, "m_rotationCurve", Linear());
		// The main canvas is side 0, the side the wall starts on.
		scene.Wall.m_currentCanvas = Canvas("MainCanvas", scene.Wall, 0);

		CarWellController well = Make<CarWellController>("CarWell", root);
		Set(well, "m_canvasRect", Make<RectTransform>("CarWellCanvas", well.transform));

		UIContextualButton contextual = Make<UIContextualButton>("Contextual", root);
		foreach (string button in new[] { "m_customiseButton", "m_buyACarButton", "m_buyPartsButton", "m_checkOutProgressButton", "m_shareYourCar", "m_watchAd" })
		{
			Set(contextual, button, Make<RectTransform>(button, contextual.transform));
		}

		MenuController menu = Make<MenuController>("MenuController", root);
		scene.Controller = menu;
		scene.Showroom = Make<UIShowroomController>("Showroom", root);
		Set(scene.Showroom, "m_menuController", menu);
		scene.ResultsMenu = Child("Results", scene.Showroom.transform);
		scene.UsernameMenu = Child("SetUsername", scene.Showroom.transform);
		scene.UsernameBack = Child("Back", scene.UsernameMenu.transform);
		scene.BlankShowroom = Child("BlankShowroom", scene.Showroom.transform);
		Set(scene.Showroom, "m_resultsMenu", scene.ResultsMenu);
		Set(scene.Showroom, "m_setUsernameMenu", scene.UsernameMenu);
		Set(scene.Showroom, "m_buyCar", Child("BuyCar", scene.Showroom.transform));
		Set(scene.Showroom, "m_blankShowroom", scene.BlankShowroom);
		scene.Showroom.m_userNameBackButton = scene.UsernameBack;

		scene.Portrait = Child("PortraitWall", root);
		GameObject showcase = Child("Showcase", root);
		scene.NameEntry = Make<InputField>("NameEntry", scene.UsernameMenu.transform);
		scene.NameEntry.text = "";
		scene.NewShopTag = Child("NewTag", root);
		scene.NewShopTag.SetActive(false);
		// Each set of objects has its own showroom offset: portrait moves up 10, landscape right
		// 10 and the showcase down 10.
		Set(menu, "m_portraitObjects", new[] { new MenuController.MenuObjects { m_object = scene.Portrait, m_showroomOffset = new Vector3(0, 10, 0) } });
		Set(menu, "m_landscapeObjects", new[] { new MenuController.MenuObjects { m_object = Child("LandscapeWall", root), m_showroomOffset = new Vector3(10, 0, 0) } });
		Set(menu, "m_showcase", new MenuController.MenuObjects { m_object = showcase, m_showroomOffset = new Vector3(0, -10, 0) });
		Set(menu, "m_nameEntry", scene.NameEntry);
		Set(menu, "m_wallController", scene.Wall);
		Set(menu, "m_carwellController", well);
		menu.m_messageManager = scene.Messages;
		Set(menu, "m_linkAccountsMessage", Popup(scene.Messages, "Link Accounts"));
		Set(menu, "m_rateMeMessage", Popup(scene.Messages, "Rate Me"));
		Set(menu, "m_errorMessage", Popup(scene.Messages, "Facebook Error"));
		menu.m_showroomController = scene.Showroom;
		Set(menu, "m_enterShowRoomCurve", Linear());
		// This runs from 1 at the start to 0 at the end, the reverse of Linear.
		Set(menu, "m_exitShowRoomCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)));
		Set(menu, "m_showroomTransitionTime", 0.5f);
		Set(menu, "m_backgroundLandscape", Child("BackgroundLandscape", root));
		Set(menu, "m_backgroundPortrait", Child("BackgroundPortrait", root));
		Set(menu, "m_contextualButton", contextual);
		Set(menu, "m_newShopItemTags", new[] { scene.NewShopTag });
		return scene;
	}

	// A menu on a side of the wall: hidden until the wall turns to it.
	protected static CanvasController Canvas(string name, WallController wall, int side)
	{
		GameObject g = Child(name, wall.transform);
		// Hidden until the wall turns to its side.
		g.SetActive(false);
		CanvasController canvas = g.AddComponent<CanvasController>();
		canvas.m_myWall = side;
		Set(canvas, "m_wallController", wall);
		return canvas;
	}

	// The message manager with a template for each popup it is given in the scene.
	protected static UIBlockingMessageManager Messages(Transform parent)
	{
		UIBlockingMessageManager messages = Make<UIBlockingMessageManager>("Messages", parent);
		messages.m_genericMessageTemplate = Popup(messages, "Generic");
		messages.m_loadingSwirlMessageTemplate = Popup(messages, "Loading");
		messages.m_notEnoughCoins = Popup(messages, "Not Enough Coins");
		messages.m_notEnoughGems = Popup(messages, "Not Enough Gems");
		messages.m_news = Popup(messages, "News");
		messages.m_levelUp = Popup(messages, "Level Up");
		messages.m_genericError = Popup(messages, "Generic Error");
		// The only template given a style, "Version"; the others keep the empty default.
		messages.m_updateRequired = Popup(messages, "Update Required", "Version");
		messages.m_gemTutorial = Popup(messages, "Gem Tutorial");
		messages.m_starterPack = Popup(messages, "Starter Pack");
		messages.m_foundReward = Popup(messages, "Found Reward");
		messages.m_newContent = Popup(messages, "New Content");
		return messages;
	}

	// A popup template: hidden, a backing image, a message rect with a heading, a body (the template's name until it is set up),
	// one button, a second one hidden, and a back button.
	protected static UIMenuGenericMessagePopUp Popup(UIBlockingMessageManager messages, string name, string style = "")
	{
		GameObject template = Child(name, messages.transform);
		template.SetActive(false);
		template.AddComponent<Image>();
		UIMenuGenericMessagePopUp popup = template.AddComponent<UIMenuGenericMessagePopUp>();
		Transform rect = Child("MessageRect", template.transform).transform;
		Set(popup, "m_MessageRect", rect);
		Set(popup, "m_BlockingImage", template.GetComponent<Image>());
		Set(popup, "m_headingText", Make<Text>("Heading", rect));
		Text body = Make<Text>("Body", rect);
		// The body starts as the template's name, so Queued and Front's callers can tell popups
		// apart by name.
		body.text = name;
		Set(popup, "m_bodyText", body);
		Button3D button = Button("Button", Child("Buttons", rect).transform);
		Set(popup, "m_button", button);
		// Passing true also finds the text when its button sits under an inactive parent, as
		// Button2 does under Buttons2.
		Set(popup, "m_buttonText", button.GetComponentInChildren<Text>(true));
		GameObject second = Child("Buttons2", rect);
		second.SetActive(false);
		Button3D button2 = Button("Button2", second.transform);
		Set(popup, "m_button2", button2);
		Set(popup, "m_buttonText2", button2.GetComponentInChildren<Text>(true));
		Set(popup, "m_image", Make<Image>("Image", rect));
		Set(popup, "m_backButton", Child("Back", rect));
		Set(popup, "m_backButtonAccent", Child("BackAccent", rect));
		Set(popup, "m_blockingMessageManager", messages);
		Set(popup, "m_PopInTime", 0.2f);
		Set(popup, "m_PopOutTime", 0.2f);
		Set(popup, "m_backingAlpha", 0.5f);
		foreach (string curve in new[] { "m_popInAnimation", "m_popOutAnimation", "m_backingFadeInAnimation", "m_backingFadeOutAnimation" })
		{
			Set(popup, curve, Linear());
		}
		popup.Style = style;
		return popup;
	}

	// A 3D button: its visual, an image with a text.
	protected static Button3D Button(string name, Transform parent)
	{
		GameObject g = Child(name, parent);
		bool active = g.activeSelf;
		// The button is switched off while Button3D is added so that its Awake runs only after
		// m_buttonVisual is set. It is then put back as it was, so under an inactive parent, as
		// for Button2, Awake still waits.
		g.SetActive(false);
		Button3D button = g.AddComponent<Button3D>();
		Image visual = Make<Image>("Visual", g.transform);
		Make<Text>("Text", visual.transform);
		Set(button, "m_buttonVisual", visual.gameObject);
		g.SetActive(active);
		return button;
	}

	protected static GameObject Child(string name, Transform parent)
	{
		// A RectTransform is added so that UI components such as Image and Text can sit on the
		// object.
		GameObject g = new GameObject(name, typeof(RectTransform));
		// Passing false keeps the child's local position, rotation and scale rather than its world
		// ones.
		g.transform.SetParent(parent, false);
		return g;
	}

	protected static AnimationCurve Linear()
	{
		// With both tangents at 1 the curve is a straight line, so the value equals time over 0 to
		// 1: 0.25 gives 0.25.
		return new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
	}

	// The popups queued, front first: each one's body text.
	protected static List<string> Queued(UIBlockingMessageManager messages)
	{
		// m_messages is a non-generic Queue. The cast throws if anything other than a popup is
		// queued.
		return Get<Queue>(messages, "m_messages").Cast<UIMenuGenericMessagePopUp>().Select(Body).ToList();
	}

	// The popup on screen (the front of the queue), or null.
	protected static UIMenuGenericMessagePopUp Front(UIBlockingMessageManager messages)
	{
		Queue queue = Get<Queue>(messages, "m_messages");
		// Peek throws on an empty queue, so the count is checked first.
		return queue.Count == 0 ? null : (UIMenuGenericMessagePopUp)queue.Peek();
	}

	protected static string Body(UIMenuGenericMessagePopUp popup)
	{
		return Get<Text>(popup, "m_bodyText").text;
	}
}
