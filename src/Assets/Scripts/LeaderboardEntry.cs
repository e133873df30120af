using System.IO;

// One line of the room's leaderboard as the server sends it (PhotonManager.EvtCode.Server.LEADERBOARD): whose car, and its score
public class LeaderboardEntry
{
	public int m_viewID;
	public int m_score;

	public static byte[] Serialize(object o)
	{
		LeaderboardEntry e = o as LeaderboardEntry;

		using (MemoryStream outStream = new MemoryStream())
		{
			using (BinaryWriter bw = new BinaryWriter(outStream))
			{
				bw.Write(e.m_viewID);
				bw.Write(e.m_score);
			}

			return outStream.ToArray();
		}
	}

	public static object Deserialize(byte[] bytes)
	{
		LeaderboardEntry e = new LeaderboardEntry();

		using (MemoryStream inStream = new MemoryStream(bytes))
		{
			using (BinaryReader br = new BinaryReader(inStream))
			{
				e.m_viewID = br.ReadInt32();
				e.m_score = br.ReadInt32();
			}
		}

		return e;
	}
}
