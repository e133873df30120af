/*
 * When enabled, shows the Photon match version, the PlayFab game version and the PlayFab player ID
 * in three text fields. If either manager is missing, the fields are left as they were.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBuildData : MonoBehaviour
{
    [SerializeField]
    private Text[] m_text;

    private void OnEnable()
    {
        if (Bootstrap.Instance.PlayfabManager == null || Bootstrap.Instance.PhotonManager == null)
        {
            return;
        }
        m_text[2].text = "PH #" + Bootstrap.Instance.PhotonManager.m_gameMatchVersion;
        m_text[1].text = "PF #" + Bootstrap.Instance.PlayfabManager.m_gameVersion;
        m_text[0].text = "ID #" + Bootstrap.Instance.PlayfabManager.PlayFabID;
    }
}
