using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows IronSource rewarded and interstitial ads, caps rewarded ads per placement per day, and
/// decides when an interstitial may be shown.
/// </summary>
public class AdManager : MonoBehaviour
{
	private bool m_wasMuted;

	private int m_gamesSinceIntersitial = 0;
	private bool m_adPlayedSinceLastGame = false;
	private Action<bool> m_rewardedCallback;

    public int ShopAdCoins = 400;

	private bool m_interstitialRequested = false;
	private bool m_interstitialReady = false;
	private float m_lastInterstitialTime = 0.0f;
	private bool m_disconnectedCleanly = false;

	/// <summary>
	/// Daily caps per placement. Any placement that gets a watched count for today must also have
	/// an entry here, because IsRewardedAdAvailable then indexes this map directly.
	/// </summary>
	private Dictionary<string, int> AdMaxPerDay = new Dictionary<string, int> {{"Shop", 5}, {"HeadStart", 5}};
	private Dictionary<string, int> AdsWatched = new Dictionary<string, int>();
	private Dictionary<string, string> AdsWatchedSyncDate = new Dictionary<string, string>();

	private int m_minLevelInterstitials = 7;
	/// <summary>
	/// Held in seconds. The TimeBetweenInterstitials setter takes minutes, so 5 becomes 300.
	/// </summary>
	private float m_timeBetweenInterstitials = 300.0f;
	private int m_gamesBetweenInterstitial = 2;

	private void Start()
	{
		// Add Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

		// Add Interstitial Events
		IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
		IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
		IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
		IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
		IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
		IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
		IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

		// SDK init
		IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
	}

	//Invoked when the RewardedVideo ad view has opened.
	//Your Activity will lose focus. Please avoid performing heavy 
	//tasks till the video ad will be closed.
	void RewardedVideoAdOpenedEvent()
	{
		m_gamesSinceIntersitial = 0;
		m_adPlayedSinceLastGame = true;
	}

	//Invoked when the RewardedVideo ad view is about to be closed.
	//Your activity will now regain its focus.
	void RewardedVideoAdClosedEvent()
	{
	}

	//Invoked when there is a change in the ad availability status.
	//@param - available - value will change to true when rewarded videos are available. 
	//You can then show the video by calling showRewardedVideo().
	//Value will change to false when no videos are available.
	void RewardedVideoAvailabilityChangedEvent(bool available)
	{
	}

	//Invoked when the video ad starts playing.
	void RewardedVideoAdStartedEvent()
	{
	}

	//Invoked when the video ad finishes playing.
	void RewardedVideoAdEndedEvent()
	{
	}

	//Invoked when the user completely watched the video.	
	void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
	{
		if(m_rewardedCallback != null)
		{
			m_rewardedCallback(true);
		}
	}

	//Invoked when the RewardedVideo ad view failed to show.
	//@param description - string - contains information about the failure.
	void RewardedVideoAdShowFailedEvent(IronSourceError error)
	{
		if(m_rewardedCallback != null)
		{
			m_rewardedCallback(false);
		}
	}

	//Invoked when the interstitial ad failed to load.
	void InterstitialAdLoadFailedEvent(IronSourceError error)
	{
		m_interstitialRequested = false;
	}

	//Invoked when the interstitial ad was shown.
	void InterstitialAdShowSucceededEvent()
	{
	}

	//Invoked when the ad failed to show.
	//@param description - string - contains information about the failure.
	void InterstitialAdShowFailedEvent(IronSourceError error)
	{
	}

	//Invoked when end user clicked on the interstitial ad
	void InterstitialAdClickedEvent()
	{
	}

	//Invoked when the interstitial ad closed and the user goes back to the application screen.
	void InterstitialAdClosedEvent()
	{
	}

	//Invoked when InterstitialAd Ready.
	void InterstitialAdReadyEvent()
	{
		m_interstitialReady = true;
		m_interstitialRequested = false;
	}

	//Invoked right before the Interstitial screen is about to open.
	void InterstitialAdOpenedEvent()
	{
	}

	public void ShowRewardedVideoAd(string placement, Action<bool> callback)
	{
		// Only one callback is held, so a later call replaces an earlier one. It is not cleared
		// after it fires.
		m_rewardedCallback = callback;
		IronSource.Agent.showRewardedVideo(placement);
	}

	public bool IsRewardedAdAvailable(string placement)
	{
		if(!IronSource.Agent.isRewardedVideoAvailable())
		{
			return false;
		}
		// Counts only apply when their sync date equals today's UTC date in "yyyyMMdd" form, so
		// the cap lifts at UTC midnight. The order of these checks keeps both lookups from running
		// on a missing key.
		if(AdsWatched.ContainsKey(placement) && AdsWatchedSyncDate.ContainsKey(placement) && AdsWatchedSyncDate[placement] == System.DateTime.UtcNow.Date.ToString("yyyyMMdd") && AdsWatched[placement] >= AdMaxPerDay[placement])
		{
			return false;
		}
		return true;
	}

	public void SetAdsWatched(string placement, int amount, string date)
	{
		if(AdsWatched.ContainsKey(placement))
		{
			AdsWatched[placement] = amount;
		}
		else
		{
			AdsWatched.Add(placement, amount);
		}
		if(AdsWatchedSyncDate.ContainsKey(placement))
		{
			AdsWatchedSyncDate[placement] = date;
		}
		else
		{
			AdsWatchedSyncDate.Add(placement, date);
		}
	}

	public void SetMaxPerDay(string placement, int amount)
	{
		if(AdMaxPerDay.ContainsKey(placement))
		{
			AdMaxPerDay[placement] = amount;
		}
		else
		{
			AdMaxPerDay.Add(placement, amount);
		}
	}

	public void LoadIntersitial()
	{
		// Prevents a second load while one is pending or an ad is already loaded. The ready and
		// load-failed events clear the pending flag.
		if (m_interstitialReady || m_interstitialRequested)
		{
			return;
		}
		IronSource.Agent.loadInterstitial();
		m_interstitialRequested = true;
	}

	public bool InterstitialReady
	{
		get
		{
			return m_interstitialReady;
		}
	}

	public void ShowInterstitial(string placement)
	{
		if (InterstitialReady)
		{
			// Shows only if DisconnectedCleanly was set after the last PlayGameForInterstitial
			// call.
			if (m_disconnectedCleanly)
			{
				m_gamesSinceIntersitial = 0;
				m_interstitialReady = false;
				m_lastInterstitialTime = Time.realtimeSinceStartup;
				IronSource.Agent.showInterstitial(placement);
			}
		}
	}

	public int MinLevelInterstitials
	{
		set
		{
			m_minLevelInterstitials = value;
		}
	}

	public float TimeBetweenInterstitials
	{
		set
		{
			m_timeBetweenInterstitials = value * 60.0f;
            // With no interstitial shown yet, the interval is timed from when it is configured, so
            // none can appear sooner.
            if(m_lastInterstitialTime == 0.0f)
            {
                m_lastInterstitialTime = Time.realtimeSinceStartup;
            }
		}
	}

	public int GamesBetweenInterstitial
	{
		get
		{
			// Returns one more than the stored value. With the default 2, three games must pass
			// since the last reset.
			return m_gamesBetweenInterstitial + 1;
		}

		set
		{
			m_gamesBetweenInterstitial = value;
		}
	}

	public void PlayGameForInterstitial()
	{
		m_gamesSinceIntersitial++;
		m_disconnectedCleanly = false;
	}

	public bool DisconnectedCleanly
	{
		set
		{
			// Any assignment, even false, sets the flag. Only PlayGameForInterstitial clears it.
			m_disconnectedCleanly = true;
		}
	}

	public void ResetAdPlayedSinceLastGame()
	{
		// A rewarded ad during the last game restarts the game count. The flag is cleared either
		// way.
		if(m_adPlayedSinceLastGame)
		{
			m_gamesSinceIntersitial = 0;
		}
		m_adPlayedSinceLastGame = false;
	}

	public bool WantInterstitial
	{
		get
		{
			Debug.Log("Rewarded ad played since last game is " + m_adPlayedSinceLastGame);
			if(Bootstrap.Instance.PlayfabManager.IsVip ||
				Bootstrap.Instance.PlayfabManager.XPLevel < m_minLevelInterstitials - 1 ||
				Bootstrap.Instance.PlayfabManager.HasVTD ||
				m_gamesSinceIntersitial < GamesBetweenInterstitial ||
				(m_lastInterstitialTime > 0.0f && Time.realtimeSinceStartup - m_lastInterstitialTime < m_timeBetweenInterstitials) ||
				m_adPlayedSinceLastGame)
			{
				return false;
			}

			return true;
		}
	}
}
