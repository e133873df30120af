// Stand-in for PlayFab's back end: the title's player accounts kept in memory (sign-in by custom id or Facebook, virtual currencies, inventory, statistics, user and read-only data, money spent).
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
	internal static class StandIn
	{
		internal class Account
		{
			public string PlayFabId;
			public string CustomId;
			public string DisplayName;
			public string FacebookToken;
			public DateTime Created;
			public DateTime? LastLogin;
			public readonly Dictionary<string, int> Currencies = new Dictionary<string, int>();
			public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
			public readonly Dictionary<string, StatisticValue> Statistics = new Dictionary<string, StatisticValue>();
			public readonly Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
			public readonly Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
			public readonly Dictionary<string, uint> ValuesToDate = new Dictionary<string, uint>();
			public uint DataVersion;
			public uint ReadOnlyDataVersion;

			// The balance, starting at the title's initial deposit for a currency this account has not held yet.
			public int Balance(string code)
			{
				int balance;
				if (!Currencies.TryGetValue(code, out balance))
				{
					PlayFabClientAPI.StandInVirtualCurrencies.TryGetValue(code, out balance);
					Currencies[code] = balance;
				}
				return balance;
			}

			// Sets the given keys (a null value removes its key), removes keysToRemove; the new version of that kind of data.
			public uint Write(bool readOnly, Dictionary<string, string> data, List<string> keysToRemove, UserDataPermission permission)
			{
				Dictionary<string, UserDataRecord> records = readOnly ? ReadOnlyData : UserData;
				if (data != null)
					foreach (KeyValuePair<string, string> pair in data)
						if (pair.Value == null)
							records.Remove(pair.Key);
						else
							records[pair.Key] = new UserDataRecord { LastUpdated = DateTime.UtcNow, Permission = permission, Value = pair.Value };
				if (keysToRemove != null)
					foreach (string key in keysToRemove)
						records.Remove(key);
				return readOnly ? ++ReadOnlyDataVersion : ++DataVersion;
			}

			// Grants a catalog item, and for a bundle the currencies it holds and one of its catalog items; adds the instances made to granted.
			public void Grant(CatalogItem item, string currency, uint price, string bundleParent, List<ItemInstance> granted)
			{
				ItemInstance instance = new ItemInstance
				{
					ItemId = item.ItemId,
					ItemClass = item.ItemClass,
					DisplayName = item.DisplayName,
					ItemInstanceId = NewId(),
					PurchaseDate = DateTime.UtcNow,
					UnitCurrency = currency,
					UnitPrice = price,
					BundleParent = bundleParent,
					BundleContents = item.Bundle == null || item.Bundle.BundledItems == null ? null : new List<string>(item.Bundle.BundledItems)
				};
				Inventory.Add(instance);
				granted.Add(instance);
				if (item.Bundle == null)
					return;
				if (item.Bundle.BundledVirtualCurrencies != null)
					foreach (KeyValuePair<string, uint> bundled in item.Bundle.BundledVirtualCurrencies)
						Currencies[bundled.Key] = (int)Math.Min((long)Balance(bundled.Key) + bundled.Value, int.MaxValue);
				// of the items bundled, one picked at random (the title's prize boxes)
				if (item.Bundle.BundledItems != null && item.Bundle.BundledItems.Count > 0)
				{
					// PlayFab itself grants every item listed in a bundle; this stub grants only
					// one of them.
					CatalogItem bundled = InCatalog(item.Bundle.BundledItems[s_random.Next(item.Bundle.BundledItems.Count)]);
					if (bundled != null)
						Grant(bundled, null, 0, instance.ItemInstanceId, granted);
				}
			}

			// A statistic keeps its last update.
			public void Update(StatisticUpdate update)
			{
				Statistics[update.StatisticName] = new StatisticValue { StatisticName = update.StatisticName, Value = update.Value };
			}
		}

		static readonly Dictionary<string, Account> s_byCustomId = new Dictionary<string, Account>();
		static readonly Dictionary<string, Account> s_byPlayFabId = new Dictionary<string, Account>();
		static readonly Random s_random = new Random();

		internal static IEnumerable<Account> Accounts { get { return s_byPlayFabId.Values; } }

		internal static Account WithCustomId(string customId)
		{
			Account account;
			s_byCustomId.TryGetValue(customId, out account);
			return account;
		}

		internal static Account Find(string playFabId)
		{
			Account account;
			s_byPlayFabId.TryGetValue(playFabId, out account);
			return account;
		}

		internal static Account WithFacebook(string token)
		{
			// Accounts are matched on the exact token string here; PlayFab resolves the token to
			// the Facebook user, so a fresh token for the same user reaches the same account.
			foreach (Account account in s_byPlayFabId.Values)
				if (account.FacebookToken == token)
					return account;
			return null;
		}

		internal static CatalogItem InCatalog(string itemId)
		{
			return PlayFabClientAPI.StandInCatalog.Find(item => item.ItemId == itemId);
		}

		// A new account gets each currency's initial deposit and the items the title gives every new player.
		internal static Account Create(string customId, string facebookToken)
		{
			Account account = new Account { PlayFabId = NewId(), CustomId = customId, FacebookToken = facebookToken, Created = DateTime.UtcNow };
			foreach (KeyValuePair<string, int> currency in PlayFabClientAPI.StandInVirtualCurrencies)
				account.Currencies[currency.Key] = currency.Value;
			foreach (string itemId in PlayFabClientAPI.StandInNewPlayerItems)
				if (InCatalog(itemId) != null)
					account.Grant(InCatalog(itemId), null, 0, null, new List<ItemInstance>());
			if (customId != null)
				s_byCustomId[customId] = account;
			s_byPlayFabId[account.PlayFabId] = account;
			return account;
		}

		internal static void Reset()
		{
			s_byCustomId.Clear();
			s_byPlayFabId.Clear();
		}

		// Sixteen hex digits, as PlayFab's ids.
		internal static string NewId()
		{
			byte[] bytes = new byte[8];
			s_random.NextBytes(bytes);
			return Convert.ToHexString(bytes);
		}

		internal static PlayFabError Error(PlayFabErrorCode code, string message)
		{
			return new PlayFabError { HttpCode = code == PlayFabErrorCode.NotAuthenticated ? 401 : 400, HttpStatus = code == PlayFabErrorCode.NotAuthenticated ? "Unauthorized" : "BadRequest", Error = code, ErrorMessage = message };
		}

		internal static ItemInstance Copy(ItemInstance item)
		{
			return new ItemInstance
			{
				Annotation = item.Annotation,
				BundleContents = item.BundleContents == null ? null : new List<string>(item.BundleContents),
				BundleParent = item.BundleParent,
				CatalogVersion = item.CatalogVersion,
				CustomData = item.CustomData == null ? null : new Dictionary<string, string>(item.CustomData),
				DisplayName = item.DisplayName,
				Expiration = item.Expiration,
				ItemClass = item.ItemClass,
				ItemId = item.ItemId,
				ItemInstanceId = item.ItemInstanceId,
				PurchaseDate = item.PurchaseDate,
				RemainingUses = item.RemainingUses,
				UnitCurrency = item.UnitCurrency,
				UnitPrice = item.UnitPrice,
				UsesIncrementedBy = item.UsesIncrementedBy
			};
		}

		internal static CatalogItem Copy(CatalogItem item)
		{
			return new CatalogItem
			{
				ItemId = item.ItemId,
				ItemClass = item.ItemClass,
				DisplayName = item.DisplayName,
				VirtualCurrencyPrices = item.VirtualCurrencyPrices == null ? null : new Dictionary<string, uint>(item.VirtualCurrencyPrices),
				Bundle = item.Bundle == null ? null : new CatalogItemBundleInfo
				{
					BundledItems = item.Bundle.BundledItems == null ? null : new List<string>(item.Bundle.BundledItems),
					BundledVirtualCurrencies = item.Bundle.BundledVirtualCurrencies == null ? null : new Dictionary<string, uint>(item.Bundle.BundledVirtualCurrencies)
				}
			};
		}

		// The records asked for (all where keys is null or empty), copied; only the public ones where another player reads them.
		internal static Dictionary<string, UserDataRecord> Records(Dictionary<string, UserDataRecord> from, List<string> keys, bool publicOnly)
		{
			Dictionary<string, UserDataRecord> records = new Dictionary<string, UserDataRecord>();
			foreach (KeyValuePair<string, UserDataRecord> pair in from)
				if ((keys == null || keys.Count == 0 || keys.Contains(pair.Key)) && (!publicOnly || pair.Value.Permission == UserDataPermission.Public))
					records[pair.Key] = new UserDataRecord { LastUpdated = pair.Value.LastUpdated, Permission = pair.Value.Permission, Value = pair.Value.Value };
			return records;
		}
	}
}
