// Stand-in for the PlayFab client SDK's PlayFabClientAPI: each call is served at once by the accounts that StandIn keeps in memory and answers through its callbacks on the next frame, as the SDK's web requests do.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PlayFab.ClientModels;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		// What the title has been given, set by the host or a test: its title data, its virtual currencies with each one's initial deposit
		// (while none is given, any currency code is taken).
		public static Dictionary<string, string> StandInTitleData = new Dictionary<string, string>();
		public static Dictionary<string, int> StandInVirtualCurrencies = new Dictionary<string, int>();
		// Custom ids whose accounts the title has banned: their log-in is refused with AccountBanned.
		public static HashSet<string> StandInBannedCustomIds = new HashSet<string>();
		// The title's catalog, the catalog items it gives every new player, and its news.
		public static List<CatalogItem> StandInCatalog = new List<CatalogItem>();
		public static List<string> StandInNewPlayerItems = new List<string>();
		public static List<TitleNewsItem> StandInTitleNews = new List<TitleNewsItem>();

		static HashSet<string> s_approvedReceipts = new HashSet<string>();
		static HashSet<string> s_usedReceipts = new HashSet<string>();

		static StandIn.Account s_player;
		static string s_sessionTicket;

		// Forgets every account, the session and what the title was given.
		public static void StandInReset()
		{
			StandIn.Reset();
			s_player = null;
			s_sessionTicket = null;
			StandInTitleData = new Dictionary<string, string>();
			StandInVirtualCurrencies = new Dictionary<string, int>();
			StandInBannedCustomIds = new HashSet<string>();
			StandInCatalog = new List<CatalogItem>();
			StandInNewPlayerItems = new List<string>();
			StandInTitleNews = new List<TitleNewsItem>();
			s_approvedReceipts = new HashSet<string>();
			s_usedReceipts = new HashSet<string>();
		}

		// For tests only: the store's receipt of a purchase that was paid. A receipt validates only once a test has approved it, and only once.
		public static void StandInApproveReceipt(string receipt)
		{
			s_approvedReceipts.Add(receipt);
		}

		// The title's server writing a player's read-only data (the server API's UpdateUserReadOnlyData), for the host or a test.
		public static void StandInUpdateReadOnlyData(string playFabId, Dictionary<string, string> data)
		{
			StandIn.Find(playFabId).Write(true, data, null, UserDataPermission.Private);
		}

		// The answer comes on the next frame: the result to resultCallback, or the error to errorCallback (logged where there is none).
		static void Answer<TResult>(string api, PlayFabRequestCommon request, TResult result, PlayFabError error, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData, Action delivered = null, string service = "Client") where TResult : PlayFabResultCommon
		{
			if (error != null)
			{
				error.ApiEndpoint = "/" + service + "/" + api;
				error.CustomData = customData;
			}
			else
			{
				result.Request = request;
				result.CustomData = customData;
			}
			Engine.NextFrame(() =>
			{
				try
				{
					if (error == null)
					{
						if (delivered != null)
							delivered();
						if (resultCallback != null)
							resultCallback(result);
					}
					else if (errorCallback != null)
						errorCallback(error);
					else
						Debug.LogError(error.GenerateErrorReport());
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			});
		}

		// A call of the logged-in player (refused with NotAuthenticated where none is): serve answers with the result, or with the error
		// that refuses the call.
		internal static void Serve<TResult>(PlayFabRequestCommon request, Func<StandIn.Account, object> serve, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData, [CallerMemberName] string api = null, string service = "Client") where TResult : PlayFabResultCommon
		{
			object answer = s_player == null ? StandIn.Error(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method") : serve(s_player);
			Answer(api, request, answer as TResult, answer as PlayFabError, resultCallback, errorCallback, customData, null, service);
		}

		internal static PlayFabError InvalidParams()
		{
			return StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
		}

		static PlayFabError CheckCurrency(string code, int amount)
		{
			if (string.IsNullOrEmpty(code) || amount < 0)
				return InvalidParams();
			if (StandInVirtualCurrencies.Count > 0 && !StandInVirtualCurrencies.ContainsKey(code))
				return StandIn.Error(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency " + code);
			return null;
		}

		/// <summary>
		/// extraHeaders is never read here, nor in any call of this class; the SDK adds them to the
		/// request's HTTP headers.
		/// </summary>
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error = null;
			StandIn.Account account = null;
			bool created = false;
			if (request == null || string.IsNullOrEmpty(request.CustomId))
				error = InvalidParams();
			else if (StandInBannedCustomIds.Contains(request.CustomId))
				error = StandIn.Error(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
			else
			{
				account = StandIn.WithCustomId(request.CustomId);
				if (account == null && request.CreateAccount == true)
				{
					account = StandIn.Create(request.CustomId, null);
					created = true;
				}
			}
			LogIn("LoginWithCustomID", request, account, created, error, resultCallback, errorCallback, customData);
		}

		// The access token stands for its Facebook user: there is no Facebook here to ask whose token it is.
		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error = null;
			StandIn.Account account = null;
			bool created = false;
			if (request == null || string.IsNullOrEmpty(request.AccessToken))
				error = InvalidParams();
			else
			{
				account = StandIn.WithFacebook(request.AccessToken);
				if (account == null && request.CreateAccount == true)
				{
					account = StandIn.Create(null, request.AccessToken);
					created = true;
				}
				if (account != null && account.CustomId != null && StandInBannedCustomIds.Contains(account.CustomId))
					error = StandIn.Error(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
			}
			LogIn("LoginWithFacebook", request, account, created, error, resultCallback, errorCallback, customData);
		}

		static void LogIn(string api, PlayFabRequestCommon request, StandIn.Account account, bool created, PlayFabError error, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData)
		{
			LoginResult result = null;
			if (error == null && account == null)
				error = StandIn.Error(PlayFabErrorCode.AccountNotFound, "User not found");
			else if (error == null)
			{
				result = new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = account.PlayFabId + "-" + StandIn.NewId(), NewlyCreated = created, LastLoginTime = account.LastLogin };
				account.LastLogin = DateTime.UtcNow;
			}
			Answer(api, request, result, error, resultCallback, errorCallback, customData, () =>
			{
				s_player = account;
				s_sessionTicket = result.SessionTicket;
			});
		}

		// An account holds one Facebook user; ForceLink takes the user from the account that holds it.
		public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				if (request == null || string.IsNullOrEmpty(request.AccessToken))
					return InvalidParams();
				StandIn.Account holder = StandIn.WithFacebook(request.AccessToken);
				if (player.FacebookToken != null && player.FacebookToken != request.AccessToken)
					return StandIn.Error(PlayFabErrorCode.AccountAlreadyLinked, "The account is already linked to another Facebook user");
				if (holder != null && holder != player && request.ForceLink != true)
					return StandIn.Error(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "The Facebook user is already linked to another account");
				if (holder != null)
					holder.FacebookToken = null;
				player.FacebookToken = request.AccessToken;
				return new LinkFacebookAccountResult();
			}, resultCallback, errorCallback, customData);
		}

		// All the fields the title's client asks for; a player's custom id and Facebook user among the linked accounts.
		public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				StandIn.Account owner = Owner(player, request == null ? null : request.PlayFabId);
				if (owner == null)
					return StandIn.Error(PlayFabErrorCode.AccountNotFound, "User not found");
				// ProfileConstraints is never read, so every field comes back, while the service
				// fills only those the constraints ask to show.
				PlayerProfileModel profile = new PlayerProfileModel { PlayerId = owner.PlayFabId, Created = owner.Created, DisplayName = owner.DisplayName, LinkedAccounts = new List<LinkedPlatformAccountModel>(), ValuesToDate = new List<ValueToDateModel>() };
				if (owner.CustomId != null)
					profile.LinkedAccounts.Add(new LinkedPlatformAccountModel { Platform = LoginIdentityProvider.Custom, PlatformUserId = owner.CustomId });
				if (owner.FacebookToken != null)
					profile.LinkedAccounts.Add(new LinkedPlatformAccountModel { Platform = LoginIdentityProvider.Facebook, PlatformUserId = owner.FacebookToken });
				foreach (KeyValuePair<string, uint> value in owner.ValuesToDate)
					profile.ValuesToDate.Add(new ValueToDateModel { Currency = value.Key, TotalValue = value.Value, TotalValueAsDecimal = (value.Value / 100m).ToString(System.Globalization.CultureInfo.InvariantCulture) });
				return new GetPlayerProfileResult { PlayerProfile = profile };
			}, resultCallback, errorCallback, customData);
		}

		// The player asked for by id, or the one logged in where none is named; null where no account has the id.
		static StandIn.Account Owner(StandIn.Account player, string playFabId)
		{
			return string.IsNullOrEmpty(playFabId) ? player : StandIn.Find(playFabId);
		}

		// The title's news, newest first, Count of them (10 where none is given).
		public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				List<TitleNewsItem> news = StandInTitleNews.ConvertAll(item => new TitleNewsItem { Body = item.Body, NewsId = item.NewsId, Timestamp = item.Timestamp, Title = item.Title });
				news.Sort((a, b) => b.Timestamp.CompareTo(a.Timestamp));
				int count = request == null || request.Count == null ? 10 : request.Count.Value;
				return new GetTitleNewsResult { News = news.GetRange(0, Math.Min(Math.Max(count, 0), news.Count)) };
			}, resultCallback, errorCallback, customData);
		}

		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player => new GetCatalogItemsResult { Catalog = StandInCatalog.ConvertAll(StandIn.Copy) }, resultCallback, errorCallback, customData);
		}

		// Buys a catalog item at its price in the currency asked for: the price leaves the balance (refused where the balance is short),
		// and the item is granted, for a bundle with the items and currencies it holds.
		public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				CatalogItem item = request == null ? null : StandIn.InCatalog(request.ItemId);
				uint price = 0;
				if (request == null || string.IsNullOrEmpty(request.VirtualCurrency))
					return InvalidParams();
				if (item == null)
					return StandIn.Error(PlayFabErrorCode.ItemNotFound, "Item not found");
				if (item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price))
					return StandIn.Error(PlayFabErrorCode.WrongVirtualCurrency, "The item is not sold for " + request.VirtualCurrency);
				if (request.Price != price)
					return StandIn.Error(PlayFabErrorCode.WrongPrice, "The item's price is " + price);
				if (player.Balance(request.VirtualCurrency) < price)
					return StandIn.Error(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
				player.Currencies[request.VirtualCurrency] -= (int)price;
				List<ItemInstance> granted = new List<ItemInstance>();
				player.Grant(item, request.VirtualCurrency, price, null, granted);
				return new PurchaseItemResult { Items = granted.ConvertAll(StandIn.Copy) };
			}, resultCallback, errorCallback, customData);
		}

		// The player's own item of that instance id, or the error that refuses it.
		internal static object OwnItem(StandIn.Account player, string playFabId, string itemInstanceId)
		{
			ItemInstance item = player.Inventory.Find(i => i.ItemInstanceId == itemInstanceId);
			if (string.IsNullOrEmpty(itemInstanceId) || (!string.IsNullOrEmpty(playFabId) && playFabId != player.PlayFabId))
				return InvalidParams();
			if (item == null)
				return StandIn.Error(PlayFabErrorCode.ItemNotOwned, "Item not owned");
			return item;
		}

		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player => request == null ? InvalidParams() : Validate(player, request.ReceiptJson, request.CurrencyCode, request.PurchasePrice ?? 0) ?? (object)new ValidateGooglePlayPurchaseResult(), resultCallback, errorCallback, customData);
		}

		public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player => request == null ? InvalidParams() : Validate(player, request.ReceiptData, request.CurrencyCode, (uint)Math.Max(request.PurchasePrice, 0)) ?? (object)new ValidateIOSReceiptResult(), resultCallback, errorCallback, customData);
		}

		// A receipt is good only where a test approved it, and only the first time; the price (in hundredths) is added to what the player has spent in that currency.
		// Nothing is granted: the title's catalog holds no real-money products.
		static PlayFabError Validate(StandIn.Account player, string receipt, string currency, uint price)
		{
			if (string.IsNullOrEmpty(receipt) || string.IsNullOrEmpty(currency))
				return InvalidParams();
			if (s_usedReceipts.Contains(receipt))
				return StandIn.Error(PlayFabErrorCode.ReceiptAlreadyUsed, "Receipt already used");
			if (!s_approvedReceipts.Contains(receipt))
				return StandIn.Error(PlayFabErrorCode.InvalidReceipt, "Invalid receipt");
			s_usedReceipts.Add(receipt);
			uint spent;
			player.ValuesToDate.TryGetValue(currency, out spent);
			player.ValuesToDate[currency] = spent + price;
			return null;
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				GetTitleDataResult result = new GetTitleDataResult { Data = new Dictionary<string, string>() };
				foreach (KeyValuePair<string, string> pair in StandInTitleData)
					if (request == null || request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(pair.Key))
						result.Data[pair.Key] = pair.Value;
				return result;
			}, resultCallback, errorCallback, customData);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			GetData(false, request, resultCallback, errorCallback, customData);
		}

		public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			GetData(true, request, resultCallback, errorCallback, customData);
		}

		static void GetData(bool readOnly, GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData, [CallerMemberName] string api = null)
		{
			Serve(request, player =>
			{
				StandIn.Account owner = Owner(player, request == null ? null : request.PlayFabId);
				if (owner == null)
					return StandIn.Error(PlayFabErrorCode.AccountNotFound, "User not found");
				return new GetUserDataResult
				{
					Data = StandIn.Records(readOnly ? owner.ReadOnlyData : owner.UserData, request == null ? null : request.Keys, owner != player),
					DataVersion = readOnly ? owner.ReadOnlyDataVersion : owner.DataVersion
				};
			}, resultCallback, errorCallback, customData, api);
		}

		// A key given a null value is removed, as are the keys in KeysToRemove.
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player => request == null ? InvalidParams() : new UpdateUserDataResult { DataVersion = player.Write(false, request.Data, request.KeysToRemove, request.Permission ?? UserDataPermission.Private) }, resultCallback, errorCallback, customData);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				foreach (string code in StandInVirtualCurrencies.Keys)
					player.Balance(code);
				return new GetUserInventoryResult { Inventory = player.Inventory.ConvertAll(StandIn.Copy), VirtualCurrency = new Dictionary<string, int>(player.Currencies) };
			}, resultCallback, errorCallback, customData);
		}

		public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			ModifyCurrency(request, request?.VirtualCurrency, request == null ? 0 : request.Amount, false, resultCallback, errorCallback, customData);
		}

		public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			ModifyCurrency(request, request?.VirtualCurrency, request == null ? 0 : request.Amount, true, resultCallback, errorCallback, customData);
		}

		// Adds to the balance (capped at the largest int), or takes from it when it holds enough.
		static void ModifyCurrency(PlayFabRequestCommon request, string currency, int amount, bool subtract, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData, [CallerMemberName] string api = null)
		{
			Serve(request, player =>
			{
				PlayFabError error = request == null ? InvalidParams() : CheckCurrency(currency, amount);
				if (error != null)
					return error;
				int before = player.Balance(currency);
				if (subtract && before < amount)
					return StandIn.Error(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
				int balance = subtract ? before - amount : (int)Math.Min((long)before + amount, int.MaxValue);
				player.Currencies[currency] = balance;
				return new ModifyUserVirtualCurrencyResult { PlayFabId = player.PlayFabId, VirtualCurrency = currency, Balance = balance, BalanceChange = balance - before };
			}, resultCallback, errorCallback, customData, api);
		}

		public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				GetPlayerStatisticsResult result = new GetPlayerStatisticsResult { Statistics = new List<StatisticValue>() };
				foreach (StatisticValue stat in player.Statistics.Values)
					if (request == null || request.StatisticNames == null || request.StatisticNames.Count == 0 || request.StatisticNames.Contains(stat.StatisticName))
						result.Statistics.Add(new StatisticValue { StatisticName = stat.StatisticName, Value = stat.Value, Version = stat.Version });
				return result;
			}, resultCallback, errorCallback, customData);
		}

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				if (request == null || request.Statistics == null || request.Statistics.Exists(s => s == null || string.IsNullOrEmpty(s.StatisticName)))
					return InvalidParams();
				foreach (StatisticUpdate update in request.Statistics)
					player.Update(update);
				return new UpdatePlayerStatisticsResult();
			}, resultCallback, errorCallback, customData);
		}

		// A display name is 3 to 25 characters and not another player's.
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Serve(request, player =>
			{
				string name = request == null ? null : request.DisplayName;
				if (name == null || name.Length < 3 || name.Length > 25)
					return InvalidParams();
				foreach (StandIn.Account other in StandIn.Accounts)
					if (other != player && other.DisplayName == name)
						return StandIn.Error(PlayFabErrorCode.NameNotAvailable, "Name not available");
				player.DisplayName = name;
				return new UpdateUserTitleDisplayNameResult { DisplayName = name };
			}, resultCallback, errorCallback, customData);
		}
	}
}
