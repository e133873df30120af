/*
 * Loads the loading scene whenever this object starts while no bootstrap exists.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

public class EnsureBootstrapper : MonoBehaviour
{
	void Start () 
	{
        if (!Bootstrap.Exists )
		{
			bool fakeQuit = false;
            fakeQuit = true;
            if (fakeQuit)
            {
                SceneManager.LoadScene("loading");
            }
		}

	}

	private void CancelError()
	{

	}
		
	
}
