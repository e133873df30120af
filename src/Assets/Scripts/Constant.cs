/*
 * Holds tunable game constants in a ScriptableObject loaded from Resources. Each constant is
 * wrapped in a ConstValue object that keeps an ID, a default and a current value. Static accessors
 * read current values from the cached asset, and some convert them on the way out. Export turns
 * each listed value that differs from its default into a flat JSON-like string of "id":value
 * pairs. Import parses such a string and overwrites matching values, but only for the entries it
 * names, so later accessor calls return the imported numbers.
 */
using UnityEngine;
using System;

[CreateAssetMenu]
public class Constant : ScriptableObject
{
    /// <summary>
    /// The string argument is the key that Export writes and Import looks up. It must be unique and
    /// contain no commas, colons or double quotes, because Import splits on the first two and
    /// strips the third. The number is both the starting default and the starting value.
    /// </summary>
    [SerializeField]
    private ConstValueFloat m_maxHealth = 
        new ConstValueFloat("MaxHP", 100.0f);
    [SerializeField]
    private ConstValueInt m_repairTokenCost =
        new ConstValueInt("RepairCost", 1);
    [SerializeField]
    private ConstValueInt m_sendHealthCutOff =
        new ConstValueInt("SendHPCO", 5000);
    [SerializeField]
    private ConstValueInt m_maxHealSend =
        new ConstValueInt("MaxHPSend", 3);
    [SerializeField]
    private ConstValueInt m_incHealCycle =
        new ConstValueInt("IncHPCycle", 3);
    [SerializeField]
    private ConstValueInt m_unitsPerHeal =
        new ConstValueInt("UnitPerHeal", 1);
    [SerializeField]
    private ConstValueInt m_tokenMax =
        new ConstValueInt("TokenMax", 5);
    [SerializeField]
    private ConstValueFloat m_tokenChanceMinimum =
        new ConstValueFloat("TChanceMin", 3.0f);
    [SerializeField]
    private ConstValueFloat m_tokenChanceReduce =
        new ConstValueFloat("TChanceReduce", 1.0f);
    [SerializeField]
    private ConstValueFloat m_tokenChanceStart =
        new ConstValueFloat("TChanceStart", 20.0f);
    [SerializeField]
    private ConstValueFloat m_tokenChancePerCollect =
        new ConstValueFloat("TChancePer", 7.5f);
    [SerializeField]
    private ConstValueInt m_boostsMax =
        new ConstValueInt("BoostMax", 3);
    [SerializeField]
    private ConstValueInt m_boostTokenCost =
        new ConstValueInt("BoostCost", 1);
    /// <summary>
    /// Stored in thousandths and read through BoostRunTime, which divides by 1000.
    /// </summary>
    [SerializeField]
    private ConstValueInt m_boostRunTime =
        new ConstValueInt("BoostTime", 5000);
    [SerializeField]
    private ConstValueInt m_boostRunTimePerk =
        new ConstValueInt("BoostTimePerk", 20000);
    [SerializeField]
    private ConstValueFloat m_maxSuspiciousActivity =
        new ConstValueFloat("MaxCheat", 10.0f);
    [SerializeField]
    private ConstValueInt m_shieldRunTime = 
        new ConstValueInt("ShieldTime", 20000);
    [SerializeField]
    private ConstValueInt m_shieldTokenCost =
        new ConstValueInt("ShieldCost", 1);
    [SerializeField]
    private ConstValueInt m_landNearFirstTokenCost =
        new ConstValueInt("LandNearCost", 1);
    [SerializeField]
    private ConstValueInt m_smashableRespawnTime =
        new ConstValueInt("SmashResTime", 22000);
    [SerializeField]
    private ConstValueInt m_weaponReloadStart =
        new ConstValueInt("WReloadStart", 60000);
    [SerializeField]
    private ConstValueInt m_weaponRemoveDelay =
        new ConstValueInt("WRemoveDelay", 2000);
    [SerializeField]
    private ConstValueInt m_weaponReloadTolerance =
        new ConstValueInt("WReloadToler", 500);
    [SerializeField]
    private ConstValueFloat m_colliderSize =
        new ConstValueFloat("ColSize", 1.414f);
    [SerializeField]
    private ConstValueInt m_damageToPoints =
        new ConstValueInt("DamToPnt", 3);
    [SerializeField]
    private ConstValueInt m_firstPlaceKillPoints =
        new ConstValueInt("FPKillPnts", 50);
    [SerializeField]
    private ConstValueInt m_destructDelay =
        new ConstValueInt("DestructDelay", 2000);
    [SerializeField]
    private ConstValueInt m_shopBrowseTime =
        new ConstValueInt("ShopTime", 30000);
    [SerializeField]
    private ConstValueBool m_gameHasTeams =
        new ConstValueBool("HasTeams", false);
    [SerializeField]
    private ConstValueFloat m_sinkGroundHeight =
        new ConstValueFloat("SinkHeight", -4.6f);
    [SerializeField]
    private ConstValueFloat m_XPPerPoint =
        new ConstValueFloat("XPpPnt", 0.1f);
    [SerializeField]
    private ConstValueFloat m_coinsPerPoint =
        new ConstValueFloat("CpPnt", 1.0f);
    [SerializeField]
    private ConstValueInt m_XPPerKill =
        new ConstValueInt("XPpKill", 50);
    [SerializeField]
    private ConstValueInt m_minWaitHonkTime =
        new ConstValueInt("HonkWaitMin", 120);
    [SerializeField]
    private ConstValueInt m_minHonkTime =
        new ConstValueInt("HonkMin", 120);
    [SerializeField]
    private ConstValueInt m_maxWaitHonkTime =
        new ConstValueInt("HonkWaitMax", 1500);
    [SerializeField]
    private ConstValueInt m_maxHonkTime =
        new ConstValueInt("HonkMax", 5000);
    [SerializeField]
    private ConstValueInt m_maxDailyGems =
        new ConstValueInt("MaxDGems", 5);
    [SerializeField]
    private ConstValueInt m_maxDailyGemsVIP =
        new ConstValueInt("MaxDGemsVIP", 15);
    [SerializeField]
    private ConstValueInt m_targetPlayers =
        new ConstValueInt("TargetPlayers", 26);
    /// <summary>
    /// MaxOverfill casts this to byte, so values above 255 wrap. For example, 300 becomes 44.
    /// </summary>
    [SerializeField]
    private ConstValueInt m_maxOverfill =
        new ConstValueInt("MaxOverfill", 32);
    [SerializeField]
    private ConstValueInt m_nearOptimalPlayers =
        new ConstValueInt("NearOpt", 20);
    [SerializeField]
    private ConstValueInt m_playersBeforeJuvenile =
        new ConstValueInt("PlayersJuvenile", 3);
    [SerializeField]
    private ConstValueInt m_playersBeforeOpen =
        new ConstValueInt("PlayersOpen", 24);
    [SerializeField]
    private ConstValueInt m_minPlayersBeforeClose =
        new ConstValueInt("MinPlayersClose", 3);
    [SerializeField]
    private ConstValueInt m_maxPlayersBeforeClose =
        new ConstValueInt("MaxPlayersClose", 10);
    [SerializeField]
    private ConstValueInt m_timeForOpen =
        new ConstValueInt("TimeForOpen", -1);
    [SerializeField]
    private ConstValueInt m_timeForClose =
        new ConstValueInt("TimeForClose", 5 * 60 * 1000); // 5 minutes
    [SerializeField]
    private ConstValueInt m_playerTTL =
        new ConstValueInt("PlayerTTL", 5000);
    [SerializeField]
    private ConstValueInt m_emptyRoomTTL =
        new ConstValueInt("EmptyRoomTTL", 10000);
    [SerializeField]
    private ConstValueFloat m_maxDistancePerSecond =
        new ConstValueFloat("MaxDistPerSec", 12.0f);
    [SerializeField]
    private ConstValueInt m_startingHealth =
        new ConstValueInt("StartingHealth", 125);
    [SerializeField]
    private ConstValueFloat m_firstPlacePointsMultiplier =
        new ConstValueFloat("FstPlcPntMul", 0.2f);
    [SerializeField]
    private ConstValueFloat m_wreckedPointsMultiplier =
        new ConstValueFloat("WreckedPntMul", 0.1f);
    [SerializeField]
    private ConstValueFloat m_assistPointsMultiplier =
        new ConstValueFloat("AssistPntMul", 0.5f);

    #region Interface

    /// <summary>
    /// Common view that Export uses through Set: whether the value still equals its default, the ID
    /// key, and the value as text.
    /// </summary>
    public abstract class IValue
    {
        public abstract bool IsDefault { get; }
        public abstract string IdString { get; }
        public abstract string ValString { get; }
    }
    /// <summary>
    /// All three fields are public and serialized. Unlike the int and bool variants, the default
    /// and ID are not hidden in the Inspector.
    /// </summary>
    [Serializable]
    public class ConstValueFloat : IValue
    {
        public float m_value;
        public float m_default;
        public string m_id;

        public ConstValueFloat(string id, float val)
        {
            m_id = id;
            m_default = m_value = val;
        }
        /// <summary>
        /// CompareTo returns 0 only on exact equality, so any change, however small, counts as
        /// non-default and is exported.
        /// </summary>
        public override bool IsDefault { get { return
            m_default.CompareTo(m_value) == 0; } }
        public override string IdString { get { return m_id; } }
        /// <summary>
        /// The invariant culture always writes a dot as the decimal separator, for example 1.414. A
        /// comma separator would split the pair when Import splits on commas, and Import parses
        /// floats with the same culture.
        /// </summary>
        public override string ValString
        { get { return m_value.ToString(
            System.Globalization.CultureInfo.InvariantCulture); } }
    }
    [Serializable]
    public class ConstValueInt : IValue
    {
        [SerializeField]
        public int m_value;
        [HideInInspector]
        public int m_default;
        [HideInInspector]
        public string m_id;

        public ConstValueInt(string id, int val)
        {
            m_id = id;
            m_default = m_value = val;
        }
        public override bool IsDefault
        {
            get
            {
                return m_default.CompareTo(m_value) == 0;
            }
        }
        public override string IdString { get { return m_id; } }
        /// <summary>
        /// Formatted with the current culture. Import reads it back with Int32.Parse, which also
        /// uses the current culture.
        /// </summary>
        public override string ValString
        { get { return m_value.ToString(); } }
    }
    [Serializable]
    public class ConstValueBool : IValue
    {
        [SerializeField]
        public bool m_value;
        [HideInInspector]
        public bool m_default;
        [HideInInspector]
        public string m_id;

        public ConstValueBool(string id, bool val)
        {
            m_id = id;
            m_default = m_value = val;
        }
        public override bool IsDefault
        {
            get
            {
                return m_default.CompareTo(m_value) == 0;
            }
        }
        public override string IdString { get { return m_id; } }
        /// <summary>
        /// Lowercase literals, which Boolean.Parse in Import accepts.
        /// </summary>
        public override string ValString
        { get { return m_value ? "true" : "false"; } }
    }

    #endregion

    #region All Accessor

    private static Constant s_instance = null;
    /// <summary>
    /// Same lazy load as in Achievement, from a Resources asset named "Constant". A missing asset
    /// makes every accessor throw.
    /// </summary>
    private static Constant Instance
    {
        get
        {
            return s_instance ??
                (s_instance = Resources.Load<Constant>("Constant"));
        }
    }

    public static float MaxHealth { get
        { return Instance.m_maxHealth.m_value; } }

    public static int BoostsMax { get
        { return Instance.m_boostsMax.m_value; } }

    /// <summary>
    /// Integer division of the stored value, so 5000 gives 5 and 5999 also gives 5.
    /// </summary>
    public static int BoostRunTime { get
        { return Instance.m_boostRunTime.m_value/1000; } }

    public static int BoostRunTimePerk { get
        { return Instance.m_boostRunTimePerk.m_value/1000; } }

    public static int MaxDailyGems { get
        { return Instance.m_maxDailyGems.m_value; } }
    public static int MaxDailyGemsVIP { get
        { return Instance.m_maxDailyGemsVIP.m_value; } }
    public static byte MaxOverfill { get
        { return (byte)Instance.m_maxOverfill.m_value; } }

    public static int PlayerTTL { get
        { return Instance.m_playerTTL.m_value; } }
    public static int EmptyRoomTTL { get
        { return Instance.m_emptyRoomTTL.m_value; } }

    public static float FirstPlacePointsMultiplier { get
        { return Instance.m_firstPlacePointsMultiplier.m_value; } }
    public static float WreckedPointsMultiplier { get
        { return Instance.m_wreckedPointsMultiplier.m_value; } }
    public static float AssistPointsMultiplier { get
        { return Instance.m_assistPointsMultiplier.m_value; } }
    

    #endregion

    /// <summary>
    /// Expects a flat object such as {"MaxHP":120,"PlayerTTL":6000}. Strings of two characters or
    /// fewer, like "{}", are ignored, and a null string throws on Length.
    /// </summary>
    public static void Import(string data)
    {
        if (data.Length <= 2)
            return;

        System.Collections.Generic.Dictionary<string, string> datum =
            new System.Collections.Generic.Dictionary<string, string>();

        // Trims the braces, removes every double quote and splits on commas. The example above
        // becomes MaxHP:120 and PlayerTTL:6000. Keys must then match IDs exactly, so a space after
        // a brace or comma leaves that key unmatched.
        string[] r = data.TrimStart('{')
            .TrimEnd('}').Replace("\"", string.Empty)
            .Split(',');

        for (int i = 0; i < r.Length; i++)
        {
            if (string.IsNullOrEmpty(r[i]))
                continue;

            // Pairs that do not split into exactly two parts, such as a value containing a colon,
            // are skipped. A repeated key keeps its last value.
            string[] o = r[i].Split(':');
            if (o.Length == 2)
                datum[o[0]] = o[1];
        }

        // Only these twelve entries are applied, and any other key is parsed but ignored. A value
        // that fails to parse throws here, and entries applied before it keep their new values.
        Get(datum, Instance.m_maxHealth);
        Get(datum, Instance.m_boostsMax);
        Get(datum, Instance.m_boostRunTime);
        Get(datum, Instance.m_boostRunTimePerk);
        Get(datum, Instance.m_maxDailyGems);
        Get(datum, Instance.m_maxDailyGemsVIP);
        Get(datum, Instance.m_maxOverfill);
        Get(datum, Instance.m_playerTTL);
        Get(datum, Instance.m_emptyRoomTTL);
        Get(datum, Instance.m_firstPlacePointsMultiplier);
        Get(datum, Instance.m_wreckedPointsMultiplier);
        Get(datum, Instance.m_assistPointsMultiplier);
    }
    /// <summary>
    /// The overloads choose a parser by value type. A missing key leaves the current value
    /// unchanged.
    /// </summary>
    private static void Get(
        System.Collections.Generic.Dictionary<string, string> data,
        ConstValueFloat val)
    {
        string result;
        if (data.TryGetValue(val.m_id, out result))
            val.m_value = Single.Parse(result,
                System.Globalization.CultureInfo.InvariantCulture);
    }
    private static void Get(
        System.Collections.Generic.Dictionary<string, string> data,
        ConstValueInt val)
    {
        string result;
        // Int32.Parse throws on text such as 1.5 and on numbers outside the int range.
        if (data.TryGetValue(val.m_id, out result))
            val.m_value = Int32.Parse(result);
    }
    private static void Get(
        System.Collections.Generic.Dictionary<string, string> data,
        ConstValueBool val)
    {
        string result;
        // Boolean.Parse accepts true or false in any letter case and throws on anything else.
        if (data.TryGetValue(val.m_id, out result))
            val.m_value = Boolean.Parse(result);
    }

    /// <summary>
    /// Builds the string that Import reads back, reading the Resources-loaded instance's fields
    /// whichever object it is called on. Only listed values that differ from their defaults are
    /// written. When all are defaults the result is "{}", which Import skips.
    /// </summary>
    public string Export()
    {
        string result = "{";

        Set(Instance.m_maxHealth, ref result);
        Set(Instance.m_repairTokenCost, ref result);
        Set(Instance.m_sendHealthCutOff, ref result);
        Set(Instance.m_maxHealSend, ref result);
        Set(Instance.m_incHealCycle, ref result);
        Set(Instance.m_unitsPerHeal, ref result);
        Set(Instance.m_tokenMax, ref result);
        Set(Instance.m_tokenChanceMinimum, ref result);
        Set(Instance.m_tokenChanceReduce, ref result);
        Set(Instance.m_tokenChanceStart, ref result);
        Set(Instance.m_tokenChancePerCollect, ref result);
        Set(Instance.m_boostsMax, ref result);
        Set(Instance.m_boostTokenCost, ref result);
        Set(Instance.m_boostRunTime, ref result);
        Set(Instance.m_boostRunTimePerk, ref result);
        Set(Instance.m_maxSuspiciousActivity, ref result);
        Set(Instance.m_shieldRunTime, ref result);
        Set(Instance.m_shieldTokenCost, ref result);
        Set(Instance.m_landNearFirstTokenCost, ref result);
        Set(Instance.m_smashableRespawnTime, ref result);
        Set(Instance.m_weaponReloadStart, ref result);
        Set(Instance.m_weaponRemoveDelay, ref result);
        Set(Instance.m_weaponReloadTolerance, ref result);
        Set(Instance.m_colliderSize, ref result);
        Set(Instance.m_damageToPoints, ref result);
        Set(Instance.m_firstPlaceKillPoints, ref result);
        Set(Instance.m_destructDelay, ref result);
        Set(Instance.m_shopBrowseTime, ref result);
        Set(Instance.m_gameHasTeams, ref result);
        Set(Instance.m_sinkGroundHeight, ref result);
        Set(Instance.m_XPPerPoint, ref result);
        Set(Instance.m_coinsPerPoint, ref result);
        Set(Instance.m_XPPerKill, ref result);
        Set(Instance.m_minWaitHonkTime, ref result);
        Set(Instance.m_minHonkTime, ref result);
        Set(Instance.m_maxWaitHonkTime, ref result);
        Set(Instance.m_maxHonkTime, ref result);
        Set(Instance.m_maxDailyGems, ref result);
        Set(Instance.m_maxDailyGemsVIP, ref result);
        Set(Instance.m_targetPlayers, ref result);
        Set(Instance.m_maxOverfill, ref result);
        Set(Instance.m_nearOptimalPlayers, ref result);
        Set(Instance.m_playersBeforeJuvenile, ref result);
        Set(Instance.m_playersBeforeOpen, ref result);
        Set(Instance.m_minPlayersBeforeClose, ref result);
        Set(Instance.m_maxPlayersBeforeClose, ref result);
        Set(Instance.m_timeForOpen, ref result);
        Set(Instance.m_timeForClose, ref result);
        Set(Instance.m_playerTTL, ref result);
        Set(Instance.m_emptyRoomTTL, ref result);
        Set(Instance.m_startingHealth, ref result);
        Set(Instance.m_firstPlacePointsMultiplier, ref result);
        Set(Instance.m_wreckedPointsMultiplier, ref result);
        Set(Instance.m_assistPointsMultiplier, ref result);

        // Removes the comma that Set appends after the last pair. For example, {"MaxHP":120,
        // becomes {"MaxHP":120 before the closing brace is added.
        result = result.TrimEnd(',');
        result += "}";

        return result;
    }
    /// <summary>
    /// Appends "id":value, only for non-default values. ID and value are written unescaped, so this
    /// relies on neither containing quotes or commas.
    /// </summary>
    private void Set(IValue val, ref string result)
    {
        if (!val.IsDefault)
            result += string.Format(@"""{0}"":{1},",
                val.IdString, val.ValString);
    }
}
