using System.Collections.Generic;
using UnityEngine;

public class PerkDefinition : ScriptableObject
{
	// the slot letters of a car's perk slots: B, A, G, S
	public enum Category
	{
		Bonus,
		Attack,
		General,
		Style,
	}

	// server perks are applied by the server, not by the client's car
	public enum ServerClient
	{
		Client,
		Server,
	}

	[System.Serializable]
	public class PerkItem
	{
		public enum ApplyTo
		{
			Weapon,
			BoostAmmo,
			Damage,
			Economy,
			DrivingStyle,
			Shield,
			StartWith,
		}

		// the boost ammo a car starts with before perks (the tutorial's 3)
		public enum PerkType
		{
			Ammo = 3,
		}

		public static class Category
		{
			public const int Boost = (int)PerkType.Ammo;
		}

		public ApplyTo m_applyTo;
		public string m_field = string.Empty;
		public string m_weaponCheck = string.Empty;
		public float m_addValue = 0f;
		public float m_multiplyValue = 1f;

		public PropCarSteering m_propSteering;
		public PropCarSpeed m_propSpeed;
	}

	public Category m_category;
	public ServerClient m_serverClient;

	[Header("Display")]
	public string m_displayDescription;
	public Color m_color = Color.white;
	public GameObject m_mesh;

	public List<PerkItem> m_perkItems = new List<PerkItem>();
}
