/*
 * Tests for sharing, Facebook linking and online play, driven through the scene, the PlayFab
 * account and Photon events. Each test boots the game, builds what the scene lacks, and then runs
 * frames. Joining a room takes about eight frames: connecting, joining and the spawn that loads
 * the game scene. Events from the server are raised with PhotonNetwork.StandInServerEvent or
 * Server and reach handlers added through PhotonManager. The helpers PlayButton, ClubChoice and
 * StoredCar build the play button or the club popup, or read the car back from the PlayFab
 * inventory.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// J16-J19: sharing and the Facebook link; joining a match; the Photon session and its disconnects; the club choice.
public class OnlineTests : MenuScene
{
	// J16
	[Fact]
	public void SharingACarSharesAScreenshotAndEarnsCoinsOnceADay()
	{
		// ShareCoins sets the coins a share earns; the account starts at 10.
		PlayFabClientAPI.StandInTitleData["ShareCoins"] = "50";
		Bootstrap bootstrap = Boot(coins: 10);
		MainMenu scene = Menu();
		UIShareCar share = Make<UIShareCar>("ShareCar", scene.Root.transform);
		GameObject buttons = Child("Buttons", share.transform);
		Set(share, "m_removeUI", new[] { buttons });
		scene.Open();

		share.Share();
		// The buttons listed in m_removeUI are hidden while the screenshot is taken and shown
		// again after.
		Assert.False(buttons.activeSelf);
		Engine.Frames(2);
		share.Share();
		Engine.Frames(2);

		Assert.True(buttons.activeSelf);
		// Both shares are sent, each with a screenshot 1080 wide.
		Assert.Equal(2, EasyMobile.MobileNativeShare.Shared.Count);
		Assert.Equal("Car Share Message", EasyMobile.MobileNativeShare.Shared[0].message);
		Assert.Equal(1080, EasyMobile.MobileNativeShare.Shared[0].width);
		// Only the first share of the day pays: 10 + 50 = 60, not 110.
		Assert.Equal(60, bootstrap.PlayfabManager.GetCurrency("CN"));
	}

	[Fact]
	public void SharingTheGarageSharesItWithTheLogoOn()
	{
		Boot();
		MainMenu scene = Menu();
		UIShareGarage share = Make<UIShareGarage>("ShareGarage", scene.Root.transform);
		Text title = Make<Text>("Title", share.transform);
		GameObject logo = Child("Logo", share.transform);
		Set(share, "m_garageText", title);
		Set(share, "m_logo", logo);
		scene.Open();

		share.Share();
		// The logo is shown for the screenshot and hidden again a frame later, once the share is
		// sent.
		Assert.True(logo.activeSelf);
		Engine.Frame();

		Assert.Equal("Garage Title", title.text);
		Assert.Equal("Garage Share Message", EasyMobile.MobileNativeShare.Shared[0].message);
		Assert.False(logo.activeSelf);
	}

	[Fact]
	public void AFacebookUserIsLinkedToTheAccount()
	{
		Bootstrap bootstrap = Boot();
		MainMenu scene = Menu().Open();
		scene.Messages.DismissMessage(true);
		// The Facebook login must be in place before ConnectToFacebook, which links its token to
		// the current account.
		FB.StandInLogIn("fb-user", "fb-token");

		scene.Controller.ConnectToFacebook();
		Engine.RunFor(1f);

		Assert.True(bootstrap.PlayfabManager.IsFacebookLinked);
		Assert.Equal(new[] { "Your account has been successfully linked!" }, Queued(scene.Messages));
	}

	[Fact]
	public void ACancelledFacebookLogInShowsAnErrorAndAUserOfAnotherAccountMustBeTakenOver()
	{
		// Another account already holds this Facebook token, so linking it to this player is
		// refused until it is taken over.
		PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = "fb-token", CreateAccount = true }, null, null);
		Engine.Frames(2);
		Bootstrap bootstrap = Boot();
		MainMenu scene = Menu().Open();
		scene.Messages.DismissMessage(true);
		Engine.RunFor(0.5f);

		// Without a Facebook login the connect attempt fails and queues the Facebook error.
		scene.Controller.ConnectToFacebook();
		Engine.RunFor(1f);
		Assert.Equal(new[] { "Facebook Error" }, Queued(scene.Messages));
		scene.Messages.DismissMessage();
		Engine.RunFor(0.5f);

		FB.StandInLogIn("fb-user", "fb-token");
		scene.Controller.ConnectToFacebook();
		Engine.RunFor(1f);
		// The token belongs to another account, so the player is asked to link accounts, and
		// nothing is linked yet.
		Assert.Equal(new[] { "Link Accounts" }, Queued(scene.Messages));
		Assert.False(bootstrap.PlayfabManager.IsFacebookLinked);
		// the player takes the Facebook user over from the other account
		scene.Messages.DismissMessage();
		Engine.RunFor(0.5f);
		// ForceLinkCurrentProfile moves the Facebook user to this account, and the same success
		// popup follows.
		scene.Controller.ForceLinkCurrentProfile();
		Engine.RunFor(1f);
		Assert.True(bootstrap.PlayfabManager.IsFacebookLinked);
		Assert.Equal(new[] { "Your account has been successfully linked!" }, Queued(scene.Messages));
	}

	// J17
	[Fact]
	public void PlayJoinsARoomAndTheGameSceneLoadsWhenTheServerSpawnsThePlayer()
	{
		Boot();
		MainMenu scene = Menu();
		UIGemTutorial play = PlayButton(scene);
		scene.Open();
		scene.Messages.DismissMessage(true);

		// Check queues the loading popup at once; eight frames let Photon connect, join a room and
		// spawn the player.
		play.Check();
		Assert.Equal(new[] { "Finding a game" }, Queued(scene.Messages));
		Engine.Frames(8);

		// the server spawns the player in the room joined
		Assert.True(PhotonNetwork.player.ID > 0);
		Assert.Equal("game", SceneManager.GetActiveScene().name);
	}

	// A handler of the joined lobby hides a panel whose own handler of it then unsubscribes: the room is joined all the same.
	[Fact]
	public void AJoinedLobbyHandlerThatHidesAnotherStillLetsTheRoomBeJoined()
	{
		Bootstrap bootstrap = Boot();
		GameObject root = new GameObject("Menu");
		// The root stays inactive until both handlers have their event type, so each subscribes on
		// enable for the joined lobby.
		root.SetActive(false);
		GlobalEventHandler hide = Make<GlobalEventHandler>("HideOnLobby", root.transform);
		GlobalEventHandler panel = Make<GlobalEventHandler>("Panel", root.transform);
		hide.m_eventType = panel.m_eventType = GlobalEvents.Events.PHOTON_JOINED_LOBBY;
		// Hiding the panel makes its handler unsubscribe while the joined lobby event is still
		// being sent to the handlers.
		hide.m_event.AddListener(() => panel.gameObject.SetActive(false));
		root.SetActive(true);

		bootstrap.PhotonManager.JoinRandomRoom();
		Engine.Frames(8);

		Assert.False(panel.gameObject.activeSelf);
		Assert.True(PhotonNetwork.player.ID > 0);
	}

	[Fact]
	public void APlayerWithGemsIsFirstToldAboutThemAndAFailedConnectionIsReported()
	{
		// With gems in hand the play button first shows the gem tutorial instead of starting a
		// game.
		Bootstrap bootstrap = Boot(gems: 3);
		MainMenu scene = Menu();
		UIGemTutorial play = PlayButton(scene);
		GlobalEventHandler failed = Make<GlobalEventHandler>("OnPhotonFailed", scene.Root.transform);
		failed.m_eventType = GlobalEvents.Events.PHOTON_FAILED;
		failed.m_event.AddListener(scene.Controller.ShowConnectError);
		scene.Open();
		scene.Messages.DismissMessage(true);
		Engine.RunFor(0.5f);

		play.Check();
		Engine.Frames(6);
		Assert.Equal(new[] { "Gem Tutorial" }, Queued(scene.Messages));
		// An ID of -1 shows no room was joined while the tutorial was up.
		Assert.Equal(-1, PhotonNetwork.player.ID);
		scene.Messages.DismissMessage();
		Engine.RunFor(0.5f);

		// After the tutorial is dismissed, Check starts the game and queues the loading popup; the
		// failure then adds the connect error behind it.
		play.Check();
		// PUN's answer when the server cannot be reached
		bootstrap.PhotonManager.OnFailedToConnectToPhoton(default(DisconnectCause));
		Assert.Equal(new[] { "Finding a game", "Could not connect to Photon" }, Queued(scene.Messages));
	}

	// The menu's play button, which tells of gems first, and the start of a game with its loading popup.
	static UIGemTutorial PlayButton(MainMenu scene)
	{
		// UIStartGame shows its loading popup through the menu's message manager; UIGemTutorial
		// holds it to call once the gems are explained.
		UIStartGame start = Make<UIStartGame>("StartGame", scene.Root.transform);
		start.m_messageManager = scene.Messages;
		Set(start, "m_loadingScreen", Popup(scene.Messages, "Finding a game"));
		UIGemTutorial play = Make<UIGemTutorial>("Play", scene.Root.transform);
		Set(play, "m_messages", scene.Messages);
		Set(play, "m_startGame", start);
		return play;
	}

	// J18
	[Fact]
	public void InARoomTheServersEventsReachTheirHandlersAndAFailingOneIsLogged()
	{
		Bootstrap bootstrap = Boot();
		PhotonManager photon = bootstrap.PhotonManager;
		photon.JoinRandomRoom();
		Engine.Frames(6);
		List<object> received = new List<object>();
		// The leaderboard handler throws so the test can check that an exception in one handler is
		// logged and does not stop other events.
		photon.AddEventHandler((byte)PhotonManager.EvtCode.Server.LEADERBOARD, (sender, data) => { throw new InvalidOperationException("bad leaderboard"); });
		photon.AddEventHandler((byte)PhotonManager.EvtCode.Server.TOKEN_AMOUNT, (sender, data) => received.Add(data));

		// the server's version comes at once; the game's events wait while the game scene loads
		PhotonNetwork.StandInServerEvent((byte)PhotonManager.EvtCode.Debug.VERSION, new object[] { 3, 14, "ABCDEF" });
		PhotonNetwork.StandInServerEvent((byte)PhotonManager.EvtCode.Server.LEADERBOARD, 1);
		PhotonNetwork.StandInServerEvent((byte)PhotonManager.EvtCode.Server.TOKEN_AMOUNT, 5);
		Engine.Frames(2);
		Assert.Equal("3:14", photon.ServerVersion);
		Assert.Equal("", photon.ServerLoadError);
		// The game's events are held while PhotonManager is paused for the game scene's load.
		// SetPaused(false) delivers them in order.
		Assert.Empty(received);
		photon.SetPaused(false);

		// The token amount still arrives after the leaderboard handler throws, and its error is
		// logged.
		Assert.Equal(new object[] { 5 }, received);
		Assert.True(Logged(LogType.Error, "bad leaderboard"));
	}

	[Fact]
	public void DroppedOutOfAGameThePlayerIsBackInTheMenuWithAnError()
	{
		Bootstrap bootstrap = Boot();
		bootstrap.PhotonManager.JoinRandomRoom();
		Engine.Frames(8);
		Assert.Equal("game", SceneManager.GetActiveScene().name);

		PhotonNetwork.Disconnect();
		Engine.Frames(3);

		Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
		// The flag set on disconnect is the one the main menu reads to show its disconnect error.
		Assert.True(bootstrap.m_showDisconnectError);
	}

	[Fact]
	public void ASlowLineShowsThePoorConnectionWarning()
	{
		Bootstrap bootstrap = Boot();
		// 150 is the round trip time above which the warning shows; 400 is well over it.
		Set(bootstrap.PhotonManager, "m_maxPing", 150f);
		UIPoorConnection warning = Make<UIPoorConnection>("PoorConnection");
		CanvasGroup group = Make<CanvasGroup>("Warning", warning.transform);
		Set(warning, "m_canvasGroup", group);
		Set(warning, "m_animateAlpha", Linear());

		Engine.Frame();
		Assert.False(group.gameObject.activeSelf);
		PhotonNetwork.networkingPeer.RoundTripTime = 400;
		Engine.RunFor(0.5f);

		Assert.True(group.gameObject.activeSelf);
		// The warning fades in along a linear curve, so half a second in its alpha is about half.
		Assert.InRange(group.alpha, 0.4f, 0.6f);
	}

	[Fact]
	public void MigratingLeavesTheRoomAndJoinsANewOneWithTheMenuPictureShown()
	{
		Bootstrap bootstrap = Boot();
		bootstrap.PhotonManager.JoinRandomRoom();
		Engine.Frames(8);
		// the last picture of the game, which the menu slides away
		Texture2D lastFrame = new Texture2D(4, 4);
		// The menu's picture of the game is kept in m_switchRTT, and MigrateScene shows it while
		// it moves to a new room.
		bootstrap.m_switchRTT.m_texture = lastFrame;
		GameObject migrate = new GameObject("Migrate");
		migrate.SetActive(false);
		MigrateScene migration = migrate.AddComponent<MigrateScene>();
		RawImage picture = Make<RawImage>("Picture", migrate.transform);
		Set(migration, "m_rawImage", picture);
		// Game scene loads are counted before, so the new room shows up as exactly one more load.
		int gameLoads = SceneManager.Loaded.FindAll(loaded => loaded == "game").Count;

		migrate.SetActive(true);
		Engine.Frames(30);

		Assert.True(bootstrap.m_migrating);
		Assert.Same(lastFrame, picture.texture);
		Assert.True(PhotonNetwork.player.ID > 0);
		Assert.Equal(gameLoads + 1, SceneManager.Loaded.FindAll(loaded => loaded == "game").Count);
		UnityEngine.Object.Destroy(migrate);
		Engine.Frame();
		// Destroying the migration leaves the menu picture in place.
		Assert.Same(lastFrame, bootstrap.m_switchRTT.m_texture);
	}

	[Fact]
	public void AMigrationWithoutAPictureLeavesTheMenuPictureAsItWas()
	{
		Bootstrap bootstrap = Boot();
		Texture2D lastFrame = new Texture2D(4, 4);
		bootstrap.m_switchRTT.m_texture = lastFrame;
		GameObject migrate = new GameObject("Migrate");
		// No RawImage is set here, so the migration has no picture to show and must leave the menu
		// picture alone.
		migrate.AddComponent<MigrateScene>();
		Engine.Frame();

		UnityEngine.Object.Destroy(migrate);
		Engine.Frame();

		Assert.Same(lastFrame, bootstrap.m_switchRTT.m_texture);
	}

	// J19
	[Fact]
	public void TheClubChosenIsSentToTheServerAndStoredOnTheCar()
	{
		Bootstrap bootstrap = Boot();
		UISelectClubBonus clubs = ClubChoice(bootstrap);
		List<object> sent = new List<object>();
		// Listens for the player's events so the club choice sent to the server can be read back.
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			if (code == PhotonManager.EvtCode.Player.CHOOSE_TEAM)
			{
				sent.Add(content);
			}
		};

		// the server tells of the full club and the club with the bonus
		Server(PhotonManager.EvtCode.Server.SEND_TEAM_INFO, new object[] { 2, 1, 0, 0, 0 });
		clubs.SelectClub(1);
		// Choosing the bonus club shows the bonus panel.
		Assert.True(Get<GameObject>(clubs, "m_bonus").activeSelf);
		clubs.JoinClub();
		Engine.RunFor(0.5f);

		Assert.Equal(new object[] { 1 }, sent);
		// The chosen club is stored on the local car and saved with it; it is the eighth
		// comma-separated value of the car's custom data.
		Assert.Equal(1, Car.LocalPlayerCar.m_carDefinition.m_team);
		Assert.Equal("1", StoredCar("Custom").Split(',')[7]);
		// Joining a club starts the in-game music.
		Assert.Equal("InGame", bootstrap.MasterPlaylist.GetComponentInChildren<DarkTonic.MasterAudio.PlaylistController>().PlaylistName);
	}

	[Fact]
	public void AFullClubCannotBeChosenAndWithNoneChosenTheFirstIsJoined()
	{
		Bootstrap bootstrap = Boot();
		UISelectClubBonus clubs = ClubChoice(bootstrap);

		// the server tells of the full club and the club with the bonus
		Server(PhotonManager.EvtCode.Server.SEND_TEAM_INFO, new object[] { 2, 1, 0, 0, 0 });
		UIClubSelectButton full = clubs.transform.Find("Club2").GetComponent<UIClubSelectButton>();
		// The full club's button is disabled and shows its full tag; Club2 stays third while
		// Club1, the bonus club, is moved to the front.
		Assert.True(full.m_button.isDisabled);
		Assert.True(full.m_fullTag.activeSelf);
		Assert.Equal(2, full.transform.GetSiblingIndex());
		Assert.Equal("Club1", clubs.transform.GetChild(0).name);
		// With no club chosen, JoinClub stores team 0 on the car and in its saved data.
		clubs.JoinClub();
		Engine.RunFor(0.5f);

		Assert.Equal(0, Car.LocalPlayerCar.m_carDefinition.m_team);
		Assert.Equal("0", StoredCar("Custom").Split(',')[7]);
	}

	// In the game scene, in the server's room, with the player's car: the club choice popup, its three clubs and the join button.
	UISelectClubBonus ClubChoice(Bootstrap bootstrap)
	{
		// The club choice needs a room and the game scene, so the player joins first and eight
		// frames let the scene load.
		bootstrap.PhotonManager.JoinRandomRoom();
		Engine.Frames(8);
		Game game = GameScene.Build(bootstrap);
		UIBlockingMessageManager messages = Messages(game.transform);
		UIMenuGenericMessagePopUp popup = Popup(messages, "Choose a Club");
		popup.gameObject.SetActive(true);
		UISelectClubBonus clubs = Get<UISelectClubBonus>(game, "m_clubSelect");
		// The club selector is moved under the popup so the popup's parts and the three buttons
		// share one parent.
		clubs.transform.SetParent(popup.transform, false);
		UIClubSelectButton[] buttons = new UIClubSelectButton[3];
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i] = Make<UIClubSelectButton>("Club" + i, clubs.transform);
			buttons[i].m_teamProps = ScriptableObject.CreateInstance<TeamProperties>();
			buttons[i].m_teamProps.m_teamName = "Club " + i;
			buttons[i].m_button = Button("Button", buttons[i].transform);
			buttons[i].m_bonusTag = Child("BonusTag", buttons[i].transform);
			buttons[i].m_fullTag = Child("FullTag", buttons[i].transform);
		}
		Set(clubs, "m_clubs", buttons);
		Set(clubs, "m_menuPopUp", popup);
		Set(clubs, "m_bonusTab", Make<UIBonusTab>("BonusTab", popup.transform));
		Set(clubs, "m_heading", Make<Text>("Heading", popup.transform));
		Set(clubs, "m_bannerBacking", Make<Image>("Banner", popup.transform));
		Set(clubs, "m_startWithBacking", Make<Image>("StartWith", popup.transform));
		Set(clubs, "m_buttonFront", Make<Image>("JoinFront", popup.transform));
		Set(clubs, "m_buttonText", Make<Text>("JoinText", popup.transform));
		Set(clubs, "m_button", Child("Join", popup.transform));
		Set(clubs, "m_button3D", Button("JoinButton", popup.transform));
		Set(clubs, "m_bonus", Child("Bonus", popup.transform));
		// The selector is activated only once all its fields are set, and two frames let it set up
		// its buttons.
		clubs.gameObject.SetActive(true);
		Engine.Frames(2);
		return clubs;
	}

	// A part of the player's car as PlayFab keeps it.
	static string StoredCar(string part)
	{
		string stored = null;
		// The callback fills the car's stored part after a frame, so null comes back if the
		// inventory has not answered by then.
		PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), inventory => stored = inventory.Inventory[0].CustomData[part], null);
		Engine.Frame();
		return stored;
	}
}
