/*
 * Computes an overall completion percentage as a weighted sum of four category completion ratios
 * and shows it both as text and as an image fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOverallCompletion : MonoBehaviour {
    [SerializeField]
    private Text m_text;

    [SerializeField]
    private Image m_image;

    [Header("SplitStats")]
    [SerializeField]
    private float m_carUnlockTotal;

    [SerializeField]
    private float m_perkUnlockTotal;

    [SerializeField]
    private float m_accessoryUnlockTotal;

    [SerializeField]
    private float m_smashEventsUnlockTotal;

    [Header("ReadFromStats")]
    [SerializeField]
    private UICarsUnlocked m_carsUnlocked;

    [SerializeField]
    private UIPerksUnlocked m_perksUnlocked;

    [SerializeField]
    private UIAccessoriesUnlocked m_accessoriesUnlocked;

    [SerializeField]
    private UIProgressSmashEvents m_smashEvents;

    /// <summary>
    /// Reads ratios that the category components set in their own OnEnable, so those must have run
    /// first, or earlier or zero values are used.
    /// </summary>
    private void OnEnable() {
        // Each weight is a category's share of 100; weights 40, 30, 20 and 10 with ratios 0.5, 1,
        // 0 and 0 give 20 + 30 = 50, shown as "50.0%".
        float statTotal = 0f;
        statTotal += m_carUnlockTotal * m_carsUnlocked.m_completionRatio;
        statTotal += m_perkUnlockTotal * m_perksUnlocked.m_completionRatio;
        statTotal += m_accessoryUnlockTotal * m_accessoriesUnlocked.m_completionRatio;
        statTotal += m_smashEventsUnlockTotal* m_smashEvents.m_completionRatio;

        print("Cars: "+m_carsUnlocked.m_completionRatio);
        print("Perks: "+m_perksUnlocked.m_completionRatio);
        print("Accessories: "+m_accessoriesUnlocked.m_completionRatio);


        m_text.text = statTotal.ToString("F1") + "%";
        // fillAmount uses the range 0 to 1, so the percentage is divided by 100: 50 becomes 0.5.
        m_image.fillAmount = statTotal / 100f;
    }
}
