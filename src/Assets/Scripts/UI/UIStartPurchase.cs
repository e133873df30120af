/*
 * Builds the head-start choice screen each time it is enabled and pops its buttons in one by one.
 * The first enable picks the buttons: every other button when no rewarded ad is available and no
 * shield is held, otherwise the ad button plus one randomly chosen other button. The play button
 * always comes last. Later enables reuse that choice and only replay the animation, and the CN
 * currency is snapshotted on enable and written back on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIStartPurchase : MonoBehaviour
{
	/// <summary>
	/// Plain data holder accepted by Popup as a list.
	/// </summary>
	public class PurchaseInfo
	{
		public int m_availableCurrency;
		public int m_cost;
		public string m_currency;
		public bool m_available;

		public int m_tokens;
		public WeaponProperties m_weapon;
	}

	private List<PurchaseInfo> m_purchaseInfo;

	private List<Transform> m_buttons = new List<Transform>();

	[SerializeField]
	private UIHeadStartButton m_adButton;
	[SerializeField]
	private List<UIHeadStartButton> m_otherButtons;
	[SerializeField]
	private UnityEngine.UI.Text m_headStartsText;
	[SerializeField]
	[Header("PopInAnimation")]
	private float m_popAnimTime;
	[SerializeField]
	private float m_popDelay;
	[SerializeField]
	private float m_popBetweenDelay;
	[SerializeField]
	private AnimationCurve m_scaleCurve;
	[SerializeField]
	private AnimationCurve m_zRotCurve;
	[SerializeField]
	private float m_zRotAmount;
	[SerializeField]
	private Transform m_playButton;
	private int m_currencyAtTime;
	private bool m_chosen;
	[SerializeField]
	private MenuController m_controller;

	private int m_selection = -1;

	private void OnEnable()
	{
		// Skipped entirely while the MenuController reports an aspect change, so the snapshot and
		// the button choice are left untouched.
		if (m_controller.IsAspectChanging)
		{
			return;
		}
		Bootstrap.Instance.PlayfabManager.ClearHeadStartRewardsExceptShield();
		m_currencyAtTime = Bootstrap.Instance.PlayfabManager.GetCurrency("CN");
		m_headStartsText.text = I2.Loc.ScriptLocalization.GetFormat("Head Start Status", Bootstrap.Instance.PlayfabManager.HeadStartsRequested);
		// The button choice is made once per component; re-enabling only replays the pop-in.
		if (m_chosen)
		{
			StartButtonAnimations();
			return;
		}
		m_buttons.Clear();
		if (!Bootstrap.Instance.AdManager.IsRewardedAdAvailable("HeadStart") && !Bootstrap.Instance.PlayfabManager.HeadStartHaveShield)
		{
			m_adButton.gameObject.SetActive(false);
			foreach (UIHeadStartButton b in m_otherButtons)
			{
				b.gameObject.SetActive(true);
				m_buttons.Add(b.transform);
			}
		}
		else
		{
			m_adButton.gameObject.SetActive(true);
			foreach (UIHeadStartButton b in m_otherButtons)
			{
				b.gameObject.SetActive(false);
			}
			// Random.Range with int bounds excludes the max, so this picks index 0 or 1 and needs
			// at least two entries.
			GameObject ob = m_otherButtons[Random.Range(0, 2)].gameObject;
			ob.SetActive(true);
			m_buttons.Add(ob.transform);
			m_buttons.Add(m_adButton.transform);
		}
		m_buttons.Add(m_playButton);
		StartButtonAnimations();
		m_chosen = true;
	}

	void StartButtonAnimations()
	{
		// Stopping the running pops first keeps a replay from overlapping the previous one.
		StopAllCoroutines();
		int i = 0;
		foreach (Transform t in m_buttons)
		{
			// Start delays step by m_popBetweenDelay in list order. With m_popDelay 0.2 and
			// m_popBetweenDelay 0.1, the third button starts at 0.4 s.
			StartCoroutine(PopInAnimation(t, m_popDelay + (m_popBetweenDelay * i)));
			i++;
		}
	}

	private void OnDisable()
	{
		// The tick-up flag is raised only while the currency snapshot taken in OnEnable is
		// restored.
		UICurrencyText.GlobalDisableTickUp = true;
		Bootstrap.Instance.PlayfabManager.SetCurrency("CN", m_currencyAtTime);
		UICurrencyText.GlobalDisableTickUp = false;

	}

	private IEnumerator PopInAnimation(Transform t, float wait)
	{
		t.localScale = Vector3.zero;
		t.localRotation = Quaternion.identity;
		yield return new WaitForSeconds(wait);
		float timer = 0f;
		while (timer < m_popAnimTime)
		{
			// LerpUnclamped lets the scale curve overshoot past 1; the play button only scales and
			// never rotates.
			t.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_popAnimTime));
			if (t != m_playButton)
			{
				t.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.LerpUnclamped(0, m_zRotAmount, m_zRotCurve.Evaluate(timer / m_popAnimTime))));
			}
			timer += Time.deltaTime;
			yield return null;
		}
		// Snaps to the exact rest pose, since the last loop step stops short of normalized time 1.
		t.localScale = Vector3.one;
		t.localRotation = Quaternion.identity;
	}

	public void Popup(List<PurchaseInfo> purchaseInfo)
	{
	}

	public void FinishedSelecting()
	{
	}

	public void SelectItem(int item)
	{
	}
}
