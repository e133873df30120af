/*
 * Tests for the main menu, checked through the scene and the account rather than through the
 * classes' own state. Each test first sets title data and the server account, then calls Boot and
 * Menu. It opens the scene and drives it with Engine frames or RunFor. It then reads the popup
 * queue with Queued and Front, or reads texts, currencies and statistics. Popups queued on
 * opening, such as New Content, are cleared with DismissMessage(true) where a test needs an empty
 * queue. Components the scene lacks are built here with Make, Child and Set, which sets private
 * fields by name.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J2-J5, J14, J15: the main menu's popups, news and ticker; navigation, back, quit, rate-me and links; the nickname; popups and
// toasts; the results of a game and the account rules they rest on; achievements and statistics.
public class MenuTests : MenuScene
{
	// J2
	[Fact]
	public void TheMainMenuPlaysItsMusicShowsTheNewsAndScrollsTheTicker()
	{
		// The ticker text comes from title data, and the news item becomes the body of the news
		// popup, so both must be in place before Boot reads them.
		PlayFabClientAPI.StandInTitleData["Ticker"] = "Double coins this weekend!";
		PlayFabClientAPI.StandInTitleNews.Add(new TitleNewsItem { Title = "Season 2", Body = "New cars are in the shop", Timestamp = DateTime.UtcNow });
		Bootstrap bootstrap = Boot();
		MainMenu scene = Menu();
		UIMarqueeText ticker = Make<UIMarqueeText>("Ticker", scene.Root.transform);
		ticker.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 40);
		Text text = Make<Text>("TickerText", ticker.transform);
		text.gameObject.AddComponent<RectTransform>();
		// The ticker moves the text given in m_text and makes a copy of it as the transform's
		// second child; the scroll speed and the gap between the copies set the positions checked
		// below.
		Set(ticker, "m_text", text.gameObject);
		Set(ticker, "m_scrollSpeed", 100f);
		Set(ticker, "m_messageGap", 20f);

		scene.Open();
		Engine.RunFor(1f);

		// The playlist is reached through the bootstrap's master playlist, so the menu's music is
		// checked on the object that outlives the scene.
		Assert.Equal("MainMenu", bootstrap.MasterPlaylist.GetComponentInChildren<DarkTonic.MasterAudio.PlaylistController>().PlaylistName);
		Assert.Equal(new[] { "New Content", "New cars are in the shop" }, Queued(scene.Messages));
		Transform copy = ticker.transform.GetChild(1);
		Assert.Equal("Double coins this weekend!", copy.GetComponent<Text>().text);
		// At 100 units a second for the one second run, the text lies near -100; the range leaves
		// room for the frame timing of RunFor.
		Assert.InRange(text.transform.localPosition.x, -110f, -90f);
		// The copy follows the original by the text's preferred width plus the 20 unit gap, so the
		// ticker reads as one loop with no hole.
		Assert.Equal(text.transform.localPosition.x + text.preferredWidth + 20f, copy.localPosition.x, 3);
	}

	[Fact]
	public void TheRewardsOfADroppedGameAreShownOnce()
	{
		// The server data holds the rewards of a game the player dropped: 20 XP and 50 coins,
		// under the keys XP and CN.
		Bootstrap bootstrap = Boot(server: new Dictionary<string, string> { { "Disconnect", "{\"XP\":20,\"CN\":50}" } });
		MainMenu scene = Menu().Open();
		// Rewards are found only when the user data is requested, so the request is made after the
		// menu is open and four frames let it answer.
		bootstrap.PlayfabManager.RequestUserData();
		Engine.Frames(4);

		// The reward popup is queued ahead of New Content even though it came later.
		Assert.Equal(new[] { "Found Reward", "New Content" }, Queued(scene.Messages));
		UIMenuGenericMessagePopUp reward = Front(scene.Messages);
		// The coins go on the first button text and the XP on the second, each with a plus sign:
		// 50 shows as "+50" and 20 as "+20".
		Assert.Equal("+50", Get<Text>(reward, "m_buttonText").text);
		Assert.Equal("+20", Get<Text>(reward, "m_buttonText2").text);
	}

	[Fact]
	public void APlayerWithoutANicknameIsSentToTheUsernameScreenWithNoWayBack()
	{
		// With no nickname the menu opens the username screen. It hides its back button so the
		// player cannot skip choosing a name.
		Boot(nickname: null);
		MainMenu scene = Menu().Open();

		Assert.True(scene.UsernameMenu.activeInHierarchy);
		Assert.False(scene.UsernameBack.activeSelf);
	}

	[Fact]
	public void AnOutdatedGameUnderMaintenanceAfterADroppedGameShowsEachStatusInTurn()
	{
		// A minimum version of 2 is above the game's version, so the update popup is queued;
		// maintenance being true adds its popup as well.
		PlayFabClientAPI.StandInTitleData["MinGameVersion"] = "2";
		PlayFabClientAPI.StandInTitleData["Maintenance"] = "true";
		Bootstrap bootstrap = Boot();
		// The flag marks a game that ended in a disconnect, and the menu shows its error on
		// opening.
		bootstrap.m_showDisconnectError = true;
		MainMenu scene = Menu().Open();

		// The statuses queue in a fixed order: update, maintenance, disconnect, then new content.
		// Only the front one is shown.
		Assert.Equal(new[] { "Update Required", "Maintenance", "Player Disconnected", "New Content" }, Queued(scene.Messages));
		Assert.True(scene.Messages.transform.Find("Update Required(Clone)").gameObject.activeSelf);
		// Dismissing the update popup and waiting half a second lets its close run, so the
		// maintenance popup comes to the front.
		scene.Messages.DismissMessage();
		Engine.RunFor(0.5f);
		// only an admin may close the maintenance popup
		Transform maintenance = Front(scene.Messages).transform;
		Assert.Equal("Maintenance", Front(scene.Messages).Style);
		Assert.False(maintenance.Find("MessageRect/Buttons").gameObject.activeSelf);
		// The menu clears the disconnect flag once its popup is queued, so the error is not shown
		// again on the next opening.
		Assert.False(bootstrap.m_showDisconnectError);
	}

	// J3
	[Fact]
	public void TheShowroomSlidesInAndOutButNotWhileTheWallTurns()
	{
		Boot();
		MainMenu scene = Menu().Open();
		GameObject garage = Child("Garage", scene.Showroom.transform);
		garage.SetActive(false);
		UIGoToShowroomCheck goToGarage = Make<UIGoToShowroomCheck>("GarageButton", scene.Root.transform);
		Set(goToGarage, "m_showroomController", scene.Showroom);
		Set(goToGarage, "m_showRoom", garage);
		Set(goToGarage, "m_menuController", scene.Controller);
		Set(goToGarage, "m_wallController", scene.Wall);

		// Turning the wall to the settings canvas starts a turn, and TryGoToShowroom is ignored
		// while it runs.
		scene.Wall.GoToWallByMenu(Canvas("Settings", scene.Wall, 1));
		goToGarage.TryGoToShowroom();
		Assert.False(garage.activeSelf);
		// After 0.6 seconds the turn is over, so the second try opens the showroom.
		Engine.RunFor(0.6f);
		goToGarage.TryGoToShowroom();
		Engine.RunFor(0.25f);
		Assert.True(garage.activeSelf);
		// A quarter of a second into the slide the portrait is about halfway from 0 to 10; by 0.55
		// seconds it has reached 10.
		Assert.InRange(scene.Portrait.transform.position.y, 4f, 6f);
		Engine.RunFor(0.3f);
		Assert.Equal(10f, scene.Portrait.transform.position.y, 3);

		// Exiting slides the portrait back to 0 and deactivates the garage again.
		scene.Showroom.ExitShowroom();
		Engine.RunFor(0.6f);
		Assert.Equal(0f, scene.Portrait.transform.position.y, 3);
		Assert.False(garage.activeSelf);
	}

	[Fact]
	public void LeavingTheShowroomShowsALevelUpThenAsksForARatingOnce()
	{
		// With levels at 100 and 250, the 150 XP given to Boot passes the first level, so a level
		// up waits for the next time the showroom is left.
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		// RateMeGames sets how many games must be played before the rating popup is offered.
		PlayFabClientAPI.StandInTitleData["RateMeGames"] = "1";
		Boot(xp: 150);
		MainMenu scene = Menu().Open();
		scene.Messages.DismissMessage(true);

		scene.Controller.ExitShowroom();
		// The level up goes first and the blank showroom stays up behind it.
		Assert.Equal(new[] { "Level Up" }, Queued(scene.Messages));
		Assert.True(scene.BlankShowroom.activeSelf);

		scene.Messages.DismissMessage(true);
		scene.Controller.ExitShowroom();
		// Leaving twice more queues the rating check only once, so an offered rating is not asked
		// for again.
		scene.Controller.ExitShowroom();
		Assert.Equal(new[] { "Rate Us Check" }, Queued(scene.Messages));
	}

	[Fact]
	public void APlayerWhoRatedThisVersionIsNotAskedAgain()
	{
		// this version was started before: its new content seen, and rated
		PlayerPrefs.SetFloat("LastVersion", 1f);
		// ShowUpdateContent at 1 stops the New Content popup, and Rated at 1 stops the rating
		// popup, so leaving the showroom queues nothing.
		PlayerPrefs.SetInt("ShowUpdateContent", 1);
		PlayerPrefs.SetInt("Rated", 1);
		PlayFabClientAPI.StandInTitleData["RateMeGames"] = "1";
		Boot();
		MainMenu scene = Menu().Open();

		scene.Controller.ExitShowroom();

		Assert.Empty(Queued(scene.Messages));
	}

	[Fact]
	public void AHappyPlayerIsSentToTheStoreAndAnUnhappyOneToSupport()
	{
		Boot();
		MainMenu scene = Menu().Open();
		scene.Messages.DismissMessage(true);

		// The second happy answer opens nothing more, so the store is opened once per rating
		// request.
		scene.Controller.KickOffRateMe();
		scene.Controller.RateMeHappy();
		scene.Controller.RateMeHappy();
		Assert.Equal("market://details?id=com.drasatec.crashclub", Application.OpenedURLs[0]);

		// Setting Rated back to 0 lets the rating be asked for again in the same run.
		PlayerPrefs.SetInt("Rated", 0);
		scene.Controller.KickOffRateMe();
		scene.Controller.RateMeUnhappy();
		scene.Controller.RateMeHappy();
		// The unhappy round adds only one URL, the mail to support, for two URLs in all.
		Assert.Equal(2, Application.OpenedURLs.Count);
		Assert.StartsWith("mailto:support@helpdesk.example?subject=Driver:%20Feedback", Application.OpenedURLs[1]);
		// Each rating request queues a check popup, then a success or fail popup for the answer
		// given.
		Assert.Equal(new[] { "Rate Us Check", "Rate Us Success", "Rate Us Check", "Rate Us Fail" }, Queued(scene.Messages));
	}

	[Fact]
	public void EscapeAsksToQuitAndTheHelpLinkOpensAMailToSupport()
	{
		Bootstrap bootstrap = Boot();
		MainMenu scene = Menu();
		UIAndroidQuitCaller quit = Make<UIAndroidQuitCaller>("Quit", scene.Root.transform);
		Set(quit, "m_manager", scene.Messages);
		// The quit popup is queued with the title "Quit?", which is what Queued reports after
		// Escape is pressed.
		Set(quit, "m_message", Popup(scene.Messages, "Quit?"));
		UIGoToURL help = Make<UIGoToURL>("Help", scene.Root.transform);
		Set(help, "m_email", "help@crashclub.example");
		Set(help, "m_subject", "Help me");
		scene.Open();
		scene.Messages.DismissMessage(true);

		// The key is up for one frame only. Clearing it stops a second quit popup on later frames.
		Input.KeysUp.Add(KeyCode.Escape);
		Engine.Frame();
		Input.KeysUp.Clear();
		help.GoToURL();

		Assert.Equal(new[] { "Quit?" }, Queued(scene.Messages));
		// The quit caller deactivates itself once its popup is queued.
		Assert.False(quit.gameObject.activeSelf);
		Assert.Equal("mailto:help@crashclub.example?subject=Driver:%20Help%20me&body=%0A%0A---PlayerInfo---%0APlayer%20ID:%20" + bootstrap.PlayfabManager.PlayFabID
			+ "%0APlatform:%20Stand-in%0AOS:%20" + WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20"), Application.OpenedURLs[0]);
	}

	// J4
	[Fact]
	public void ANewNicknameIsStoredAndTheNameScreenCloses()
	{
		Bootstrap bootstrap = Boot(nickname: null);
		MainMenu scene = Menu().Open();

		// SetName reads the name from the entry field and queues a loading popup while the request
		// is pending.
		scene.NameEntry.text = "Crusher";
		scene.Controller.SetName();
		Assert.Equal(new[] { "Loading" }, Queued(scene.Messages));
		Engine.RunFor(1f);

		// the loading popup is gone; back in the menu, this version's new content shows
		Assert.Equal("Crusher", bootstrap.PlayfabManager.Nickname);
		// Once the name is stored the loading popup is closed and the username screen is gone. New
		// Content is the only popup left.
		Assert.Equal(new[] { "New Content" }, Queued(scene.Messages));
		Assert.False(scene.UsernameMenu.activeSelf);
	}

	[Fact]
	public void ANameTooShortTooLongOrTakenIsRefused()
	{
		// Another account takes the name "Taken" first, and three frames let its login and rename
		// finish before this player boots.
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "other-player", CreateAccount = true },
			login => PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = "Taken" }, null, null), null);
		Engine.Frames(3);
		Bootstrap bootstrap = Boot(nickname: null);
		MainMenu scene = Menu().Open();

		List<string> refusals = new List<string>();
		// Each name is refused with one popup. It is read from the queue, dismissed, then half a
		// second lets it close before the next name.
		foreach (string name in new[] { "Al", "FourteenLetter", "Taken" })
		{
			scene.NameEntry.text = name;
			scene.Controller.SetName();
			Engine.RunFor(1f);
			refusals.AddRange(Queued(scene.Messages));
			scene.Messages.DismissMessage();
			Engine.RunFor(0.5f);
		}

		Assert.Null(bootstrap.PlayfabManager.Nickname);
		// The two-letter and fourteen-letter names both get the "Too Short" popup; the name
		// already in use gets "Profanity".
		Assert.Equal(new[] { "Too Short", "Too Short", "Profanity" }, refusals);
		Assert.True(scene.UsernameMenu.activeSelf);
	}

	// J5
	[Fact]
	public void PopupsQueueAndShowOneAtATime()
	{
		Boot();
		MainMenu scene = Menu().Open();
		UIBlockingMessageManager messages = scene.Messages;
		messages.DismissMessage(true);
		Engine.RunFor(0.5f);

		messages.CreateGenericMessage("Shop", "Oops", "Not now", "OK");
		// A prefilled message of null queues nothing, so only the generic message and the news
		// message are in the queue.
		messages.CreatePrefilledMessage(null);
		messages.CreateMessage(messages.m_news, "Hello", "Welcome back", "OK", "Later");
		Engine.RunFor(0.5f);
		UIMenuGenericMessagePopUp first = Front(messages);
		Assert.Equal(new[] { "Not now", "Welcome back" }, Queued(messages));
		Assert.True(first.gameObject.activeSelf);
		// The front popup is centred at the origin while the news popup waits inactive behind it.
		Assert.Equal(Vector3.zero, first.transform.Find("MessageRect").localPosition);
		Assert.False(messages.transform.Find("News(Clone)").gameObject.activeSelf);

		messages.DismissMessage();
		Engine.RunFor(0.5f);

		// Unity's overloaded equality makes a destroyed popup compare equal to null, which shows
		// the dismissed popup was destroyed.
		Assert.True(first == null);
		UIMenuGenericMessagePopUp second = Front(messages);
		Assert.True(second.gameObject.activeSelf);
		// The news message was given two button texts, so its second button row is shown with
		// "Later".
		Assert.True(second.transform.Find("MessageRect/Buttons2").gameObject.activeSelf);
		Assert.Equal("Later", Get<Text>(second, "m_buttonText2").text);
	}

	[Fact]
	public void AToastGrowsAndGoesAndTheOldestOfTooManyIsRetiredEarly()
	{
		// The toast manager needs a camera tagged MainCamera.
		Make<Camera>("Main Camera").tag = "MainCamera";
		GameObject template = new GameObject("Toast");
		template.SetActive(false);
		UIMessageTemplate toast = template.AddComponent<UIMessageTemplate>();
		// The template's single line, multi line and shine parts are plain children; the template
		// stays inactive, so only its copies run.
		foreach (string part in new[] { "m_singleLine", "m_multiLine", "shine" })
		{
			Set(toast, part, Child(part, template.transform));
		}
		Set(toast, "m_singleLineText", Make<Text>("Text", template.transform));
		Set(toast, "m_icon", Make<Image>("Icon", template.transform));
		Set(toast, "m_backingImage", Make<Image>("Backing", template.transform));
		UIMessageManager toasts = Make<UIMessageManager>("Toasts");
		Set(toasts, "m_templateMessage", toast);
		Set(toasts, "m_messageTime", 2f);
		Set(toasts, "m_xScale", Linear());
		Set(toasts, "m_yScale", Linear());
		Set(toasts, "m_shineX", Linear());
		Set(toasts, "m_maxScale", 1f);
		// Eleven empty sprites are enough for the sprite index of each MessageSprite value used
		// here.
		Set(toasts, "m_sprites", new Sprite[11]);

		toasts.CreateMessage(UIMessageManager.MessageSprite.TOKEN, Color.yellow, "Not Enough Tokens");
		Engine.RunFor(1f);
		Transform shown = toasts.transform.GetChild(0);
		Assert.Equal("Not Enough Tokens", shown.GetComponentInChildren<Text>().text);
		// With a two second life, linear curves and a maximum scale of 1, the toast is about half
		// grown one second in.
		Assert.InRange(shown.localScale.x, 0.4f, 0.6f);
		Engine.RunFor(1.1f);
		// After 2.1 seconds the two second toast has removed itself.
		Assert.Equal(0, toasts.transform.childCount);

		for (int i = 0; i < 10; i++)
		{
			toasts.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "Toast " + i);
		}
		Engine.Frames(2);
		// Ten toasts leave nine children after two frames. "Toast 0", the oldest, was retired so
		// that "Toast 1" is first.
		Assert.Equal(9, toasts.transform.childCount);
		Assert.Equal("Toast 1", toasts.transform.GetChild(0).GetComponentInChildren<Text>().text);
	}

	// J14
	[Fact]
	public void TheResultsTickUpTheGameAndTheNextButtonBanksTheRewards()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250]";
		// The account starts with 10 coins and 40 XP, below the first level at 100.
		Bootstrap bootstrap = Boot(coins: 10, xp: 40);
		RewardManager rewards = bootstrap.RewardManager;
		rewards.AddCarKilled(new CarInstanceDefinition(bootstrap.CarMakeModelList.Find("Compact")) { m_playerName = "Rival" });
		// The points reward for 1200 points makes the score shown and the best score. The empty
		// RewardInstance after it is banked and cleared like the rest.
		rewards.m_rewardsToGive.Add(new RewardInstance { m_reward = rewards.m_pointsReward, m_whatYouDid = 1200 });
		rewards.m_rewardsToGive.Add(new RewardInstance());
		rewards.CoinReward = 120;
		rewards.XPPerKill = 10;
		rewards.XPReward = 70;
		// The flag makes the menu open on the results screen instead of the main menu.
		bootstrap.m_goToRewardsList = true;
		MainMenu scene = Menu();
		ResultsScreen(scene);

		scene.Open();
		// Five seconds let each value tick up to its end: points shown with a thousands separator,
		// coins and XP with a plus sign.
		Engine.RunFor(5f);
		Transform results = scene.Showroom.transform.Find("Results(Clone)");
		Assert.Equal("1,200", results.Find("Points").GetComponent<Text>().text);
		Assert.Equal("+120", results.Find("Coins").GetComponent<Text>().text);
		Assert.Equal("+70", results.Find("XP").GetComponent<Text>().text);
		Assert.Equal("1", results.Find("CarsWrecked").GetComponent<Text>().text);
		Assert.Equal("Rival", results.GetComponentInChildren<UICarSubMenu>().GetComponentInChildren<Text>().text);
		// 1200 beats the account's best score, so the new best badge is shown.
		Assert.True(results.Find("NewBest").gameObject.activeSelf);
		Assert.True(results.Find("Next").gameObject.activeSelf);

		Image bar = results.Find("XPBar/Bar").GetComponent<Image>();
		results.GetComponent<UIResultsScreen2>().PressNext();
		Engine.RunFor(1.5f);

		// Pressing next banks the rewards: coins 10 + 120 = 130, XP 40 + 70 = 110.
		Assert.Equal(130, bootstrap.PlayfabManager.GetCurrency("CN"));
		Assert.Equal(110, bootstrap.PlayfabManager.GetCurrency("XP"));
		// At 110 XP the player is 10 past the level at 100, out of the 150 to the level at 250, so
		// the bar fills to 10/150.
		Assert.Equal(10f / 150f, bar.fillAmount, 3);
		Assert.Equal("2", bar.transform.parent.Find("Level").GetComponent<Text>().text);
		Assert.Equal(1200, bootstrap.PlayfabManager.GetMaxStatistic(PlayfabManager.Statistics.Score));
		Assert.Empty(rewards.m_rewardsToGive);
		// Crossing 100 XP queues a level up.
		Assert.Equal(new[] { "Level Up" }, Queued(scene.Messages));
	}

	[Fact]
	public void KillsInTheTutorialEarnNoRewards()
	{
		Bootstrap bootstrap = Boot(tutorialDone: false);

		bootstrap.RewardManager.AddCarKilled(new CarInstanceDefinition(bootstrap.CarMakeModelList.Find("Compact")));

		// A player who has not done the tutorial is booted into the tutorial scene, and kills
		// there are not recorded.
		Assert.Equal("tutorial", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Empty(bootstrap.RewardManager.Killed);
	}

	// The account rules the results rest on: XP levels, and the best score.
	[Fact]
	public void XPOverTwoLevelsShowsTwoLevelUps()
	{
		// Levels are crossed at 100, 250 and 500 XP, so 90 XP is level 0 with no level up pending.
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[100,250,500]";
		Bootstrap bootstrap = Boot(xp: 90);
		PlayfabManager account = bootstrap.PlayfabManager;
		Assert.Equal(0, account.XPLevel);
		Assert.False(account.NeedLevelUp);

		account.AddXP(160);
		Engine.Frames(2);

		// 90 + 160 = 250 reaches the second threshold, so the level is 2.
		Assert.Equal(2, account.XPLevel);
		// Each read of NeedLevelUp uses up one pending level up: two levels give true twice, then
		// false.
		Assert.True(account.NeedLevelUp);
		Assert.True(account.NeedLevelUp);
		Assert.False(account.NeedLevelUp);
	}

	[Fact]
	public void ABestScoreIsKeptAndOnlyABetterOneReplacesIt()
	{
		Bootstrap bootstrap = Boot();
		PlayfabManager account = bootstrap.PlayfabManager;

		// The first 500 is a best score; an equal 500 or a lower 400 is not.
		Assert.True(account.IsBestScore(500));
		Assert.False(account.IsBestScore(500));
		Assert.False(account.IsBestScore(400));
		// BestScore returns 700, yet after UpdateStatistics the uploaded maximum is still the 500
		// recorded by IsBestScore.
		Assert.Equal(700, account.BestScore(700));
		Engine.Frames(2);
		account.UpdateStatistics(null);
		Engine.Frames(2);

		Assert.Equal(500, account.GetMaxStatistic(PlayfabManager.Statistics.Score));
	}

	// The results screen in the showroom: the texts the rewards tick up on, the wrecked cars' container, the XP bar, the next button.
	static void ResultsScreen(MainMenu scene)
	{
		// Builds on the menu's results object every field UIResultsScreen2 needs, named so the
		// tests can find them by transform name.
		Transform t = scene.ResultsMenu.transform;
		UIResultsScreen2 results = scene.ResultsMenu.AddComponent<UIResultsScreen2>();
		UIRewardController cars = Make<UIRewardController>("Cars", t);
		cars.m_carParent = cars.transform;
		Set(results, "m_rewardController", cars);
		UIXPField xp = Make<UIXPField>("XPBar", t);
		Set(xp, "m_bar", Make<Image>("Bar", xp.transform));
		Set(xp, "m_levelText", Make<Text>("Level", xp.transform));
		Set(xp, "m_fillCurve", Linear());
		Set(xp, "m_fillTime", 0.25f);
		Set(results, "m_xpField", xp);
		Set(results, "m_menuController", scene.Controller);
		// Each pair gives a field name and the name of the text made for it, so
		// "m_finalPointsText" is found as "Points".
		foreach (string[] text in new[] { new[] { "m_finalPointsText", "Points" }, new[] { "m_bestPointsText", "Best" }, new[] { "m_carsWreckedText", "CarsWrecked" },
			new[] { "m_wreckedByText", "WreckedBy" }, new[] { "m_moreText", "More" }, new[] { "m_coinsText", "Coins" }, new[] { "m_XPText", "XP" }, new[] { "m_gemsText", "Gems" } })
		{
			Set(results, text[0], Make<Text>(text[1], t));
		}
		foreach (string part in new[] { "m_pointsStampPos", "m_youWreckedTextTransform", "m_carsWreckedNumberTransform", "m_moreCarsTransform", "m_button", "m_currencyHolder" })
		{
			// The next button is named "Next" so the test can find it and press it; the other
			// transforms keep their field names.
			Set(results, part, Child(part == "m_button" ? "Next" : part, t).transform);
		}
		foreach (string part in new[] { "m_newBest", "m_jazz", "m_pfx", "m_confetti", "m_newBestPFX", "m_gemsHolder", "m_gameLogo" })
		{
			// The new best badge is named "NewBest" for the same reason.
			Set(results, part, Child(part == "m_newBest" ? "NewBest" : part, t));
		}
		GameObject container = Child("CarContainer", t);
		// The car container is an inactive template, copied for each wrecked car, which is why the
		// test finds the copy by UICarSubMenu.
		container.SetActive(false);
		UICarSubMenu carContainer = container.AddComponent<UICarSubMenu>();
		Set(carContainer, "m_name", Make<Text>("Name", container.transform));
		carContainer.m_carMesh = Child("Mesh", container.transform).transform;
		Set(results, "m_carContainer", carContainer);
		Set(results, "m_carScaleTime", 0.2f);
		Set(results, "m_carScaleCurve", Linear());
		Set(results, "m_camShake", ScriptableObject.CreateInstance<ForceEffect>());
		Set(results, "m_cam", scene.Camera.gameObject.AddComponent<UICameraShakeable>());
	}

	// J15
	[Fact]
	public void TheStatsScreenLoadsThePlayersStatisticsAndCarsFound()
	{
		Bootstrap bootstrap = Boot();
		// The statistics are set on the server under their stored names, and two frames let the
		// update finish before the menu loads.
		PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate>
		{
			new StatisticUpdate { StatisticName = "ScoreMax", Value = 1200 }, new StatisticUpdate { StatisticName = "ScoreTotal", Value = 15000 },
			new StatisticUpdate { StatisticName = "KillsMax", Value = 3 }, new StatisticUpdate { StatisticName = "KillsTotal", Value = 12 },
			new StatisticUpdate { StatisticName = "DistanceTotal", Value = 500 }, new StatisticUpdate { StatisticName = "TokensSpentTotal", Value = 7 }
		} }, null, null);
		Engine.Frames(2);
		MainMenu scene = Menu();
		GameObject page = Child("StatsPage", scene.Root.transform);
		// The page starts inactive, so activating it below starts the reload, as opening the stats
		// page does.
		page.SetActive(false);
		UIReloadStatistics reload = page.AddComponent<UIReloadStatistics>();
		GameObject stats = Child("Stats", page.transform);
		UIStatsScreen screen = stats.AddComponent<UIStatsScreen>();
		List<Text> texts = new List<Text>();
		// The texts are kept in field order, so the expected strings line up one for one with the
		// field names.
		foreach (string text in new[] { "m_highScore", "m_maxWrecked", "m_maxDistance", "m_totalScore", "m_totalWrecked", "m_totalDistance", "m_tokenCollected", "m_tokenSpent" })
		{
			texts.Add(Make<Text>(text, stats.transform));
			Set(screen, text, texts[texts.Count - 1]);
		}
		UICarsUnlocked cars = Make<UICarsUnlocked>("Cars", stats.transform);
		Set(cars, "m_makeList", bootstrap.CarMakeModelList);
		GameObject logo = Child("Logo", cars.transform);
		Make<Image>("Brand", logo.transform);
		logo.AddComponent<Image>();
		Set(cars, "m_carLogo", logo);
		Set(cars, "m_heading", Make<Text>("Heading", cars.transform));
		GameObject spinner = Child("Spinner", page.transform);
		Set(reload, "m_readyObjects", new[] { stats });
		Set(reload, "m_loadingSpinner", spinner);
		Set(reload, "m_overall", Child("Overall", page.transform));
		scene.Open();

		page.SetActive(true);
		// Until the statistics arrive the stats are hidden and the spinner shown; two frames later
		// they are swapped.
		Assert.False(stats.activeSelf);
		Assert.True(spinner.activeSelf);
		Engine.Frames(2);

		Assert.False(spinner.activeSelf);
		// A distance of 500 shows as "2.50 mi.", 200 to the mile. Statistics never set, such as
		// the longest distance and tokens collected, show as 0.
		Assert.Equal(new[] { "1,200", "3", "0.00 mi.", "15,000", "12", "2.50 mi.", "0", "7" }, texts.ConvertAll(t => t.text));
		// The completion ratio of 1 is what the make list gives for the cars found.
		Assert.Equal(1f, cars.m_completionRatio);
	}

	[Fact]
	public void SignedInToTheGameServiceAnAchievementIsReportedAndTheAchievementsAreShown()
	{
		Social.StandInSignIn();
		Boot();
		// the Achievement asset's ids, as the project sets them
		Achievement asset = Resources.Load<Achievement>("Achievement");
		object ids = Get<object>(asset, "m_androidAchievement");
		// The Android ids are a nested object, so the comma club field is set on it by reflection
		// and the object is stored back.
		ids.GetType().GetField("m_commaClub").SetValue(ids, "comma_club");
		Set(asset, "m_androidAchievement", ids);

		Achievement.Give(Achievement.COMMA_CLUB);
		new GameObject("Achievements").AddComponent<UISocialButton>().ShowAchievementScreen();

		// Giving an achievement reports it as complete, progress 100, under the id set above.
		Assert.Equal(100.0, Social.Progress["comma_club"]);
		Assert.Contains(new KeyValuePair<LogType, string>(LogType.Log, "Success"), Debug.Logged);
		Assert.True(Social.AchievementsUIShown);
	}

	[Fact]
	public void WithNobodySignedInToTheGameServiceNoAchievementIsReported()
	{
		Boot();

		Achievement.Give(Achievement.COMMA_CLUB);
		Achievement.Score(Achievement.LEADERBOARD_SCORE, 1200);
		Achievement.Show(true);
		Assert.False(Social.AchievementsUIShown);

		// the failed sign-in at the start is not tried again on the next start
		Assert.Equal(0, PlayerPrefs.GetInt("AllowAuthenticate", 1));
		// Without a signed-in user the score is not uploaded and no failure is logged; the calls
		// do nothing.
		Assert.False(Logged(LogType.Log, "Uploading Score"));
		Assert.DoesNotContain(new KeyValuePair<LogType, string>(LogType.Log, "Failed"), Debug.Logged);
	}
}
