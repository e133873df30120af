/*
 * Runs the post-match results screen as one coroutine. StartAnimating hides the next button and
 * starts RewardsSequence. That sequence reads the score from the reward manager and counts score,
 * coins and XP up on screen. It then plays the new-best effects and pops in the car displays that
 * SetUpCars built. It waits for PressNext before granting XP and coins, clearing the reward
 * manager and leaving the showroom. StartTickupAdReward can run beside it and adds extra coins
 * that the final grant includes. Share hides parts of the UI, raises quality settings and shares a
 * centred square screenshot before restoring everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using EasyMobile;

public class UIResultsScreen2 : MonoBehaviour
{
	[Header("Hook Ups")]
	[SerializeField] private UIRewardController m_rewardController;
	[SerializeField] private UIXPField m_xpField;
	[SerializeField] private MenuController m_menuController;
	
	[Header("Animation Settings")]
	[SerializeField] private float m_xOffset;
	[SerializeField] private AnimationCurve m_moveCurve;
	[SerializeField] private AnimationCurve m_textScaleCurve;

	[Header("Timers")]
	[SerializeField] private float m_animateTime;

	[Header("Strings")]
	[SerializeField] private Text m_finalPointsText = default(Text);
	[SerializeField] private Text m_bestPointsText;
	[SerializeField] private Text m_carsWreckedText;
	[SerializeField] private Text m_wreckedByText;
	[SerializeField] private Text m_moreText;

	[SerializeField] private Transform m_pointsStampPos;
	[SerializeField] private Transform m_youWreckedTextTransform;
	[SerializeField] private Transform m_carsWreckedNumberTransform;
	[SerializeField] private Transform m_moreCarsTransform;
	[SerializeField] private GameObject m_newBest;
	
	[Header("Cars")]
	[SerializeField] private float m_carPositionXoffset;
	[SerializeField] private float m_carPositionBaseY;
	[SerializeField] private float m_carPositionYoffset;
	[SerializeField] private UICarSubMenu m_carContainer;
	[SerializeField] private GameObject m_jazz;
	[SerializeField] private float m_carRotation;
	[SerializeField] private AnimationCurve m_carScaleCurve;
	[SerializeField] private float m_carScaleTime;
	
	[Header("Button")]
	[SerializeField] private Transform m_button;

	[Header("FX")]
	[SerializeField] private ForceEffect m_camShake;
	[SerializeField] private UICameraShakeable m_cam;
	[SerializeField] private GameObject m_pfx;
	[SerializeField] private GameObject m_confetti;
	[SerializeField] private GameObject m_newBestPFX;

	[Header("CurrencyJunk")]
	[SerializeField] private Transform m_currencyHolder;
	[SerializeField] private Text m_coinsText;
	[SerializeField] private Text m_XPText;
	[SerializeField] private Text m_gemsText;
	[SerializeField] private GameObject m_gemsHolder;
	[Header("Sharing")]
	[SerializeField] private GameObject m_gameLogo;
	[SerializeField] private GameObject[] m_removeUI;
	[Header("AudioLinks")]
	[SerializeField] private AnimationCurve m_countUpPitchCurve;
	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_countUpAudioLink;
 
	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_countFinishedAudioLink;
 
	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_slideInAudioLink;
	
	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_slamAudioLink;
	
	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_panelSlideAudioLink;

	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_nextButtonSlideAudioLink;

	[MasterAudioBusGroup (new string[] { "Menu" })]
	[SerializeField] private MasterAudioLink m_highScoreAudioLink;

	/// <summary>
	/// Set by PressNext; RewardsSequence checks it every frame once the next button is shown, and
	/// only PressNext sets it in this class.
	/// </summary>
	public bool m_nextButtonPressed;
	/// <summary>
	/// Coin value currently shown; it is set to CoinReward after the count-up and grows by each ad
	/// reward, so the next ad tick-up starts from the shown value.
	/// </summary>
	private int m_coinReward;
	/// <summary>
	/// Running sum of ad reward amounts, added on top of CoinReward when coins are granted.
	/// </summary>
	private int m_totalAdRewards;
	private List<Transform> m_cars = new List<Transform>();

	/// <summary>
	/// Multiplies Time.deltaTime in MoveObject and ScaleCar only; the loops inside RewardsSequence
	/// advance on plain deltaTime.
	/// </summary>
	public float m_AnimSpeed = 1.0f;

	public void StartAnimating()
	{
		m_button.gameObject.SetActive(false);
		StartCoroutine(RewardsSequence());
	}

	public void PressNext()
	{
		m_nextButtonPressed = true;
	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			// Each click adds 0.4 and the clamp caps it at 5, so starting from 1.0 the tenth click
			// reaches 5.0 and further clicks change nothing.
			m_AnimSpeed += 0.4f;
			m_AnimSpeed = Mathf.Clamp(m_AnimSpeed, 1.0f, 5.0f);
		}
	}

	void OnEnable()
	{
		// Hands this screen's m_jazz object to the showroom controller every time the screen is
		// enabled.
		m_menuController.m_showroomController.m_jazz = m_jazz;
	}

	IEnumerator RewardsSequence()
	{
		// Clearing first keeps car transforms from an earlier run out of the reveal loop below.
		m_cars.Clear();

		// These start at zero scale and are set to full scale later in the sequence.
		m_youWreckedTextTransform.localScale = Vector3.zero;
		m_carsWreckedNumberTransform.localScale = Vector3.zero;
		m_moreCarsTransform.localScale = Vector3.zero;

		m_newBest.SetActive(false);

		// Needs at least two entries in m_rewardsToGive; index 0 supplies the round score in
		// m_whatYouDid.
		RewardInstance rewardPoints = Bootstrap.Instance.RewardManager.m_rewardsToGive[0];
		RewardInstance rewardRank = Bootstrap.Instance.RewardManager.m_rewardsToGive[1];
		int bestScore = Bootstrap.Instance.PlayfabManager.BestScore(rewardPoints.m_whatYouDid);
		m_bestPointsText.text = string.Format(ScriptLocalization.Get("Best"), string.Format("{0:n0}", bestScore));
		// The score leaderboard gets the stored best score, while the cars leaderboard gets the
		// stored Kills statistic plus this round's kill count.
		Achievement.Score(Achievement.LEADERBOARD_SCORE, bestScore);
		if (rewardPoints.m_whatYouDid >= 1000)
			Achievement.Give(Achievement.COMMA_CLUB);
		Achievement.Score(Achievement.LEADERBOARD_CARS, Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.Kills) + Bootstrap.Instance.RewardManager.Killed.Count);
		

		m_finalPointsText.text = "0";
		m_carsWreckedText.text = string.Empty;
		m_coinsText.text = "+0";
		m_XPText.text = "+0";
		SetUpCars();		

		yield return new WaitForSeconds(0.5f);

		int finalScore = rewardPoints.m_whatYouDid;

		float timer = 0.0f;
		// Count-up time grows with the score and Lerp clamps its t, so a score of 750 takes 0.75 s
		// and any score of 1500 or more takes 1 s.
		float tickUpTime = Mathf.Lerp(0.5f,1.0f,finalScore/1500f);

		var loop = new MasterAudioLoopLink();
		// The loop sound only starts for a positive score, and the matching Stop below uses the
		// same test.
		if (finalScore > 0)
			m_countUpAudioLink.PlayLoop(null, ref loop);

		while(timer < tickUpTime)
		{
			m_finalPointsText.text = string.Format("{0:n0}", Mathf.RoundToInt(Mathf.Lerp(0,finalScore,timer/tickUpTime)));
			m_coinsText.text = "+" + Mathf.FloorToInt(Mathf.Lerp(0,Bootstrap.Instance.RewardManager.CoinReward,timer/tickUpTime));
			// XP counts only to the base value without per-kill XP; for example, XPReward 200,
			// XPPerKill 20 and 3 kills count up to 140, and the rest is added car by car.
			m_XPText.text = "+" + Mathf.FloorToInt(Mathf.Lerp(0,Bootstrap.Instance.RewardManager.XPReward-Bootstrap.Instance.RewardManager.XPPerKill*Bootstrap.Instance.RewardManager.Killed.Count,timer/tickUpTime)).ToString();
			timer += Time.deltaTime;
			// The pitch curve is sampled with raw seconds, not with the 0–1 progress.
			loop.SetPitch(m_countUpPitchCurve.Evaluate(timer));

			yield return (null);
		}

		// The loop can exit before progress reaches 1, so the exact final values are written here.
		m_coinReward = Bootstrap.Instance.RewardManager.CoinReward;
		m_finalPointsText.text = string.Format("{0:n0}", finalScore);
		m_coinsText.text = "+" + Bootstrap.Instance.RewardManager.CoinReward;
		m_XPText.text = "+" + (Bootstrap.Instance.RewardManager.XPReward-Bootstrap.Instance.RewardManager.XPPerKill*Bootstrap.Instance.RewardManager.Killed.Count).ToString();

		if (finalScore > 0)
		{
			loop.Stop();
			m_countFinishedAudioLink.Play();
		}

		yield return new WaitForSeconds(0.35f);

		// The new-best branch adds 1.7 s of waiting plus a camera shake, two particle clones and a
		// sound.
		if(Bootstrap.Instance.PlayfabManager.IsBestScore(rewardPoints.m_whatYouDid))
		{
			yield return new WaitForSeconds(0.2f);
			m_newBest.SetActive(true);
			m_cam.ApplyForceEffect(m_camShake, 1.0f);

			// Clones of the particle templates are spawned and activated, so the templates
			// themselves stay untouched for later runs.
			GameObject pfx = Instantiate(m_newBestPFX, m_confetti.transform.parent, false);
			pfx.transform.position = m_newBest.transform.position;
			pfx.SetActive(true);

			pfx = Instantiate(m_confetti, m_confetti.transform.parent, false);
			pfx.transform.position = m_confetti.transform.position;
			pfx.SetActive(true);

			m_highScoreAudioLink.Play();
			yield return new WaitForSeconds(1.5f);
		}

		m_youWreckedTextTransform.localScale = Vector3.one;
		if(m_cars.Count > 0)
			m_carsWreckedNumberTransform.localScale = Vector3.one;
		
		yield return new WaitForSeconds(0.2f);

		// Base XP; each car reveal below adds one XPPerKill, so 140 then shows 160, 180 and 200 in
		// the example above.
		int XPWithoutCars = Bootstrap.Instance.RewardManager.XPReward-Bootstrap.Instance.RewardManager.XPPerKill*Bootstrap.Instance.RewardManager.Killed.Count;

		for (int i = 0; i < m_cars.Count; ++i)
		{
			m_slideInAudioLink.Play();

			timer = 0.0f;
			while(timer < m_carScaleTime)
			{
				// LerpUnclamped lets the curve overshoot past full size for a bounce, and the
				// start value is 0.001 rather than 0.
				m_cars[i].localScale = Vector3.LerpUnclamped(Vector3.one*0.001f, Vector3.one, m_carScaleCurve.Evaluate(timer/m_carScaleTime));
				timer += Time.deltaTime;

				yield return (null);
			}

			// In the killer or self-wreck case Killed is empty, so the counter and the XP text are
			// left as they are.
			if (Bootstrap.Instance.RewardManager.Killed.Count > 0)
			{
				m_carsWreckedText.text = (i+1).ToString();
				m_XPText.text = "+"+(XPWithoutCars+(i+1)*Bootstrap.Instance.RewardManager.XPPerKill);
			}

			m_cars[i].localScale = Vector3.one;
			m_cam.ApplyForceEffect(m_camShake, 1.0f);

			GameObject pfx = Instantiate(m_pfx, m_pfx.transform.parent, false);
			// The puff is spawned 0.3 units above the car display.
			pfx.transform.position = m_cars[i].position + new Vector3(0,0.3f,0);
			pfx.SetActive(true);

			m_slamAudioLink.Play();
			yield return new WaitForSeconds(0.1f);
		}

		// Only three cars get displays; with more, a badge shows the remainder, for example 5
		// kills gives 2, and the counter and XP then jump to the full totals.
		if(Bootstrap.Instance.RewardManager.Killed.Count > 3)
		{
			timer = 0.0f;
			m_moreText.text = string.Format(ScriptLocalization.Get("More"), (Bootstrap.Instance.RewardManager.Killed.Count-3).ToString());
			while(timer < m_carScaleTime)
			{
				m_moreCarsTransform.localScale = Vector3.LerpUnclamped(Vector3.one*0.001f,Vector3.one, m_carScaleCurve.Evaluate(timer/m_carScaleTime));
				timer += Time.deltaTime;

				yield return (null);
			}
			m_cam.ApplyForceEffect(m_camShake, 1.0f);
			m_moreCarsTransform.localScale = Vector3.one;

			GameObject pfx = Instantiate(m_pfx, m_pfx.transform.parent, false);
			pfx.transform.position = m_moreCarsTransform.position;
			pfx.SetActive(true);

			m_carsWreckedText.text = Bootstrap.Instance.RewardManager.Killed.Count.ToString();
			m_XPText.text = "+" + Bootstrap.Instance.RewardManager.XPReward;
		}

		yield return new WaitForSeconds(0.25f);
		m_button.gameObject.SetActive(true);

		while(!m_nextButtonPressed)
		{
			yield return (null);
		}

		// Grants happen only after Next is pressed, and the coin grant includes ad rewards; Clear
		// runs after them because both amounts are read from the reward manager.
		Bootstrap.Instance.PlayfabManager.AddXP(Bootstrap.Instance.RewardManager.XPReward);
		m_xpField.AnimateBarFill();
		Bootstrap.Instance.PlayfabManager.AddCurrency("CN", Bootstrap.Instance.RewardManager.CoinReward+m_totalAdRewards);
		yield return new WaitForSeconds(0.5f);
		Bootstrap.Instance.RewardManager.Clear();
		m_menuController.ExitShowroom();
	}

	/// <summary>
	/// Builds the car displays that RewardsSequence reveals. With kills, it makes one display per
	/// wrecked car for up to three cars, laid out along a diagonal. Otherwise it shows the killer's
	/// car if the reward controller finds one, or else the player's own current car. Each display
	/// is an active clone of m_carContainer with the Car reparented into its m_carMesh, and each
	/// starts at 0.001 scale so it can pop in.
	/// </summary>
	private void SetUpCars()
	{
		if (Bootstrap.Instance.RewardManager.Killed.Count != 0)
		{
			m_wreckedByText.text = ScriptLocalization.Get("Cars Wrecked:");
			float x = 0;
			float y = 0;
			float xOffPos = 0;
			float yPos = m_carPositionBaseY;

			// Spacing applies only with two or more cars, and the start is shifted back to centre
			// the row. With an x offset of 100, a y offset of 20 and base 0, two cars sit at
			// (-50,-10) and (50,10), and three sit at (-100,-20), (0,0) and (100,20).
			if (Bootstrap.Instance.RewardManager.Killed.Count > 1)
			{
				x = m_carPositionXoffset;
				y = m_carPositionYoffset;
			}
			if (Bootstrap.Instance.RewardManager.Killed.Count == 2)
			{
				yPos = m_carPositionBaseY - m_carPositionYoffset/2;
				xOffPos = -m_carPositionXoffset/2;
			}
			if (Bootstrap.Instance.RewardManager.Killed.Count > 2)
			{
				yPos = m_carPositionBaseY - m_carPositionYoffset;
				xOffPos = -m_carPositionXoffset;
			}
			
			for (int i = 0; i < Mathf.Min(3,Bootstrap.Instance.RewardManager.Killed.Count); i++)
			{
				// Reads the car for each shown entry of Killed, in list order.
				Car car = m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killed[i]);

				UICarSubMenu container = Instantiate(m_carContainer,m_carContainer.transform.parent,false);
				container.gameObject.SetActive(true);
			
				// Reparenting moves the Car object itself into the display, centred on the mesh
				// anchor.
				car.transform.SetParent(container.m_carMesh);
				car.transform.localPosition = Vector3.zero;
				
				car.m_steerOverride = 45.0f;
				car.ForMaskedUIList = true;
				container.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);
				container.transform.localPosition = new Vector3(xOffPos + i * x, yPos + i * y, 0);
				container.SetUp(car.m_carDefinition.m_playerName, true, Vector3.one*0.75f);
				container.transform.localScale = Vector3.one*0.001f;

				m_cars.Add(container.transform);
			}
		}
		else if(m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killer) != null)
		{		
			// This branch is reached only when nothing was wrecked and the reward controller
			// returns a car for Killer.
			m_wreckedByText.text = ScriptLocalization.Get("Wrecked By:");

			Car car = m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killer);

			UICarSubMenu container = Instantiate(m_carContainer,m_carContainer.transform.parent,false);
			container.gameObject.SetActive(true);

			car.transform.SetParent(container.m_carMesh);
			car.transform.localPosition = Vector3.zero;

			car.m_steerOverride = 45.0f;
			car.ForMaskedUIList = true;
			container.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);
			container.transform.localPosition = new Vector3(0.0f,m_carPositionBaseY,0);
			container.SetUp(car.m_carDefinition.m_playerName, true, Vector3.one*0.75f);
			container.transform.localScale = Vector3.one*0.001f;

			m_cars.Add(container.transform);
		}
		else
		{
			// Special Case of self wrecking
			m_wreckedByText.text = ScriptLocalization.Get("You Wrecked Yourself!");

			// Self-wreck shows the player's current car with a random steer angle between -45 and
			// 45.
			Car car = m_rewardController.GetCar(Bootstrap.Instance.InventoryManager.CurrentCar);

			UICarSubMenu container = Instantiate(m_carContainer,m_carContainer.transform.parent,false);
			container.gameObject.SetActive(true);

			car.transform.SetParent(container.m_carMesh);
			car.transform.localPosition = Vector3.zero;

			car.m_steerOverride  = Random.Range(-45.0f,45.0f);
			car.ForMaskedUIList = true;
			container.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);
			container.transform.localPosition = new Vector3(0.0f,m_carPositionBaseY,0);
			container.SetUp(car.m_carDefinition.m_playerName, true, Vector3.one*0.75f);
			container.transform.localScale = Vector3.one*0.001f;

			m_cars.Add(container.transform);
		}
	}

	public void StartTickupAdReward(int amount)
	{
		StartCoroutine(TickupCoinReward(amount));
	}

	/// <summary>
	/// Counts the coins text up from m_coinReward to m_coinReward + amount over lerp(0.5, 1,
	/// amount/1500) seconds, so 300 coins take 0.6 s. It then adds the amount to both m_coinReward
	/// and m_totalAdRewards, so later rewards and the final grant include it.
	/// </summary>
	private IEnumerator TickupCoinReward(int amount)
	{
		yield return new WaitForSeconds(0.5f);

		float timer = 0.0f;
		float finalScore = amount + m_coinReward;
		float tickUpTime = Mathf.Lerp(0.5f,1.0f,amount/1500f);

		var loop = new MasterAudioLoopLink();
		m_countUpAudioLink.PlayLoop(null, ref loop);

		while(timer < tickUpTime)
		{
			m_coinsText.text = "+" + Mathf.FloorToInt(Mathf.Lerp((float)m_coinReward,(float)finalScore,timer/tickUpTime));
			timer += Time.deltaTime;
			loop.SetPitch(m_countUpPitchCurve.Evaluate(timer));

			yield return (null);
		}

		m_coinsText.text = "+" + finalScore;
		m_coinReward += amount;
		m_totalAdRewards += amount;

		loop.Stop();
		m_countFinishedAudioLink.Play();	
	}

	/// <summary>
	/// Plays the button or panel slide sound, then moves the object along the curve. Time runs
	/// m_AnimSpeed times faster, and the object snaps to the end once time is up.
	/// </summary>
	IEnumerator MoveObject(Vector3 start, Vector3 end, Transform objectToMove, float time, AnimationCurve curve, bool isNextButton)
	{
		if (isNextButton)
		{
			m_nextButtonSlideAudioLink.Play();
		}
		else
		{
			m_panelSlideAudioLink.Play();
		}

		float timer = 0.0f;
		while(timer < time)
		{
			objectToMove.localPosition = Vector3.LerpUnclamped(start,end,curve.Evaluate(timer/time));
			timer += Time.deltaTime * m_AnimSpeed;

			yield return (null);
		}
		objectToMove.localPosition = end;
	}

	/// <summary>
	/// Doubles the car mesh scale at once and sets its rotation. It then only waits m_carScaleTime,
	/// with time sped up by m_AnimSpeed.
	/// </summary>
	IEnumerator ScaleCar(UICarSubMenu menu, bool isWreckedBy)
	{
		float timer = 0.0f;

		var scale = menu.m_carMesh.transform.localScale*2.0f;
		menu.m_carMesh.transform.localScale = scale;

		menu.m_carMesh.transform.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);

		while(timer < m_carScaleTime)
		{
			timer += Time.deltaTime * m_AnimSpeed;
			yield return (null);
		}
	}

	public void Share()
	{
		StartCoroutine(InternalShare());
	}

	IEnumerator InternalShare()
	{
		m_gameLogo.SetActive(true);

		for (int i = 0; i < m_removeUI.Length; i++)
		{
			m_removeUI[i].SetActive(false);
		}

		// Anti-aliasing and shadow resolution are saved and raised for the capture, then restored
		// after the share call.
		int aa_old = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 8;

		UnityEngine.ShadowResolution ssres_old = QualitySettings.shadowResolution;
		QualitySettings.shadowResolution = UnityEngine.ShadowResolution.VeryHigh;

		// Waiting for the end of the frame lets the capture see the frame drawn with the logo
		// shown, the UI hidden and the raised settings.
		yield return new WaitForEndOfFrame();
		// The capture is a centred square; on 1920x1080 the size is 1080 and the offsets are 420
		// and 0.
		int size = Mathf.Min(Screen.height, Screen.width);

		// Build Share Text
		string shareMessage = string.Format (ScriptLocalization.Get ("Results Share Message"), Bootstrap.Instance.RewardManager.m_rewardsToGive[0].m_whatYouDid.ToString ());
		print(shareMessage);
		string path = MobileNativeShare.ShareScreenshot((Screen.width - size)/2, (Screen.height - size)/2, size, size, "ss", shareMessage, string.Empty);
		Debug.LogFormat("Screenshot saved at {0}", path);

		QualitySettings.antiAliasing = aa_old;
		QualitySettings.shadowResolution = ssres_old;

		for (int i = 0; i < m_removeUI.Length; i++)
		{
			m_removeUI[i].SetActive(true);
		}

		m_gameLogo.SetActive(false);
	}
}
