/*
 * Lazily loads a single Achievement asset from Resources and exposes its achievement and
 * leaderboard IDs through static properties, then reports to Unity's Social API with them. Init
 * must run first: it starts authentication unless an earlier failure turned it off. Give, Score
 * and Show do nothing until the local user is authenticated. Reports from Give and Score pass
 * Result as their callback, and Result only logs the outcome.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

[CreateAssetMenu]
public class Achievement : ScriptableObject
{
    #region Private Variable

    /// <summary>
    /// PlayerPrefs key that gates authentication. It is read with a default of 1, so a fresh
    /// install tries to authenticate, and OnAuthenticated sets it to 0 after a failure.
    /// </summary>
    private const string ALLOW_AUTHENTICATE = "AllowAuthenticate";
    /// <summary>
    /// Progress value sent by Give. The Social API takes progress as a percentage, so 100.0 reports
    /// the achievement as complete.
    /// </summary>
    private const double MAX_PROGRESS = 100.0;

    #endregion

    #region Constant Variable

    [SerializeField]
    protected AchievementList m_iosAchievement;
    [SerializeField]
    protected Leaderboard m_iosLeaderboard;
    [SerializeField]
    protected AchievementList m_androidAchievement;
    [SerializeField]
    protected Leaderboard m_androidLeaderboard;

    #endregion

    #region Accessor

    protected static Achievement s_instance = null;
    /// <summary>
    /// Loaded from a Resources asset named "Achievement" and cached in s_instance. If the asset is
    /// missing, Load returns null, the load is retried on each access, and every ID accessor throws
    /// a NullReferenceException.
    /// </summary>
    protected static Achievement Instance
    {
        get
        {
            return s_instance ?? 
                (s_instance = Resources.Load<Achievement>("Achievement"));
        }
    }
    /// <summary>
    /// Both list accessors read the Android fields. The ID properties below go through them, so
    /// their strings come from m_androidAchievement and m_androidLeaderboard.
    /// </summary>
    protected static AchievementList AchievementInstance
    {
        get
        {
            return Instance.m_androidAchievement;
        }
    }
    protected static Leaderboard LeaderboardInstance
    {
        get
        {
            return Instance.m_androidLeaderboard;
        }
    }

    public static string CAR_CREATOR
    { get { return AchievementInstance.m_carCreator; } }
    public static string COMMA_CLUB
    { get { return AchievementInstance.m_commaClub; } }
    public static string COOL_COLLECTOR
    { get { return AchievementInstance.m_coolCollector; } }
    public static string CAPABLE_CRUSHER
    { get { return AchievementInstance.m_capableCrusher; } }
    public static string COFFEE_CRASHER
    { get { return AchievementInstance.m_coffeeCrasher; } }
    public static string CITY_CRUISER
    { get { return AchievementInstance.m_cityCruiser; } }

    public static string LEADERBOARD_SCORE
    { get { return LeaderboardInstance.m_score; } }
    public static string LEADERBOARD_CARS
    { get { return LeaderboardInstance.m_cars; } }

    #endregion

    #region Static Function

    public static void Init()
    {
        if (PlayerPrefs.GetInt(ALLOW_AUTHENTICATE, 1) == 1)
        {
            Debug.Log("Acheivement authenticate");
            Social.localUser.Authenticate(
                Instance.OnAuthenticated);
        }
    }
    /// <summary>
    /// Callback passed to Authenticate. A failure writes 0 to the PlayerPrefs key, so later Init
    /// calls skip authentication. Success leaves the key unchanged.
    /// </summary>
    public void OnAuthenticated(bool success)
    {
        if (!success)
            PlayerPrefs.SetInt(ALLOW_AUTHENTICATE, 0);
    }
    /// <summary>
    /// Reports full progress for the ID. Without authentication the call is dropped, not queued.
    /// </summary>
    public static void Give(string id)
    {
        // If we are authenticated.
        if (Social.localUser.authenticated)
            Social.ReportProgress(id, MAX_PROGRESS, Result);
    }
    public static void Score(string id, long score)
    {
        // If we are authenticated.
        if (Social.localUser.authenticated)
        {
            Debug.LogFormat("Uploading Score. {0} -> {1}", id, score);

            Social.ReportScore(score, id, Result);
        }
    }
    protected static void Result(bool b)
    {
        Debug.Log(b ? "Success" : "Failed");
    }
    /// <summary>
    /// Opens the achievements UI when the flag is true and the leaderboard UI otherwise. Does
    /// nothing while unauthenticated.
    /// </summary>
    public static void Show(bool achievements)
    {
        // If we are not authenticated.
        if (!Social.localUser.authenticated)
            return;

        // If we are showing achievements.
        if (achievements)
            Social.ShowAchievementsUI();

        // Otherwise.
        else
            Social.ShowLeaderboardUI();
    }

    #endregion

    [Serializable]
    protected struct AchievementList
    {
        [SerializeField]
        public string m_carCreator;
        [SerializeField]
        public string m_commaClub;
        [SerializeField]
        public string m_coolCollector;
        [SerializeField]
        public string m_capableCrusher;
        [SerializeField]
        public string m_coffeeCrasher;
        [SerializeField]
        public string m_cityCruiser;

        /// <summary>
        /// Default value whose ID strings are all null.
        /// </summary>
        [HideInInspector]
        public static AchievementList Empty = new AchievementList();
    }

    [Serializable]
    protected struct Leaderboard
    {
        [SerializeField]
        public string m_score;
        [SerializeField]
        public string m_cars;

        [HideInInspector]
        public static Leaderboard Empty = new Leaderboard();
    }
}
