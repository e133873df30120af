// Stand-in for UnityEngine's platform services: Social (the platform's game services, a sign-in service: nobody is signed in unless
// a test signs someone in with Social.StandInSignIn), the Android Java bridge (no Java VM here), and WWW (no network: a download gets
// nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Social
	{
		internal static bool s_signedIn, s_authenticated;
		// what was reported (achievement id to progress, leaderboard to score) and which of the platform's screens were shown; an id
		// the platform does not know (none) is refused
		public static readonly Dictionary<string, double> Progress = new Dictionary<string, double>();
		public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
		public static bool AchievementsUIShown, LeaderboardUIShown;

		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool kept = s_authenticated && achievementID != null;
			if (kept)
				Progress[achievementID] = progress;
			callback?.Invoke(kept);
		}
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			bool kept = s_authenticated && board != null;
			if (kept)
				Scores[board] = score;
			callback?.Invoke(kept);
		}
		public static void ShowAchievementsUI() { AchievementsUIShown = true; }
		public static void ShowLeaderboardUI() { LeaderboardUIShown = true; }

		// For tests only: a player is signed in to the platform on this device, so the game's Authenticate succeeds.
		public static void StandInSignIn() { s_signedIn = true; }

		internal static void Reset()
		{
			s_signedIn = s_authenticated = AchievementsUIShown = LeaderboardUIShown = false;
			Progress.Clear();
			Scores.Clear();
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { throw new PlatformNotSupportedException("no Java VM: " + methodName); }
		public T GetStatic<T>(string fieldName) { throw new PlatformNotSupportedException("no Java VM: " + fieldName); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		public readonly string url;
		public WWW(string url) { this.url = url; }
		/// <summary>
		/// Never waits and texture stays null, unlike Unity's WWW, which waits for the download and
		/// then gives its image.
		/// </summary>
		public override bool keepWaiting { get { return false; } }
		public Texture2D texture { get { return null; } }
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	class LocalUser : ILocalUser
	{
		public bool authenticated { get { return Social.s_authenticated; } }
		public void Authenticate(Action<bool> callback)
		{
			Social.s_authenticated = Social.s_signedIn;
			callback?.Invoke(Social.s_authenticated);
		}
	}
}
