// The standard CRC-32 (IEEE 802.3: reflected polynomial 0xEDB88320, start and final xor 0xFFFFFFFF)
public static class Crc32
{
	private const uint POLYNOMIAL = 0xEDB88320;

	private static readonly uint[] s_table = BuildTable();

	private static uint[] BuildTable()
	{
		uint[] table = new uint[256];

		for (uint i = 0; i < 256; i++)
		{
			uint entry = i;
			for (int bit = 0; bit < 8; bit++)
			{
				entry = (entry & 1) != 0 ? (entry >> 1) ^ POLYNOMIAL : entry >> 1;
			}
			table[i] = entry;
		}

		return table;
	}

	// The CRC of an asset's name, as the server knows weapons and upgrades by it
	public static uint ComputeName(string name)
	{
		byte[] array = new byte[name.Length * 2];
		System.Buffer.BlockCopy(name.ToCharArray(), 0, array, 0, array.Length);
		return Compute(array);
	}

	public static uint Compute(byte[] buffer)
	{
		uint crc = 0xFFFFFFFF;

		for (int i = 0; i < buffer.Length; i++)
		{
			crc = (crc >> 8) ^ s_table[(crc ^ buffer[i]) & 0xFF];
		}

		return ~crc;
	}
}
