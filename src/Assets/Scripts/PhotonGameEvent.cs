// Event codes a client raises for the game, beside the ones PhotonManager.EvtCode names
public enum PhotonGameEvent : byte
{
	// An AI car this client runs has outlived its time and exploded: the server removes it (PhotonManager.EvtCode.Debug.AI_REMOVE)
	Kill = 99,
}
