/*
 * Shows the server version and load error text on enable. Its UI handlers either blow up the local
 * player car and announce it over Photon, or refresh the boost and fire buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelfDestruct : MonoBehaviour {
    public Text m_version;
    public Text m_error;
    public void OnEnable() {
        m_version.text = string.Format("({0})", Bootstrap.Instance.PhotonManager.ServerVersion);
        m_error.text = Bootstrap.Instance.PhotonManager.ServerLoadError;
    }
    public void Selfdestruct() {
        // A car that has already sunk is left alone; otherwise it explodes locally first and the
        // self-destruct event is then raised for the other clients, sent reliably.
        if (!Car.LocalPlayerCar.m_hasSunk) {
            Car.LocalPlayerCar.JustExplodeLocal(true);
            PhotonNetwork.RaiseEvent(PhotonManager.EvtCode.Player.SELF_DESTRUCT, null, true, RaiseEventOptions.Default);
        }
	}

    public void UpdateShootBoostButtons() {
        Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>().ForceUpdate();
        Game.Instance.m_fireButton.ForceUpdate();
	}
}
