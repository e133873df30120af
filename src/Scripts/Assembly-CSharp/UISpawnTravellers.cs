/*
 * Spawns clones of a hidden template traveller at its own position and parent. Each clone is
 * activated and sent from the start transform to the end transform. One sound plays per call, and
 * the event fires after all clones are launched.
 */
using UnityEngine;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class UISpawnTravellers : MonoBehaviour 
{
	[SerializeField]
	private Transform m_startTransform = null;
	[SerializeField]
	private Transform m_endTransform = null;
	[SerializeField]
	private UITravellers m_traveller = null;
	[SerializeField]
	private UnityEvent m_onFire;
	[SerializeField, MasterAudioBusGroup(new string[] { "Menu" })]
	private MasterAudioLink m_spawnTravellersPFX;

	private void Start()
	{
		// The template is hidden so that only its clones are seen; each clone is activated
		// explicitly because it copies the template's inactive state.
		m_traveller.gameObject.SetActive (false);
	}

	public void SpawnTravellers(int count)
	{
		m_spawnTravellersPFX.Play ();
		for (int i = 0; i < count; i++) {
			var traveller = Instantiate (m_traveller, m_traveller.transform.position, Quaternion.identity,
				m_traveller.transform.parent);
			traveller.gameObject.SetActive (true);
			traveller.Travel (m_startTransform, m_endTransform);
		}
		if (m_onFire != null)
			m_onFire.Invoke ();
	}
}
