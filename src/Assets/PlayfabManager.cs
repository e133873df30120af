using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

// The player's PlayFab account: log-in, title and user data, currencies (CN coins, GM gems, XP), statistics, cars (inventory items of class "Car" whose custom data
// InventoryManager reads), head starts, VIP, daily gems, nickname and the receipts of purchases.
public class PlayfabManager : MonoBehaviour
{
	public enum HeadStartRewards
	{
		Shield,
		Weapon
	}

	public class NewsItem
	{
		public string m_title;
		public string m_text;
		public string m_image;
		public DateTime m_date;
	}

	// PlayFab keeps a statistic's best (ID + "Max") and its sum (ID + "Total"); a car's custom data "Stats" keeps its own under ID
	public class Statistic
	{
		public readonly string ID;

		public Statistic(string id)
		{
			ID = id;
		}
	}

	public static class Statistics
	{
		public static readonly Statistic Score = new Statistic("Score");
		public static readonly Statistic Kills = new Statistic("Kills");
		public static readonly Statistic Distance = new Statistic("Distance");
		public static readonly Statistic TokensCollected = new Statistic("TokensCollected");
		public static readonly Statistic TokensSpent = new Statistic("TokensSpent");
	}

	const string CUSTOM_ID_KEY = "PlayFabCustomID";
	const string CAR_CLASS = "Car";
	/// <summary>
	/// Rarity letters in order of rarity index: RARITIES[i] is rarity i. UpgradeCar steps to the
	/// next letter, so the last letter cannot be upgraded.
	/// </summary>
	const string RARITIES = "CSRL";
	/// <summary>
	/// Perk slot letters indexed by (int)PerkDefinition.m_category, so this order must follow that
	/// enum.
	/// </summary>
	const string SLOT_LETTERS = "BAGS";

	public int m_gameVersion;
	[HideInInspector]
	public PlayFabErrorCode m_connectError;
	[HideInInspector]
	public List<NewsItem> m_unreadNews = new List<NewsItem>();

	public event Action TitleDataReceivedCallack;
	public event Action<int, int> DisconnectDataReceivedCallback;

	private bool m_connected;
	private bool m_raiseReadOnlyEvent;
	private string m_playFabId = string.Empty;
	private string m_sessionTicket = string.Empty;
	private string m_nickname;
	private DateTime m_accountCreated;
	private bool m_facebookLinked;
	private bool m_hasVTD;
	private DateTime m_vipExpiry;
	private int m_lastScore;
	/// <summary>
	/// Empty until title data arrives; until then LevelAt gives 0.
	/// </summary>
	private int[] m_levels = new int[0];
	private JSONObject m_disconnectReward;
	private string m_disconnectStamp;
	private Dictionary<string, string> m_titleData = new Dictionary<string, string>();
	private Dictionary<string, string> m_userData = new Dictionary<string, string>();
	private Dictionary<string, UserDataRecord> m_readOnlyData = new Dictionary<string, UserDataRecord>();
	private Dictionary<string, CatalogItem> m_catalog = new Dictionary<string, CatalogItem>();
	private Dictionary<string, int> m_currencies = new Dictionary<string, int>();
	private Dictionary<string, Action> m_currencyChanged = new Dictionary<string, Action>();
	private Dictionary<string, int> m_statistics = new Dictionary<string, int>();
	private Dictionary<HeadStartRewards, string> m_headStarts = new Dictionary<HeadStartRewards, string>();
	private List<ItemInstance> m_blankCars = new List<ItemInstance>();

	private void Start()
	{
		TryLogin();
	}

	#region Log-in and account

	// The device keeps a custom id of its own (made on first start), and logs in with it, making the account the first time.
	public void TryLogin()
	{
		if (!PlayerPrefs.HasKey(CUSTOM_ID_KEY))
		{
			// The "N" format is 32 hex digits without hyphens. It is saved at once so that a
			// failed first login still reuses the same id.
			PlayerPrefs.SetString(CUSTOM_ID_KEY, Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		// Set before the login so that this login's first inventory answer raises
		// PLAYFAB_GOT_READONLY_DATA, and only that one.
		m_raiseReadOnlyEvent = true;
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = PlayerPrefs.GetString(CUSTOM_ID_KEY), CreateAccount = true }, LoggedIn, LoginFailed);
	}

	private void LoggedIn(LoginResult result)
	{
		m_connected = true;
		m_connectError = PlayFabErrorCode.Success;
		m_playFabId = result.PlayFabId;
		m_sessionTicket = result.SessionTicket;
		// Raised before any account data has loaded, so listeners cannot read balances or cars
		// yet.
		GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_CONNECTED);
		LoadAccount();
	}

	private void LoginFailed(PlayFabError error)
	{
		m_connected = false;
		m_connectError = error.Error;
		Failed(error);
		GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
		Bootstrap.Instance.CheckPlayfabError();
	}

	private void LoadAccount()
	{
		RequestTitleData();
		// Catalog ItemIds must be unique, otherwise ToDictionary throws and the old catalog stays.
		PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), result => m_catalog = result.Catalog.ToDictionary(item => item.ItemId), Failed);
		PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest { ProfileConstraints = new PlayerProfileViewConstraints { ShowCreated = true, ShowDisplayName = true, ShowLinkedAccounts = true, ShowValuesToDate = true } }, GotProfile, Failed);
		UpdateStatistics(null);
		RequestUserData();
	}

	// The profile's custom id becomes the device's: after switching to the profile of another device, this one logs in to it from now on.
	private void GotProfile(GetPlayerProfileResult result)
	{
		PlayerProfileModel profile = result.PlayerProfile;
		m_nickname = profile.DisplayName;
		// A profile without a creation date counts as created now.
		m_accountCreated = profile.Created ?? DateTime.UtcNow;
		m_facebookLinked = profile.LinkedAccounts.Exists(account => account.Platform == LoginIdentityProvider.Facebook);
		LinkedPlatformAccountModel custom = profile.LinkedAccounts.Find(account => account.Platform == LoginIdentityProvider.Custom);
		if (custom != null)
		{
			PlayerPrefs.SetString(CUSTOM_ID_KEY, custom.PlatformUserId);
		}
		m_hasVTD = profile.ValuesToDate.Exists(value => value.TotalValue > 0);
	}

	public bool Connected
	{
		get { return m_connected; }
	}

	public string PlayFabID
	{
		get { return m_playFabId; }
	}

	public string AuthToken
	{
		get { return m_sessionTicket; }
	}

	public DateTime AccountCreated
	{
		get { return m_accountCreated; }
	}

	public bool DoneTutorial
	{
		get { return UserValue("DoneTutorial") == "true"; }
	}

	public int Team
	{
		get { return UserInt("Team", 0); }
	}

	public bool IsFacebookLinked
	{
		get { return m_facebookLinked; }
	}

	// needLink: the Facebook user is linked to another profile, and the player chooses ForceLinkCurrentProfile or ForceSwitchCurrentProfile
	public void LinkAccounts(Action<bool, bool> callback)
	{
		LinkFacebook(false, callback);
	}

	// Takes the Facebook user from the profile it is linked to.
	public void ForceLinkCurrentProfile(Action<bool, bool> callback)
	{
		LinkFacebook(true, callback);
	}

	private void LinkFacebook(bool force, Action<bool, bool> callback)
	{
		if (Facebook.Unity.AccessToken.CurrentAccessToken == null)
		{
			callback(false, false);
			return;
		}
		PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, ForceLink = force }, result =>
		{
			m_facebookLinked = true;
			callback(false, true);
		}, error =>
		{
			Failed(error);
			// The callback is (needLink, linked): needLink only when the Facebook user already
			// belongs to another profile.
			callback(error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed, false);
		});
	}

	// Logs in to the profile the Facebook user is linked to, whose cars, currencies and data replace this one's.
	public void ForceSwitchCurrentProfile(Action<bool, bool> callback)
	{
		if (Facebook.Unity.AccessToken.CurrentAccessToken == null)
		{
			callback(false, false);
			return;
		}
		PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, CreateAccount = false }, result =>
		{
			m_playFabId = result.PlayFabId;
			m_sessionTicket = result.SessionTicket;
			// The old profile's cars are cleared before the new one's load, so the two never mix.
			// m_raiseReadOnlyEvent stays false, so the menu event is not raised again.
			Bootstrap.Instance.InventoryManager.Reset();
			LoadAccount();
			callback(false, true);
		}, error =>
		{
			Failed(error);
			callback(false, false);
		});
	}

	public string Nickname
	{
		get { return m_nickname; }
	}

	// A nickname is 3 to 13 characters, as the name screens check, and no other player's.
	public void AttemptSetNickname(string name, Action<string, bool> callback)
	{
		// Null is refused without asking PlayFab; the upper bound admits 13 characters.
		if (name == null || name.Length < 3 || name.Length >= 14)
		{
			callback(name, false);
			return;
		}
		PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, result =>
		{
			m_nickname = result.DisplayName;
			callback(m_nickname, true);
		}, error =>
		{
			Failed(error);
			callback(name, false);
		});
	}

	#endregion

	#region Title data and news

	public void RequestTitleData()
	{
		PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), GotTitleData, Failed);
		PlayFabClientAPI.GetTitleNews(new GetTitleNewsRequest(), GotNews, Failed);
	}

	// Title data "XPLevels" is the level table: the XP at which each level after the first starts, e.g. [100,250,500].
	private void GotTitleData(GetTitleDataResult result)
	{
		m_titleData = result.Data;
		JSONObject levels = new JSONObject(TitleValue("XPLevels"));
		// Max keeps a negative Count from making the array, leaving the table empty instead.
		m_levels = new int[Mathf.Max(levels.Count, 0)];
		for (int i = 0; i < m_levels.Length; i++)
		{
			m_levels[i] = levels[i].AsInt;
		}
		// Missing or unreadable keys fall back to these numbers: multiplier 5, add 10, at most 5
		// slots, 1 starting slot.
		Bootstrap.Instance.InventoryManager.SetSlotPrices(TitleInt("SlotPriceMultiplier", 5), TitleInt("SlotPriceAdd", 10), TitleInt("MaxSlots", 5));
		Bootstrap.Instance.InventoryManager.StartingSlots = TitleInt("StartingSlots", 1);
		if (TitleValue("Constants") != null)
		{
			Constant.Import(TitleValue("Constants"));
		}
		if (TitleDataReceivedCallack != null)
		{
			TitleDataReceivedCallack();
		}
	}

	// Unread news: newer than the last read, oldest first.
	private void GotNews(GetTitleNewsResult result)
	{
		long read;
		// An unreadable stamp leaves 0, so every item counts as unread.
		long.TryParse(PlayerPrefs.GetString("NewsRead", "0"), out read);
		m_unreadNews.Clear();
		foreach (TitleNewsItem news in result.News)
		{
			if (news.Timestamp.Ticks > read)
			{
				// Each item goes in front, which reverses the order of the answer.
				m_unreadNews.Insert(0, new NewsItem { m_title = news.Title, m_text = news.Body, m_date = news.Timestamp });
			}
		}
		GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_GOT_NEWS);
	}

	public void ReadNews()
	{
		if (m_unreadNews.Count > 0)
		{
			// The read mark is the first item's time, so on the next load an item with the same
			// timestamp also counts as read.
			PlayerPrefs.SetString("NewsRead", m_unreadNews[0].m_date.Ticks.ToString());
			m_unreadNews.RemoveAt(0);
		}
	}

	public bool IsVersionDeprecated
	{
		// A missing MinGameVersion counts as 0.
		get { return TitleInt("MinGameVersion", 0) > m_gameVersion; }
	}

	public bool IsMaintenanceActive
	{
		get { return TitleValue("Maintenance") == "true"; }
	}

	public bool HaveTicker
	{
		get { return !string.IsNullOrEmpty(TitleValue("Ticker")); }
	}

	public string TickerBody
	{
		get { return TitleValue("Ticker"); }
	}

	public bool UseTCP
	{
		get { return TitleValue("UseTCP") == "true"; }
	}

	// Title data "JoinPriority" and "MigratePriority": the room properties to look for, in turn, e.g. [{"Open":true},{}]
	public JSONObject GetJoinPriority()
	{
		return new JSONObject(TitleValue("JoinPriority"));
	}

	public JSONObject GetMigratePriority()
	{
		return new JSONObject(TitleValue("MigratePriority"));
	}

	private string TitleValue(string key)
	{
		string value;
		return m_titleData.TryGetValue(key, out value) ? value : null;
	}

	private int TitleInt(string key, int fallback)
	{
		int value;
		return int.TryParse(TitleValue(key), out value) ? value : fallback;
	}

	#endregion

	#region User and read-only data

	// User data, then read-only data, then the inventory; the first time after a log-in, PLAYFAB_GOT_READONLY_DATA follows (Bootstrap goes on to the menu or the tutorial).
	public void RequestUserData()
	{
		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), GotUserData, Failed);
	}

	private void GotUserData(GetUserDataResult result)
	{
		// Only the values are kept; the records' update times are dropped.
		m_userData = result.Data.ToDictionary(record => record.Key, record => record.Value.Value);
		PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), GotReadOnlyData, Failed);
	}

	// Read-only data is the server's: "Admin", "Flair", "VipExpiry", and "Disconnect", the rewards ({"XP":..,"CN":..}) of a game the player dropped out of, shown once.
	private void GotReadOnlyData(GetUserDataResult result)
	{
		m_readOnlyData = result.Data;
		DateTime vipExpiry;
		// The expiry only ever moves later, so a later expiry from a store receipt is not lost
		// when the server's is earlier.
		if (DateTime.TryParse(ReadOnlyValue("VipExpiry"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out vipExpiry) && vipExpiry > m_vipExpiry)
		{
			m_vipExpiry = vipExpiry;
		}
		UserDataRecord disconnect;
		// The record's update time identifies the reward, so each one is shown once. The stamp is
		// saved only when a listener takes it (RetriggerDCCheck), so a reward that arrives before
		// any listener waits for a later call.
		if (m_readOnlyData.TryGetValue("Disconnect", out disconnect) && disconnect.LastUpdated.Ticks.ToString() != PlayerPrefs.GetString("DisconnectSeen"))
		{
			m_disconnectReward = new JSONObject(disconnect.Value);
			m_disconnectStamp = disconnect.LastUpdated.Ticks.ToString();
			RetriggerDCCheck();
		}
		PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), GotInventory, Failed);
	}

	// Cars with custom data go to InventoryManager; a car item not built yet waits for FinishTutorial.
	private void GotInventory(GetUserInventoryResult result)
	{
		foreach (KeyValuePair<string, int> currency in result.VirtualCurrency)
		{
			// ContainsKey makes a currency at 0 still get an entry and fire its listeners.
			if (GetCurrency(currency.Key) != currency.Value || !m_currencies.ContainsKey(currency.Key))
			{
				SetCurrency(currency.Key, currency.Value);
			}
		}
		InventoryManager inventory = Bootstrap.Instance.InventoryManager;
		// Slots are rebuilt on every inventory load: the base is cleared, then the bought extras
		// from user data are added.
		inventory.ClearSlots();
		inventory.AddExtraSlot(UserInt("Slots", 0));
		m_blankCars.Clear();
		foreach (ItemInstance item in result.Inventory.Where(item => item.ItemClass == CAR_CLASS))
		{
			if (item.CustomData == null || !item.CustomData.ContainsKey("Body"))
			{
				m_blankCars.Add(item);
			}
			else
			{
				inventory.AddInventoryCar(item);
			}
		}
		foreach (ItemInstance item in result.Inventory.Where(item => item.ItemClass != CAR_CLASS))
		{
			inventory.AddItem(item.ItemId);
		}
		// The stored selection is applied only while that car is still owned.
		if (UserValue("SelectedCar") != null && inventory.Find(UserValue("SelectedCar")) != null)
		{
			inventory.SelectCar(UserValue("SelectedCar"));
		}
		if (m_raiseReadOnlyEvent)
		{
			m_raiseReadOnlyEvent = false;
			GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_GOT_READONLY_DATA);
		}
	}

	public void RetriggerDCCheck()
	{
		if (m_disconnectReward != null && DisconnectDataReceivedCallback != null)
		{
			PlayerPrefs.SetString("DisconnectSeen", m_disconnectStamp);
			JSONObject reward = m_disconnectReward;
			m_disconnectReward = null;
			// A missing XP or CN entry counts as 0.
			DisconnectDataReceivedCallback(reward["XP"] == null ? 0 : reward["XP"].AsInt, reward["CN"] == null ? 0 : reward["CN"].AsInt);
		}
	}

	public bool IsAdmin
	{
		get { return ReadOnlyValue("Admin") == "true"; }
	}

	public int FlairBits
	{
		get
		{
			int flair;
			// An unreadable or missing value leaves 0, meaning no flair bits.
			int.TryParse(ReadOnlyValue("Flair"), out flair);
			return flair;
		}
	}

	public void OnCombo(string progress)
	{
		StoreUserData("Combo", progress);
	}

	private string ReadOnlyValue(string key)
	{
		UserDataRecord record;
		return m_readOnlyData.TryGetValue(key, out record) ? record.Value : null;
	}

	private string UserValue(string key)
	{
		string value;
		return m_userData.TryGetValue(key, out value) ? value : null;
	}

	private int UserInt(string key, int fallback)
	{
		int value;
		return int.TryParse(UserValue(key), out value) ? value : fallback;
	}

	private void StoreUserData(string key, string value)
	{
		StoreUserData(new Dictionary<string, string> { { key, value } }, null);
	}

	private void StoreUserData(Dictionary<string, string> data, Action<bool> done)
	{
		foreach (KeyValuePair<string, string> pair in data)
		{
			m_userData[pair.Key] = pair.Value;
		}
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, result => Done(done, true), error => Failed(error, done));
	}

	#endregion

	#region Currencies

	public int GetCurrency(string code)
	{
		int balance;
		m_currencies.TryGetValue(code, out balance);
		return balance;
	}

	public int Gems
	{
		get { return GetCurrency("GM"); }
	}

	public bool HasCurrency(string code, int amount)
	{
		return GetCurrency(code) >= amount;
	}

	// Added to (or, below 0, taken from) the account's balance; the shown balance follows PlayFab's answer. Taking more than the balance is refused.
	public void AddCurrency(string code, int amount)
	{
		AddCurrency(code, amount, null);
	}

	private void AddCurrency(string code, int amount, Action<bool> done)
	{
		Action<ModifyUserVirtualCurrencyResult> changed = result =>
		{
			// The shown balance is PlayFab's answer, not local arithmetic.
			SetCurrency(result.VirtualCurrency, result.Balance);
			Done(done, true);
		};
		// A zero amount goes through the add call.
		if (amount >= 0)
		{
			PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = code, Amount = amount }, changed, error => Failed(error, done));
		}
		else
		{
			PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest { VirtualCurrency = code, Amount = -amount }, changed, error => Failed(error, done));
		}
	}

	// Sets the shown balance only: a client cannot set a PlayFab balance, and the next inventory answer brings PlayFab's back.
	public void SetCurrency(string code, int value)
	{
		m_currencies[code] = value;
		Action changed;
		if (m_currencyChanged.TryGetValue(code, out changed) && changed != null)
		{
			changed();
		}
	}

	public void RegisterCurrencyChanged(string code, Action callback)
	{
		Action changed;
		m_currencyChanged.TryGetValue(code, out changed);
		// Delegates combine, with null + callback giving callback. Registering the same callback
		// twice makes it fire twice.
		m_currencyChanged[code] = changed + callback;
	}

	public void UnregisterCurrencyChanged(string code, Action callback)
	{
		Action changed;
		if (m_currencyChanged.TryGetValue(code, out changed))
		{
			// Removing the last callback leaves a null entry, which SetCurrency skips.
			m_currencyChanged[code] = changed - callback;
		}
	}

	// A catalog item's price: its first virtual currency price (nothing where the catalog has no such item).
	public void GetPriceForItem(string itemId, out string currency, out uint price)
	{
		CatalogItem item;
		currency = string.Empty;
		price = 0;
		if (m_catalog.TryGetValue(itemId, out item) && item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.Count > 0)
		{
			currency = item.VirtualCurrencyPrices.First().Key;
			price = item.VirtualCurrencyPrices.First().Value;
		}
	}

	// The currencies that a catalog bundle holds.
	public void GetCurrencyRewardForItem(string itemId, out string[] currencies, out uint[] amounts)
	{
		Dictionary<string, uint> bundled = BundledCurrencies(itemId);
		currencies = bundled.Keys.ToArray();
		amounts = bundled.Values.ToArray();
	}

	public uint GetCurrencyRewardOfTypeForItem(string itemId, string currency)
	{
		uint amount;
		BundledCurrencies(itemId).TryGetValue(currency, out amount);
		return amount;
	}

	private Dictionary<string, uint> BundledCurrencies(string itemId)
	{
		CatalogItem item;
		if (m_catalog.TryGetValue(itemId, out item) && item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null)
		{
			return item.Bundle.BundledVirtualCurrencies;
		}
		return new Dictionary<string, uint>();
	}

	// Buys a currency bundle (gems for coins): false, and nothing asked of PlayFab, where the price is more than the balance.
	public bool TryPurchaseCurrency(string itemId, Action<bool> callback)
	{
		string currency;
		uint price;
		GetPriceForItem(itemId, out currency, out price);
		if (!HasCurrency(currency, (int)price))
		{
			return false;
		}
		PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = itemId, VirtualCurrency = currency, Price = (int)price }, result =>
		{
			// The local balance is adjusted by arithmetic here; the next inventory load brings
			// PlayFab's balance.
			SetCurrency(currency, GetCurrency(currency) - (int)price);
			foreach (KeyValuePair<string, uint> bundled in BundledCurrencies(itemId))
			{
				SetCurrency(bundled.Key, GetCurrency(bundled.Key) + (int)bundled.Value);
			}
			callback(true);
		}, error => Failed(error, callback));
		return true;
	}

	// The store's receipt is checked by PlayFab (Google Play's, or the App Store's on iOS) before anything is given for it; its price counts to what the player has spent.
	public void ValidateReceipt(string receipt, string currencyCode, decimal price, int gems, Action<object> onSuccess, Action<object, PlayFabError> onError)
	{
		Action<PlayFabError> refused = error =>
		{
			Failed(error);
			onError(receipt, error);
		};
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Prices go as hundredths, with the cast truncating: 4.99 becomes 499, and 4.999 also
			// becomes 499.
			PlayFabClientAPI.ValidateIOSReceipt(new ValidateIOSReceiptRequest { ReceiptData = receipt, CurrencyCode = currencyCode, PurchasePrice = (int)(price * 100) }, result => Validated(result, onSuccess), refused);
		}
		else
		{
			PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest { ReceiptJson = receipt, CurrencyCode = currencyCode, PurchasePrice = (uint)(price * 100) }, result => Validated(result, onSuccess), refused);
		}
	}

	private void Validated(object result, Action<object> onSuccess)
	{
		m_hasVTD = true;
		onSuccess(result);
	}

	// The player has paid real money (PlayFab's values to date): no interstitials.
	public bool HasVTD
	{
		get { return m_hasVTD; }
	}

	#endregion

	#region XP and level

	public void AddXP(int amount)
	{
		AddCurrency("XP", amount);
	}

	public int XPLevel
	{
		get { return LevelAt(GetCurrency("XP")); }
	}

	// The level table from title data "XPLevels", for the XP bar
	public int[] XPLevels
	{
		get { return m_levels; }
	}

	// The level that an amount of XP reaches: the number of the table's thresholds at or below it
	public int LevelAt(float xp)
	{
		int level = 0;
		// This expects an ascending table. With [100,250,500]: 0 XP gives level 0, 250 gives 2,
		// 600 gives 3.
		while (level < m_levels.Length && xp >= m_levels[level])
		{
			level++;
		}
		return level;
	}

	// A level reached and not yet shown: each read that finds one counts it as shown (user data "LevelShown"), so a jump of two levels shows two level-ups.
	public bool NeedLevelUp
	{
		get
		{
			int shown = UserInt("LevelShown", 0);
			if (shown >= XPLevel)
			{
				return false;
			}
			StoreUserData("LevelShown", (shown + 1).ToString());
			return true;
		}
	}

	public bool IsAtRateMeLevel
	{
		// Without "RateMeLevel" the threshold is int.MaxValue, which is never reached.
		get { return XPLevel >= TitleInt("RateMeLevel", int.MaxValue); }
	}

	// Each return to the menu after a game counts; the count that title data "RateMeGames" names, since the last update (Bootstrap resets it), asks for a rating.
	public bool ShowRateMeForUpgrade
	{
		get
		{
			int games = PlayerPrefs.GetInt("RateMeGames", 0) + 1;
			PlayerPrefs.SetInt("RateMeGames", games);
			// Fires only on exactly the named count. Without the key the target is 0, and games is
			// at least 1, so it never fires.
			return games == TitleInt("RateMeGames", 0);
		}
	}

	// Offered once, on reaching title data "StarterPackLevel", for "StarterPackTime" minutes.
	public bool ShouldShowStarterPack
	{
		get
		{
			int level = TitleInt("StarterPackLevel", -1);
			// A missing level (-1) never offers the pack; a stored "StarterPackSeen" at or above
			// the level stops it.
			return level >= 0 && XPLevel >= level && PlayerPrefs.GetInt("StarterPackSeen", -1) < level;
		}
	}

	public int MaxStarterPackTime
	{
		get { return TitleInt("StarterPackTime", 0); }
	}

	public int GetTrashXP(int rarityIndex)
	{
		return Bootstrap.Instance.InventoryManager.m_carValues[rarityIndex].m_rarityProperties.m_sellXPValue;
	}

	#endregion

	#region Statistics

	public void UpdateStatistics(Action<bool> callback)
	{
		PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), result =>
		{
			m_statistics = result.Statistics.ToDictionary(stat => stat.StatisticName, stat => stat.Value);
			Done(callback, true);
		}, error => Failed(error, callback));
	}

	public int GetMaxStatistic(Statistic stat)
	{
		return Stat(stat.ID + "Max");
	}

	public int GetTotalStatistic(Statistic stat)
	{
		return Stat(stat.ID + "Total");
	}

	private int Stat(string name)
	{
		int value;
		m_statistics.TryGetValue(name, out value);
		return value;
	}

	// The best score, this game's included.
	public int BestScore(int score)
	{
		// With a best of 900, a score of 1200 gives 1200 and a score of 500 gives 900.
		return Mathf.Max(GetMaxStatistic(Statistics.Score), score);
	}

	// Whether the score beats the best kept; a new best is kept (statistic "ScoreMax").
	public bool IsBestScore(int score)
	{
		if (score <= GetMaxStatistic(Statistics.Score))
		{
			return false;
		}
		// The local best is raised before PlayFab answers, so a repeat call with the same score
		// already returns false.
		m_statistics[Statistics.Score.ID + "Max"] = score;
		PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = Statistics.Score.ID + "Max", Value = score } } }, null, Failed);
		return true;
	}

	public int LastScore
	{
		get { return m_lastScore; }
		set { m_lastScore = value; }
	}

	#endregion

	#region Cars and items

	public void SelectCar(string itemInstanceId)
	{
		StoreUserData("SelectedCar", itemInstanceId);
	}

	// Buys a car crate at its catalog price; the car item bought is built (RollCar) and joins the garage. data: the car's record as InventoryManager.AddInventoryCar reads it.
	public void PurchaseCarContainer(string itemId, Action<string[], bool> callback)
	{
		Purchase(itemId, items => BuildCar(items.Find(item => item.ItemClass == CAR_CLASS), null, callback), () => callback(null, false));
	}

	// Buys a prize box at its catalog price; the callback gets the ID of the accessory the box granted (the item bundled in it).
	public void PurchaseItemContainer(string itemId, Action<string, bool> callback)
	{
		Purchase(itemId, items => callback(items.Find(item => item.BundleParent != null).ItemId, true), () => callback(null, false));
	}

	private void Purchase(string itemId, Action<List<ItemInstance>> granted, Action failed)
	{
		string currency;
		uint price;
		GetPriceForItem(itemId, out currency, out price);
		PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = itemId, VirtualCurrency = currency, Price = (int)price }, result =>
		{
			// The local balance is adjusted by arithmetic; the next inventory load brings
			// PlayFab's balance.
			SetCurrency(currency, GetCurrency(currency) - (int)price);
			granted(result.Items);
		}, error =>
		{
			Failed(error);
			failed();
		});
	}

	// The tutorial's free car is the car item that the title gives every new player; once it is built the tutorial is stored as done, with the club joined in it.
	public void FinishTutorial(Action<string[], bool> callback)
	{
		if (m_blankCars.Count == 0)
		{
			callback(null, false);
			return;
		}
		ItemInstance item = m_blankCars[0];
		// -1 means no club was joined in the tutorial.
		if (Bootstrap.Instance.m_tutorialJoinTeam != -1)
		{
			StoreUserData("Team", Bootstrap.Instance.m_tutorialJoinTeam.ToString());
		}
		BuildCar(item, new Dictionary<string, string> { { "DoneTutorial", "true" }, { "SelectedCar", item.ItemInstanceId } }, (data, success) =>
		{
			if (success)
			{
				// The blank car is dropped only once both its item data and the user data are
				// stored; a failure keeps it for another try.
				m_blankCars.Remove(item);
				Bootstrap.Instance.m_tutorialJoinTeam = -1;
			}
			callback(data, success);
		});
	}

	private void BuildCar(ItemInstance item, Dictionary<string, string> userData, Action<string[], bool> callback)
	{
		CarInstanceDefinition car = RollCar(item.ItemId);
		Dictionary<string, string> data = CarData(car);
		UpdateItemData(item.ItemInstanceId, data, built =>
		{
			if (!built)
			{
				callback(null, false);
				return;
			}
			// This order is the string[] form that AddInventoryCar reads; keep it in step with
			// CarData.
			string[] record = { item.ItemInstanceId, data["Body"], data["Components"], data["Custom"], data["Facade"], data["Rarity"], data["Perks"] };
			Bootstrap.Instance.InventoryManager.AddInventoryCar(record);
			userData = userData ?? new Dictionary<string, string>();
			// WithEntry adds a make only once, however many of it are built.
			userData["FoundCars"] = WithEntry(UserValue("FoundCars"), car.m_carMakeAndModel.name);
			if (car.m_perks.Count > 0)
			{
				// Each perk is folded in turn into the found list.
				userData["FoundPerks"] = car.m_perks.Aggregate(UserValue("FoundPerks"), WithEntry);
			}
			StoreUserData(userData, stored => callback(stored ? record : null, stored));
		});
	}

	// A new car of the crate's shop category (CHESTCARSedanV3: Sedan): a make of that category by its weighting, parts, suspension, paint, windshield and wear at random;
	// its rarity follows its points, and each rarity step above common brings a perk slot with a perk in it.
	private CarInstanceDefinition RollCar(string itemId)
	{
		InventoryManager inventory = Bootstrap.Instance.InventoryManager;
		CarMakeAndModel.ShopCategory category = CarMakeAndModel.ShopCategory.Compact;
		// The last category, in enum order, whose name the item ID contains wins; with no match
		// the category stays Compact.
		foreach (CarMakeAndModel.ShopCategory shopCategory in Enum.GetValues(typeof(CarMakeAndModel.ShopCategory)))
		{
			if (itemId.Contains(shopCategory.ToString()))
			{
				category = shopCategory;
			}
		}
		List<CarMakeAndModel> makes = Bootstrap.Instance.CarMakeModelList.m_carDefinitionList.FindAll(make => make.m_shopCategory == category && !make.m_ignoreAndDontUpload);
		// The category needs at least one make with a weighting.
		CarInstanceDefinition car = new CarInstanceDefinition(makes[Weighted(makes.ConvertAll(make => (float)make.m_weighting))]);
		CarMakeAndModel model = car.m_carMakeAndModel;
		car.m_body = UnityEngine.Random.Range(0, model.m_bodyData.Count);
		for (int i = 0; i < model.m_components.Count; i++)
		{
			// Optional parts can roll -1 (none); the int upper bound is exclusive.
			car.m_components[i] = UnityEngine.Random.Range(model.m_components[i].m_required ? 0 : -1, model.m_components[i].m_components.Count);
		}
		List<int> suspensions = new List<int> { (int)PropCarSuspension.SuspensionHeight.Normal };
		if (model.m_allowLowered)
		{
			suspensions.Add((int)PropCarSuspension.SuspensionHeight.Lowered);
		}
		if (model.m_allowRaised)
		{
			suspensions.Add((int)PropCarSuspension.SuspensionHeight.Raised);
		}
		car.m_suspension = suspensions[UnityEngine.Random.Range(0, suspensions.Count)];
		car.m_windshield = UnityEngine.Random.Range(0, inventory.m_windshieldColors.Count);
		car.m_owners = Weighted(inventory.m_ownerDirtinessMap.Select(owner => owner.m_weighting).ToList());
		// Paint index 0 to 34.
		car.m_color = UnityEngine.Random.Range(0, 35);
		car.m_team = Team;
		// The garage place is the number of cars already stored (those with a PlayFab ID).
		car.m_garageIndex = inventory.CarList.Count(owned => owned.m_playfabID != string.Empty);
		int rarity = inventory.CarValueInstance(car).m_rarityIndex;
		car.m_rarity = RARITIES[rarity].ToString();
		List<PerkDefinition> perks = new List<PerkDefinition>(inventory.Perks);
		// One distinct perk per rarity step above 0, until the perk list runs out; each perk adds
		// a slot letter of its own category.
		for (int i = 0; i < rarity && perks.Count > 0; i++)
		{
			PerkDefinition perk = perks[UnityEngine.Random.Range(0, perks.Count)];
			perks.Remove(perk);
			car.m_perks.Add(perk.name);
			car.m_perkSlots += SLOT_LETTERS[(int)perk.m_category];
		}
		return car;
	}

	private static int Weighted(List<float> weights)
	{
		// With weights [1,3], the roll lies in 0 to 4: below 1 gives 0, anything else gives 1. The
		// last index also takes a roll equal to the full sum.
		float roll = UnityEngine.Random.Range(0f, weights.Sum());
		for (int i = 0; i < weights.Count - 1; i++)
		{
			if (roll < weights[i])
			{
				return i;
			}
			roll -= weights[i];
		}
		return weights.Count - 1;
	}

	// The car's item custom data, in the form InventoryManager.AddInventoryCar reads.
	private static Dictionary<string, string> CarData(CarInstanceDefinition car)
	{
		return new Dictionary<string, string>
		{
			{ "Body", string.Join(",", car.m_carMakeAndModel.name, car.m_body, car.m_suspension, car.m_rarity, car.m_perkSlots) },
			{ "Components", string.Join(",", car.m_components) },
			{ "Custom", string.Join(",", car.m_color, car.m_wheels, car.m_aerial, car.m_decal, car.m_garageIndex, -1, -1, car.m_team, car.m_horn) },
			{ "Facade", string.Join(",", car.m_windshield, 0, car.m_owners, car.m_namePart1, car.m_namePart2) },
			{ "Rarity", car.m_rarity },
			{ "Perks", string.Join(",", car.m_perks) }
		};
	}

	// customData: the "Custom" part (paint, wheels, aerial, decal, garage place, club, horn)
	public void UpdateCar(string itemInstanceId, string customData)
	{
		UpdateItemData(itemInstanceId, new Dictionary<string, string> { { "Custom", customData } }, null);
	}

	// A tune-up, at the catalog price of UPGRADECAR_ and the car's rarity letter, raises the rarity a step and adds an empty perk slot of a kind at random.
	// Answers (success, car, rarity, perk slots).
	public void UpgradeCar(string itemInstanceId, Action<bool, string, string, string> callback)
	{
		CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.Find(itemInstanceId);
		int rarity = car.Value.m_rarityIndex;
		// A car at the top rarity is refused before any charge.
		if (rarity >= RARITIES.Length - 1)
		{
			callback(false, itemInstanceId, car.m_rarity, car.m_perkSlots);
			return;
		}
		string currency;
		uint price;
		GetPriceForItem("UPGRADECAR_" + RARITIES[rarity], out currency, out price);
		// Payment comes first; if the item data then fails to store, the price is added back.
		AddCurrency(currency, -(int)price, paid =>
		{
			if (!paid)
			{
				callback(false, itemInstanceId, car.m_rarity, car.m_perkSlots);
				return;
			}
			string newRarity = RARITIES[rarity + 1].ToString();
			// The new slot's kind is random, independent of any perk.
			string slots = car.m_perkSlots + SLOT_LETTERS[UnityEngine.Random.Range(0, SLOT_LETTERS.Length)];
			string[] body = { car.m_carMakeAndModel.name, car.m_body.ToString(), car.m_suspension.ToString(), newRarity, slots };
			UpdateItemData(itemInstanceId, new Dictionary<string, string> { { "Body", string.Join(",", body) }, { "Rarity", newRarity } }, stored =>
			{
				if (stored)
				{
					car.m_rarity = newRarity;
					car.m_perkSlots = slots;
				}
				else
				{
					AddCurrency(currency, (int)price);
				}
				callback(stored, itemInstanceId, car.m_rarity, car.m_perkSlots);
			});
		});
	}

	// A perk goes into a free slot of its kind, once per car; the caller adds it to the car when this succeeds.
	public void AddPerk(string itemInstanceId, string perkName, Action<bool> callback)
	{
		InventoryManager inventory = Bootstrap.Instance.InventoryManager;
		CarInstanceDefinition car = inventory.Find(itemInstanceId);
		PerkDefinition perk = inventory.GetPerk(perkName);
		// Slots of the perk's kind are compared with perks already fitted of that kind; names with
		// no definition are not counted.
		int slots = car.m_perkSlots.Count(letter => letter == SLOT_LETTERS[(int)perk.m_category]);
		int used = car.m_perks.Count(name => inventory.GetPerk(name) != null && inventory.GetPerk(name).m_category == perk.m_category);
		if (car.m_perks.Contains(perkName) || used >= slots)
		{
			callback(false);
			return;
		}
		UpdateItemData(itemInstanceId, new Dictionary<string, string> { { "Perks", string.Join(",", car.m_perks.Concat(new[] { perkName })) } }, stored =>
		{
			if (stored)
			{
				StoreUserData("FoundPerks", WithEntry(UserValue("FoundPerks"), perkName));
			}
			callback(stored);
		});
	}

	// Debug (admins only): the current car, as edited, is written back to its item.
	public void UploadCurrentCar()
	{
		CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;
		if (!IsAdmin || car.m_playfabID == string.Empty)
		{
			Debug.LogWarning("Only an admin's stored car can be uploaded");
			return;
		}
		UpdateItemData(car.m_playfabID, CarData(car), null);
	}

	public void RemoveInventoryItem(string itemInstanceId, Action<bool> callback)
	{
		PlayFabServerAPI.RevokeInventoryItem(new PlayFab.ServerModels.RevokeInventoryItemRequest { PlayFabId = m_playFabId, ItemInstanceId = itemInstanceId }, result => Done(callback, true), error => Failed(error, callback));
	}

	// A garage slot costs InventoryManager.NextSlotPrice gems; the slots bought are kept in user data "Slots".
	public void BuySlot(Action<bool> callback)
	{
		InventoryManager inventory = Bootstrap.Instance.InventoryManager;
		// At the slot limit the request is refused before any charge.
		if (inventory.CarSlots >= inventory.MaxSlots)
		{
			callback(false);
			return;
		}
		AddCurrency("GM", -inventory.NextSlotPrice, paid =>
		{
			if (paid)
			{
				inventory.AddExtraSlot();
				// The bought count is stored as the previous user value + 1.
				StoreUserData("Slots", (UserInt("Slots", 0) + 1).ToString());
			}
			callback(paid);
		});
	}

	// The car item's "Stats" (its statistics by Statistic.ID) go to InventoryManager.
	public void GetStatsForCar(string itemInstanceId)
	{
		PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result =>
		{
			ItemInstance item = result.Inventory.Find(owned => owned.ItemInstanceId == itemInstanceId);
			string stats;
			if (item != null && item.CustomData != null && item.CustomData.TryGetValue("Stats", out stats))
			{
				Bootstrap.Instance.InventoryManager.UpdateStatsForCar(itemInstanceId, stats);
			}
		}, Failed);
	}

	// Found: ever owned (user data "FoundCars", "FoundPerks"), or owned now.
	public bool HasFoundCar(string makeModel)
	{
		return IsListed(UserValue("FoundCars"), makeModel) || Bootstrap.Instance.InventoryManager.CarList.Exists(car => car.m_playfabID != string.Empty && car.m_carMakeAndModel.name == makeModel);
	}

	public bool HasFoundPerk(string perk)
	{
		return IsListed(UserValue("FoundPerks"), perk) || Bootstrap.Instance.InventoryManager.CarList.Exists(car => car.m_perks.Contains(perk));
	}

	private static bool IsListed(string list, string entry)
	{
		return list != null && list.Split(',').Contains(entry);
	}

	private static string WithEntry(string list, string entry)
	{
		// WithEntry("A,B", "C") gives "A,B,C", WithEntry("A,B", "B") leaves "A,B", and a null list
		// gives "C".
		return string.IsNullOrEmpty(list) ? entry : IsListed(list, entry) ? list : list + "," + entry;
	}

	private void UpdateItemData(string itemInstanceId, Dictionary<string, string> data, Action<bool> done)
	{
		PlayFabServerAPI.UpdateUserInventoryItemCustomData(new PlayFab.ServerModels.UpdateUserInventoryItemDataRequest { PlayFabId = m_playFabId, ItemInstanceId = itemInstanceId, Data = data }, result => Done(done, true), error => Failed(error, done));
	}

	#endregion

	#region Head starts

	public void AddHeadStartReward(HeadStartRewards reward, string weaponId)
	{
		// One per kind: choosing again replaces the stored weapon ID.
		m_headStarts[reward] = weaponId;
	}

	public void ClearHeadStartRewardsExceptShield()
	{
		// ToList takes a copy, so keys can be removed while iterating.
		foreach (HeadStartRewards reward in m_headStarts.Keys.ToList())
		{
			if (reward != HeadStartRewards.Shield)
			{
				m_headStarts.Remove(reward);
			}
		}
	}

	// The head starts chosen go to the server once the room is joined, one "pregame purchase" each, and are spent.
	public void SendHeadStarts()
	{
		foreach (KeyValuePair<HeadStartRewards, string> headStart in m_headStarts)
		{
			// PURCHASE_PREGAME: [the head start (HeadStartRewards as an int), its weapon ID (string)]
			PhotonNetwork.RaiseEvent((byte)PhotonManager.EvtCode.Player.PURCHASE_PREGAME, new object[] { (int)headStart.Key, headStart.Value }, true, RaiseEventOptions.Default);
		}
		// Cleared after sending, so nothing is sent twice.
		m_headStarts.Clear();
	}

	public int HeadStartsRequested
	{
		get { return m_headStarts.Count; }
	}

	public bool HeadStartHaveShield
	{
		get { return m_headStarts.ContainsKey(HeadStartRewards.Shield); }
	}

	// Title data "HeadStartShield", "HeadStartWeapon": the price in coins; none (0) means a rewarded video instead.
	public int PriceForHeadstart(HeadStartRewards reward)
	{
		return TitleInt("HeadStart" + reward, 0);
	}

	public string PlacementForHeadstart(HeadStartRewards reward)
	{
		return "HeadStart";
	}

	#endregion

	#region VIP, daily gems, sharing

	// VIP until the later of the server's read-only "VipExpiry" and the store receipts' expiry.
	public bool IsVip
	{
		get { return m_vipExpiry > DateTime.UtcNow; }
	}

	public void UpdateVipExpiryDateFromReceipt()
	{
		DateTime expiry = Bootstrap.Instance.Purchaser.GetExpiryForVipFromReceipts();
		if (expiry > m_vipExpiry)
		{
			m_vipExpiry = expiry;
		}
	}

	// Title data "MaxDailyGems", "MaxDailyGemsVIP" (the server's 5 and 15 where none is given).
	public int MaxDailyGems
	{
		get { return IsVip ? TitleInt("MaxDailyGemsVIP", 15) : TitleInt("MaxDailyGems", 5); }
	}

	public int PhotonMaxGems
	{
		get { return MaxDailyGems; }
	}

	// Gems picked up today (UTC), kept in user data "DailyGems" as "yyyyMMdd,count"; capped: no more than the day's maximum.
	public int GetDailyGemsCollected(bool capped)
	{
		string[] daily = (UserValue("DailyGems") ?? string.Empty).Split(',');
		int count = 0;
		// A count saved on an earlier UTC day, or a value without a count, reads as 0.
		if (daily[0] == DateTime.UtcNow.ToString("yyyyMMdd") && daily.Length > 1)
		{
			int.TryParse(daily[1], out count);
		}
		return capped ? Mathf.Min(count, MaxDailyGems) : count;
	}

	// A gem picked up in a game: it is the player's while today's count is within the maximum.
	public void AddDailyGemCollected()
	{
		int count = GetDailyGemsCollected(false) + 1;
		StoreUserData("DailyGems", DateTime.UtcNow.ToString("yyyyMMdd") + "," + count);
		// The count is stored even past the maximum, but gems are given only up to it: with a
		// maximum of 5, the sixth pickup gives nothing.
		if (count <= MaxDailyGems)
		{
			AddCurrency("GM", 1);
		}
	}

	// Title data "ShareCoins": the coins for the first share of each day (UTC, user data "LastShare").
	public int HowManyCoinsForShare
	{
		get { return TitleInt("ShareCoins", 0); }
	}

	public bool WillGetCoinsForSharing
	{
		get { return HowManyCoinsForShare > 0 && UserValue("LastShare") != DateTime.UtcNow.ToString("yyyyMMdd"); }
	}

	public void ShareForCoins(Action<bool> callback)
	{
		if (!WillGetCoinsForSharing)
		{
			callback(false);
			return;
		}
		// The day is stored before the coins are added, so a failed add still uses up today's
		// share.
		StoreUserData("LastShare", DateTime.UtcNow.ToString("yyyyMMdd"));
		AddCurrency("CN", HowManyCoinsForShare, callback);
	}

	#endregion

	private void Failed(PlayFabError error)
	{
		Debug.LogWarning(error.GenerateErrorReport());
	}

	private void Failed(PlayFabError error, Action<bool> done)
	{
		Failed(error);
		// The error is logged, then the callback gets false.
		Done(done, false);
	}

	private static void Done(Action<bool> done, bool success)
	{
		if (done != null)
		{
			done(success);
		}
	}
}
