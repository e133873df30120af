/*
 * Each frame, shows half the Photon round-trip time, an estimate of one-way delay, through the
 * localized "Ping Info" format string.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPingDisplay : MonoBehaviour {
    [SerializeField]
    private Text m_pingtext;
	
	private void Update () {
        string pingFormat = I2.Loc.ScriptLocalization.Get("Ping Info");
        m_pingtext.text = string.Format(pingFormat, (PhotonNetwork.networkingPeer.RoundTripTime / 2).ToString());
	}
}
