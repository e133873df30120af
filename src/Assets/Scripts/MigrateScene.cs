/*
 * On start, flags a migration and leaves the Photon room; with an image assigned, it borrows the
 * scene-switch texture for display, disables the source, and restores and re-enables it on
 * destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class MigrateScene : MonoBehaviour
{
    [SerializeField] RawImage m_rawImage;

    Texture2D m_rtt;

    private void Start()
    {
        Bootstrap.Instance.m_migrating = true;
        PhotonNetwork.LeaveRoom();

        if (m_rawImage != null)
        {
            m_rtt = Bootstrap.Instance.m_switchRTT.m_texture;
            m_rawImage.texture = Bootstrap.Instance.m_switchRTT.m_texture;
            Bootstrap.Instance.m_switchRTT.Disable();
        }
    }

    void OnDestroy()
    {
        if (m_rtt != null)
        {
            Bootstrap.Instance.m_switchRTT.m_texture = m_rtt;
            Bootstrap.Instance.m_switchRTT.Enable();
        }
    }
}
