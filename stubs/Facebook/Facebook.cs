// Stand-in for the Facebook SDK for Unity (Facebook.Unity), the sign-in: nobody is logged in unless a test logs someone in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public override string ToString() { return "{UserId: " + UserId + ", TokenString: " + TokenString + "}"; }
	}

	class LoginResult : ILoginResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		static AccessToken s_deviceUser;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		// Answers with the user a test has logged in, else Cancelled: nobody is there to accept the Facebook dialog.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (!IsInitialized)
				throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
			LoginResult result = new LoginResult();
			if (s_deviceUser == null)
				result.Cancelled = true;
			else
			{
				AccessToken.CurrentAccessToken = s_deviceUser;
				result.AccessToken = s_deviceUser;
			}
			if (callback != null)
				callback(result);
		}

		// For tests only: a Facebook user is logged in on this device, with this user id and token.
		public static void StandInLogIn(string userId, string token)
		{
			s_deviceUser = new AccessToken(token, userId);
			AccessToken.CurrentAccessToken = s_deviceUser;
		}

		// For tests only: nobody is logged in any more.
		public static void StandInLogOut()
		{
			s_deviceUser = null;
			AccessToken.CurrentAccessToken = null;
		}
	}
}
