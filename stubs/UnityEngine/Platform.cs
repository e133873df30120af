// Stand-in for UnityEngine's platform services: Social (no platform account is signed in), the Android Java bridge (no Java VM here),
// and WWW (no network: a download gets nothing).
using System;

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public static void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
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

	public class WWW : CustomYieldInstruction
	{
		public readonly string url;
		public WWW(string url) { this.url = url; }
		public override bool keepWaiting { get { return false; } }
		public Texture2D texture { get { return null; } }
		public string error { get { return "no network"; } }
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
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
	}
}
