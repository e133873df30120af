// Stand-in for ExitGames.Client.Photon (Photon's client library): Hashtable, ConnectionProtocol, and PhotonPeer with the custom types
// registered for serialization; Pack does what the wire does to an event's content, so the receiver gets copies, not the sender's objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	// Photon's Hashtable: a Dictionary whose indexer gives null for a missing key.
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}

	public enum ConnectionProtocol : byte
	{
		Udp = 0,
		Tcp = 1,
	}

	public delegate byte[] SerializeMethod(object customObject);
	public delegate object DeserializeMethod(byte[] serializedCustomObject);

	public class PhotonPeer
	{
		struct CustomType
		{
			public byte code;
			public SerializeMethod serialize;
			public DeserializeMethod deserialize;
		}

		static readonly Dictionary<Type, CustomType> s_types = new Dictionary<Type, CustomType>();

		internal PhotonPeer()
		{
		}

		// The local server is on this machine: nothing is on the way, unless a test sets a slow line.
		public int RoundTripTime { get; set; }

		// As Photon: false when the type or the code is taken already.
		public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
		{
			foreach (CustomType t in s_types.Values)
				if (t.code == code)
					return false;
			if (s_types.ContainsKey(customType))
				return false;
			s_types.Add(customType, new CustomType { code = code, serialize = serializeMethod, deserialize = constructor });
			return true;
		}

		internal static void ResetTypes()
		{
			s_types.Clear();
		}

		// Serializes a value now, as Photon does on sending, and returns what rebuilds it on the receiving side: the same primitives and strings,
		// fresh arrays and tables, and registered custom types through their serialize and deserialize methods. Anything else Photon cannot send.
		internal static Func<object> Pack(object value)
		{
			if (value == null || value is byte || value is bool || value is short || value is int || value is long || value is float || value is double || value is string)
				return () => value;
			Type type = value.GetType();
			CustomType custom;
			if (s_types.TryGetValue(type, out custom))
			{
				byte[] bytes = custom.serialize(value);
				return () => custom.deserialize(bytes);
			}
			if (value is Array array && array.Rank == 1)
			{
				Func<object>[] items = new Func<object>[array.Length];
				for (int i = 0; i < items.Length; i++)
					items[i] = Pack(array.GetValue(i));
				return () =>
				{
					Array copy = Array.CreateInstance(type.GetElementType(), items.Length);
					for (int i = 0; i < items.Length; i++)
						copy.SetValue(items[i](), i);
					return copy;
				};
			}
			if (value is IDictionary table && (value is Hashtable || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				List<KeyValuePair<Func<object>, Func<object>>> entries = new List<KeyValuePair<Func<object>, Func<object>>>();
				foreach (DictionaryEntry e in table)
					entries.Add(new KeyValuePair<Func<object>, Func<object>>(Pack(e.Key), Pack(e.Value)));
				return () =>
				{
					IDictionary copy = (IDictionary)Activator.CreateInstance(type);
					foreach (KeyValuePair<Func<object>, Func<object>> e in entries)
						copy.Add(e.Key(), e.Value());
					return copy;
				};
			}
			throw new Exception("cannot serialize(): " + type);
		}
	}
}
