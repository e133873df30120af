// Replacement for PlayFab.Json (the PlayFab SDK's SimpleJson: PlayFabSimpleJson, JsonObject, JsonArray): parsing and writing handed to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;
using JsonStandIn;

namespace PlayFab.Json
{
	public static class PlayFabSimpleJson
	{
		// As the SDK's parser: objects as JsonObject, arrays as JsonArray, integers as ulong (long where negative), other numbers as double.
		public static bool TryDeserializeObject(string json, out object obj)
		{
			obj = null;
			JsonElement root;
			if (!JsonText.TryParse(json, out root))
				return false;
			obj = JsonText.ToObject(root);
			return true;
		}

		public static string SerializeObject(object json)
		{
			return JsonText.Write(json);
		}
	}

	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return PlayFabSimpleJson.SerializeObject(this);
		}
	}

	public class JsonArray : List<object>
	{
		public override string ToString()
		{
			return PlayFabSimpleJson.SerializeObject(this);
		}
	}
}
