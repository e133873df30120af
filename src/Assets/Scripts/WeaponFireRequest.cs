/*
 * Turns a fire request into 28 bytes and back: four 4-byte integers, the weapon id unsigned, then
 * three floats. Adding or reordering a field means changing both methods.
 */
using System.IO;

// Sent by the local car to the server when it fires at a networked target (event 49); the server answers with a WeaponFireResult
public class WeaponFireRequest
{
	public int m_senderViewID;
	public int m_targetViewID;
	public uint m_weaponID;
	public int m_time;
	public float m_distance;
	public float m_minAngle;
	public float m_maxAngle;

	public static byte[] Serialize(object o)
	{
		WeaponFireRequest r = o as WeaponFireRequest;

		using (MemoryStream outStream = new MemoryStream())
		{
			using (BinaryWriter bw = new BinaryWriter(outStream))
			{
				bw.Write(r.m_senderViewID);
				bw.Write(r.m_targetViewID);
				// Written as a uint, so it must be read back with ReadUInt32; ReadInt32 would turn
				// ids above int.MaxValue negative.
				bw.Write(r.m_weaponID);
				bw.Write(r.m_time);
				bw.Write(r.m_distance);
				bw.Write(r.m_minAngle);
				bw.Write(r.m_maxAngle);
			}

			return outStream.ToArray();
		}
	}

	public static object Deserialize(byte[] bytes)
	{
		WeaponFireRequest r = new WeaponFireRequest();

		using (MemoryStream inStream = new MemoryStream(bytes))
		{
			using (BinaryReader br = new BinaryReader(inStream))
			{
				// An array shorter than 28 bytes throws EndOfStreamException partway through;
				// bytes past 28 are left unread.
				r.m_senderViewID = br.ReadInt32();
				r.m_targetViewID = br.ReadInt32();
				r.m_weaponID = br.ReadUInt32();
				r.m_time = br.ReadInt32();
				r.m_distance = br.ReadSingle();
				r.m_minAngle = br.ReadSingle();
				r.m_maxAngle = br.ReadSingle();
			}
		}

		return r;
	}
}
