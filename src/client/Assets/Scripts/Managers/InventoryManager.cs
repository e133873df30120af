/*
 * Keeps the player's garage of cars and the catalogue of equippable wheels, aerials, decals and
 * horns, along with which of those items are owned and which have been seen. Cars come from
 * PlayFab inventory items: the ItemInstance overload of AddInventoryCar checks the CustomData keys
 * and packs them into a string array, which the array overload parses into a
 * CarInstanceDefinition. CurrentCar is the car at m_selectedCar, and equip and unequip calls
 * change it, refresh the local player's car and upload the change. OnEnable rebuilds the seen set
 * from PlayerPrefs, grants the always-given items and makes a placeholder car when the garage is
 * empty. GetPointsForCar and CarValueInstance score a car from the nested point tables.
 */
using UnityEngine;
using UnityEngine.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

public class InventoryManager : MonoBehaviour
{
	public List<WindshieldColor> m_windshieldColors = new List<WindshieldColor>();
	public List<PaintType> m_paintTypes = new List<PaintType>();
	/// <summary>
	/// Indexed by a car's m_owners in GetPointsForCar, so every owner count a car can hold needs an
	/// entry here.
	/// </summary>
	public OwnerMapItem[] m_ownerDirtinessMap = new OwnerMapItem[5];
	/// <summary>
	/// CarValueInstance reads entries 0 to 3 directly for the rarity letters and scans the whole
	/// array from the end otherwise.
	/// </summary>
	public CarValue[] m_carValues = new CarValue[1];

    [Header("Eqippable items")]
	[SerializeField] List<EquipItemProperties> m_wheelItems;
	[SerializeField] List<EquipItemProperties> m_aerialItems;
	[SerializeField] List<EquipItemProperties> m_decalItems;
	[SerializeField] List<EquipItemProperties> m_hornItems;
	[SerializeField][FormerlySerializedAs("m_clientPerks")] List<PerkDefinition> m_perks;
	[SerializeField] List<EquipItemProperties> m_alwaysGiveList;

	/// <summary>
	/// Names of owned items, one set per group. Sets are created lazily by AddItem, and Reset
	/// replaces the whole dictionary.
	/// </summary>
	Dictionary<InventoryManager.ItemGroup,HashSet<string>> m_ownedItems = new Dictionary<InventoryManager.ItemGroup, HashSet<string>>();
	/// <summary>
	/// Names of items already shown to the player. Each name is also kept in PlayerPrefs under
	/// "Seen.&lt;group&gt;.&lt;name&gt;", and Reset leaves this dictionary alone.
	/// </summary>
	Dictionary<InventoryManager.ItemGroup,HashSet<string>> m_seenItems = new Dictionary<InventoryManager.ItemGroup, HashSet<string>>();

    [Header("Eqip particles")]
    [SerializeField] Transform m_aerialEquipParticle, m_wheelEquipParticle, m_decalEquipParticle;

	[Header("Materials")]
	public Material m_carTexturesMaterial;
	[SerializeField] public Material m_carChromeMaterial;
	[SerializeField] public TeamProperties[] m_teams;

	[SerializeField] public PropCarVisual PropVisual;

	[Header("Randomly rolled properties")]
	[SerializeField] public PropCarMakeModelList m_carMakeModelList;

	int m_slotBuyPriceAdd = 10;
	int m_slotBuyPriceMultiplier = 5;

	int m_maxSlots = 5;
	public int MaxSlots { get{ return m_maxSlots; } }

	int m_garageSlots;
	List<CarInstanceDefinition> m_cars = new List<CarInstanceDefinition>();

	/// <summary>
	/// Each read writes the current PlayFab nickname into the selected car before returning it, and
	/// it depends on m_cars holding an entry at m_selectedCar.
	/// </summary>
	public CarInstanceDefinition CurrentCar
	{
		get
		{
			m_cars[m_selectedCar].m_playerName = Bootstrap.Instance.PlayfabManager.Nickname;
			return m_cars[m_selectedCar];
		}

	}
	/// <summary>
	/// Selects the first car whose PlayFab ID matches, and leaves the selection unchanged when no
	/// car matches.
	/// </summary>
	public void SelectCar(string car)
	{
		for ( int i = 0; i < m_cars.Count; i++ )
		{
			if ( m_cars[i].m_playfabID == car )
			{
				m_selectedCar = i;
				return ;
			}
		}
	}

	/// <summary>
	/// Clears the garage and adds a placeholder car, then rebuilds owned items from the always-give
	/// list only. Seen items and slot counts are kept.
	/// </summary>
	public void Reset()
	{
		m_cars.Clear();
		m_selectedCar = 0;
		CreateTempCar();

		m_ownedItems = new Dictionary<InventoryManager.ItemGroup, HashSet<string>>();
		foreach ( EquipItemProperties prop in m_alwaysGiveList )
		{
			AddItem(prop);
		}
	}

	[Header("Points values")]
	public PointValueList m_pointsValues;
	int m_selectedCar;
	int m_startingSlots;
	/// <summary>
	/// Bought slots plus the starting slots, where the starting count is set through StartingSlots.
	/// </summary>
	public int CarSlots { get {  return m_garageSlots + m_startingSlots; } }
	public int StartingSlots { set {  m_startingSlots = value; } }
	/// <summary>
	/// Linear price per bought slot. With the defaults add 10 and multiplier 5, the price is 10
	/// with no bought slots, then 15, then 20.
	/// </summary>
	public int NextSlotPrice { get { return m_slotBuyPriceAdd + m_garageSlots * m_slotBuyPriceMultiplier; } }
	/// <summary>
	/// Sets the price terms and the maximum used by NextSlotPrice and MaxSlots. Bought slots
	/// already counted stay as they are.
	/// </summary>
	public void SetSlotPrices(int multiplier,int addition,int maxSlots)
	{
		m_slotBuyPriceAdd = addition;
		m_slotBuyPriceMultiplier = multiplier;
		m_maxSlots = maxSlots;
	}
	public void AddExtraSlot(int amount = 1) { m_garageSlots += amount; }

	public void ClearSlots()
	{
		m_garageSlots = 0;
	}

	/// <summary>
	/// Removes only the first car with that PlayFab ID, and does nothing if none matches.
	/// </summary>
	public void RemoveCar(string car)
	{
		for ( int i = 0; i < m_cars.Count; i++ )
		{
			if ( m_cars[i].m_playfabID == car )
			{
				m_cars.RemoveAt(i);
				return ;
			}
		}
	}

	/// <summary>
	/// Selects the first car both locally and on the PlayfabManager, so m_cars must not be empty.
	/// </summary>
	public void DriveFirstCar()
	{
		SelectCar(m_cars[0].m_playfabID);
		Bootstrap.Instance.PlayfabManager.SelectCar(m_cars[0].m_playfabID);
	}
	 
	public int CarCount { get { return m_cars.Count; } }
	public List<CarInstanceDefinition> CarList { get { return m_cars; } }

	/// <summary>
	/// Returns the inspector list itself, not a copy, or null for an unrecognised group.
	/// </summary>
	public List<EquipItemProperties> GetItemList(InventoryManager.ItemGroup ItemGroup)
	{
		switch(ItemGroup)
		{
		case InventoryManager.ItemGroup.Wheels:
			return m_wheelItems;
		case InventoryManager.ItemGroup.Aerials:
			return m_aerialItems;
		case InventoryManager.ItemGroup.Decals:
			return m_decalItems;
		case InventoryManager.ItemGroup.Horns:
			return m_hornItems;
		default:
			return null;
		}
	}
	public List<PerkDefinition> Perks { get { return m_perks; } }


	/// <summary>
	/// Builds the perk names of one category as quoted, comma-separated text without brackets. For
	/// perks A and B it gives "A", "B" with the quotes kept, and an empty string when none match.
	/// </summary>
	public string GetPerkJSON(PerkDefinition.Category category)
	{
		string s = string.Empty;
		int found = 0;
		foreach ( PerkDefinition perk in m_perks )
		{
			if ( perk.m_category == category )
			{
				if ( found != 0 )
				{
					s += ", ";
				}
				s += "\"" + perk.name + "\"";
				found++;
			}
		}
		return s;
	}

	public PerkDefinition GetPerk(string ID)
	{
		foreach ( PerkDefinition perk in m_perks )
		{
			if ( perk.name == ID )
			{
				return perk;
			}
		}
		return null;
	}

	/// <summary>
	/// OrderBy puts false before true, so owned items come first, then higher rarity. For aerials
	/// and decals, items with m_unlockable false come before unlockable ones. The sort is stable,
	/// so list order breaks ties.
	/// </summary>
	public List<EquipItemProperties> GetItemListSorted(InventoryManager.ItemGroup ItemGroup)
	{
		switch(ItemGroup)
		{
		case InventoryManager.ItemGroup.Wheels:
			return m_wheelItems.OrderBy(x => !HasItem(x)).ThenByDescending(x=>x.m_rarity).ToList();
		case InventoryManager.ItemGroup.Aerials:
			return m_aerialItems.OrderBy(x => x.m_unlockable).ThenBy(x => !HasItem(x)).ThenByDescending(x=>x.m_rarity).ToList();
		case InventoryManager.ItemGroup.Decals:
			return m_decalItems.OrderBy(x => x.m_unlockable).ThenBy(x => !HasItem(x)).ThenByDescending(x=>x.m_rarity).ToList();
		case InventoryManager.ItemGroup.Horns:
			return m_hornItems.OrderBy(x => !HasItem(x)).ThenByDescending(x=>x.m_rarity).ToList();
		default:
			return null;
		}
	}	

	/// <summary>
	/// Steps to the next make and model in Bootstrap's list, wrapping around, rather than picking
	/// one at random. With three models and the current car at index 2 it picks index 0. A model
	/// not in the list counts as index 0, so it picks index 1.
	/// </summary>
	public void RollRandomCar()
	{
		int selectedIndex = 0;
		for ( int i = 0; i < Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList.Count; i++ )
		{
			if ( m_cars[m_selectedCar].m_carMakeAndModel == Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList[i] )
			{
				selectedIndex = i;
				break;
			}
		}

		selectedIndex = (selectedIndex+1)%Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList.Count;
		// The selected slot is replaced by a fresh instance, so the old car's PlayFab ID and parts
		// are dropped from the garage list.
		m_cars[m_selectedCar] = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.m_carDefinitionList[selectedIndex]);

		// Random.Range with int bounds excludes the upper bound, so colour is 0 to 34 and team is
		// 0 to 2.
		int randomColor = UnityEngine.Random.Range(0,35);
		CurrentCar.m_color = randomColor;
		CurrentCar.m_team = UnityEngine.Random.Range(0,3);
	}

	/// <summary>
	/// When the current car already has a PlayFab ID, appends a new car of the same model and team
	/// and selects it, so the stored car is not changed. A car with an empty ID is left selected.
	/// </summary>
	public void AddIfCurrentStoredForUpload()
	{
		if ( CurrentCar.m_playfabID != string.Empty )
		{
			CarInstanceDefinition newcar = new CarInstanceDefinition(CurrentCar.m_carMakeAndModel);
			newcar.m_team = CurrentCar.m_team;
			m_cars.Add(newcar);
			m_selectedCar = m_cars.Count-1;
		}
	}


	/// <summary>
	/// Logs the same terms that GetPointsForCar adds up, one line per term, followed by the total.
	/// </summary>
	public void DebugDumpPoints(CarInstanceDefinition car)
	{
		UnityEngine.Debug.Log("Car make and model: "+car.m_carMakeAndModel.m_points);
		UnityEngine.Debug.Log("Body: "+m_pointsValues.m_pointsBody.GetScore(car.m_carMakeAndModel.m_bodyData[car.m_body].m_rarity));
		UnityEngine.Debug.Log("Suspension: "+m_pointsValues.m_pointsSuspension.GetScore(ComponentRarity.Common));
		UnityEngine.Debug.Log("Owner: "+m_ownerDirtinessMap[car.m_owners].m_points);
		for ( int i = 0; i < car.m_components.Length; i++ )
		{
			if ( car.m_components[i] == -1 )
			{
				UnityEngine.Debug.Log("Component "+i+": "+m_pointsValues.m_pointsComponents[i].GetScore(null));
			}
			else
			{
				UnityEngine.Debug.Log("Component "+i+": "+m_pointsValues.m_pointsComponents[i].GetScore(car.m_carMakeAndModel.m_components[i].m_components[car.m_components[i]].m_rarity));
			}
		}
		UnityEngine.Debug.Log("Windshield: "+m_pointsValues.m_pointsWindshield.GetScore(m_windshieldColors[car.m_windshield].m_rarity));
		UnityEngine.Debug.Log("Suspension: "+m_pointsValues.m_pointsSuspension.GetScore(car.m_suspension == 0 ? ComponentRarity.Common : ComponentRarity.Special));
		UnityEngine.Debug.Log("Total: "+GetPointsForCar(car));
	}

	/// <summary>
	/// Adds the model's base points and the body score by rarity. Suspension 0 scores as Common and
	/// any other value as Special. Each component slot scores from its own table, with -1 using the
	/// None points. Windshield rarity and owner points are added last. Component index i reads
	/// m_pointsComponents[i], so a car may not have more component slots than that array.
	/// </summary>
	public int GetPointsForCar(CarInstanceDefinition car)
	{
		int total = 0;
		total += car.m_carMakeAndModel.m_points;
		total += m_pointsValues.m_pointsBody.GetScore(car.m_carMakeAndModel.m_bodyData[car.m_body].m_rarity);
		total += m_pointsValues.m_pointsSuspension.GetScore(car.m_suspension == 0 ? ComponentRarity.Common : ComponentRarity.Special);
		for ( int i = 0; i < car.m_components.Length; i++ )
		{
			if ( car.m_components[i] == -1 )
			{
				total += m_pointsValues.m_pointsComponents[i].GetScore(null);
			}
			else
			{
				total += m_pointsValues.m_pointsComponents[i].GetScore(car.m_carMakeAndModel.m_components[i].m_components[car.m_components[i]].m_rarity);
			}
		}
		total += m_pointsValues.m_pointsWindshield.GetScore(m_windshieldColors[car.m_windshield].m_rarity);
		total += m_ownerDirtinessMap[car.m_owners].m_points;
		return total;
	}

	[System.Serializable]
	public class CarValue
	{
		public int m_minPoints;
		public RarityProperties m_rarityProperties;
		public int m_rarityIndex;
	}

	/// <summary>
	/// The stored letters C, S, R and L map to entries 0 to 3. Any other value, such as the "O"
	/// default given when no Rarity key exists, is scored by points instead.
	/// </summary>
	public CarValue CarValueInstance(CarInstanceDefinition car)
	{
		switch ( car.m_rarity )
		{
		case "C":
			return m_carValues[0];
		case "S":
			return m_carValues[1];
		case "R":
			return m_carValues[2];
		case "L":
			return m_carValues[3];
		default:
			int points = GetPointsForCar(car);
			// Returns the last entry whose m_minPoints is at most the score. With thresholds 0, 50
			// and 100, a score of 70 returns entry 1. If no threshold is met, it returns entry 0.
			for ( int i = m_carValues.Length-1; i >= 0; i-- )
			{
				if ( m_carValues[i].m_minPoints <= points )
				{
					return m_carValues[i];
				}
			}
			return m_carValues[0];
		}
	}

	[System.Serializable]
	public class WindshieldColor
	{
		public Color m_tint = Color.white;
		public Color m_specular = Color.white;
		public ComponentRarity m_rarity;
		public string m_name;
		public int m_displayRarityIndex;
	}
	[System.Serializable]
	public class PaintType
	{
		public ComponentRarity m_rarity;
		public string m_name;
		public int m_displayRarityIndex;
		public Texture2D[] m_overrideGradients;
		public Color m_labelColor;

		public Color m_specColor = Color.white;
		public float m_specPower = 50;
		public float m_glossiness = 0.75f;
		public float m_falloffSpread = 3.5f;
		public float m_reflectionAmount = 1.5f;
		public float m_reflectionPower = 0.8f;
	}

	/// <summary>
	/// Offset by one from the weight arrays, where GetWeightsNonRequired puts None first.
	/// </summary>
	public enum ComponentRarity
	{
		Common,
		Special,
		Rare
	}

	/// <summary>
	/// One scoring table: points per rarity and roll weights, with None meaning an empty component
	/// slot.
	/// </summary>
	[System.Serializable]
	public class PointValueValues
	{
		/// <summary>
		/// Four weights in the order None, Common, Special, Rare.
		/// </summary>
		public float[] GetWeightsNonRequired()
		{
			float[] array = new float[4];
			array[0] = m_weightNone;
			array[1] = m_weightCommon;
			array[2] = m_weightSpecial;
			array[3] = m_weightRare;
			return array;
		}

		/// <summary>
		/// Three weights in the order Common, Special, Rare, with no None entry, for parts that
		/// must be present.
		/// </summary>
		public float[] GetWeightsRequired()
		{
			float[] array = new float[3];
			array[0] = m_weightCommon;
			array[1] = m_weightSpecial;
			array[2] = m_weightRare;
			return array;
		}

		[Header("Points")]
		public int m_pointsNone;
		public int m_pointsCommon;
		public int m_pointsSpecial;
		public int m_pointsRare;
		[Header("Weights")]
		public float m_weightNone;
		public float m_weightCommon = 1;
		public float m_weightSpecial;
		public float m_weightRare;

		/// <summary>
		/// A null rarity means the slot is empty and gives m_pointsNone.
		/// </summary>
		public int GetScore(InventoryManager.ComponentRarity? rarity)
		{
			if ( rarity == null )
			{
				return m_pointsNone;
			}
			switch ( rarity.Value )
			{
			case ComponentRarity.Common:
				return m_pointsCommon;
			case ComponentRarity.Special:
				return m_pointsSpecial;
			case ComponentRarity.Rare:
				return m_pointsRare;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Object text with bare keys, for example {N: 0, C:1, S: 2, R:3}. ToJSQuotedString gives
		/// the same values with quoted keys, which JSON parsers accept.
		/// </summary>
		public string ToJSString()
		{
			return "{N: "+m_pointsNone+", C:"+m_pointsCommon+", S: "+m_pointsSpecial+", R:"+m_pointsRare+"}";
		}
		public string ToJSQuotedString()
		{
			return "{\"N\": "+m_pointsNone+", \"C\":"+m_pointsCommon+", \"S\": "+m_pointsSpecial+", \"R\":"+m_pointsRare+"}";
		}
	}
	[System.Serializable]
	public class PointValueList
	{
		public PointValueValues m_pointsBody = new PointValueValues();
		public PointValueValues m_pointsSuspension = new PointValueValues();
		/// <summary>
		/// One table per component slot, matched by index to a car's m_components.
		/// </summary>
		public PointValueValues[] m_pointsComponents = new PointValueValues[5];
		public PointValueValues m_pointsWindshield = new PointValueValues();
		public PointValueValues m_pointsPaint = new PointValueValues();
	}

	/// <summary>
	/// One entry per owner count, read by a car's m_owners.
	/// </summary>
	[System.Serializable]
	public class OwnerMapItem
	{


		[Header("Rarities")]
		public bool m_allowCommon = true;
		public bool m_allowSpecial;
		public bool m_allowRare;
		public bool m_allowLegendary;
		public float m_weighting = 1;

		/// <summary>
		/// Letters of the allowed rarities wrapped in double quotes, so common plus rare gives "CR"
		/// with the quotes included.
		/// </summary>
		public string GetPermissions()
		{
			string s = string.Empty;
			if ( m_allowCommon )
			{
				s += "C";
			}
			if ( m_allowSpecial )
			{
				s += "S";
			}
			if ( m_allowRare )
			{
				s += "R";
			}
			if ( m_allowLegendary )
			{
				s += "L";
			}
			return "\""+s+"\"";
		}

		public int m_points;
		public Texture2D m_texture;
	}

	/// <summary>
	/// Expects at least seven fields: [0] ID, [1] Body
	/// "model,body,suspension[,rarity[,perkSlots]]", [2] components, maybe empty, [3] Custom
	/// "color,wheels,aerial,decal[,garageIndex,,,team,horn]", [4] Facade
	/// "windshield,,owners[,name1,name2]", [5] fallback rarity, [6] perks, and an optional [7]
	/// stats. int.Parse throws on text that is not a number.
	/// </summary>
	public CarInstanceDefinition AddInventoryCar(string[] data)
	{
		string[] body = data[1].Split(',');
		string[] components;
		if ( data[2] == string.Empty )
		{
			components = new string[0];
		}
		else
		{
			components = data[2].Split(',');
		}
		string[] custom = data[3].Split(',');
		string[] facade = data[4].Split(',');
		string rarity;
		// A rarity stored inside Body takes precedence over the separate rarity field.
		if ( body.Length > 3 )
		{
			rarity = body[3];
		}
		else
		{
			rarity = data[5];
		}

		CarInstanceDefinition car = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.Find(body[0]));
		car.m_team = Bootstrap.Instance.PlayfabManager.Team;
		car.m_playfabID = data[0];
		car.m_body = int.Parse(body[1]);
		car.m_suspension = int.Parse(body[2]);
		car.m_windshield = int.Parse(facade[0]);
		car.m_owners = int.Parse(facade[2]);
		car.m_rarity = rarity;
		if ( data[6] != string.Empty )
		{
			car.m_perks = data[6].Split(',').ToList();
		}
		// Stats are parsed whenever an eighth field exists, even an empty one.
		if ( data.Length >= 8 )
		{
			car.m_statistics = new JSONObject(data[7]);
		}
		// A stored -1 is turned into 0 so the car can still index m_ownerDirtinessMap during
		// scoring.
		if ( car.m_owners == -1 )
		{
			car.m_owners = 0;
		}
		car.m_color = int.Parse(custom[0]);
		car.m_wheels = int.Parse(custom[1]);
		car.m_aerial = int.Parse(custom[2]);
		car.m_decal = int.Parse(custom[3]);
		if ( custom.Length >= 5 )
		{
			// Both copies are set from the same value so UploadChangedGarageIndices sees no change
			// until the garage index is edited.
			car.m_garageIndex = int.Parse(custom[4]);
			car.m_storedGarageIndex = int.Parse(custom[4]);
		}
		if ( custom.Length >= 8 )
		{
			car.m_team = int.Parse(custom[7]);
		}
		if ( custom.Length >= 9 )
		{
			car.m_horn = int.Parse(custom[8]);
		}
		if ( body.Length > 4 )
		{
			car.m_perkSlots = body[4];
		}
		// More than three Facade fields are taken to mean both name parts are present, so index 4
		// is read as well.
		if ( facade.Length > 3 )
		{
			car.m_namePart1 = int.Parse(facade[3]);
			car.m_namePart2 = int.Parse(facade[4]);
		}
		// Component slots beyond the supplied list keep the values the constructor gave them.
		for ( int i = 0; i < car.m_components.Length; i++ )
		{
			if ( i < components.Length )
			{
				car.m_components[i] = int.Parse(components[i]);
			}
		}

		// A lone car with an empty ID is the placeholder from CreateTempCar, and it is dropped
		// once a real car arrives. m_selectedCar is not changed here.
		if ( m_cars.Count == 1 && m_cars[0].m_playfabID == string.Empty )
		{
			m_cars.Clear();
		}
		m_cars.Add(car);
		return car;
	}

	/// <summary>
	/// Uploads only cars saved on PlayFab whose garage index changed since it was loaded or last
	/// uploaded, then records the new value so it is not sent twice.
	/// </summary>
	public void UploadChangedGarageIndices()
	{
		foreach ( CarInstanceDefinition car in m_cars )
		{
			if ( car.m_playfabID != string.Empty && car.m_storedGarageIndex != car.m_garageIndex )
			{
				car.UploadCustomToPlayfab();
				car.m_storedGarageIndex = car.m_garageIndex;
			}
		}
	}

	/// <summary>
	/// Linear search by PlayFab ID, returning null when no car matches.
	/// </summary>
	public CarInstanceDefinition Find(string ID)
	{
		foreach ( CarInstanceDefinition car in m_cars )
		{
			if ( car.m_playfabID == ID )
			{
				return car;
			}
		}
		return null;
	}

	/// <summary>
	/// Ignores an instance already in the garage. An instance missing Body, Custom or Facade is
	/// logged and removed from the server inventory instead of loaded.
	/// </summary>
	public void AddInventoryCar(ItemInstance car)
	{
		if ( Find(car.ItemInstanceId) != null )
		{
			return;
		}
		if ( car.CustomData == null || !car.CustomData.ContainsKey("Body") || !car.CustomData.ContainsKey("Custom") || !car.CustomData.ContainsKey("Facade") )
		{
			UnityEngine.Debug.LogError("Car "+car.ItemInstanceId+" is broken!");
			Bootstrap.Instance.PlayfabManager.RemoveInventoryItem(car.ItemInstanceId,null);
			return;
		}
		string components = string.Empty;
		if ( car.CustomData.ContainsKey("Components") )
		{
			components = car.CustomData["Components"];
		}
		// The default "O" is not one of the letters in CarValueInstance, so such cars are valued
		// by their points.
		string rarity = "O";
		if ( car.CustomData.ContainsKey("Rarity") )
		{
			rarity = car.CustomData["Rarity"];
		}
		string perks = string.Empty;
		if ( car.CustomData.ContainsKey("Perks") )
		{
			perks = car.CustomData["Perks"];
		}
		string stats = string.Empty;
		if ( car.CustomData.ContainsKey("Stats") )
		{
			stats = car.CustomData["Stats"];
		}
		// Always passes eight fields, so the string overload always builds a statistics object,
		// empty text included.
		AddInventoryCar(new string[] { car.ItemInstanceId, car.CustomData["Body"], components, car.CustomData["Custom"], car.CustomData["Facade"], rarity, perks, stats });
	}

	/// <summary>
	/// Items that cannot be unlocked, Horn0, and items with a stored "Seen" PlayerPrefs key are
	/// marked seen again. The always-give items are granted and, if the garage is empty, a
	/// placeholder car is added.
	/// </summary>
	void OnEnable()
	{
		foreach ( EquipItemProperties prop in m_wheelItems )
		{
			if ( !prop.m_unlockable || PlayerPrefs.HasKey("Seen."+ItemGroup.Wheels.ToString()+"."+prop.name) )
			{
				See(prop.m_group,prop.name);
			}
		}
		foreach ( EquipItemProperties prop in m_aerialItems )
		{
			if ( !prop.m_unlockable || PlayerPrefs.HasKey("Seen."+ItemGroup.Aerials.ToString()+"."+prop.name) )
			{
				See(prop.m_group,prop.name);
			}
		}
		foreach ( EquipItemProperties prop in m_decalItems )
		{
			if ( !prop.m_unlockable || PlayerPrefs.HasKey("Seen."+ItemGroup.Decals.ToString()+"."+prop.name) )
			{
				See(prop.m_group,prop.name);
			}
		}
		foreach ( EquipItemProperties prop in m_hornItems )
		{
			if ( !prop.m_unlockable || prop.name == "Horn0" || PlayerPrefs.HasKey("Seen."+ItemGroup.Horns.ToString()+"."+prop.name) )
			{
				See(prop.m_group,prop.name);
			}
		}

		foreach ( EquipItemProperties prop in m_alwaysGiveList )
		{
			AddItem(prop);
		}

		CreateTempCar();
	}

	/// <summary>
	/// Adds a placeholder of a random model only when the garage is empty, with colour 0 to 14 and
	/// team 0 to 2.
	/// </summary>
	void CreateTempCar()
	{
		if ( m_cars.Count == 0 )
		{
			CarInstanceDefinition car = new CarInstanceDefinition(Bootstrap.Instance.m_carMakeModelList.Random());
			int colorIndex = UnityEngine.Random.Range(0,15);
			car.m_color = colorIndex;
			car.m_team = UnityEngine.Random.Range(0,3);
			m_cars.Add(car);
		}

	}

	/// <summary>
	/// Any value outside the three rarities maps to "N".
	/// </summary>
	public static string RarityToChar(ComponentRarity rarity)
	{
		switch ( rarity )
		{
		case ComponentRarity.Common:
			return "C";
		case ComponentRarity.Special:
			return "S";
		case ComponentRarity.Rare:
			return "R";
		default:
			return "N";
		}
	}

	/// <summary>
	/// Asks the PlayfabManager to fetch statistics. The two-argument overload stores the result on
	/// the car with that ID and ignores unknown IDs.
	/// </summary>
	public void UpdateStatsForCar(string ID)
	{
		Bootstrap.Instance.PlayfabManager.GetStatsForCar(ID);
	}
	public void UpdateStatsForCar(string ID, string stats)
	{
		foreach ( CarInstanceDefinition car in m_cars )
		{
			if ( car.m_playfabID == ID )
			{
				car.m_statistics = new JSONObject(stats);
				break;
			}
		}
	}

	public Transform GetWheelParticles(int index)
	{
		return m_wheelItems[index].m_wheelParticles;
	}

	/// <summary>
	/// Looks the item up by its group and name, so the overload below applies the same ownership
	/// check.
	/// </summary>
	public bool EquipItem(EquipItemProperties item)
	{
		return EquipItem(item.m_group,item.name);
	}

	/// <summary>
	/// Compares the item's position in its group list with the index stored on the current car. A
	/// group outside the switch gives false.
	/// </summary>
	public bool IsEquipped(EquipItemProperties item)
	{
		int index = Find(item.m_group,item.name);
		switch ( item.m_group )
		{
		case InventoryManager.ItemGroup.Aerials:
			return CurrentCar.m_aerial == index;
		case InventoryManager.ItemGroup.Wheels:
			return CurrentCar.m_wheels == index;
		case InventoryManager.ItemGroup.Decals:
			return CurrentCar.m_decal == index;
		case InventoryManager.ItemGroup.Horns:
			return CurrentCar.m_horn == index;
		}
		return false;
	}

	/// <summary>
	/// Position of the named item in its group list, or -1 when it is not there.
	/// </summary>
	private int Find(InventoryManager.ItemGroup itemGroup, string ID)
	{
		for ( int i = 0; i < GetItemList(itemGroup).Count; i++ )
		{
			if ( GetItemList(itemGroup)[i].name == ID )
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns null for an index at or past the end of the group list.
	/// </summary>
	public EquipItemProperties ItemAtIndex(InventoryManager.ItemGroup itemGroup, int index)
	{
		if ( index >= GetItemList(itemGroup).Count )
		{
			return null;
		}
		return GetItemList(itemGroup)[index];
	}

	public void See(EquipItemProperties prop)
	{
		See(prop.m_group,prop.name);
	}

	/// <summary>
	/// Adds the name to the seen set and writes the PlayerPrefs key once, so items marked seen stay
	/// seen after a restart.
	/// </summary>
	void See(InventoryManager.ItemGroup itemGroup, string ID)
	{
		if ( !m_seenItems.ContainsKey(itemGroup) )
		{
			m_seenItems.Add(itemGroup,new HashSet<string>());
		}
		if ( !m_seenItems[itemGroup].Contains(ID) )
		{
			m_seenItems[itemGroup].Add(ID);
			PlayerPrefs.SetInt("Seen."+itemGroup.ToString()+"."+ID,1);
		}
	}

	/// <summary>
	/// Returns false without changes for an item the player does not own. Otherwise it stores the
	/// item's list index on the current car and marks it seen. On the local player's car it plays
	/// the group's particles, also setting the decal for decals, with no particles for horns. It
	/// then refreshes the car and uploads the change.
	/// </summary>
	public bool EquipItem(InventoryManager.ItemGroup itemGroup, string ID)
	{
		if ( !HasItem(itemGroup,ID) )
		{
			return false;
		}
		int index = Find(itemGroup,ID);
		switch ( itemGroup )
		{
		case InventoryManager.ItemGroup.Wheels:
			CurrentCar.m_wheels = index;
			See(itemGroup,ID);
			if ( Car.LocalPlayerCar != null )
			{
				Car.LocalPlayerCar.PlayEquipParticles(m_wheelEquipParticle,ItemGroup.Wheels);
			}
			break;
		case InventoryManager.ItemGroup.Aerials:
			CurrentCar.m_aerial = index;
			See(itemGroup,ID);
			if ( Car.LocalPlayerCar != null )
			{
				Car.LocalPlayerCar.PlayEquipParticles(m_aerialEquipParticle,ItemGroup.Aerials);
			}
			break;
		case InventoryManager.ItemGroup.Decals:
			CurrentCar.m_decal = index;
			See(itemGroup,ID);
			if ( Car.LocalPlayerCar != null )
			{
				Car.LocalPlayerCar.SetDecal(CurrentCar.m_decal);
				Car.LocalPlayerCar.PlayEquipParticles(m_decalEquipParticle,ItemGroup.Decals);
			}
			break;
		case InventoryManager.ItemGroup.Horns:
			CurrentCar.m_horn = index;
			See(itemGroup,ID);
			break;
		}
		if ( Car.LocalPlayerCar != null )
		{
			Car.LocalPlayerCar.UpdateFromGarageInfo(CurrentCar);
		}
		CurrentCar.UploadCustomToPlayfab();
		return true;
	}

	/// <summary>
	/// Picks from unlockable wheels, aerials and decals only, with horns left out, by shuffling a
	/// copy and taking the first. With no unlockable items, itemarr[0] throws.
	/// </summary>
	public EquipItemProperties Random()
	{
		List<EquipItemProperties> items = new List<EquipItemProperties>();

		foreach ( EquipItemProperties prop in m_wheelItems )
		{
			if ( prop.m_unlockable)
			{
				items.Add(prop);
			}
		}
		foreach ( EquipItemProperties prop in m_aerialItems )
		{
			if ( prop.m_unlockable)
			{
				items.Add(prop);
			}
		}
		foreach ( EquipItemProperties prop in m_decalItems )
		{
			if ( prop.m_unlockable)
			{
				items.Add(prop);
			}
		}

		EquipItemProperties[] itemarr = items.ToArray();
		new System.Random().Shuffle(itemarr);
		return itemarr[0];
	}

	/// <summary>
	/// True when the item's group has no seen set yet or its name is not in that set.
	/// </summary>
	public bool IsNew(EquipItemProperties item)
	{
		return !m_seenItems.ContainsKey(item.m_group) || !m_seenItems[item.m_group].Contains(item.name);
	}

	/// <summary>
	/// Only aerials and decals are set to -1 and stored in PlayerPrefs. Any group still refreshes
	/// the local car and uploads the current car.
	/// </summary>
	public void UnequipItem(InventoryManager.ItemGroup itemGroup)
	{
		// Aerials or decals can be unequipped
		switch (itemGroup)
		{
			case InventoryManager.ItemGroup.Aerials:
				CurrentCar.m_aerial = -1;
				PlayerPrefs.SetInt ("EquippedAerial", -1);
				break;
			case InventoryManager.ItemGroup.Decals:
				CurrentCar.m_decal = -1;
				PlayerPrefs.SetInt ("EquippedDecal", -1);
				if (Car.LocalPlayerCar != null)
				{
					Car.LocalPlayerCar.SetDecal(CurrentCar.m_decal);
				}
				break;
		}

		if (Car.LocalPlayerCar != null)
		{
			Car.LocalPlayerCar.UpdateFromGarageInfo(CurrentCar);
		}
		CurrentCar.UploadCustomToPlayfab();
	}

	public bool HasItem(EquipItemProperties item)
	{
		return HasItem(item.m_group, item.name);
	}

	public bool HasItem(InventoryManager.ItemGroup itemGroup, string ID)
	{
		if ( !m_ownedItems.ContainsKey(itemGroup) )
		{
			return false;
		}
		return m_ownedItems[itemGroup].Contains(ID);
	}

	/// <summary>
	/// Horns fall through to the default branch and report 0.
	/// </summary>
	public int GetTotalCount(InventoryManager.ItemGroup itemGroup)
	{
		switch ( itemGroup )
		{
		case InventoryManager.ItemGroup.Wheels:
			return m_wheelItems.Count;
		case InventoryManager.ItemGroup.Aerials:
			return m_aerialItems.Count;
		case InventoryManager.ItemGroup.Decals:
			return m_decalItems.Count;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Counts owned names, which can include names not in the group's catalogue list.
	/// </summary>
	public int GetUnlockedCount(InventoryManager.ItemGroup itemGroup)
	{
		if ( !m_ownedItems.ContainsKey(itemGroup) )
		{
			return 0;
		}
		return m_ownedItems[itemGroup].Count;
	}

	/// <summary>
	/// Searches wheels, aerials, decals and horns in that order and returns the first name match,
	/// or null.
	/// </summary>
	public EquipItemProperties FromID(string ID)
	{
		foreach ( EquipItemProperties prop in m_wheelItems )
		{
			if ( prop.name == ID )
			{
				return prop;
			}
		}
		foreach ( EquipItemProperties prop in m_aerialItems )
		{
			if ( prop.name == ID )
			{
				return prop;
			}
		}
		foreach ( EquipItemProperties prop in m_decalItems )
		{
			if ( prop.name == ID )
			{
				return prop;
			}
		}
		foreach ( EquipItemProperties prop in m_hornItems )
		{
			if ( prop.name == ID )
			{
				return prop;
			}
		}
		return null;
	}
	/// <summary>
	/// An ID that matches no catalogue item is ignored.
	/// </summary>
	public void AddItem(string ID)
	{
		EquipItemProperties item = FromID(ID);
		if ( item != null )
		{
			AddItem(item);
		}
	}
	
	public void AddItem(EquipItemProperties item)
	{
		AddItem(item.m_group, item.name);
	}
	
	/// <summary>
	/// Creates the group's set on first use, and adding an owned name again changes nothing.
	/// </summary>
	public void AddItem(InventoryManager.ItemGroup itemGroup, string ID)
	{
		if ( !m_ownedItems.ContainsKey(itemGroup) )
		{
			m_ownedItems.Add(itemGroup, new HashSet<string>());
		}
		if ( !m_ownedItems[itemGroup].Contains(ID) )
		{
			m_ownedItems[itemGroup].Add(ID);
		}
	}
		
	
	/// <summary>
	/// Compares the owned count with the catalogue size, so owned names outside the catalogue also
	/// count towards the total.
	/// </summary>
	public bool HasAllItemGroup(InventoryManager.ItemGroup itemGroup)
	{
		if ( m_ownedItems.ContainsKey(itemGroup) )
		{
			return m_ownedItems[itemGroup].Count >= GetTotalCount(itemGroup);
		}
		return false;
	}

    /// <summary>
    /// The ToString names of these members are part of the PlayerPrefs "Seen" keys, so renaming a
    /// member loses the stored seen state.
    /// </summary>
    public enum ItemGroup
    {
        Wheels,
        Aerials,
        Decals,
        Horns
    }
    public enum Rarity
    {
        Common,
        Special,
        Rare,
        Legendary,
        Other
    }
}
