using System.IO;

// The outcome of one weapon firing: how many attacks miss, hit and crit, the points of a hit and a crit,
// when it lands (server time, ms) and where it goes from and to
public class WeaponFireResult
{
	public int m_time;
	public byte m_misses;
	public byte m_hits;
	public byte m_crits;
	public byte m_hitPnts;
	public byte m_critPnts;
	public float m_sourceX;
	public float m_sourceY;
	public float m_sourceZ;
	public float m_destX;
	public float m_destY;
	public float m_destZ;

	public static byte[] Serialize(object o)
	{
		WeaponFireResult r = o as WeaponFireResult;

		using (MemoryStream outStream = new MemoryStream())
		{
			using (BinaryWriter bw = new BinaryWriter(outStream))
			{
				bw.Write(r.m_time);
				bw.Write(r.m_misses);
				bw.Write(r.m_hits);
				bw.Write(r.m_crits);
				bw.Write(r.m_hitPnts);
				bw.Write(r.m_critPnts);
				bw.Write(r.m_sourceX);
				bw.Write(r.m_sourceY);
				bw.Write(r.m_sourceZ);
				bw.Write(r.m_destX);
				bw.Write(r.m_destY);
				bw.Write(r.m_destZ);
			}

			return outStream.ToArray();
		}
	}

	public static object Deserialize(byte[] bytes)
	{
		WeaponFireResult r = new WeaponFireResult();

		using (MemoryStream inStream = new MemoryStream(bytes))
		{
			using (BinaryReader br = new BinaryReader(inStream))
			{
				r.m_time = br.ReadInt32();
				r.m_misses = br.ReadByte();
				r.m_hits = br.ReadByte();
				r.m_crits = br.ReadByte();
				r.m_hitPnts = br.ReadByte();
				r.m_critPnts = br.ReadByte();
				r.m_sourceX = br.ReadSingle();
				r.m_sourceY = br.ReadSingle();
				r.m_sourceZ = br.ReadSingle();
				r.m_destX = br.ReadSingle();
				r.m_destY = br.ReadSingle();
				r.m_destZ = br.ReadSingle();
			}
		}

		return r;
	}
}
