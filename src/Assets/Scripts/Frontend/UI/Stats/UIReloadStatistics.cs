/*
 * On enable, hides the ready objects and the overall panel and shows a spinner, then asks the
 * PlayFab manager to refresh statistics; the callback reverses this.
 */
using UnityEngine;

public class UIReloadStatistics : MonoBehaviour {
    [SerializeField]
    private GameObject[] m_readyObjects;

    [SerializeField]
    private GameObject m_loadingSpinner;

	[SerializeField]
    private GameObject m_overall;

    private void OnEnable() {
        foreach(GameObject go in m_readyObjects) {
            go.SetActive(false);
        }
        m_loadingSpinner.SetActive(true);
		m_overall.SetActive (false);
        // Without Bootstrap no callback is requested, so the spinner stays on.
        if(Bootstrap.Instance != null) {
            Bootstrap.Instance.PlayfabManager.UpdateStatistics(LoadedStatistics);
        }
    }

    /// <summary>
    /// Shows the views whatever the success flag is.
    /// </summary>
    private void LoadedStatistics(bool success) {
        foreach(GameObject go in m_readyObjects) {
            // A destroyed entry ends the callback at once, leaving the spinner on and the overall
            // panel hidden.
            if (go == null)
                return;
            go.SetActive(true);
        }
        m_loadingSpinner.SetActive(false);
		m_overall.SetActive (true);
    }
}
