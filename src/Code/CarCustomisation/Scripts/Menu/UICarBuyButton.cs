/*
 * A car category button that shows XP level progress toward m_unlocksAtLevel behind a padlock.
 * OnEnable hands the button itself to m_unlockManager. Its public TickupProgressBar and
 * AnimatePadlockRemoval run the animations, and IsTickingUp and IsRemovingPadlock stay true while
 * those run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UICarBuyButton : MonoBehaviour
{
	[SerializeField]
	public int m_sortOrder;

	[SerializeField]
	private RectTransform m_spotlightCenter;

	[Header("Progress Bar")]
	[SerializeField]
	private Image m_progressBar;

	[SerializeField]
	private int m_unlocksAtLevel;

	[SerializeField]
	private float m_tickupTime = 1.0f;

	[SerializeField]
	private AnimationCurve m_tickupCurve;

	[Header("Padlock")]
	[SerializeField]
	private RectTransform m_padlock;

	[SerializeField]
	private float m_padlockRemoveTime = 0.5f;

	[SerializeField]
	private AnimationCurve m_padlockScaleCurve;

	[SerializeField]
	private UICategoryUnlockManager m_unlockManager;

	private bool m_isTickingUp;
	private bool m_isRemovingPadlock;

	public RectTransform SpotlightCenter
	{
		get { return m_spotlightCenter; }
	}

	public RectTransform PadlockItem
	{
		get { return m_padlock; }
	}

	public bool IsTickingUp
	{
		get { return m_isTickingUp; }
	}

	public bool IsRemovingPadlock
	{
		get { return m_isRemovingPadlock; }
	}

	// Below its level the category shows the player's progress to it; the level reached, the padlock is removed once (remembered as
	// UICheckForLevel remembers its sequence) and stays off.
	private void OnEnable()
	{
		if (Bootstrap.Instance.PlayfabManager.XPLevel < m_unlocksAtLevel)
		{
			m_unlockManager.RequestLevelUpSequence(this);
		}
		else if (!PlayerPrefs.HasKey(name + "unlock"))
		{
			// The key is saved before the unlock is requested, so the removal plays once even if
			// it is cut short. The key comes from the object's name, so buttons with the same name
			// share it.
			PlayerPrefs.SetString(name + "unlock", "Seen");
			PlayerPrefs.Save();
			m_unlockManager.RequestUnlock(this);
		}
		else
		{
			m_progressBar.fillAmount = 1.0f;
			m_padlock.gameObject.SetActive(false);
		}
	}

	public void TickupProgressBar()
	{
		m_isTickingUp = true;
		StartCoroutine(Tickup());
	}

	private IEnumerator Tickup()
	{
		float start = m_progressBar.fillAmount;
		// Example: level 3 with m_unlocksAtLevel 6 gives a fill of 0.5; levels past it clamp to 1.
		float end = Mathf.Clamp01((float)Bootstrap.Instance.PlayfabManager.XPLevel / m_unlocksAtLevel);

		float timer = 0.0f;
		// With m_tickupTime of 0 or less the loop is skipped and the bar jumps straight to the end
		// value.
		while (timer < m_tickupTime)
		{
			m_progressBar.fillAmount = Mathf.Lerp(start, end, m_tickupCurve.Evaluate(timer / m_tickupTime));
			timer += Time.deltaTime;
			yield return null;
		}
		m_progressBar.fillAmount = end;

		m_isTickingUp = false;
	}

	public void AnimatePadlockRemoval()
	{
		m_isRemovingPadlock = true;
		StartCoroutine(RemovePadlock());
	}

	private IEnumerator RemovePadlock()
	{
		float timer = 0.0f;
		while (timer < m_padlockRemoveTime)
		{
			// The curve sets the padlock's scale over the removal time; the padlock is switched
			// off at the end, whatever scale the curve ends on.
			m_padlock.localScale = Vector3.one * m_padlockScaleCurve.Evaluate(timer / m_padlockRemoveTime);
			timer += Time.deltaTime;
			yield return null;
		}
		m_padlock.gameObject.SetActive(false);

		m_isRemovingPadlock = false;
	}
}
