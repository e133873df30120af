// Stand-in for the PlayFab client SDK's PlayFabClientAPI: each call is served at once by the accounts that StandIn keeps in memory and answers through its callbacks on the next frame, as the SDK's web requests do.
using System;
using System.Collections.Generic;
using PlayFab.AdminModels;
using PlayFab.ClientModels;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		// What the title has been given, set by the host or a test: its title data, its virtual currencies with each one's initial deposit
		// (while none is given, any currency code is taken), and how each statistic keeps its updates (Last where none is given).
		public static Dictionary<string, string> StandInTitleData = new Dictionary<string, string>();
		public static Dictionary<string, int> StandInVirtualCurrencies = new Dictionary<string, int>();
		public static Dictionary<string, StatisticAggregationMethod> StandInStatisticAggregation = new Dictionary<string, StatisticAggregationMethod>();
		// Custom ids whose accounts the title has banned: their log-in is refused with AccountBanned.
		public static HashSet<string> StandInBannedCustomIds = new HashSet<string>();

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
			StandInStatisticAggregation = new Dictionary<string, StatisticAggregationMethod>();
			StandInBannedCustomIds = new HashSet<string>();
		}

		public static bool IsClientLoggedIn()
		{
			return s_sessionTicket != null;
		}

		// The answer comes on the next frame: the result to resultCallback, or the error to errorCallback (logged where there is none).
		static void Answer<TResult>(string api, PlayFabRequestCommon request, TResult result, PlayFabError error, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData, Action delivered = null) where TResult : PlayFabResultCommon
		{
			if (error != null)
			{
				error.ApiEndpoint = "/Client/" + api;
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

		static StandIn.Account Player(out PlayFabError error)
		{
			error = s_player == null ? StandIn.Error(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method") : null;
			return s_player;
		}

		static PlayFabError CheckCurrency(string code, int amount)
		{
			if (string.IsNullOrEmpty(code) || amount < 0)
				return StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			if (StandInVirtualCurrencies.Count > 0 && !StandInVirtualCurrencies.ContainsKey(code))
				return StandIn.Error(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency " + code);
			return null;
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error = null;
			LoginResult result = null;
			StandIn.Account account = null;
			if (request == null || string.IsNullOrEmpty(request.CustomId))
				error = StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			else if (StandInBannedCustomIds.Contains(request.CustomId))
				error = StandIn.Error(PlayFabErrorCode.AccountBanned, "The account making this request is currently banned");
			else
			{
				account = StandIn.WithCustomId(request.CustomId);
				bool created = false;
				if (account == null && request.CreateAccount == true)
				{
					account = StandIn.Create(request.CustomId);
					created = true;
				}
				if (account == null)
					error = StandIn.Error(PlayFabErrorCode.AccountNotFound, "User not found");
				else
				{
					result = new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = account.PlayFabId + "-" + StandIn.NewId(), NewlyCreated = created, LastLoginTime = account.LastLogin };
					account.LastLogin = DateTime.UtcNow;
				}
			}
			Answer("LoginWithCustomID", request, result, error, resultCallback, errorCallback, customData, () =>
			{
				s_player = account;
				s_sessionTicket = result.SessionTicket;
			});
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			GetTitleDataResult result = null;
			if (Player(out error) != null)
			{
				result = new GetTitleDataResult { Data = new Dictionary<string, string>() };
				foreach (KeyValuePair<string, string> pair in StandInTitleData)
					if (request == null || request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(pair.Key))
						result.Data[pair.Key] = pair.Value;
			}
			Answer("GetTitleData", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			GetData("GetUserData", false, request, resultCallback, errorCallback, customData);
		}

		public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			GetData("GetUserReadOnlyData", true, request, resultCallback, errorCallback, customData);
		}

		static void GetData(string api, bool readOnly, GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData)
		{
			PlayFabError error;
			GetUserDataResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
			{
				StandIn.Account owner = request == null || string.IsNullOrEmpty(request.PlayFabId) ? player : StandIn.Find(request.PlayFabId);
				if (owner == null)
					error = StandIn.Error(PlayFabErrorCode.AccountNotFound, "User not found");
				else
					result = new GetUserDataResult
					{
						Data = StandIn.Records(readOnly ? owner.ReadOnlyData : owner.UserData, request == null ? null : request.Keys, owner != player),
						DataVersion = readOnly ? owner.ReadOnlyDataVersion : owner.DataVersion
					};
			}
			Answer(api, request, result, error, resultCallback, errorCallback, customData);
		}

		// A key given a null value is removed, as are the keys in KeysToRemove.
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			UpdateUserDataResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null && request == null)
				error = StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			else if (player != null)
				result = new UpdateUserDataResult { DataVersion = player.Write(false, request.Data, request.KeysToRemove, request.Permission ?? UserDataPermission.Private) };
			Answer("UpdateUserData", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			GetUserInventoryResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
			{
				foreach (string code in StandInVirtualCurrencies.Keys)
					player.Balance(code);
				result = new GetUserInventoryResult { Inventory = player.Inventory.ConvertAll(StandIn.Copy), VirtualCurrency = new Dictionary<string, int>(player.Currencies) };
			}
			Answer("GetUserInventory", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			ModifyUserVirtualCurrencyResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
				error = request == null ? StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters") : CheckCurrency(request.VirtualCurrency, request.Amount);
			if (player != null && error == null)
			{
				int before = player.Balance(request.VirtualCurrency);
				int balance = (int)Math.Min((long)before + request.Amount, int.MaxValue);
				player.Currencies[request.VirtualCurrency] = balance;
				result = new ModifyUserVirtualCurrencyResult { PlayFabId = player.PlayFabId, VirtualCurrency = request.VirtualCurrency, Balance = balance, BalanceChange = balance - before };
			}
			Answer("AddUserVirtualCurrency", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			ModifyUserVirtualCurrencyResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
				error = request == null ? StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters") : CheckCurrency(request.VirtualCurrency, request.Amount);
			if (player != null && error == null)
			{
				int before = player.Balance(request.VirtualCurrency);
				if (before < request.Amount)
					error = StandIn.Error(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
				else
				{
					player.Currencies[request.VirtualCurrency] = before - request.Amount;
					result = new ModifyUserVirtualCurrencyResult { PlayFabId = player.PlayFabId, VirtualCurrency = request.VirtualCurrency, Balance = before - request.Amount, BalanceChange = -request.Amount };
				}
			}
			Answer("SubtractUserVirtualCurrency", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			GetPlayerStatisticsResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
			{
				result = new GetPlayerStatisticsResult { Statistics = new List<StatisticValue>() };
				foreach (StatisticValue stat in player.Statistics.Values)
					if (request == null || request.StatisticNames == null || request.StatisticNames.Count == 0 || request.StatisticNames.Contains(stat.StatisticName))
						result.Statistics.Add(new StatisticValue { StatisticName = stat.StatisticName, Value = stat.Value, Version = stat.Version });
			}
			Answer("GetPlayerStatistics", request, result, error, resultCallback, errorCallback, customData);
		}

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			UpdatePlayerStatisticsResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null && (request == null || request.Statistics == null || request.Statistics.Exists(s => s == null || string.IsNullOrEmpty(s.StatisticName))))
				error = StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			else if (player != null)
			{
				foreach (StatisticUpdate update in request.Statistics)
					player.Update(update);
				result = new UpdatePlayerStatisticsResult();
			}
			Answer("UpdatePlayerStatistics", request, result, error, resultCallback, errorCallback, customData);
		}

		// A display name is 3 to 25 characters and not another player's.
		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabError error;
			UpdateUserTitleDisplayNameResult result = null;
			StandIn.Account player = Player(out error);
			if (player != null)
			{
				string name = request == null ? null : request.DisplayName;
				if (name == null || name.Length < 3 || name.Length > 25)
					error = StandIn.Error(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
				else
				{
					foreach (StandIn.Account other in StandIn.Accounts)
						if (other != player && other.DisplayName == name)
							error = StandIn.Error(PlayFabErrorCode.NameNotAvailable, "Name not available");
					if (error == null)
					{
						player.DisplayName = name;
						result = new UpdateUserTitleDisplayNameResult { DisplayName = name };
					}
				}
			}
			Answer("UpdateUserTitleDisplayName", request, result, error, resultCallback, errorCallback, customData);
		}
	}
}
