/*
 * Builds the level-up reward screen by cloning template objects. Reward entries get localized text
 * plus a 3D model or a coin or gem icon, next-prize rows get localized text, and stamps are placed
 * at a marker. Each clone is made under its template's parent while the template itself stays
 * hidden. Localization misses fall back to the raw key with a warning.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpReward : MonoBehaviour
{
    [SerializeField]
    Transform m_parent;
    [SerializeField]
    public Text m_nextLevelLoc;

    [Header("CurrencyRewardStuff")]
    [SerializeField]
    string m_gemReward;
    [SerializeField]
    string m_coinReward;

    [SerializeField]
    UIRewardStamp m_rewardStamp;
    [SerializeField]
    Transform m_rewardStampLocation;

    [SerializeField]
    UILevelUpRewardInfo m_rewardTemplate;

    [Header("Next Prizes")]
    [SerializeField]
    GameObject m_nextPrizeTemplate;

    public void SetUpReward(string description, GameObject mesh)
    {
        // Hiding the template first means the clone is also created inactive, so it must be turned
        // on explicitly, and the template itself never shows as an entry.
        m_rewardTemplate.gameObject.SetActive(false);
        UILevelUpRewardInfo reward = Instantiate(m_rewardTemplate, m_rewardTemplate.transform.parent);
        reward.gameObject.SetActive(true);

        string descLoc = I2.Loc.ScriptLocalization.Get(description);
        if( descLoc == string.Empty )
        {
            Debug.LogWarning("Missing Loc: " + description);
            descLoc = description;
        }

        reward.m_text.text = descLoc;
        // Passing false keeps the model's local position, rotation and scale relative to the
        // placement instead of its world pose.
        Instantiate(mesh, reward.m_3DObjectPlacement, false);
    }

    public void SetUpCurrencyReward(string currencyID, int amount)
    {
        m_rewardTemplate.gameObject.SetActive(false);
        UILevelUpRewardInfo reward = Instantiate(m_rewardTemplate, m_rewardTemplate.transform.parent);
        reward.gameObject.SetActive(true);
        string description;
        // Only "CN" picks the coin text and icon, and every other ID gets the gem text and icon.
        if(currencyID == "CN")
        {
            description = m_coinReward;
            reward.m_coinIcon.SetActive(true);
        }
        else
        {
            description = m_gemReward;
            reward.m_gemIcon.SetActive(true);
        }

        string descLoc = I2.Loc.ScriptLocalization.Get(description);
        if (descLoc == string.Empty)
        {
            Debug.LogWarning("Missing Loc: " + description);
            descLoc = description;
        }

        // The localized text is a format string whose {0} receives the amount, so an amount of 500
        // fills that slot as "500".
        reward.m_text.text = string.Format(descLoc, amount.ToString());
    }

    public void ShowStamp(int currencyID, int amount)
    {
        // The stamp is parented beside the marker and then moved to the marker's world position,
        // so it lands on the marker whatever the marker's local offset.
        UIRewardStamp stamp = Instantiate(m_rewardStamp, m_rewardStampLocation.parent, false );
        stamp.transform.position = m_rewardStampLocation.position;
        stamp.gameObject.SetActive(true);
        stamp.ShowStamp(currencyID, amount);
    }

    public void AddPrize(string description)
    {
        m_nextPrizeTemplate.SetActive(false);
        GameObject clone = Instantiate(m_nextPrizeTemplate, m_nextPrizeTemplate.transform.parent, false );

        string descLoc = I2.Loc.ScriptLocalization.Get(description);
        if (descLoc == string.Empty)
        {
            Debug.LogWarning("Missing Loc: " + description);
            descLoc = description;
        }

        clone.GetComponentInChildren<Text>().text = descLoc;
        clone.SetActive(true);
    }
    public void AddCurrencyPrize(string currencyID, int amount)
    {
        m_nextPrizeTemplate.SetActive(false);
        string description = string.Empty;

        if(currencyID == "CN")
        {
            description = I2.Loc.ScriptLocalization.Get(m_coinReward);
        }
        else if(currencyID == "GM")
        {
            description = I2.Loc.ScriptLocalization.Get(m_gemReward);
        }

        GameObject clone = Instantiate(m_nextPrizeTemplate, m_nextPrizeTemplate.transform.parent, false );
        clone.GetComponentInChildren<Text>().text = string.Format(description, amount.ToString());
        clone.SetActive(true);
    }
}
