/*
 * Holds one car's customisation (make/model, body, paint, decal, aerial, wheels, suspension,
 * per-slot components and naming) and moves it between three forms: a network hashtable, a JSON
 * string and a live object. Each constructor that reads data first resolves the make/model by name
 * and stops early if none is found. Only after that does InitialiseComponents size m_components to
 * the make/model's slots, so later reads can overwrite entries. Serialize writes the JSON form
 * that the string constructor reads back. The colour helpers and Value look up shared inventory
 * data by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;
using ExitGames.Client.Photon;
using System;


public class CarInstanceDefinition
{
	public CarMakeAndModel m_carMakeAndModel;
	public int 			m_body;
	public int 			m_color;
	/// <summary>
	/// -1 stands for no decal, a value Randomise can also pick alongside any valid index.
	/// </summary>
	public int 			m_decal = -1;
	public int 			m_wheels;
	public int 			m_aerial = -1;
	public int 			m_team;
	public bool 		m_live;
	public string 		m_carName = "Model A";
	public int 			m_suspension;
	public int 			m_AI_ID;
	public int 			m_namePart1;
	public int 			m_namePart2;
	public int 			m_garageIndex;
    public int          m_storedGarageIndex               = -1;
	public Vector3 		m_AI_SpawnPos = Vector3.zero;
    public bool         m_isMonster;
    /// <summary>
    /// Read only by GetStatistic, which returns 0 while this is null.
    /// </summary>
    public JSONObject   m_statistics;
    public int          m_windshield;
    public int          m_owners;
    public string       m_playfabID = string.Empty;
    public string       m_rarity = "O";
    public int          m_horn;
    public string       m_perkSlots = string.Empty;
    public List<string> m_perks = new List<string>();
    public string       m_playerName = "NAMENAMENAME";
    public int          m_flairBits;

    //make sure this matches the 'm_components' array in CarMakeAndModel. If the class was using a Dictionary we wouldn't have to do this.
    public int[]        m_components;

	/// <summary>
	/// Builds a fresh definition for the given make/model. Name parts are random in 0..63, because
	/// Range's int upper bound is exclusive. Every component slot gets its default from
	/// InitialiseComponents, and all other fields keep their declared defaults.
	/// </summary>
	public CarInstanceDefinition( CarMakeAndModel carMakeAndModel )
	{
		m_carMakeAndModel 	= carMakeAndModel;

		m_namePart1 = UnityEngine.Random.Range( 0, 64 );
		m_namePart2 = UnityEngine.Random.Range( 0, 64 );

		InitialiseComponents();
	}

	//component smay not be initialised to the same size as car fetched from carMake; thus mostly used for online.
	public CarInstanceDefinition( ExitGames.Client.Photon.Hashtable hashtable )
	{
		// Every value below is read only when its key is present, so a sender can omit any field
		// and the declared default stays.
		if( hashtable.ContainsKey("MakeModel") )
		{
			string carMakeName 	= (string)hashtable["MakeModel"];

            // The running game's list is used when there is one; otherwise the bootstrap's list is
            // searched instead.
            if (Game.Instance != null)
                m_carMakeAndModel = Game.Instance.CarMakeModelList.Find( carMakeName );
            else
                m_carMakeAndModel = Bootstrap.Instance.CarMakeModelList.Find( carMakeName );

            if (m_carMakeAndModel == null)
                Debug.LogError("Unable to load " + carMakeName);
		}
		else
		{
			Debug.LogError("Hashtable has no MakeModel key");
		}


		// Without a make/model the component array cannot be sized, so the object keeps only its
		// field defaults and m_components stays null.
		if( m_carMakeAndModel == null )
			return;
		
		InitialiseComponents();

		if( hashtable.ContainsKey("Team") )
		{ m_team = (int)hashtable["Team"]; }

		if( hashtable.ContainsKey("Body") )
		{ m_body = (int)hashtable["Body"]; }

		if( hashtable.ContainsKey("Color") )
		{ m_color = (int)hashtable["Color"]; }

		if( hashtable.ContainsKey("Decal") )
		{ m_decal = (int)hashtable["Decal"]; }

		if( hashtable.ContainsKey("Wheels") )
		{ m_wheels = (int)hashtable["Wheels"]; }

		if( hashtable.ContainsKey("Aerial") )
		{ m_aerial = (int)hashtable["Aerial"]; }

		if( hashtable.ContainsKey("Suspension") )
		{ m_suspension = (int)hashtable["Suspension"]; }

		if( hashtable.ContainsKey("Windshield") )
		{ m_windshield = (int)hashtable["Windshield"]; }

		if( hashtable.ContainsKey("Rarity") )
		{ m_rarity = (string)hashtable["Rarity"]; }

		// Presence of the key alone sets m_live; the stored value is not read.
		if( hashtable.ContainsKey("Live") )
		{ m_live = true; }

		if( hashtable.ContainsKey("Owners") )
		{ m_owners = (int)hashtable["Owners"]; }

		if( hashtable.ContainsKey("Name1") )
		{ m_namePart1 = (int)hashtable["Name1"]; }

		if( hashtable.ContainsKey("Name2") )
		{ m_namePart2 = (int)hashtable["Name2"]; }

        if (hashtable.ContainsKey("Horn"))
        { m_horn = (int)hashtable["Horn"]; }

		if( hashtable.ContainsKey("Components") )
		{
			int[] components = (int[])hashtable["Components"];

			// The incoming array may be shorter than the local slot list but not longer, and a
			// longer one is rejected whole. E.g. 5 local slots and 3 incoming: slots 0-2 are
			// copied and 3-4 keep their 0 or -1 defaults.
			if( m_components.Length < components.Length )
			{
				Debug.LogError("Component length doesn't match!");
			}
			else
			{
				for( int i = 0; i < components.Length; ++i )
				{
					m_components[i] = components[i];
				}
			}
		}

        if (hashtable.ContainsKey("Flair"))
        { m_flairBits = (int)hashtable["Flair"]; }
	}

	/// <summary>
	/// Parses JSON in the shape Serialize writes, plus optional AI and Flair keys. Malformed text
	/// or a non-object root leaves every field at its default without logging.
	/// </summary>
	public CarInstanceDefinition( string definition )
	{
		object json;
		PlayFab.Json.PlayFabSimpleJson.TryDeserializeObject( definition, out json );
		if( json == null )
			return;

		PlayFab.Json.JsonObject jsonObj = json as PlayFab.Json.JsonObject;

		if( jsonObj == null )
			return;

		object outObject;
		if( jsonObj.TryGetValue( "MakeModel", out outObject ) )
		{
            if (Game.Instance != null)
                m_carMakeAndModel = Game.Instance.CarMakeModelList.Find( (string)outObject );
            else
                m_carMakeAndModel = Bootstrap.Instance.CarMakeModelList.Find( (string)outObject );
		}
		
		if( m_carMakeAndModel == null )
		{
			Debug.LogError( "Can't load the CarMakeModel you requested!" );
			return;
		}
		
		InitialiseComponents();
		
		object outVal;
		// Fields that can be negative (team, colour, decal, aerial, component values) accept
		// either ulong or long from the deserializer; the others are cast straight from ulong.
		if( jsonObj.TryGetValue( "Team", out outVal ) )
		{ m_team = outVal is ulong ? (int)((ulong)outVal) : (int)((long)outVal); }
		
		if( jsonObj.TryGetValue( "Body", out outVal ) )
		{ m_body = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Color", out outVal ) )
		{ m_color = outVal is ulong ? (int)((ulong)outVal) : (int)((long)outVal); }

		if( jsonObj.TryGetValue( "Decal", out outVal ) )
		{
			if( outVal is ulong )
				m_decal = (int)((ulong)outVal);
			else
				m_decal = (int)((long)outVal);
		}
		
		if( jsonObj.TryGetValue( "Aerial", out outVal ) )
		{
			if( outVal is ulong )
				m_aerial = (int)((ulong)outVal);
			else
				m_aerial = (int)((long)outVal);
		}
		
		if( jsonObj.TryGetValue( "Wheels", out outVal ) )
		{ m_wheels = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Windshield", out outVal ) )
		{ m_windshield = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Suspension", out outVal ) )
		{ m_suspension = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Owners", out outVal ) )
		{ m_owners = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Rarity", out outVal ) )
		{ m_rarity = (string)outVal; }

		if( jsonObj.TryGetValue( "Name1", out outVal ) )
		{ m_namePart1 = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Name2", out outVal ) )
		{ m_namePart2 = (int)((ulong)outVal); }

        if (jsonObj.TryGetValue("Horn", out outVal))
        { m_horn = (int)((ulong)outVal); }

		if( jsonObj.TryGetValue( "Components", out outVal ) )
		{
			PlayFab.Json.JsonArray components = outVal as PlayFab.Json.JsonArray;
			// Copies up to the shorter of the two lengths, so unlike the hashtable path a longer
			// stored array is truncated rather than rejected. E.g. 6 stored entries and 4 local
			// slots: entries 0-3 are copied and 4-5 dropped.
			for( int i = 0; i < components.Count && i < m_components.Length; ++i )
			{
				if( components[i] is ulong )
					m_components[i] = (int)((ulong)components[i]);
				else
					m_components[i] = (int)((long)components[i]);
			}
		}

		if( jsonObj.TryGetValue( "AI_ID", out outVal ) )
		{ m_AI_ID = (int)((ulong)outVal); }

		object tempObj;
		// The spawn position is set only when all three axes are present; outObject is reused as
		// the Z holder, since the make/model lookup is already done.
		if( jsonObj.TryGetValue( "AI_X", out outVal ) && jsonObj.TryGetValue( "AI_Y", out tempObj ) && jsonObj.TryGetValue( "AI_Z", out outObject ) )
		{
			m_AI_SpawnPos = new Vector3( SafeParseFloat( outVal ), SafeParseFloat( tempObj ), SafeParseFloat( outObject ) );
		}

        if (jsonObj.TryGetValue("Flair", out outVal))
        { m_flairBits = (int)((ulong)outVal); }
	}

	/// <summary>
	/// Returns null when no bootstrap exists; otherwise the bootstrap builds the car under parent.
	/// </summary>
	public Car CreateForUI( Transform parent )
	{
		if( Bootstrap.Instance == null )
			return null;

		return Bootstrap.Instance.CreateCarForUI( this, parent );
	}


	public Color GetBottomBRDFColor()
	{
		// A colour of -1 means unpainted and yields gray; any other value indexes the paint table
		// directly, so it must lie within that table.
		if( m_color == -1 )
			return Color.gray;

		return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[ m_color ].m_backingColor;
	}
	
	public Color GetTextColor()
	{
		if( m_color == -1 )
			return Color.white;
		
		return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[ m_color ].m_textColor;
	}

	public Color GetTopLBColor()
	{
		// The second backing colour is used only for gradient paints; flat paints and -1 fall back
		// to the bottom colour, so both ends match.
		if( m_color != -1 && Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[ m_color ].m_useGradient )
			return Bootstrap.Instance.InventoryManager.PropVisual.m_paintInfo[ m_color ].m_backingColor2;

		return GetBottomBRDFColor();
	}

    public void UploadCustomToPlayfab()
    {
        // Does nothing until the car has a PlayFab item ID.
        if (m_playfabID != string.Empty)
        {
            int team = m_team;
            // A -1 team is sent as 0; m_team itself is left unchanged.
            if (team == -1)
            {
                Debug.LogWarning("Team was -1, forcing to 0!");
                team = 0;
            }

            // Nine values in fixed order: colour, wheels, aerial, decal, garage index, two fixed
            // -1 values, team, horn. E.g. "7,2,-1,3,0,-1,-1,1,0".
            string customData = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", m_color, m_wheels, m_aerial, m_decal, m_garageIndex, -1, -1, team, m_horn);
            Bootstrap.Instance.PlayfabManager.UpdateCar(m_playfabID, customData);
        }
    }

	
	//helper function for the awkward ulong/long/float cast in the deserializer
	private float SafeParseFloat( object obj )
	{
		// Checks long, then ulong, and otherwise casts to double; a value of any other type throws
		// on that cast.
		if( obj is long )
			return (float)((long)obj);
		if( obj is ulong )
			return (float)((ulong)obj);
		
		//otherwise I suppose it's a double.
		return (float)((double)obj);
	}

    public InventoryManager.CarValue Value
    {
        get
        {
            // Recomputed by the inventory manager on every read; nothing is cached here.
            return Bootstrap.Instance.InventoryManager.CarValueInstance(this);
        }
    }

    public int GetStatistic(PlayfabManager.Statistic stat)
    {
        // Returns 0 when no statistics are loaded or the stat's ID is absent, so an absent stat
        // reads the same as a real 0.
        if(m_statistics != null && m_statistics.HasField(stat.ID))
        {
            return m_statistics[stat.ID].AsInt;
        }

        return 0;
    }

	private void InitialiseComponents()
	{

		// One entry per make/model slot. Required slots start at 0, their first option, and
		// optional ones at -1, meaning empty. m_carMakeAndModel must already be set.
		m_components = new int[m_carMakeAndModel.m_components.Count];
				
		for( int i = 0; i < m_carMakeAndModel.m_components.Count; ++i )
		{
			if( m_carMakeAndModel.m_components[i].m_required )
				m_components[i] = 0;
			else
				m_components[i] = -1;
		}
	}

	public void Randomise()
	{
		InitialiseComponents();

		// Range is max-exclusive here, so team, suspension and wheels land in 0-2 and colour in
		// 0-34.
		m_team = UnityEngine.Random.Range( 0, 3 );

        int colorLength = 35;

        m_color = UnityEngine.Random.Range(0, colorLength);
		
		m_body = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_bodyData.Count );

        if (Bootstrap.Instance != null)
        {
            // The lower bound of -1 lets "none" be chosen: with 4 decals the result is one of -1,
            // 0, 1, 2 or 3.
            m_decal = UnityEngine.Random.Range(-1, Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals).Count);
            m_aerial = UnityEngine.Random.Range(-1, Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count);
        }
        else
        {
            m_decal = -1;
            m_aerial = -1;
        }

		m_suspension= UnityEngine.Random.Range( 0, 3 );
		m_wheels 	= UnityEngine.Random.Range( 0, 3 );

		m_namePart1 = UnityEngine.Random.Range( 0, 100 );
		m_namePart2 = UnityEngine.Random.Range( 0, 100 );

        for( int i = 0; i < m_carMakeAndModel.m_components.Count; ++i )
        {
            if( m_carMakeAndModel.m_components[i].m_required )
            {
                m_components[i] = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_components[i].m_components.Count );
            }
            else
            {
                // Optional slots draw from one extra value and shift down by one, so empty is as
                // likely as each option. With 3 options, Range(0,4) gives 0-3, and minus 1 gives
                // -1..2.
                m_components[i] = UnityEngine.Random.Range( 0, m_carMakeAndModel.m_components[i].m_components.Count +1 ) -1;
            }
        }
    }
	
	/// <summary>
	/// MakeModel is written as the asset name, which Find must resolve on read. AI_ID, AI position
	/// and Flair are read by the string constructor but not written here, so a round trip resets
	/// them.
	/// </summary>
	public string Serialize()
	{
		return new PlayFab.Json.JsonObject
		{
			{ "MakeModel", m_carMakeAndModel.name },
			{ "Team", m_team },
			{ "Body", m_body },
			{ "Color", m_color },
			{ "Decal", m_decal },
			{ "Wheels", m_wheels },
			{ "Aerial", m_aerial },
			{ "Suspension", m_suspension },
			{ "Components", m_components },
			{ "Windshield", m_windshield },
			{ "Name1", m_namePart1 },
			{ "Name2", m_namePart2 },
            { "Owners", m_owners },
            { "Rarity", m_rarity },
            { "Horn", m_horn},
		}.ToString();
	}
}
