/*
 * Shows flair images by bitmask, with bit i of the value activating image i, and can track the
 * local player's flairs each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlairHolder : MonoBehaviour
{
    [SerializeField]
    public bool m_autoFillLocal = false;

    [SerializeField]
    public Image[] m_flairs;

    /// <summary>
    /// -1 differs from any real mask, so the first Update always applies the local flairs.
    /// </summary>
    protected int m_lastFlairBits = -1;

    public void SetFlairs(int val, Color c)
    {
        m_lastFlairBits = val;
        for (int i = 0; i < m_flairs.Length; ++i)
        {
            // E.g. 5 (binary 101) shows flairs 0 and 2 and hides the rest.
            m_flairs[i].gameObject.SetActive(!((1 << i & val) == 0));
            m_flairs[i].color = c;
        }

        // Hidden when the mask is zero unless auto-filling, which keeps the object active so
        // Update keeps polling.
        gameObject.SetActive(val != 0 || m_autoFillLocal);
    }

    public void Update()
    {
        if (m_autoFillLocal && m_lastFlairBits != Bootstrap.Instance.PlayfabManager.FlairBits)
        {
            SetFlairs(Bootstrap.Instance.PlayfabManager.FlairBits, Color.white);
        }
    }
}
