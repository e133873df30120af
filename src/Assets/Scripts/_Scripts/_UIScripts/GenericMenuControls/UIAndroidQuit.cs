using UnityEngine;

public class UIAndroidQuit : MonoBehaviour {

	public void Quit()
    {
        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call<bool>("moveTaskToBack", true);
        }
        else
        {
            Application.Quit();
        }
    }
    
}
