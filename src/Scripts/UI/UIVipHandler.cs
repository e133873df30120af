/*
 * Update shows the purchase panel to non-VIP players and the member panel to VIP players, while
 * OnEnable deactivates this object's GameObject as soon as it is enabled.
 */
using UnityEngine;

public class UIVipHandler : MonoBehaviour {

    public GameObject m_PurchasePanel;
    public GameObject m_MemberPanel;

	void Start () {
	
	}

    void OnEnable()
    {
        gameObject.SetActive(false);     
    }

	void Update () {
        bool isVip = Bootstrap.Instance.PlayfabManager.IsVip;
        m_PurchasePanel.SetActive(!isVip);
        m_MemberPanel.SetActive(isVip);
	}
}
