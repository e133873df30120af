using UnityEngine;
using UnityEngine.UI;

public class UIPingDisplay : MonoBehaviour {
    [SerializeField]
    private Text m_pingtext;
	
	private void Update () {
        string t = I2.Loc.ScriptLocalization.Get("Ping Info");
        m_pingtext.text = string.Format(t, (PhotonNetwork.networkingPeer.RoundTripTime / 2).ToString());
	}
}
