/*
 * Counts owned customisation items in four groups and fills each group's progress text and backing
 * image. SetUp adds into m_allUnlocked and m_allCount, so OnEnable clears both first. The
 * completion ratio is computed only after all four groups are counted.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAccessoriesUnlocked : MonoBehaviour
{
    [SerializeField]
    private Text m_wheelsText;

    [SerializeField]
    private Image m_wheelsBackingImage;

    [SerializeField]
    private Text m_aerialsText;

    [SerializeField]
    private Image m_aerialsBackingImage;

    [SerializeField]
    private Text m_decalsText;

    [SerializeField]
    private Image m_decalsBackingImage;

    [SerializeField]
    private Text m_hornsText;

    [SerializeField]
    private Image m_hornsBackingImage;

    public float m_completionRatio;

    public int m_allUnlocked;

    public int m_allCount;

    private void OnEnable()
    {
        m_allUnlocked = 0;
        m_allCount = 0;

        SetUp(InventoryManager.ItemGroup.Wheels, m_wheelsText, m_wheelsBackingImage, "Change Wheels");

        SetUp(InventoryManager.ItemGroup.Aerials, m_aerialsText, m_aerialsBackingImage, "Change Aerials");

        SetUp(InventoryManager.ItemGroup.Decals, m_decalsText, m_decalsBackingImage, "Apply Decals");

        SetUp(InventoryManager.ItemGroup.Horns, m_hornsText, m_hornsBackingImage, "Customise Horn");

        // For example, 12 unlocked out of 40 counted items gives 0.3.
        m_completionRatio = (float)m_allUnlocked / (float)m_allCount;
    }

    private void SetUp(InventoryManager.ItemGroup group, Text text, Image backingImage, string term)
    {
        int unlocked = 0;
        int total = 0;
        // Without Bootstrap nothing is counted, and this group's text and fill stay as they were.
        if (Bootstrap.Instance == null)
        {
            return;
        }
        foreach (EquipItemProperties equipItem in Bootstrap.Instance.InventoryManager.GetItemListSorted(group))
        {
            if (Bootstrap.Instance.InventoryManager.HasItem(equipItem))
            {
                unlocked++;
                m_allUnlocked++;
            }
            total++;
            m_allCount++;
        }
        // Decals and Aerials report one fewer unlocked than owned, in both the group count and the
        // overall count. For example, 5 owned decals out of 12 shows 4 of 12 and fills 4/12.
        if (group == InventoryManager.ItemGroup.Decals || group == InventoryManager.ItemGroup.Aerials)
        {
            unlocked--;
            m_allUnlocked--;
        }
        text.text = I2.Loc.ScriptLocalization.GetFormat("Unlocked Progress", new object[3]
        {
            unlocked.ToString(),
            total.ToString(),
            I2.Loc.ScriptLocalization.Get(term)
        });
        backingImage.fillAmount = (float)unlocked / (float)total;
    }
}
