/*
 * Builds a shareable card for the player's current car and captures it as a square screenshot.
 * When the object is enabled, the placeholder car is replaced with a fresh, non-interactive,
 * kinematic copy of the prefab. That copy is set up from the current garage entry, and the rarity
 * colour, brand logo, generated name and two stats are filled in. Share starts a coroutine that
 * hides the listed UI, raises quality settings for one frame, shares the centred square of the
 * screen and then restores everything. Share also requests the coin reward for sharing.
 */
using System;
using System.Collections;
using EasyMobile;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIShareCar : MonoBehaviour
{
	[SerializeField]
	private Car m_car;
	[SerializeField]
	private Car m_prefab = null;
	[SerializeField]
	private Image[] m_rarityImages = null;
	[SerializeField]
	private Text[] m_rarityText;
	[SerializeField]
	private Image m_logo;
	[SerializeField]
	private Text m_name;
	[SerializeField]
	private Text m_mileageStat;
	[SerializeField]
	private Text m_wreckedStat;
	[SerializeField]
	private GameObject m_gameLogo;
	[SerializeField]
	private GameObject[] m_removeUI = null;

	private void OnEnable()
	{
		// Both the placeholder and the bootstrap must exist; otherwise the card keeps whatever the
		// scene already holds.
		if (m_car != null && Bootstrap.Instance != null) 
		{
			Destroy (m_car.gameObject);
			// The parent can still be read after Destroy because Unity removes the object only at
			// the end of the frame.
			var parent = m_car.transform.parent;
			m_car = Instantiate (m_prefab, parent, false);
			m_car.transform.localPosition = new Vector3 (0f, -0.189f, 0f);
			m_car.InputEnabled = false;
			m_car.UpdateFromGarageInfo (Bootstrap.Instance.InventoryManager.CurrentCar);
			m_car.m_steerOverride = -35f;

			foreach (var ri in m_rarityImages)
				ri.color = Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_color;
			foreach (var rc in m_rarityText)
				rc.text = ScriptLocalization.Get (Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_name);
			m_car.SetLocalPlayer ();
			m_car.ForUI = true;
			m_car.GetComponent<Rigidbody> ().isKinematic = true;
			var c = Bootstrap.Instance.InventoryManager.CurrentCar;
			m_logo.sprite = c.m_carMakeAndModel.m_brandLogo;

			var namePre = c.m_carMakeAndModel.m_localisationName + " Pre" ;
			var namePost = c.m_carMakeAndModel.m_localisationName + " Post";
			namePre = ScriptLocalization.Get ("Car Name Builder/" + namePre);
			namePost = ScriptLocalization.Get ("Car Name Builder/" + namePost);
			var namePreSplit = namePre.Split (',');
			var namePostSplit = namePost.Split (',');
			// The modulo keeps the stored name indices in range whatever number of comma-separated
			// parts the localised string has; for example, index 5 with three parts picks part 2.
			var name = namePreSplit[c.m_namePart1 % namePreSplit.Length] + 
				namePostSplit[c.m_namePart2 % namePostSplit.Length];
			m_name.text = name;
			// Distance is divided by 200 and shown as miles with two decimals, so a stored 1000
			// shows as "5.00 mi.".
			m_mileageStat.text = string.Format (ScriptLocalization.Get ("Share Stat 1"),
				(string.Format ("{0:n2}", c.GetStatistic (PlayfabManager.Statistics.Distance) / 200f) + " mi.")
			);
			m_wreckedStat.text = string.Format (ScriptLocalization.Get ("Share Stat 2"), c.GetStatistic (PlayfabManager.Statistics.Kills));
		}
	}

	public void Share()
	{
		StartCoroutine (InternalShare ());
		// The reward request is made as soon as sharing starts, not when the capture coroutine
		// finishes.
		Bootstrap.Instance.PlayfabManager.ShareForCoins (AddedCoins);
	}

	private void AddedCoins(bool b){}

	private IEnumerator InternalShare()
	{
		foreach (var r in m_removeUI)
			r.SetActive (false);
		var aa = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 8;
		var sr = QualitySettings.shadowResolution;
		QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
		// Waiting for the end of the frame lets the hidden UI and raised quality settings render
		// before the screen is captured.
		yield return new WaitForEndOfFrame();
		// The capture is a centred square with the shorter screen side; on 1920x1080 the size is
		// 1080, the x offset is 420 and the y offset is 0.
		int size = Mathf.Min(Screen.height, Screen.width);
		var shareMessage = ScriptLocalization.Get ("Car Share Message");
		var path = MobileNativeShare.ShareScreenshot((Screen.width-size)/2, (Screen.height-size)/2, size, size, "ss", shareMessage);
        Debug.LogFormat("Screenshot saved at {0}", path);
		QualitySettings.antiAliasing = aa;
		QualitySettings.shadowResolution = sr;
		foreach (var r in m_removeUI)
			r.SetActive (true);
	}
}
