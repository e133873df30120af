/*
 * Runs the game headless from the loading scene and prints what its start-up builds. It waits for
 * the network manager, then lists the bootstrap's managers, the account state and the active
 * scene. The exit code tells whether the network manager ever came up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Starts Crash Club as Unity would: loads the scene "loading" and runs frames, printing what the game does.
public static class Program
{
	public static int Main()
	{
		Bootstrap bootstrap = LoadingScene.Build();
		Debug.Log("Scene loaded: loading");
		// Allows at most 600 frames and stops as soon as the network manager exists.
		for (int frame = 0; frame < 600 && bootstrap.PhotonManager == null; frame++)
		{
			Engine.Frame();
		}
		Engine.Frame();
		foreach (Transform manager in bootstrap.transform)
		{
			Debug.Log("Manager: " + manager.name);
		}
		Debug.Log("Managers without a parent: " + bootstrap.MasterAudio.name + ", " + bootstrap.MasterPlaylist.name);
		PlayfabManager account = bootstrap.PlayfabManager;
		Debug.Log("Logged in: " + account.Connected + ", PlayFab ID " + account.PlayFabID + ", account created " + account.AccountCreated.ToString("yyyy-MM-dd") + ", tutorial done: " + account.DoneTutorial);
		Debug.Log("Active scene: " + SceneManager.GetActiveScene().name);
		// 0 when the network manager came up within the frame limit, else 1.
		return bootstrap.PhotonManager != null ? 0 : 1;
	}
}
