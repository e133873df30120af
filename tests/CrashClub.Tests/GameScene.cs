using System.Collections.Generic;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The scene "game" as Unity loads it when a match is joined: a player who has done the tutorial, booted through LoadingScene and in
// the server's room; then the Game object with its serialized parts set as the scene file sets them (the camera, the Car prefab, the
// HUD), and Game.Start makes the local player's car. The HUD shows once the car is there. Shared by the in-game tests.
public static class GameScene
{
	public static Game Build()
	{
		PlayerPrefs.SetString("PlayFabCustomID", "player");
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "player", CreateAccount = true },
			login => PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "DoneTutorial", "true" } } }, null, null),
			null);
		Engine.Frames(3);
		Bootstrap bootstrap = LoadingScene.Build();
		for (int frame = 0; frame < 300 && bootstrap.PhotonManager == null; frame++)
		{
			Engine.Frame();
		}
		bool joined = false;
		GlobalEvents.Subscribe(GlobalEvents.Events.PHOTON_JOINED_ROOM, () => joined = true);
		bootstrap.PhotonManager.JoinRandomRoom();
		for (int frame = 0; frame < 300 && !joined; frame++)
		{
			Engine.Frame();
		}
		SceneManager.LoadScene("game");

		GameObject scene = new GameObject("Game");
		scene.SetActive(false);
		Game game = scene.AddComponent<Game>();
		GameCamera camera = Child("Camera", scene.transform, typeof(Camera)).AddComponent<GameCamera>();
		camera.tag = "MainCamera";
		LoadingScene.Set(game, "m_camera", camera);
		LoadingScene.Set(game, "m_carPrefab", typeof(Bootstrap).GetField("m_carPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bootstrap));
		GameObject hud = Child("HUD", scene.transform, typeof(RectTransform), typeof(CanvasGroup));
		hud.SetActive(false);
		LoadingScene.Set(game, "m_hud", hud.GetComponent<CanvasGroup>());
		// the boost button on its holder, and the fire button, each sliding on and off screen
		UIBoost boost = Child("Boost", hud.transform, typeof(RectTransform)).AddComponent<UIBoost>();
		Button3D boostButton = Button("BoostButton", boost.transform);
		LoadingScene.Set(boost, "m_button", boostButton);
		LoadingScene.Set(boost, "m_buttonSlideOnOff", Slider(boost.gameObject));
		LoadingScene.Set(game, "m_boostButton", boostButton);
		LoadingScene.Set(game, "m_fireButton", Slider(Child("Fire", hud.transform, typeof(RectTransform))));
		foreach (MonoBehaviour part in new MonoBehaviour[] { boost, game })
		{
			Placeholders.Fill(part);
		}
		foreach (GameObject part in new[] { camera.gameObject, hud })
		{
			foreach (MonoBehaviour behaviour in part.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Placeholders.Fill(behaviour);
			}
		}
		scene.SetActive(true);
		Engine.Frame();
		hud.SetActive(true);
		Engine.Frame();
		return game;
	}

	static GameObject Child(string name, Transform parent, params System.Type[] components)
	{
		GameObject g = new GameObject(name, components);
		g.transform.SetParent(parent, false);
		return g;
	}

	// A 3D button: its visual, an image with a text.
	static Button3D Button(string name, Transform parent)
	{
		GameObject g = Child(name, parent, typeof(RectTransform));
		Button3D button = g.AddComponent<Button3D>();
		Image visual = Child("Visual", g.transform, typeof(RectTransform)).AddComponent<Image>();
		Child("Text", visual.transform, typeof(RectTransform)).AddComponent<Text>();
		LoadingScene.Set(button, "m_buttonVisual", visual.gameObject);
		return button;
	}

	static UIButtonSlideOnOff Slider(GameObject holder)
	{
		UIButtonSlideOnOff slider = holder.AddComponent<UIButtonSlideOnOff>();
		LoadingScene.Set(slider, "m_button", holder.GetComponent<RectTransform>());
		return slider;
	}
}
