/*
 * On Android, sends the app to the background through the current activity's moveTaskToBack
 * instead of quitting; on other platforms it calls Application.Quit. The using blocks release the
 * Java references.
 */
using UnityEngine;

public class UIAndroidQuit : MonoBehaviour {

	public void Quit()
    {
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
        else
        {
            Application.Quit();
        }
    }
    
}
