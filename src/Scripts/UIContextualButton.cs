/*
 * Shows one contextual menu button each time this component starts, driven by a "MenuViews"
 * counter kept in PlayerPrefs and incremented on every start. On qualifying views a coroutine
 * picks a random button from those whose conditions hold and scales it in along a curve. On all
 * other views only the customise button is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class UIContextualButton : MonoBehaviour
{


    [SerializeField]
    private Transform m_customiseButton;
    [SerializeField]
    private Transform m_buyACarButton;
    [SerializeField]
    private Transform m_buyPartsButton;
    [SerializeField]
    private Transform m_checkOutProgressButton;
    [SerializeField]
    private Transform m_shareYourCar;
    [SerializeField]
    private Transform m_watchAd;

    private bool m_isSetUp;
    private List<Transform> m_possibleButtons = new List<Transform>();

    [Header("Animation")]
    [SerializeField]
    private float m_delay;
    [SerializeField]
    private AnimationCurve m_scaleCurve;
    [SerializeField]
    private float m_animTime;

    // Use this for initialization
    public void Start()
    {
        // Hides every child first, so the only visible button is the one chosen in Update or
        // ShowButton.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        m_isSetUp = false;

        if (!PlayerPrefs.HasKey("MenuViews"))
        {
            PlayerPrefs.SetInt("MenuViews", 0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (m_isSetUp) return;

        // Requires an even counter above 2. From 0 the values run 0, 1, 2, 3 (customise) and then
        // 4 (random), so on a fresh install the first random pick comes on the fifth view and
        // repeats every other view.
        if (PlayerPrefs.GetInt("MenuViews") % 2 == 0 && (PlayerPrefs.GetInt("MenuViews") > 2))
        {
            StartCoroutine(ShowButton());
            PlayerPrefs.SetInt("MenuViews", PlayerPrefs.GetInt("MenuViews") + 1);
        }
        else
        {
            m_customiseButton.gameObject.SetActive(true);
            PlayerPrefs.SetInt("MenuViews", PlayerPrefs.GetInt("MenuViews") + 1);
        }
        m_isSetUp = true;
    }

    private IEnumerator ShowButton()
    {
        m_possibleButtons.Clear();
        // Waits at least one frame, and keeps waiting until the InventoryManager exists, before
        // reading currencies and ads.
        do
        {
            yield return null;
        } while (Bootstrap.Instance.InventoryManager == null);

        if (Bootstrap.Instance.PlayfabManager.GetCurrency("GM") > 5 && (Bootstrap.Instance.PlayfabManager.XPLevel > 0))
        {
            m_possibleButtons.Add(m_buyACarButton);
        }
        if (Bootstrap.Instance.PlayfabManager.GetCurrency("CN") > 10000 && (Bootstrap.Instance.PlayfabManager.XPLevel > 0))
        {
            m_possibleButtons.Add(m_buyPartsButton);
        }
        // Added twice, so the ad button takes two slots in the uniform random pick.
        if (Bootstrap.Instance.AdManager.IsRewardedAdAvailable("Shop"))
        {
            m_possibleButtons.Add(m_watchAd);
            m_possibleButtons.Add(m_watchAd);
        }
        // The progress button is always added, so the list is never empty and Random.Range with an
        // exclusive upper bound always returns a valid index. With every condition met there are 5
        // entries, giving the ad button a 2 in 5 chance.
        m_possibleButtons.Add(m_checkOutProgressButton);
        int r = Random.Range(0, m_possibleButtons.Count);
        float timer = 0;

        yield return new WaitForSeconds(m_delay);
        m_possibleButtons[r].localScale = Vector3.zero;
        m_possibleButtons[r].gameObject.SetActive(true);

        // Scales from zero along m_scaleCurve over m_animTime, then snaps to exactly one after the
        // loop.
        while (timer < m_animTime)
        {
            m_possibleButtons[r].localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_animTime));
            timer += Time.deltaTime;
            yield return null;
        }
        m_possibleButtons[r].localScale = Vector3.one;
    }
}
