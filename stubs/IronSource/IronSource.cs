// Stand-in for the ironSource ads SDK (IronSource, IronSourceEvents, IronSourceAdUnits, IronSourceError, IronSourcePlacement): no ad is ever ready.
using System;
using UnityEngine;

public static class IronSourceAdUnits
{
	public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
	public static string INTERSTITIAL { get { return "interstitial"; } }
}

public class IronSourceError
{
	readonly int m_code;
	readonly string m_description;

	public IronSourceError(int errorCode, string errorDescription)
	{
		m_code = errorCode;
		m_description = errorDescription;
	}
	public override string ToString() { return m_code + " : " + m_description; }
}

// No ad is ever watched, so no placement reward is ever handed out.
public class IronSourcePlacement { }

// The SDK's callbacks; it answers on a later frame, as the SDK does from its own thread. Only the failures and "not available" ever fire.
public static class IronSourceEvents
{
#pragma warning disable 67
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static event Action onInterstitialAdReadyEvent;
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action onInterstitialAdShowSucceededEvent;
	public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
	public static event Action onInterstitialAdClickedEvent;
	public static event Action onInterstitialAdOpenedEvent;
	public static event Action onInterstitialAdClosedEvent;
#pragma warning restore 67

	internal static void RewardedVideoAvailabilityChanged(bool available) { Engine.NextFrame(() => onRewardedVideoAvailabilityChangedEvent?.Invoke(available)); }
	internal static void RewardedVideoAdShowFailed(IronSourceError error) { Engine.NextFrame(() => onRewardedVideoAdShowFailedEvent?.Invoke(error)); }
	internal static void InterstitialAdLoadFailed(IronSourceError error) { Engine.NextFrame(() => onInterstitialAdLoadFailedEvent?.Invoke(error)); }
	internal static void InterstitialAdShowFailed(IronSourceError error) { Engine.NextFrame(() => onInterstitialAdShowFailedEvent?.Invoke(error)); }
}

public class IronSource
{
	const int NoFill = 509;
	static readonly IronSource s_agent = new IronSource();

	public static IronSource Agent { get { return s_agent; } }

	public string AppKey { get; private set; }
	public string[] AdUnits { get; private set; }
	public bool Paused { get; private set; }

	public void init(string appKey, params string[] adUnits)
	{
		AppKey = appKey;
		AdUnits = adUnits;
		if (Array.IndexOf(adUnits, IronSourceAdUnits.REWARDED_VIDEO) >= 0)
			IronSourceEvents.RewardedVideoAvailabilityChanged(false);
	}

	public void onApplicationPause(bool isPaused) { Paused = isPaused; }

	/// <summary>
	/// Always false in this stub, whereas the SDK reports true once a rewarded video has loaded.
	/// </summary>
	public bool isRewardedVideoAvailable() { return false; }

	public void showRewardedVideo(string placementName) { IronSourceEvents.RewardedVideoAdShowFailed(new IronSourceError(NoFill, "No ads to show")); }

	/// <summary>
	/// Always answers with a load failure here, whereas the SDK fires onInterstitialAdReadyEvent
	/// once an ad has loaded.
	/// </summary>
	public void loadInterstitial() { IronSourceEvents.InterstitialAdLoadFailed(new IronSourceError(NoFill, "No fill")); }

	public void showInterstitial(string placementName) { IronSourceEvents.InterstitialAdShowFailed(new IronSourceError(NoFill, "No ads to show")); }
}
