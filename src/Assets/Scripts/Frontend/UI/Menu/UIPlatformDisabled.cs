/*
 * Hides objects once at startup: one list on iOS players and the other on Android players, while
 * the editor and other platforms hide nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlatformDisabled : MonoBehaviour {
    [SerializeField]
    private GameObject[] m_disabledForIOS;

    [SerializeField]
    private GameObject[] m_disabledForAndroid;

    private void Start() {
        if(Application.platform == RuntimePlatform.IPhonePlayer) {
            foreach(GameObject go in m_disabledForIOS) {
                go.SetActive(false);
            }
        }
        if (Application.platform == RuntimePlatform.Android) {
            foreach (GameObject go in m_disabledForAndroid) {
                go.SetActive(false);
            }
        }

    }
}
