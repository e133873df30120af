// Replacement for JSONObject (the Unity asset's JSON tree): parsing and printing handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using JsonStandIn;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;
	public bool useInt;
	public long i;
	public bool b;

	public JSONObject()
	{
	}

	// Text that is empty or not JSON gives a NULL object.
	public JSONObject(string str)
	{
		JsonElement root;
		if (JsonText.TryParse(str, out root))
			Read(root);
	}

	public int Count { get { return list == null ? -1 : list.Count; } }

	public JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? list[index] : null; } }

	public JSONObject this[string name] { get { return GetField(name); } }

	public int AsInt
	{
		get
		{
			switch (type)
			{
				case Type.NUMBER:
					return useInt ? (int)i : (int)n;
				case Type.BOOL:
					return b ? 1 : 0;
				case Type.STRING:
					double d;
					return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
				default:
					return 0;
			}
		}
	}

	public bool AsBool
	{
		get
		{
			switch (type)
			{
				case Type.BOOL:
					return b;
				case Type.NUMBER:
					return useInt ? i != 0 : n != 0;
				case Type.STRING:
					return string.Equals(str, "true", System.StringComparison.OrdinalIgnoreCase);
				default:
					return false;
			}
		}
	}

	public bool HasField(string name)
	{
		return type == Type.OBJECT && keys.Contains(name);
	}

	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT)
			return null;
		int index = keys.IndexOf(name);
		return index < 0 ? null : list[index];
	}

	public override string ToString()
	{
		return JsonText.Write(this);
	}

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JSONObject child = new JSONObject();
					child.Read(p.Value);
					keys.Add(p.Name);
					list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					JSONObject child = new JSONObject();
					child.Read(item);
					list.Add(child);
				}
				break;
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				object number = JsonText.Number(e.GetRawText(), false);
				if (number is long l)
				{
					useInt = true;
					i = l;
					n = l;
				}
				else
				{
					n = (double)number;
					i = (long)n;
				}
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.ValueKind == JsonValueKind.True;
				break;
		}
	}

	internal void Write(Utf8JsonWriter w)
	{
		switch (type)
		{
			case Type.OBJECT:
				w.WriteStartObject();
				for (int k = 0; k < list.Count; k++)
				{
					w.WritePropertyName(keys[k]);
					JsonText.WriteValue(w, list[k]);
				}
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject item in list)
					JsonText.WriteValue(w, item);
				w.WriteEndArray();
				break;
			case Type.STRING:
				JsonText.WriteValue(w, str);
				break;
			case Type.NUMBER:
				if (useInt)
					w.WriteNumberValue(i);
				else
					JsonText.WriteValue(w, n);
				break;
			case Type.BOOL:
				w.WriteBooleanValue(b);
				break;
			default:
				w.WriteNullValue();
				break;
		}
	}
}
