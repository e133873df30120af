// Shared by the JSON replacements (JSONObject, PlayFab.Json): reading and writing handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JsonStandIn
{
	internal static class JsonText
	{
		static readonly JsonDocumentOptions s_read = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		static readonly JsonWriterOptions s_write = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// False where the text is empty or not JSON.
		internal static bool TryParse(string text, out JsonElement root)
		{
			root = default(JsonElement);
			if (string.IsNullOrWhiteSpace(text))
				return false;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(text, s_read))
					root = doc.RootElement.Clone();
				return true;
			}
			catch (JsonException)
			{
				return false;
			}
		}

		// PlayFab.Json's tree: JsonObject, JsonArray, strings, bools, null; integers as ulong (long where negative), others as double.
		internal static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					PlayFab.Json.JsonObject obj = new PlayFab.Json.JsonObject();
					foreach (JsonProperty p in e.EnumerateObject())
						obj[p.Name] = ToObject(p.Value);
					return obj;
				case JsonValueKind.Array:
					PlayFab.Json.JsonArray list = new PlayFab.Json.JsonArray();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(ToObject(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return Number(e.GetRawText(), true);
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		internal static object Number(string raw, bool unsigned)
		{
			if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
			{
				ulong u;
				long l;
				if (unsigned && raw[0] != '-' && ulong.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out u))
					return u;
				if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
					return l;
			}
			return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		internal static string Write(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, s_write))
					WriteValue(w, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		// Dictionaries as objects, other collections as arrays, enums by name, other classes and structs by their public fields.
		internal static void WriteValue(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null:
					w.WriteNullValue();
					break;
				case string s:
					w.WriteStringValue(s);
					break;
				case char c:
					w.WriteStringValue(c.ToString());
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case Enum e:
					w.WriteStringValue(e.ToString());
					break;
				case ulong u:
					w.WriteNumberValue(u);
					break;
				case float f:
					if (float.IsFinite(f))
						w.WriteNumberValue(f);
					else
						w.WriteNullValue();
					break;
				case double d:
					if (double.IsFinite(d))
						w.WriteNumberValue(d);
					else
						w.WriteNullValue();
					break;
				case decimal m:
					w.WriteNumberValue(m);
					break;
				case IConvertible n when value.GetType().IsPrimitive:
					w.WriteNumberValue(n.ToInt64(CultureInfo.InvariantCulture));
					break;
				case JsonElement je:
					je.WriteTo(w);
					break;
				case JSONObject j:
					j.Write(w);
					break;
				case IDictionary<string, object> dict:
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> pair in dict)
					{
						w.WritePropertyName(pair.Key);
						WriteValue(w, pair.Value);
					}
					w.WriteEndObject();
					break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry pair in dict)
					{
						w.WritePropertyName(Convert.ToString(pair.Key, CultureInfo.InvariantCulture));
						WriteValue(w, pair.Value);
					}
					w.WriteEndObject();
					break;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (object item in list)
						WriteValue(w, item);
					w.WriteEndArray();
					break;
				default:
					w.WriteStartObject();
					foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					{
						w.WritePropertyName(field.Name);
						WriteValue(w, field.GetValue(value));
					}
					w.WriteEndObject();
					break;
			}
		}
	}
}
