/*
 * Describes one upgrade as an asset. Its functions each change one stat slot by adding or
 * multiplying a value, and levels are chained through m_nextLevel. The CRC that the server uses to
 * name it is computed from the asset's name on first use and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class Upgrade : ScriptableObject
{
	[System.Serializable]
	public class UpgradeFunction
	{
		public enum Slot
		{
			MaxSpeed,
			AccelTime,
			BoostTime,
			FOV,
			Armour,
			Regen,
			Score,
		}

		public enum Function
		{
			Additive,
			Multiply,
		}

		public Slot m_slot;
		public Function m_function;
		public float m_value;
	}

	public enum ParticleAttachPoint
	{
		Body,
		Brakelights,
		Wheels,
	}

	public string m_nameString;

	public List<UpgradeFunction> m_functions = new List<UpgradeFunction>();

	// seconds the upgrade lasts once started; 0 keeps it for good
	public float m_time;

	public Upgrade m_prerequisite;
	public Upgrade m_nextLevel;

	[Header("Visual")]
	public Transform m_particles;
	public ParticleAttachPoint m_attachPoint;

	[Header("Audio")]
	public MasterAudioLink m_equipAudioLink = new MasterAudioLink();
	public MasterAudioLink m_loopAudioLink = new MasterAudioLink();
	public MasterAudioLink m_durationEndAudioLink = new MasterAudioLink();

	private uint m_crc;
	public uint CRC
	{
		get
		{
			// 0 stands for "not yet computed"; a name whose CRC really is 0 is simply recomputed
			// on each read.
			if (m_crc == 0)
			{
				m_crc = Crc32.ComputeName(base.name);
			}
			return m_crc;
		}
	}
}
