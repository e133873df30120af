// Stand-in for the PlayFab SDK's request and result models (PlayFab.SharedModels, PlayFab.ClientModels), in the SDK's own shapes, for the calls the stand-in answers.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.SharedModels
{
	public class PlayFabRequestCommon
	{
	}

	public class PlayFabResultCommon
	{
		public PlayFabRequestCommon Request;
		public object CustomData;
	}
}

namespace PlayFab.ClientModels
{
	/// <summary>
	/// Only CustomId and CreateAccount are here; the SDK's request also takes fields such as
	/// TitleId and InfoRequestParameters, which this stub has no place for.
	/// </summary>
	public class LoginWithCustomIDRequest : PlayFabRequestCommon
	{
		public bool? CreateAccount;
		public string CustomId;
	}

	/// <summary>
	/// The SDK's result also carries InfoResultPayload, the data asked for through
	/// InfoRequestParameters; this stub has no such field.
	/// </summary>
	public class LoginResult : PlayFabResultCommon
	{
		public DateTime? LastLoginTime;
		public bool NewlyCreated;
		public string PlayFabId;
		public string SessionTicket;
	}

	public class GetTitleDataRequest : PlayFabRequestCommon
	{
		public List<string> Keys;
	}

	public class GetTitleDataResult : PlayFabResultCommon
	{
		public Dictionary<string, string> Data;
	}

	public enum UserDataPermission
	{
		Private,
		Public
	}

	public class UserDataRecord
	{
		public DateTime LastUpdated;
		public UserDataPermission? Permission;
		public string Value;
	}

	public class GetUserDataRequest : PlayFabRequestCommon
	{
		public List<string> Keys;
		public string PlayFabId;
	}

	public class GetUserDataResult : PlayFabResultCommon
	{
		public Dictionary<string, UserDataRecord> Data;
		public uint DataVersion;
	}

	public class UpdateUserDataRequest : PlayFabRequestCommon
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
		public UserDataPermission? Permission;
	}

	public class UpdateUserDataResult : PlayFabResultCommon
	{
		public uint DataVersion;
	}

	public class ItemInstance
	{
		public string Annotation;
		public List<string> BundleContents;
		public string BundleParent;
		public string CatalogVersion;
		public Dictionary<string, string> CustomData;
		public string DisplayName;
		public DateTime? Expiration;
		public string ItemClass;
		public string ItemId;
		public string ItemInstanceId;
		public DateTime? PurchaseDate;
		public int? RemainingUses;
		public string UnitCurrency;
		public uint UnitPrice;
		public int? UsesIncrementedBy;
	}

	public class GetUserInventoryRequest : PlayFabRequestCommon
	{
	}

	public class GetUserInventoryResult : PlayFabResultCommon
	{
		public List<ItemInstance> Inventory;
		public Dictionary<string, int> VirtualCurrency;
	}

	public class AddUserVirtualCurrencyRequest : PlayFabRequestCommon
	{
		public int Amount;
		public string VirtualCurrency;
	}

	public class SubtractUserVirtualCurrencyRequest : PlayFabRequestCommon
	{
		public int Amount;
		public string VirtualCurrency;
	}

	public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon
	{
		public int Balance;
		public int BalanceChange;
		public string PlayFabId;
		public string VirtualCurrency;
	}

	public class StatisticValue
	{
		public string StatisticName;
		public int Value;
		public uint Version;
	}

	public class StatisticUpdate
	{
		public string StatisticName;
		public int Value;
	}

	public class GetPlayerStatisticsRequest : PlayFabRequestCommon
	{
		public List<string> StatisticNames;
	}

	public class GetPlayerStatisticsResult : PlayFabResultCommon
	{
		public List<StatisticValue> Statistics;
	}

	public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
	{
		public List<StatisticUpdate> Statistics;
	}

	public class UpdatePlayerStatisticsResult : PlayFabResultCommon
	{
	}

	public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
	{
		public string DisplayName;
	}

	public class LoginWithFacebookRequest : PlayFabRequestCommon
	{
		public string AccessToken;
		public bool? CreateAccount;
	}

	public class LinkFacebookAccountRequest : PlayFabRequestCommon
	{
		public string AccessToken;
		public bool? ForceLink;
	}

	public class LinkFacebookAccountResult : PlayFabResultCommon
	{
	}

	public enum LoginIdentityProvider
	{
		Custom = 2,
		Facebook = 9
	}

	public class LinkedPlatformAccountModel
	{
		public LoginIdentityProvider? Platform;
		public string PlatformUserId;
	}

	public class ValueToDateModel
	{
		public string Currency;
		public uint TotalValue;
		public string TotalValueAsDecimal;
	}

	public class PlayerProfileViewConstraints
	{
		public bool ShowCreated;
		public bool ShowDisplayName;
		public bool ShowLinkedAccounts;
		public bool ShowValuesToDate;
	}

	public class PlayerProfileModel
	{
		public DateTime? Created;
		public string DisplayName;
		public List<LinkedPlatformAccountModel> LinkedAccounts;
		public string PlayerId;
		public List<ValueToDateModel> ValuesToDate;
	}

	public class GetPlayerProfileRequest : PlayFabRequestCommon
	{
		public string PlayFabId;
		public PlayerProfileViewConstraints ProfileConstraints;
	}

	public class GetPlayerProfileResult : PlayFabResultCommon
	{
		public PlayerProfileModel PlayerProfile;
	}

	public class TitleNewsItem
	{
		public string Body;
		public string NewsId;
		public DateTime Timestamp;
		public string Title;
	}

	public class GetTitleNewsRequest : PlayFabRequestCommon
	{
		public int? Count;
	}

	public class GetTitleNewsResult : PlayFabResultCommon
	{
		public List<TitleNewsItem> News;
	}

	public class CatalogItemBundleInfo
	{
		public List<string> BundledItems;
		public Dictionary<string, uint> BundledVirtualCurrencies;
	}

	public class CatalogItem
	{
		public CatalogItemBundleInfo Bundle;
		public string DisplayName;
		public string ItemClass;
		public string ItemId;
		public Dictionary<string, uint> VirtualCurrencyPrices;
	}

	/// <summary>
	/// Empty in this stub, while the SDK's request has a CatalogVersion to pick which catalog to
	/// read.
	/// </summary>
	public class GetCatalogItemsRequest : PlayFabRequestCommon
	{
	}

	public class GetCatalogItemsResult : PlayFabResultCommon
	{
		public List<CatalogItem> Catalog;
	}

	/// <summary>
	/// The SDK's request also has CatalogVersion and StoreId; this stub cannot name a catalog
	/// version or a store.
	/// </summary>
	public class PurchaseItemRequest : PlayFabRequestCommon
	{
		public string ItemId;
		public int Price;
		public string VirtualCurrency;
	}

	public class PurchaseItemResult : PlayFabResultCommon
	{
		public List<ItemInstance> Items;
	}

	public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
	{
		public string CurrencyCode;
		public uint? PurchasePrice;
		public string ReceiptJson;
	}

	public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
	{
	}

	public class ValidateIOSReceiptRequest : PlayFabRequestCommon
	{
		public string CurrencyCode;
		public int PurchasePrice;
		public string ReceiptData;
	}

	public class ValidateIOSReceiptResult : PlayFabResultCommon
	{
	}
}
