// Stand-in for the PlayFab SDK's PlayFabServerAPI and its models (PlayFab.ServerModels): the two item calls the game makes, served for the logged-in player's own items by the accounts that StandIn keeps, as the client calls are.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.ServerModels;
using PlayFab.SharedModels;

namespace PlayFab
{
	public static class PlayFabServerAPI
	{
		/// <summary>
		/// Both calls here ignore extraHeaders, unlike the PlayFab SDK, which sends them as extra
		/// HTTP headers with the request.
		/// </summary>
		public static void RevokeInventoryItem(RevokeInventoryItemRequest request, Action<RevokeInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabClientAPI.Serve(request, player =>
			{
				object item = PlayFabClientAPI.OwnItem(player, request == null ? null : request.PlayFabId, request == null ? null : request.ItemInstanceId);
				if (item is PlayFabError)
					return item;
				player.Inventory.Remove((ItemInstance)item);
				return new RevokeInventoryResult();
			}, resultCallback, errorCallback, customData, service: "Server");
		}

		// A key given a null value is removed, as are the keys in KeysToRemove.
		public static void UpdateUserInventoryItemCustomData(UpdateUserInventoryItemDataRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			PlayFabClientAPI.Serve(request, player =>
			{
				object owned = PlayFabClientAPI.OwnItem(player, request == null ? null : request.PlayFabId, request == null ? null : request.ItemInstanceId);
				ItemInstance item = owned as ItemInstance;
				if (item == null)
					return owned;
				if (item.CustomData == null)
					item.CustomData = new Dictionary<string, string>();
				if (request.Data != null)
					foreach (KeyValuePair<string, string> pair in request.Data)
						if (pair.Value == null)
							item.CustomData.Remove(pair.Key);
						else
							item.CustomData[pair.Key] = pair.Value;
				if (request.KeysToRemove != null)
					foreach (string key in request.KeysToRemove)
						item.CustomData.Remove(key);
				return new EmptyResponse();
			}, resultCallback, errorCallback, customData, service: "Server");
		}
	}
}

namespace PlayFab.ServerModels
{
	public class RevokeInventoryItemRequest : PlayFabRequestCommon
	{
		public string ItemInstanceId;
		public string PlayFabId;
	}

	public class RevokeInventoryResult : PlayFabResultCommon
	{
	}

	public class UpdateUserInventoryItemDataRequest : PlayFabRequestCommon
	{
		public Dictionary<string, string> Data;
		public string ItemInstanceId;
		public List<string> KeysToRemove;
		public string PlayFabId;
	}

	public class EmptyResponse : PlayFabResultCommon
	{
	}
}
