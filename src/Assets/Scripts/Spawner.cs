/*
 * Packs a spawn point into 16 bytes and back: the id as an int, then x, y and z as floats.
 * Deserialize must read the fields in the order Serialize writes them.
 */
using System.IO;
using UnityEngine;

// A spawn point as the server lists it (PhotonManager.EvtCode.Debug.LIST_SPAWNERS): its id and where it is
public class Spawner
{
	public int m_id;
	public Vector3 m_position;

	public static byte[] Serialize(object o)
	{
		Spawner s = o as Spawner;

		using (MemoryStream outStream = new MemoryStream())
		{
			using (BinaryWriter bw = new BinaryWriter(outStream))
			{
				bw.Write(s.m_id);
				bw.Write(s.m_position.x);
				bw.Write(s.m_position.y);
				bw.Write(s.m_position.z);
			}

			// Disposing the writer closes the stream, but MemoryStream.ToArray still works once it
			// is closed, and every value is flushed by then.
			return outStream.ToArray();
		}
	}

	public static object Deserialize(byte[] bytes)
	{
		Spawner s = new Spawner();

		using (MemoryStream inStream = new MemoryStream(bytes))
		{
			using (BinaryReader br = new BinaryReader(inStream))
			{
				// Fewer than 16 bytes makes a read throw EndOfStreamException; any bytes past 16
				// are ignored.
				s.m_id = br.ReadInt32();
				s.m_position.x = br.ReadSingle();
				s.m_position.y = br.ReadSingle();
				s.m_position.z = br.ReadSingle();
			}
		}

		return s;
	}
}
