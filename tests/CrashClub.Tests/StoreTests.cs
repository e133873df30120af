using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// J12, J13: the currency store (real-money packs through the store and PlayFab's receipt check, coin packs for gems, the starter
// pack, VIP) and the account rule it rests on; ads and head starts.
public class StoreTests : MenuScene
{
	const string GemPack = "com.drasatec.crashclub.gems1";

	// The store's catalog (a gem pack at 0.99) and PlayFab's item for it (100 gems); the menu with the gem pack's buy button.
	static UIIAPHandler GemPackButton(out Bootstrap bootstrap, out MainMenu scene, bool storeHasProducts = true)
	{
		if (storeHasProducts)
		{
			Resources.Put("IAPProductCatalog", new TextAsset { text = "{\"products\":[{\"id\":\"" + GemPack + "\",\"type\":0,\"googlePrice\":{\"num\":0.99}}]}" });
		}
		Catalog(GemPack, null, 0, "GM", 100);
		bootstrap = Boot(gems: 5);
		scene = Menu();
		UIIAPHandler button = Make<UIIAPHandler>("GemPack", scene.Root.transform);
		Set(button, "m_id", GemPack);
		Set(button, "m_priceText", Make<Text>("Price", button.transform));
		Set(button, "m_blockingMessageManager", scene.Messages);
		scene.Open();
		scene.Messages.DismissMessage(true);
		Engine.RunFor(0.5f);
		return button;
	}

	[Fact]
	public void APaidGemPackShowsItsPriceAndAddsItsGems()
	{
		Bootstrap bootstrap;
		MainMenu scene;
		UIIAPHandler button = GemPackButton(out bootstrap, out scene);
		Assert.Equal("0.99", button.GetComponentInChildren<Text>().text);

		StandInStore.ApproveNextPurchase("receipt-1");
		PlayFabClientAPI.StandInApproveReceipt("receipt-1");
		button.StartPurchase();
		Engine.RunFor(1f);

		Assert.Equal(105, bootstrap.PlayfabManager.Gems);
		Assert.Empty(Queued(scene.Messages));
		Assert.True(bootstrap.PlayfabManager.HasVTD);
	}

	[Fact]
	public void AnUnpaidPurchaseOrAReceiptPlayFabRefusesGivesNothing()
	{
		Bootstrap bootstrap;
		MainMenu scene;
		UIIAPHandler button = GemPackButton(out bootstrap, out scene);

		button.StartPurchase();
		Engine.RunFor(1f);
		Assert.Equal(new[] { "Purchase Failed" }, Queued(scene.Messages));
		scene.Messages.DismissMessage();
		Engine.RunFor(0.5f);
		StandInStore.ApproveNextPurchase("forged-receipt");
		button.StartPurchase();
		Engine.RunFor(1f);

		Assert.Equal(new[] { "Purchase Failed" }, Queued(scene.Messages));
		Assert.Equal(5, bootstrap.PlayfabManager.Gems);
		Assert.False(bootstrap.PlayfabManager.HasVTD);
	}

	[Fact]
	public void AStoreThatIsNotReadyFailsThePurchase()
	{
		Bootstrap bootstrap;
		MainMenu scene;
		UIIAPHandler button = GemPackButton(out bootstrap, out scene, storeHasProducts: false);
		StandInStore.ApproveNextPurchase("receipt-1");
		PlayFabClientAPI.StandInApproveReceipt("receipt-1");

		button.StartPurchase();
		Engine.RunFor(1f);

		Assert.Equal(new[] { "Purchase Failed" }, Queued(scene.Messages));
		Assert.Equal(5, bootstrap.PlayfabManager.Gems);
	}

	[Fact]
	public void GemsBuyACoinPackWhileTheyLastAndAShortfallIsShown()
	{
		Catalog("GOLD1", "GM", 20, "CN", 1000);
		Bootstrap bootstrap = Boot(gems: 25);
		MainMenu scene = Menu();
		UICurrencySequence coinPack = CoinPackScreen(scene);
		scene.Open();
		scene.Messages.DismissMessage(true);

		coinPack.SetUpScreen(0);
		Assert.Equal("20", coinPack.GetComponentInChildren<UIGetPrice>().GetComponentInChildren<Text>().text);
		coinPack.Purchase();
		Engine.RunFor(5f);
		Assert.Equal("+ 1,000", coinPack.transform.Find("Stamp(Clone)").GetComponentInChildren<Text>().text);
		Assert.False(Get<GameObject>(coinPack, "m_inputBlocker").activeSelf);
		Assert.Equal(1000, bootstrap.PlayfabManager.GetCurrency("CN"));
		Assert.Equal(5, bootstrap.PlayfabManager.Gems);

		coinPack.Purchase();
		Engine.Frames(2);
		Assert.Equal(new[] { "Not Enough Gems" }, Queued(scene.Messages));
		Assert.Equal(15, scene.Messages.m_purchaseShortfall);
		Assert.Equal(5, bootstrap.PlayfabManager.Gems);
	}

	// The coin pack screen: its texts and price tag, the crusher and its box, and the stamp that shows what was bought.
	static UICurrencySequence CoinPackScreen(MainMenu scene)
	{
		UICurrencySequence screen = Make<UICurrencySequence>("CoinPack", scene.Root.transform);
		Transform t = screen.transform;
		foreach (string text in new[] { "m_mainHeading", "m_itemHeading", "m_itemDescription" })
		{
			Set(screen, text, Make<Text>(text, t));
		}
		Set(screen, "m_3DMesh", new[] { Child("Coins", t) });
		Set(screen, "m_mainHeadingLoc", new[] { "Coins" });
		Set(screen, "m_subHeadingLoc", new[] { "{0} Coins" });
		Set(screen, "m_descriptionLoc", new[] { "A pile of coins" });
		Set(screen, "m_purchaseID", new[] { UIGetPrice.ItemID.GOLD1 });
		UIGetPrice price = Make<UIGetPrice>("Price", t);
		Set(price, "m_priceString", Make<Text>("Amount", price.transform));
		Set(price, "m_icon", Make<Image>("Icon", price.transform));
		Set(screen, "m_priceTag", price);
		foreach (string part in new[] { "m_leftStamper", "m_rightStamper", "m_menu" })
		{
			Set(screen, part, Child(part, t).transform);
		}
		Set(screen, "m_boxHolder", Child("Box", t));
		UICameraShakeable camera = scene.Camera.gameObject.AddComponent<UICameraShakeable>();
		ForceEffect shake = ScriptableObject.CreateInstance<ForceEffect>();
		UIRewardStamp stamp = Make<UIRewardStamp>("Stamp", t);
		Set(stamp, "m_backingImage", stamp.gameObject.AddComponent<Image>());
		Set(stamp, "m_icon", Make<Image>("Icon", stamp.transform));
		Set(stamp, "m_textField", Make<Text>("Amount", stamp.transform));
		Set(stamp, "m_backingColours", new[] { Color.blue, Color.yellow, Color.green });
		Set(stamp, "m_icons", new Sprite[3]);
		Set(stamp, "m_canvasGroup", stamp.gameObject.AddComponent<CanvasGroup>());
		Set(stamp, "m_animateTime", 0.5f);
		Set(stamp, "m_cameraShake", camera);
		Set(stamp, "m_forceEffect", shake);
		Set(stamp, "m_particles", new[] { Child("XP", t), Child("Coins", t), Child("Gems", t) });
		// the coins are PlayFab's already: the stamp only shows them
		Set(stamp, "m_doNotAwardCurrency", true);
		Set(screen, "m_rewardStamp", stamp);
		Set(screen, "m_cam", camera);
		Set(screen, "m_forceEffect", shake);
		Set(screen, "m_messageManager", scene.Messages);
		Set(screen, "m_inputBlocker", Child("InputBlocker", t));
		Set(screen, "m_loadingSwirl", Child("Swirl", t));
		Set(screen, "m_leftStamperOffScreen", new Vector3(-500, 0, 0));
		Set(screen, "m_rightStamperOffScreen", new Vector3(500, 0, 0));
		Set(screen, "m_menuEndPos", new Vector3(0, -800, 0));
		Set(screen, "m_boxEndPos", new Vector3(0, 100, 0));
		Set(screen, "m_menuMoveCurve", Linear());
		Set(screen, "m_boxMoveCurve", Linear());
		Set(screen, "m_menuController", scene.Controller);
		return screen;
	}

	[Fact]
	public void TheStarterPackCountsDownUntilItIsBought()
	{
		const string starterPack = "com.drasatec.crashclub.starterpack";
		PlayerPrefs.SetString("StarterPackAvailable", DateTime.UtcNow.AddMinutes(30).ToString());
		Resources.Put("IAPProductCatalog", new TextAsset { text = "{\"products\":[{\"id\":\"" + starterPack + "\",\"type\":0,\"googlePrice\":{\"num\":4.99}}]}" });
		Catalog(starterPack, null, 0, "CN", 5000);
		Bootstrap bootstrap = Boot();
		MainMenu scene = Menu();
		UICheckStarterPack offer = Make<UICheckStarterPack>("StarterPackOffer", scene.Root.transform);
		offer.m_starterPackOption = Child("Option", offer.transform);
		Text timer = Make<Text>("Timer", offer.m_starterPackOption.transform);
		timer.gameObject.AddComponent<UIStarterPackTimer>();
		UIIAPHandler buy = Make<UIIAPHandler>("Buy", offer.m_starterPackOption.transform);
		Set(buy, "m_id", starterPack);
		Set(buy, "m_blockingMessageManager", scene.Messages);
		scene.Open();
		Assert.StartsWith("0:29:5", timer.text);

		StandInStore.ApproveNextPurchase("starter-receipt");
		PlayFabClientAPI.StandInApproveReceipt("starter-receipt");
		buy.StartPurchase();
		Engine.RunFor(1f);
		offer.gameObject.SetActive(false);
		offer.gameObject.SetActive(true);

		Assert.Equal(5000, bootstrap.PlayfabManager.GetCurrency("CN"));
		Assert.False(offer.m_starterPackOption.activeSelf);
	}

	[Fact]
	public void AVipMemberSeesTheVipTag()
	{
		Boot(server: new Dictionary<string, string> { { "VipExpiry", DateTime.UtcNow.AddDays(30).ToString("o") } });
		MainMenu scene = Menu();
		UIVIPDiscountTag discount = Make<UIVIPDiscountTag>("Discount", scene.Root.transform);
		Set(discount, "m_tag", Child("Tag", discount.transform));
		scene.Open();

		Assert.True(discount.transform.GetChild(0).gameObject.activeSelf);
	}

	// The account rule the store rests on.
	[Fact]
	public void SpendingMoreThanIsHeldIsRefused()
	{
		Catalog("GOLD1", "GM", 20, "CN", 1000);
		Bootstrap bootstrap = Boot(coins: 300, gems: 10);
		PlayfabManager account = bootstrap.PlayfabManager;

		account.AddCurrency("CN", -500);
		bool bought = account.TryPurchaseCurrency("GOLD1", paid => { });
		Engine.Frames(2);
		account.RequestUserData();
		Engine.Frames(4);

		Assert.False(bought);
		Assert.Equal(300, account.GetCurrency("CN"));
		Assert.Equal(10, account.Gems);
	}

	// J13: head starts bought with coins reach the server as its pregame purchases when the room is joined, and are spent.
	[Fact]
	public void AHeadStartIsBoughtWithCoins()
	{
		PlayFabClientAPI.StandInTitleData["HeadStartShield"] = "100";
		PlayFabClientAPI.StandInTitleData["HeadStartWeapon"] = "50";
		Bootstrap bootstrap = Boot(coins: 300);
		MainMenu scene = Menu();
		UIHeadStartButton shield = HeadStart(scene, PlayfabManager.HeadStartRewards.Shield);
		UIHeadStartButton weapon = HeadStart(scene, PlayfabManager.HeadStartRewards.Weapon);
		scene.Open();
		Assert.Equal("100", Get<Text>(shield, "m_priceText").text);
		Assert.False(Get<Button3D>(shield, "m_button").isDisabled);

		shield.Select();
		weapon.Select();
		Engine.Frames(2);

		Assert.Equal(150, bootstrap.PlayfabManager.GetCurrency("CN"));
		Assert.True(bootstrap.PlayfabManager.HeadStartHaveShield);
		Assert.True(Get<GameObject>(shield, "m_tick").activeSelf);
		Assert.True(Get<Button3D>(shield, "m_button").isDisabled);

		List<string> pregame = new List<string>();
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			if (code == PhotonManager.EvtCode.Player.PURCHASE_PREGAME)
			{
				object[] purchase = (object[])content;
				pregame.Add(purchase[0] + " " + purchase[1]);
			}
		};
		bootstrap.PhotonManager.JoinRandomRoom();
		Engine.Frames(8);
		Assert.Equal(new[] { "0 0", "1 " + Get<uint>(weapon, "m_weaponID") }, pregame);
		Assert.Equal(0, bootstrap.PlayfabManager.HeadStartsRequested);
	}

	[Fact]
	public void AHeadStartTooDearIsDisabledAndWithNoAdToWatchNoneIsGiven()
	{
		PlayFabClientAPI.StandInTitleData["HeadStartShield"] = "500";
		Bootstrap bootstrap = Boot(coins: 300);
		MainMenu scene = Menu();
		UIHeadStartButton shield = HeadStart(scene, PlayfabManager.HeadStartRewards.Shield);
		UIHeadStartButton weapon = HeadStart(scene, PlayfabManager.HeadStartRewards.Weapon);
		scene.Open();
		Assert.True(Get<Button3D>(shield, "m_button").isDisabled);

		// a head start with no price is a rewarded video's, and no ad is ever ready here
		Assert.False(bootstrap.AdManager.IsRewardedAdAvailable("HeadStart"));
		weapon.Select();
		Engine.Frames(3);

		Assert.Equal(0, bootstrap.PlayfabManager.HeadStartsRequested);
		Assert.False(Get<GameObject>(weapon, "m_tick").activeSelf);
		Assert.Equal(300, bootstrap.PlayfabManager.GetCurrency("CN"));
	}

	[Fact]
	public void ARewardedVideoClosedBeforeItsEndGivesNoHeadStartAndOneWatchedToTheEndDoes()
	{
		Bootstrap bootstrap = Boot(coins: 300);
		MainMenu scene = Menu();
		UIHeadStartButton weapon = HeadStart(scene, PlayfabManager.HeadStartRewards.Weapon);
		scene.Open();

		weapon.Select();
		IronSourceRaises(bootstrap.AdManager, "onRewardedVideoAdOpenedEvent");
		IronSourceRaises(bootstrap.AdManager, "onRewardedVideoAdClosedEvent");
		Engine.Frames(3);
		Assert.Equal(0, bootstrap.PlayfabManager.HeadStartsRequested);

		weapon.Select();
		IronSourceRaises(bootstrap.AdManager, "onRewardedVideoAdOpenedEvent");
		IronSourceRaises(bootstrap.AdManager, "onRewardedVideoAdRewardedEvent", new IronSourcePlacement());
		IronSourceRaises(bootstrap.AdManager, "onRewardedVideoAdClosedEvent");
		Engine.Frames(3);
		Assert.Equal(1, bootstrap.PlayfabManager.HeadStartsRequested);
		Assert.True(Get<GameObject>(weapon, "m_tick").activeSelf);
	}

	// IronSource playing the video it was asked to show: it raises its callback to the ad manager that registered for it.
	static void IronSourceRaises(AdManager ads, string callback, params object[] args)
	{
		Delegate handlers = (Delegate)typeof(IronSourceEvents).GetField(callback, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		foreach (Delegate handler in handlers.GetInvocationList())
		{
			if (handler.Target == (object)ads)
				handler.DynamicInvoke(args);
		}
	}

	[Fact]
	public void AnInterstitialIsWantedAfterEnoughGamesButNeverByAVip()
	{
		PlayFabClientAPI.StandInTitleData["XPLevels"] = "[10,20,30,40,50,60]";
		Bootstrap bootstrap = Boot(xp: 60);
		AdManager ads = bootstrap.AdManager;

		ads.PlayGameForInterstitial();
		ads.PlayGameForInterstitial();
		Assert.False(ads.WantInterstitial);
		ads.PlayGameForInterstitial();
		Assert.True(ads.WantInterstitial);

		PlayFabClientAPI.StandInUpdateReadOnlyData(bootstrap.PlayfabManager.PlayFabID, new Dictionary<string, string> { { "VipExpiry", DateTime.UtcNow.AddDays(1).ToString("o") } });
		bootstrap.PlayfabManager.RequestUserData();
		Engine.Frames(4);
		Assert.False(ads.WantInterstitial);
	}

	// A head start's button in the pre-game menu: its price, tick, highlight, and for a weapon the four weapons' meshes.
	static UIHeadStartButton HeadStart(MainMenu scene, PlayfabManager.HeadStartRewards reward)
	{
		GameObject g = Child("HeadStart" + reward, scene.Root.transform);
		g.SetActive(false);
		UIHeadStartButton button = g.AddComponent<UIHeadStartButton>();
		Set(button, "m_reward", reward);
		Set(button, "m_priceText", Make<Text>("Price", g.transform));
		Set(button, "m_heading", Make<Text>("Heading", g.transform));
		Set(button, "m_button", Button("Button", g.transform));
		Set(button, "m_tick", Child("Tick", g.transform));
		Set(button, "m_highlight", Child("Highlight", g.transform));
		Set(button, "m_price", Child("PriceTag", g.transform));
		Set(button, "m_weaponMeshes", new[] { Child("Rockits", g.transform), Child("Blaster", g.transform), Child("Laser", g.transform), Child("Peashooter", g.transform) });
		Set(button, "m_selectedTotalText", Make<Text>("Total", g.transform));
		Set(button, "m_controller", scene.Controller);
		g.SetActive(true);
		return button;
	}
}
