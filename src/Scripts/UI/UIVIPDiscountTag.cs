/*
 * On enable, shows the discount tag only for VIP players. If Bootstrap or its PlayfabManager is
 * missing, the tag's current state is left as it is.
 */
using UnityEngine;

public class UIVIPDiscountTag : MonoBehaviour
{
    [SerializeField]
    GameObject m_tag;

    void OnEnable()
    {
        if (Bootstrap.Instance == null)
        {
            return;
        }

        if (Bootstrap.Instance.PlayfabManager == null)
        {
            return;
        }

        if (Bootstrap.Instance.PlayfabManager.IsVip)
        {
            m_tag.SetActive(true);
        }
        else
        {
            m_tag.SetActive(false);
        }
    }
}
