/*
 * Captures a square screenshot of the garage screen under a title naming the player. The logo
 * stays hidden while the screen is browsed and is shown only during capture. During capture the
 * listed UI is hidden and anti-aliasing and shadow resolution are raised for one frame. After
 * sharing, these changes are undone in reverse order.
 */
using System.Collections;
using I2.Loc;
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;

public class UIShareGarage : MonoBehaviour 
{
	[SerializeField]
	private Text m_garageText;
	[SerializeField]
	private GameObject m_logo;
	[SerializeField]
	private GameObject[] m_removeUI = null;

	private void OnEnable()
	{
		m_logo.SetActive (false);
		m_garageText.text = ScriptLocalization.GetFormat ("Garage Title", Bootstrap.Instance.PlayfabManager.Nickname);
	}

	public void Share()
	{
		StartCoroutine (InternalShare ());
	}

	private IEnumerator InternalShare()
	{
		m_logo.SetActive (true);
		foreach (var r in m_removeUI)
			r.SetActive (false);
		var aa = QualitySettings.antiAliasing;
		QualitySettings.antiAliasing = 8;
		var sr = QualitySettings.shadowResolution;
		QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
		// The end-of-frame wait lets the logo and quality changes render before the centred square
		// of the screen is grabbed.
		yield return new WaitForEndOfFrame();
		int size = Mathf.Min(Screen.height, Screen.width);
		var path = MobileNativeShare.ShareScreenshot((Screen.width-size)/2, (Screen.height-size)/2, size, size, "ss", ScriptLocalization.Get ("Garage Share Message"));
        Debug.LogFormat("Screenshot saved at {0}", path);
		QualitySettings.antiAliasing = aa;
		QualitySettings.shadowResolution = sr;
		foreach (var r in m_removeUI)
			r.SetActive (true);
		m_logo.SetActive (false);
	}
}
