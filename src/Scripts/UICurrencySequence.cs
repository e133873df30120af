/*
 * Runs a currency purchase screen. SetUpScreen fills the headings, price tag and 3D mesh from
 * parallel arrays, and caches the purchase id and its currency reward. Purchase asks
 * PlayfabManager to buy that id: a refusal reports the gem shortfall, while acceptance blocks
 * input, shows a loading swirl and slides the menu out and the box in. PurchaseCallback then plays
 * a crusher animation that stamps the reward amount, or shows an error and leaves the showroom.
 * SetUpScreen must run before Purchase, because Purchase uses the cached id and Sequence reads
 * amount[0].
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class UICurrencySequence : MonoBehaviour
{
    [SerializeField]
    [Header("Screen Set Up")]
    private Text m_mainHeading;
    [SerializeField]
    private Text m_itemHeading;
    [SerializeField]
    private Text m_itemDescription;
    [SerializeField]
    private GameObject[] m_3DMesh;
    [SerializeField]
    private string[] m_mainHeadingLoc;
    [SerializeField]
    private string[] m_subHeadingLoc;
    [SerializeField]
    private string[] m_descriptionLoc;
    [SerializeField]
    private UIGetPrice.ItemID[] m_purchaseID;
    [SerializeField]
    private UIGetPrice m_priceTag;

    [SerializeField]
    [Header("Animation")]
    private Transform m_leftStamper;
    [SerializeField]
    private Transform m_rightStamper;
    [SerializeField]
    private GameObject m_boxHolder;
    [SerializeField]
    private UIRewardStamp m_rewardStamp;
    [SerializeField]
    private UICameraShakeable m_cam;
    [SerializeField]
    private ForceEffect m_forceEffect;
    [SerializeField]
    private UIBlockingMessageManager m_messageManager;
    [SerializeField]
    private GameObject m_inputBlocker;
    [SerializeField]
    private GameObject m_loadingSwirl;  
    [SerializeField]
    private Vector3 m_leftStamperOffScreen;
    [SerializeField]
    private Vector3 m_rightStamperOffScreen;
    [SerializeField]
    private Transform m_menu;
    [SerializeField]
    private Vector3 m_menuEndPos;
    [SerializeField]
    private AnimationCurve m_menuMoveCurve;
    [SerializeField]
    private Vector3 m_boxStartPos;
    [SerializeField]
    private Vector3 m_boxEndPos;
    [SerializeField]
    private AnimationCurve m_boxMoveCurve;
    [SerializeField]
    private MenuController m_menuController;

    [Header("Audio")]
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_crusherMoveAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_crusherSlamAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_showStampAudioLink;

    /// <summary>
    /// The stamp clone made by Sequence. It is kept so the next OnEnable can destroy it.
    /// </summary>
    private UIRewardStamp m_stamp;
    private string m_purchaseIDString;
    /// <summary>
    /// Filled by SetUpScreen from GetCurrencyRewardForItem. Only the first amount entry is shown
    /// and stamped.
    /// </summary>
    private string[] currency;
    private uint[] amount;

    /// <summary>
    /// Restores the start layout each time the screen opens: menu at the origin, box at its start
    /// position, template stamp hidden, and any earlier stamp clone destroyed.
    /// </summary>
    private void OnEnable()
    {
        m_rewardStamp.gameObject.SetActive(false);
        m_menu.localPosition = Vector3.zero;
        m_boxHolder.transform.localPosition = m_boxStartPos;
        m_rewardStamp.gameObject.SetActive(false);
        if (m_stamp != null)
        {
            GameObject.Destroy(m_stamp.gameObject);
        }
    }

    /// <summary>
    /// purchaseType indexes m_purchaseID, all three localisation arrays and m_3DMesh, so it must be
    /// in range for each. The reward amount is formatted with "n0" group separators, for example
    /// 10000 becomes "10,000" in an English culture.
    /// </summary>
    public void SetUpScreen(int purchaseType)
    {
        Bootstrap.Instance.PlayfabManager.GetCurrencyRewardForItem(m_purchaseID[purchaseType].ToString(), out currency, out amount);
        m_purchaseIDString = m_purchaseID[purchaseType].ToString();
        m_mainHeading.text = ScriptLocalization.Get(m_mainHeadingLoc[purchaseType]);
        m_itemHeading.text = ScriptLocalization.GetFormat(m_subHeadingLoc[purchaseType], string.Format("{0:n0}",amount[0]));
        m_itemDescription.text = ScriptLocalization.Get(m_descriptionLoc[purchaseType]);
        m_priceTag.m_itemID = m_purchaseID[purchaseType];
        //Reset tag
        m_priceTag.gameObject.SetActive(false);
        m_priceTag.gameObject.SetActive(true);

        // Hides every mesh and then shows only the one for this purchase type.
        for (int i = 0; i < m_3DMesh.Length; i++)
        {
            m_3DMesh[i].SetActive(false);
        }

        m_3DMesh[purchaseType].SetActive(true);
    }

    /// <summary>
    /// On success the input blocker is left on; Sequence turns it off when it ends. On failure the
    /// error is shown, the showroom is exited and input is unblocked.
    /// </summary>
    public void PurchaseCallback(bool success)
    {
        if (success)
        {
            StartCoroutine(Sequence());
            m_loadingSwirl.SetActive(false);
        } else
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_genericError);

            m_menuController.ExitShowroom();
            m_inputBlocker.SetActive(false);
            m_loadingSwirl.SetActive(false);
        }
    }

    /// <summary>
    /// A false result from TryPurchaseCurrency means the purchase did not start. The shortfall is
    /// the price minus current gems, for example price 100 and 30 gems gives 70. The local currency
    /// and amount variables hide the fields of the same names, so the cached reward is not
    /// overwritten.
    /// </summary>
    public void Purchase()
    {
        if (!Bootstrap.Instance.PlayfabManager.TryPurchaseCurrency(m_purchaseIDString, PurchaseCallback))
        {
            m_inputBlocker.SetActive(false);
            m_loadingSwirl.SetActive(false);
            string currency;
            uint amount;
            Bootstrap.Instance.PlayfabManager.GetPriceForItem(m_purchaseIDString, out currency, out amount);
            m_messageManager.m_purchaseShortfall = (int)amount - Bootstrap.Instance.PlayfabManager.Gems;
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughGems);
        }
        else
        {           
            m_inputBlocker.SetActive(true);
            m_loadingSwirl.SetActive(true);
            StartCoroutine(ScreenSetUp());
           
        }
    }

    /// <summary>
    /// Slides the menu over 0.4s and then the box over 0.6s while the purchase is pending. Only the
    /// box is snapped to its end position afterwards.
    /// </summary>
    private IEnumerator ScreenSetUp()
    {
        float timer = 0;
        float time = 0.4f;
        while (timer < time)
        {
            m_menu.localPosition = Vector3.LerpUnclamped(Vector3.zero, m_menuEndPos, m_menuMoveCurve.Evaluate(timer / time));
            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0;
        time = 0.6f;
        while (timer < time)
        {
            m_boxHolder.transform.localPosition = Vector3.LerpUnclamped(m_boxStartPos, m_boxEndPos, m_boxMoveCurve.Evaluate(timer / time));
            timer += Time.deltaTime;
            yield return null;
        }
        m_boxHolder.transform.localPosition = m_boxEndPos;
    }

    /// <summary>
    /// Closes the stampers over 0.1s, hides the meshes, then shakes the camera and plays the slam
    /// sound. After a 1s hold the stampers open over 2s, and the stamp appears once the timer
    /// passes 0.75s. After a final 1s the screen unblocks and exits the showroom, about 4.1s in
    /// total.
    /// </summary>
    private IEnumerator Sequence()
    {
        float timer = 0;
        float time = 0.1f;
        m_crusherMoveAudioLink.Play();
        while (timer < time)
        {
            m_leftStamper.localPosition = Vector3.Lerp(m_leftStamperOffScreen, Vector3.zero, timer/time);
            m_rightStamper.localPosition = Vector3.Lerp(m_rightStamperOffScreen, Vector3.zero, timer/time);
            timer += Time.deltaTime;
            yield return null;
        }
        m_leftStamper.localPosition = Vector3.zero;
        m_rightStamper.localPosition = Vector3.zero;

        for (int i= 0; i<m_3DMesh.Length; i++)
        {
            m_3DMesh[i].SetActive(false);
        }

        m_cam.ApplyForceEffect(m_forceEffect, 1f);
        m_crusherSlamAudioLink.Play();
        yield return new WaitForSeconds(1);

     
        timer = 0;
        time = 2f;
        float showStampTime = 0.75f;
        bool shownStamp = false;
        while (timer < time)
        {
            m_leftStamper.localPosition = Vector3.Lerp(Vector3.zero, m_leftStamperOffScreen, timer / time);
            m_rightStamper.localPosition = Vector3.Lerp(Vector3.zero, m_rightStamperOffScreen, timer / time);
            if (timer > showStampTime && !shownStamp)
            {
                shownStamp = true;
                // Cloned under the template's parent and kept in m_stamp, so OnEnable can remove
                // it when the screen reopens. The shownStamp flag limits this to one clone per
                // run.
                m_stamp = Instantiate(m_rewardStamp, m_rewardStamp.transform.parent, false);
                m_stamp.gameObject.SetActive(true);
                m_stamp.ShowStamp(1, (int)amount[0]);
                m_showStampAudioLink.Play();
            }
            timer += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        m_inputBlocker.SetActive(false);
        m_menuController.ExitShowroom();

    }
}
