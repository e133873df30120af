using System.Collections.Generic;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static LoadingScene;

// The scene "game" as Unity loads it when a match is joined: a player who has done the tutorial, booted through LoadingScene and in
// the server's room, whose spawn message lets the scene load; then the Game object with its serialized parts set as the scene file
// sets them (the camera, the Car prefab, the HUD; the parts no car job reads get blank placeholders), and Game.Start makes the local
// player's car, which the server's spawn message places. Shared by the in-game tests.
public static class GameScene
{
	// started: a game the test has started itself, in the scene Bootstrap went to (the tutorial for a new player)
	public static Game Build(Bootstrap started = null)
	{
		Bootstrap bootstrap = started ?? JoinMatch();
		GameObject scene = new GameObject("Game");
		scene.SetActive(false);
		Game game = scene.AddComponent<Game>();
		Set(game, "m_camera", Camera(scene.transform));
		// The car prefab is read from the Bootstrap's private field, so the match's cars come from
		// the same prefab as the menu's.
		Set(game, "m_carPrefab", typeof(Bootstrap).GetField("m_carPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bootstrap));
		Hud(game, scene.transform);
		// the club choice popup, hidden
		GameObject clubs = Part("Clubs", scene.transform);
		clubs.SetActive(false);
		Set(game, "m_clubSelect", clubs.AddComponent<UISelectClubBonus>());
		// Only the fields not set above get blank placeholders.
		Placeholders.Fill(game, 3);
		scene.SetActive(true);
		// Two frames let Game.Start run and make the local player's car before the test reads it.
		Engine.Frames(2);
		return game;
	}

	// A player of this device whose account has done the tutorial.
	public static void ReturningPlayer(string id)
	{
		// The device keeps the same ID the login below uses, so a later boot on this device and
		// this account name the same player.
		PlayerPrefs.SetString("PlayFabCustomID", id);
		// CreateAccount makes the account on first use. The tutorial flag is written only from the
		// login callback, because it needs a logged-in player; failures of either call are
		// ignored.
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = id, CreateAccount = true },
			login => PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "DoneTutorial", "true" } } }, null, null),
			null);
		// Three frames for the login and then the data update to answer.
		Engine.Frames(3);
	}

	// A road of the town under the given place, its top at the place's height: a box on the Ground layer, tagged Ground.
	public static BoxCollider Road(Vector3 at)
	{
		BoxCollider road = Part("Road", null, typeof(BoxCollider)).GetComponent<BoxCollider>();
		road.gameObject.layer = Layers.Ground;
		road.tag = Tags.Ground;
		// The box is one unit tall, so centring it half a unit down puts its top exactly at the
		// given place.
		road.transform.position = at + Vector3.down * 0.5f;
		road.size = new Vector3(200f, 1f, 200f);
		return road;
	}

	// A node of the town's road map (RoadManager's m_roadInfo): placed at the road's start, with a marker at its end for each name given.
	public static void Road(Transform roads, string node, Vector3 from, Vector3 to, params string[] ends)
	{
		Transform road = new GameObject(node).transform;
		// Parented first so that the position set next stays a world position under any parent.
		road.SetParent(roads, false);
		road.position = from;
		// With no end names the node has no markers. Every marker sits at the same end point.
		foreach (string end in ends)
		{
			Transform marker = new GameObject(end).transform;
			marker.SetParent(road, false);
			marker.position = to;
		}
	}

	// The start for a returning player, and the room the start game button joins, until the game scene is loaded.
	static Bootstrap JoinMatch()
	{
		ReturningPlayer("player");
		Bootstrap bootstrap = SceneTest.Booted(LoadingScene.Build());
		// The scene changes to "game" only once the server's spawn message arrives in the joined
		// room.
		bootstrap.PhotonManager.JoinRandomRoom();
		// This gives up after 300 frames without failing; the caller's asserts then show whether
		// the scene was reached.
		for (int frame = 0; frame < 300 && SceneManager.GetActiveScene().name != "game"; frame++)
		{
			Engine.Frame();
		}
		return bootstrap;
	}

	// The main camera, with the car's weapon ranges, portrait and landscape, on a holder of their own that follows the car.
	static GameCamera Camera(Transform scene)
	{
		GameCamera camera = Part("Camera", scene, typeof(Camera)).AddComponent<GameCamera>();
		// Tagged so that Camera.main finds it.
		camera.tag = "MainCamera";
		GameObject ranges = Part("WeaponRanges", scene);
		foreach (string range in new[] { "Portrait", "Landscape" })
		{
			// The field names are built as "m_weaponRangeCollider" plus "Portrait" or "Landscape",
			// so renaming either field breaks this line.
			Set(camera, "m_weaponRangeCollider" + range, Part(range, ranges.transform, typeof(SphereCollider)).AddComponent<CarWeaponBounds>());
		}
		return Placeholders.Fill(camera, 0);
	}

	static void Hud(Game game, Transform scene)
	{
		GameObject hud = Part("HUD", scene, typeof(RectTransform), typeof(CanvasGroup));
		// Hidden, as the HUD starts. Its children do not wake until it is shown.
		hud.SetActive(false);
		Set(game, "m_hud", hud.GetComponent<CanvasGroup>());
		// the boost button on its holder with the boost ammo, shaking half a second when refused; the fire button with the weapon's
		// ammo; each slides on and off screen
		UIBoost boost = Ui<UIBoost>("Boost", hud.transform);
		Button3D boostButton = Ui<Button3D>("BoostButton", boost.transform);
		Set(boostButton, "m_buttonVisual", Ui<Image>("Visual", boostButton.transform).gameObject);
		// GetChild(0) is the Visual made on the line above, so the text sits on the visual and
		// depends on the Visual being the first child.
		Ui<Text>("Text", boostButton.transform.GetChild(0));
		Set(boost, "m_button", boostButton);
		Set(boost, "m_buttonSlideOnOff", Slider(boost.gameObject));
		Set(boost, "m_boostAmmo", Ammo("BoostAmmo", boost.transform));
		Set(boost, "m_shakeTime", 0.5f);
		Set(game, "m_boostButton", boostButton);
		Set(game, "m_fireButton", Slider(Part("Fire", hud.transform, typeof(RectTransform))));
		Set(game, "m_onscreenAmmo", Ammo("WeaponAmmo", hud.transform));
		// the leaderboard, which the car labels read too
		UILeaderboardManager leaderboard = Placeholders.Fill(Ui<UILeaderboardManager>("Leaderboard", hud.transform));
		UICarLabels labels = Ui<UICarLabels>("CarLabels", hud.transform);
		UICarLabelTemplate label = Ui<UICarLabelTemplate>("Label", labels.transform);
		Set(label, "m_labelManager", labels);
		Set(labels, "m_labelTemplate", Placeholders.Fill(label));
		Set(labels, "m_leaderboardManager", leaderboard);
		Set(game, "m_leaderboardManager", leaderboard);
		Set(game, "m_carLabels", labels);
		// the toasts, two seconds on screen: a template message of one line or two, and an icon for each kind
		UIMessageManager messages = Ui<UIMessageManager>("Messages", hud.transform);
		UIMessageTemplate message = Ui<UIMessageTemplate>("Message", messages.transform);
		Set(message, "m_multiLine", Part("MultiLine", message.transform, typeof(RectTransform)));
		// GetChild(0) is the MultiLine object made just above, so both texts hang under it; the
		// order of creation matters.
		Set(message, "m_multiLineTextMajor", Ui<Text>("Major", message.transform.GetChild(0)));
		Set(message, "m_multiLineTextMinor", Ui<Text>("Minor", message.transform.GetChild(0)));
		Set(messages, "m_templateMessage", Placeholders.Fill(message));
		Set(messages, "m_messageTime", 2f);
		// One sprite for each MessageSprite value, so indexing the array by any kind stays in
		// range. Each sprite is a 1x1 texture.
		Set(messages, "m_sprites", System.Array.ConvertAll((UIMessageManager.MessageSprite[])System.Enum.GetValues(typeof(UIMessageManager.MessageSprite)), kind => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)));
		Set(game, "m_messageManager", Placeholders.Fill(messages));
		// the hit and wreck numbers, a second on screen
		foreach (string numbers in new[] { "m_hitDamageHandler", "m_wreckedPointHandler" })
		{
			UIHitDamageMessages handler = Placeholders.Fill(Ui<UIHitDamageMessages>(numbers, hud.transform));
			foreach (string time in new[] { "m_regularTime", "m_critTime", "m_missTime" })
			{
				// With Min equal to Max, every hit, crit and miss number lasts exactly one second.
				Set(handler, time, new MinMax { Min = 1f, Max = 1f });
			}
			Set(game, numbers, handler);
		}
		// These two are public fields, so they are set directly rather than by name.
		game.m_miniMap = Placeholders.Fill(Ui<UIMiniMap>("MiniMap", hud.transform));
		game.m_emojiPopups = Placeholders.Fill(Ui<UIEmojiPopUps>("Emoji", hud.transform));
	}

	static GameObject Part(string name, Transform parent, params System.Type[] components)
	{
		// Components listed here are added as the object is made; a RectTransform given this way
		// replaces the plain Transform.
		GameObject g = new GameObject(name, components);
		// worldPositionStays false keeps the new object's local placement. A null parent leaves it
		// at the scene root.
		g.transform.SetParent(parent, false);
		return g;
	}

	static T Ui<T>(string name, Transform parent) where T : Component
	{
		// The RectTransform comes first so that UI components sit on a rect transform.
		return Part(name, parent, typeof(RectTransform)).AddComponent<T>();
	}

	static UIButtonSlideOnOff Slider(GameObject holder)
	{
		UIButtonSlideOnOff slider = holder.AddComponent<UIButtonSlideOnOff>();
		// The slider moves its holder's own RectTransform, so the holder must already have one, or
		// this field is left null. For that reason the Fire part is made with a RectTransform.
		Set(slider, "m_button", holder.GetComponent<RectTransform>());
		return slider;
	}

	// A row of ammo blips, made from a template blip with its image.
	static UIWeaponAmmo Ammo(string name, Transform parent)
	{
		UIWeaponAmmo ammo = Ui<UIWeaponAmmo>(name, parent);
		UIAmmoBlip blip = Ui<UIAmmoBlip>("Blip", ammo.transform);
		// The blip's single image is on the blip object itself.
		Set(blip, "m_images", new[] { blip.gameObject.AddComponent<Image>() });
		Set(ammo, "m_blipTemplate", blip);
		return ammo;
	}
}
