/*
 * Every frame, shows the time left until the next UTC midnight as h:mm:ss, and the daily gem count
 * against the maximum, both through localized format strings.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIDailyGem : MonoBehaviour {
	[SerializeField]
	private Text m_resetCounter;

	[SerializeField]
	private Text m_currentCounter;




	public void Update()
	{
		// E.g. at 22:30:15 UTC the span is 1:29:45; Hours suffices because the span is always
		// under a day.
		System.TimeSpan time = System.DateTime.UtcNow.AddDays(1).Date.Subtract(System.DateTime.UtcNow);
		m_resetCounter.text = I2.Loc.ScriptLocalization.GetFormat("Reset", string.Format("{0}:{1:D2}:{2:D2}",time.Hours,time.Minutes,time.Seconds));
		m_currentCounter.text = I2.Loc.ScriptLocalization.GetFormat("Gems Found", Bootstrap.Instance.PlayfabManager.GetDailyGemsCollected(true), Bootstrap.Instance.PlayfabManager.MaxDailyGems);
	}
}
