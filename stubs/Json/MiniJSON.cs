// Replacement for MiniJSON (Json.Deserialize and Json.Serialize): parsing and writing handed to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;
using JsonStandIn;

namespace MiniJSON
{
	public static class Json
	{
		// Dictionary<string, object>, List<object>, string, long, double, bool or null; null where the text is not JSON.
		public static object Deserialize(string json)
		{
			JsonElement root;
			if (!JsonText.TryParse(json, out root))
				return null;
			return JsonText.ToObject(root, () => new Dictionary<string, object>(), () => new List<object>(), false);
		}

		public static string Serialize(object obj)
		{
			return JsonText.Write(obj);
		}
	}
}
