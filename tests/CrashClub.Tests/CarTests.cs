/*
 * Plays the local player's car in a built game scene and checks each of its jobs. Input goes in
 * through the stub Input sets, server events go in through Server, and what the car sends is read
 * from a handler hooked on PhotonNetwork.OnEventCall. That handler fills m_sent and m_content in
 * step, one code and one content per event, and Sent reads the content of the first event with a
 * given code. Time moves only through Engine.Frame, Frames and RunFor, so every assertion rests on
 * how many frames or seconds were run before it. Helpers further down make remote players,
 * weapons, smashables, combos and upgrades as the game's scene or server would.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The car's jobs: J20 drive, J21 build and dress, J22 boost, J23 horn, J24 weapons and healer, J25 damage and death, J18 the server's
// health and death, J26 smash and score, J27 upgrades and shields, J31 network sync; then the rules they rest on.
public class CarTests : SceneTest
{
	// what the car sends, as the server gets it
	readonly List<byte> m_sent = new List<byte>();
	/// <summary>
	/// Kept in step with m_sent: entry i is the content of the event whose code is m_sent[i].
	/// </summary>
	readonly List<object> m_content = new List<object>();

	// The game scene with the local player's car.
	Car Play()
	{
		GameScene.Build();
		// Cleared after the build so that sound checks see only what the test itself causes.
		MasterAudio.SoundsPlayed.Clear();
		// Hooked only after the build, so events sent while the scene was being built are not
		// recorded.
		PhotonNetwork.OnEventCall += (code, content, sender) =>
		{
			m_sent.Add(code);
			m_content.Add(content);
		};
		return Car.LocalPlayerCar;
	}

	T Sent<T>(byte code)
	{
		// IndexOf finds the first event with the code. If there is none it gives -1 and the list
		// indexer throws, so a call to Sent also checks that the event was sent.
		return (T)m_content[m_sent.IndexOf(code)];
	}

	// A finger on the screen (the middle unless given), for a frame.
	static void Tap(Vector3? at = null)
	{
		// Screen.width / 2 and Screen.height / 2 are integer divisions. On the stub's 1080 by 1920
		// screen the default tap lands at (540, 960).
		Input.mousePosition = at ?? new Vector3(Screen.width / 2, Screen.height / 2);
		// The button is held for one frame and released on the next, so the car sees a press and
		// then a release. Only MouseButtonsHeld is set, so GetMouseButtonDown stays false
		// throughout.
		Input.MouseButtonsHeld.Add(0);
		Engine.Frame();
		Input.MouseButtonsHeld.Remove(0);
		Engine.Frame();
	}

	// A finger dragged from the middle of the screen, by so many screen heights over some frames, and let go.
	static void Swipe(float x, float y, int frames)
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
		Input.MouseButtonsHeld.Add(0);
		Engine.Frame();
		for (int frame = 0; frame < frames; frame++)
		{
			// Each frame moves the finger by the given screen heights divided by the frame count,
			// so the whole drag covers x and y screen heights. For example, Swipe(0f, -0.3f, 5)
			// moves down 0.3 × 1920 = 576 pixels, 115.2 per frame.
			Input.mousePosition += new Vector3(x, y) * Screen.height / frames;
			Engine.Frame();
		}
		Input.MouseButtonsHeld.Remove(0);
		Engine.Frame();
	}

	static void AssertStopped(Car car)
	{
		Vector3 stopped = car.transform.position;
		// Any movement in the half second after the snapshot fails the test.
		Engine.RunFor(0.5f);
		Assert.Equal(stopped, car.transform.position);
	}

	// J20

	// The local player's car over a road: its wheels find the road and it lands; the physics engine reports its body on the road. The
	// scene's road map has the road's centre line under the car, heading along z.
	Car OnRoad()
	{
		Car car = Play();
		Transform roads = new GameObject("Roads").transform;
		// The road runs 100 units behind and 100 ahead of the car, so the car starts at its
		// middle.
		GameScene.Road(roads, "Road_Main", car.transform.position + Vector3.back * 100f, car.transform.position + Vector3.forward * 100f, "Main Street");
		RoadManager roadMap = Make<RoadManager>();
		Set(roadMap, "m_roadInfo", roads);
		Set(Game.Instance, "m_roadManager", roadMap);
		// The road contact reaches the car through a direct call to OnCollisionEnter, the call the
		// physics engine would make.
		car.OnCollisionEnter(new Collision { collider = GameScene.Road(car.transform.position) });
		Engine.Frames(2);
		// Two frames must be enough for the car to land. A test built on a car that is still
		// jumping stops here.
		Assert.False(car.Jumping);
		return car;
	}

	[Fact]
	public void TheCarLandsOnTheRoadASwipeDownStopsItATapDrivesItAtFullSpeedAndASwipeAcrossSteers()
	{
		Car car = OnRoad();
		// The swipe down brakes, and 1.5 seconds are allowed for the car to come to rest before
		// AssertStopped.
		Swipe(0f, -0.3f, 5);
		Engine.RunFor(1.5f);
		AssertStopped(car);

		// a few degrees off the road's heading, the car turns to it as it drives, and keeps its full speed
		car.transform.rotation = Quaternion.AngleAxis(3f, Vector3.up);
		Tap();
		Engine.RunFor(3.5f);
		Vector3 at = car.transform.position;
		Engine.RunFor(1f);
		Assert.Equal(1f, car.SpeedFactor);
		// DeltaAngle maps the yaw into -180 to 180, so a heading of 359.9 counts as -0.1 and
		// passes at one decimal place.
		Assert.Equal(0f, Mathf.DeltaAngle(0f, car.transform.rotation.eulerAngles.y), 1);
		// Velocity must equal the distance covered in exactly one second, to the nearest unit, so
		// it is measured in units per second.
		Assert.Equal(car.Velocity, (car.transform.position - at).magnitude, 0);

		// A half-screen-height swipe to the right over 30 frames must turn the car between 15 and
		// 90 degrees.
		Swipe(0.5f, 0f, 30);
		Assert.InRange(car.transform.rotation.eulerAngles.y, 15f, 90f);
		Assert.False(Logged(LogType.Exception, ""));
	}

	[Fact]
	public void AWallHitHeadOnKicksTheCarAsideSkidding()
	{
		Car car = OnRoad();
		Engine.RunFor(1f);
		Assert.False(car.IsSkidding);
		GameObject wall = new GameObject("Wall", typeof(BoxCollider));
		wall.tag = "Walls";

		// A contact normal along -z meets a car heading +z, which makes the hit head-on.
		car.OnCollisionEnter(new Collision { collider = wall.GetComponent<Collider>(), contacts = new[] { new ContactPoint { normal = Vector3.back } } });
		Engine.Frame();
		Assert.True(car.IsSkidding);
		Engine.RunFor(1f);

		// A second after the hit the heading is 60 to 120 degrees off its start either way, so the
		// car has turned roughly sideways.
		Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(0f, car.transform.rotation.eulerAngles.y)), 60f, 120f);
	}

	[Fact]
	public void AnotherCarHitAgainLaterKicksTheCarAsideAgain()
	{
		Car car = OnRoad();
		Car other = RemotePlayer(2);
		Move(other, At(car.transform.position + Vector3.forward * 3f));
		// the physics engine reports the bull bar touching the other car's body (the host's blank prefab has no body collider and no
		// Player tag, which the real one has)
		other.tag = Tags.Player;
		Collider body = other.gameObject.AddComponent<BoxCollider>();

		for (int hit = 0; hit < 2; hit++)
		{
			// SendMessage calls OnTriggerEnter on the bull bar object's components, as a physics
			// trigger would.
			car.m_bullbar.SendMessage("OnTriggerEnter", body);
			Engine.Frame();
			Assert.True(car.IsSkidding);
			// Two seconds let the skid end, so the second pass shows that a repeat hit starts a
			// new skid.
			Engine.RunFor(2f);
			Assert.False(car.IsSkidding);
		}
	}

	[Fact]
	public void BrakingSkidsUnderAllFourWheelsAreLeftBehindWhenItEnds()
	{
		Car car = OnRoad();
		// the prefab's setting for skids under the front wheels too
		Set(car, "m_useFrontSkids", true);
		Tap();
		Engine.RunFor(1f);

		Swipe(0f, -0.3f, 5);
		// While braking there is one mark under the front wheel, which m_useFrontSkids allows.
		// Once the car has stopped, the front and back skid nodes are both empty.
		Assert.Equal(1, car.GetWheel(CarWheel.Index.FrontLeft).SkidNode.childCount);
		Engine.RunFor(1.5f);

		Assert.Equal(0, car.GetWheel(CarWheel.Index.FrontLeft).SkidNode.childCount);
		Assert.Equal(0, car.GetWheel(CarWheel.Index.BackLeft).SkidNode.childCount);
	}

	[Fact]
	public void WithInputOffATapLeavesTheStoppedCarStill()
	{
		Car car = OnRoad();
		Swipe(0f, -0.3f, 5);
		Engine.RunFor(1.5f);
		// Input is switched off only after the car has stopped, so the tap that follows is the one
		// that must be ignored.
		car.InputEnabled = false;

		Tap();
		Engine.RunFor(1f);

		AssertStopped(car);
	}

	[Fact]
	public void OnAHighPingTheCarBrakesToAStop()
	{
		Car car = OnRoad();
		Tap();
		Engine.RunFor(1f);

		// A one-second round trip, set while the car is driving at tap speed. The car then
		// stopping shows that the ping alone brakes it.
		PhotonNetwork.networkingPeer.RoundTripTime = 1000;
		Engine.RunFor(1.5f);

		AssertStopped(car);
	}

	[Fact]
	public void ACarSlowedByItsWeaponBrakesAndDrivesOnFromTheSpeedItHas()
	{
		Car car = OnRoad();
		WeaponProperties heavy = Rockets(3);
		// With m_carSpeedWhenCarrying at 0.5 the armed car is held back. carrying is its speed
		// after three seconds of driving.
		heavy.m_carSpeedWhenCarrying = 0.5f;
		car.GiveWeapon(heavy.name);
		Tap();
		Engine.RunFor(3f);
		float carrying = car.Velocity;

		Swipe(0f, -0.3f, 5);
		// Right after the swipe the speed has dropped by less than a fifth, which shows braking
		// starts from the carrying speed and not from full speed.
		Assert.InRange(car.Velocity, carrying * 0.8f, carrying);
		Engine.RunFor(0.5f);
		float braked = car.Velocity;
		Tap();

		// The car drives on from the speed it has: right after the tap its speed lies between 0.8
		// × braked and carrying, with no jump back to full.
		Assert.InRange(car.Velocity, braked * 0.8f, carrying);
	}

	// J21

	static Bootstrap Boot()
	{
		// Unlike the BootTests helper, no frame is run here. Tests that make a car run their own
		// frames.
		Bootstrap bootstrap = Booted(LoadingScene.Build());
		return bootstrap;
	}

	[Fact]
	public void AGarageCarLoadsItsPartsAndWearsItsPaintDecalAndDirt()
	{
		Bootstrap bootstrap = Boot();
		// The inventory's current car definition is edited in place, so the car made from it below
		// wears these values.
		CarInstanceDefinition definition = bootstrap.InventoryManager.CurrentCar;
		definition.m_color = 3;
		definition.m_decal = 0;
		definition.m_owners = 2;

		Car car = bootstrap.CreateCarForUI(definition, null);
		Engine.Frames(2);
		Assert.True(car.IsReady);
		Assert.Equal("Body (Compact_Body)", car.Body.name);
		Material paint = car.GetMaterial("CarPaint");
		// Colour n sits in the middle of its 1/64 band. For colour 3 that is 3/64 + 1/128 =
		// 0.0546875, and for colour 5 it is 0.0859375.
		Assert.Equal(3 / 64f + 1 / 128f, paint.GetFloat("_BRDFIndex"));
		Assert.Same(bootstrap.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals)[0].m_texture, paint.GetTexture("_MainTex"));
		Assert.Same(bootstrap.InventoryManager.m_ownerDirtinessMap[2].m_texture, paint.GetTexture("_Dirtiness"));

		definition.m_color = 5;
		// A decal of -1 means none, and the test expects the DECALS keyword then to be turned off.
		definition.m_decal = -1;
		car.UpdateFromGarageInfo(definition);
		Assert.Equal(5 / 64f + 1 / 128f, paint.GetFloat("_BRDFIndex"));
		Assert.False(paint.IsKeywordEnabled("DECALS"));
	}

	[Fact]
	public void AGarageCarWithAnAerialTheListNoLongerHasIsStillDressed()
	{
		Bootstrap bootstrap = Boot();
		CarInstanceDefinition definition = bootstrap.InventoryManager.CurrentCar;
		// saved with an aerial past the end of the game's list
		definition.m_aerial = bootstrap.InventoryManager.GetItemList(InventoryManager.ItemGroup.Aerials).Count;
		Car car = bootstrap.CreateCarForUI(definition, null);
		Engine.Frames(2);

		definition.m_color = 5;
		// Redressing must get past the aerial that is no longer listed: the colour change still
		// has to reach the paint.
		car.UpdateFromGarageInfo(definition);

		Assert.Equal(5 / 64f + 1 / 128f, car.GetMaterial("CarPaint").GetFloat("_BRDFIndex"));
	}

	[Fact]
	public void NoCarIsMadeWithoutADefinitionAndAGarageCarKeepsItsMake()
	{
		Bootstrap bootstrap = Boot();
		// A null definition gives no car at all.
		Assert.Null(bootstrap.CreateCarForUI(null, null));

		Car car = bootstrap.CreateCarForUI(bootstrap.InventoryManager.CurrentCar, null);
		Engine.Frames(2);
		CarMakeAndModel sedan = ScriptableObject.CreateInstance<CarMakeAndModel>();
		sedan.m_chassis = "Sedan";
		car.UpdateFromGarageInfo(new CarInstanceDefinition(sedan) { m_owners = 3 });

		// The change of make is refused and logged, and nothing else in that definition is
		// applied: the body stays a Compact and no dirt texture for 3 owners reaches the paint.
		Assert.True(Logged(LogType.Error, "Changing MakeAndModel is not supported"));
		Assert.Equal("Body (Compact_Body)", car.Body.name);
		Assert.Null(car.GetMaterial("CarPaint").GetTexture("_Dirtiness"));
	}

	// J22

	static UIBoost BoostButton()
	{
		// The UIBoost component sits on the parent of Game's boost button.
		return Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>();
	}

	static float Speed(Car car)
	{
		Vector3 from = car.transform.position;
		Engine.RunFor(0.25f);
		// Average speed over a quarter second: distance moved divided by 0.25.
		return (car.transform.position - from).magnitude / 0.25f;
	}

	[Fact]
	public void BoostSpendsAnAmmoAndSpeedsTheCarUpWithTrailsForItsTime()
	{
		Car car = Play();
		Tap();
		Engine.RunFor(1f);
		float speed = Speed(car);

		BoostButton().Boost();
		Engine.RunFor(1f);

		Assert.Contains((byte)62, m_sent);
		Assert.Equal(2, car.BoostAmmo);
		// At least 20 percent faster than before the boost.
		Assert.True(Speed(car) > speed * 1.2f);
		// While boosting, one trail hangs under the back wheel. A second later the boost is over
		// and the trail is gone.
		Assert.Equal(1, car.GetWheel(CarWheel.Index.BackLeft).SkidNode.childCount);
		Engine.RunFor(1f);
		Assert.False(car.IsBoosting);
		Assert.Equal(0, car.GetWheel(CarWheel.Index.BackLeft).SkidNode.childCount);
	}

	[Fact]
	public void WithoutAmmoOrWhileBoostingTheButtonShakesAndNothingStarts()
	{
		Car car = Play();
		UIBoost boost = BoostButton();
		boost.Boost();
		// The second press comes while the first boost is still running and is refused, so only
		// one ammo is spent.
		boost.Boost();
		Assert.Equal(2, car.BoostAmmo);
		for (int ammo = 1; ammo >= 0; ammo--)
		{
			// Three seconds between presses let each boost end before the next one, so the ammo
			// falls to 1 and then 0.
			Engine.RunFor(3f);
			boost.Boost();
			Assert.Equal(ammo, car.BoostAmmo);
		}
		Engine.RunFor(3f);

		// With no ammo left, the press shakes the button and starts nothing, so three boosts in
		// all reach the server.
		boost.Boost();
		Engine.Frame();

		Assert.False(car.IsBoosting);
		Assert.Equal(0, car.BoostAmmo);
		Assert.True(Get<float>(boost, "m_currentShakeTime") > 0f);
		Assert.Equal(3, m_sent.Count(code => code == 62));
	}

	// J23

	[Fact]
	public void TheHornSoundsWithAnEmojiOverTheCarWhileHeld()
	{
		Car car = Play();
		UIEmojiPopUps emoji = Game.Instance.m_emojiPopups;

		// Emoji button 0 sounds Horn0, and its bubble follows the local car's transform.
		emoji.PressedEmojiButton(0);
		Engine.Frame();
		Assert.Contains("Horn0", MasterAudio.SoundsPlayed);
		Assert.Same(car.transform, emoji.GetComponentInChildren<UIEmojiBubble>().m_transformPos);

		Engine.RunFor(1f);
		emoji.ReleasedEmojiButton(0);
		Engine.Frame();
		Assert.False(car.IsHonking);
	}

	[Fact]
	public void AShortPressSoundsTheHornForItsLeastTime()
	{
		Car car = Play();

		Game.Instance.m_emojiPopups.PressedEmojiButton(0);
		Game.Instance.m_emojiPopups.ReleasedEmojiButton(0);
		// Pressed and released at once, the horn is still sounding after 0.2 seconds and stopped
		// by 0.5, so its least time lies between the two.
		Engine.RunFor(0.2f);
		Assert.True(car.IsHonking);
		Engine.RunFor(0.3f);

		Assert.False(car.IsHonking);
	}

	[Fact]
	public void WithHornsOffTheHornIsSilent()
	{
		// Set before Play, so the scene is built with horns off.
		PlayerPrefs.SetInt("AllowHorns", 0);
		Car car = Play();

		Game.Instance.m_emojiPopups.PressedEmojiButton(0);
		Engine.Frame();

		Assert.False(car.IsHonking);
		Assert.DoesNotContain("Horn0", MasterAudio.SoundsPlayed);
		Assert.Null(Game.Instance.m_emojiPopups.GetComponentInChildren<UIEmojiBubble>());
	}

	// J24

	// Another player's car, as the room brings it: the player's car properties, then the server creates the car under the player's view.
	static Car RemotePlayer(int actor)
	{
		// The car properties come first, keyed by actor, so the car that CREATE_PLAYER makes is a
		// Compact. Its view ID is actor × 1000 + 1, for example 2001 for actor 2.
		Car.ReceivePropsSync(actor, new ExitGames.Client.Photon.Hashtable { { "MakeModel", "Compact" } });
		Server(PhotonManager.EvtCode.Server.CREATE_PLAYER, new object[] { actor, actor * 1000 + 1, null, 0 });
		Engine.Frames(2);
		return Car.GetByViewID(actor * 1000 + 1);
	}

	// The server passes on where a car is.
	static void Move(Car car, Car.NetworkSyncPacket packet)
	{
		// The packet is addressed by the car's network view ID.
		Server(PhotonManager.EvtCode.Server.MOVEMENT, new object[] { car.NetworkViewID, packet });
	}

	static Car.NetworkSyncPacket At(Vector3 position)
	{
		// Stamped with the current real time.
		return new Car.NetworkSyncPacket { m_position = position, m_rotation = Quaternion.identity, m_visualTime = Time.realtimeSinceStartup };
	}

	// A rocket launcher of the scene's list: its gun with a muzzle, and rockets that always hit.
	static WeaponProperties Rockets(int ammo)
	{
		WeaponProperties rockets = ScriptableObject.CreateInstance<WeaponProperties>();
		rockets.name = "Rockets";
		rockets.m_weaponType = WeaponProperties.WeaponType.Projectile;
		rockets.m_startingAmmo = ammo;
		rockets.m_attacksPerShot = 1;
		// No crits and an accuracy curve with a single key of 1, which is 1 at every point, so
		// each rocket hits with its plain damage.
		rockets.m_critChance = 0f;
		rockets.m_projectileAccuracy = new AnimationCurve(new Keyframe(0f, 1f));
		rockets.m_projectileMaxSpeed = 50f;
		rockets.m_warmupAnimation = new AnimationClip();
		WeaponVisual gun = GameObject.CreatePrefab("Gun", typeof(Animator), typeof(WeaponVisual)).GetComponent<WeaponVisual>();
		gun.m_spawnTransforms = new[] { Make<Transform>("Muzzle", gun.transform) };
		gun.m_animator = gun.GetComponent<Animator>();
		rockets.m_visualGun = gun.transform;
		rockets.m_projectilePrefab = GameObject.CreatePrefab("Rocket", typeof(WeaponRocket)).GetComponent<WeaponRocket>();
		// Registered in Game's weapon list so that GiveWeapon and GetWeapon find it by the name
		// Rockets.
		Game.Instance.m_registeredWeapons.Add(rockets);
		return rockets;
	}

	// The local player's car armed, and another player's car ahead.
	Car Armed(int ammo, out Car other)
	{
		Car car = Play();
		other = RemotePlayer(2);
		// The other car is placed 8 units along z.
		Move(other, At(new Vector3(0f, 0f, 8f)));
		car.GiveWeapon(Rockets(ammo).name);
		// Two frames let the car take up the weapon.
		Engine.Frames(2);
		return car;
	}

	[Fact]
	public void ATapOnAnotherPlayerSendsARocketAndTheHitTheServerAnswersScores()
	{
		Car car = Armed(3, out Car other);

		// The tap lands on the other car's screen point, so the car picks it as the target, and
		// the request sent under code 49 names it.
		Tap(Game.Instance.Camera.Camera.WorldToScreenPoint(other.transform.position));
		Engine.Frame();
		WeaponFireRequest request = Sent<WeaponFireRequest>(49);
		Assert.Equal(other.NetworkViewID, request.m_targetViewID);
		Assert.Equal(Game.Instance.GetWeapon("Rockets").CRC, request.m_weaponID);
		Assert.False(car.Weapon.HasFullAmmo);

		// The result echoes the request's m_time, which ties it to that shot. One hit for 12
		// points gives a score of 12 and a hit number reading 12.
		Server(PhotonManager.EvtCode.Server.FIRE_WEAPON, new object[] { car.NetworkViewID, other.NetworkViewID, new WeaponFireResult { m_time = request.m_time, m_hits = 1, m_hitPnts = 12 } });
		Engine.RunFor(1f);
		Assert.Equal(12, car.Score);
		Assert.Equal("12", Game.Instance.UIHitDamageHandler.GetComponentInChildren<UIHitNumber>().m_damage.text);
	}

	[Fact]
	public void AHealForAnotherPlayerGoesToTheServerAndItsAnswerSendsTheHealerRockets()
	{
		Car car = Play();
		Car other = RemotePlayer(2);

		car.m_currentHealer.SendHealthTo(other);
		Engine.Frame();
		// The first two entries of the request are the healer's and the target's view IDs. Its
		// third entry is passed back in the server's answer.
		int[] request = Sent<int[]>(55);
		Assert.Equal(new[] { car.NetworkViewID, other.NetworkViewID }, request.Take(2));

		Server(PhotonManager.EvtCode.Server.SEND_HEAL, new object[] { car.NetworkViewID, other.NetworkViewID, request[2], 1, 2, 1 });
		Engine.Frames(2);
		Assert.Equal(3, Object.FindObjectsOfType<HealerRocket>().Length);
	}

	[Fact]
	public void NoShotIsFiredFromTheShopOrOnAHighPing()
	{
		Car car = Armed(3, out Car other);

		// Two blocked cases in one test: first while the car waits in the shop, then on a
		// one-second ping. Neither a shot (49) nor a heal (55) is sent, and no ammo is used.
		car.SetNetworkShopAction(Car.KinematicState.Waiting);
		car.Weapon.FireAt(other);
		car.m_currentHealer.SendHealthTo(other);
		car.SetNetworkShopAction(Car.KinematicState.None);
		PhotonNetwork.networkingPeer.RoundTripTime = 1000;
		car.Weapon.FireAt(other);
		car.m_currentHealer.SendHealthTo(other);
		Engine.Frame();

		Assert.DoesNotContain((byte)49, m_sent);
		Assert.DoesNotContain((byte)55, m_sent);
		Assert.True(car.Weapon.HasFullAmmo);
	}

	[Fact]
	public void AWeaponOutOfAmmoFiresNoMoreAndIsDroppedUntilTheServerEquipsItAgain()
	{
		// A single rocket. After its shot and the server's miss, the empty weapon does not fire
		// again, and the car drops it, sending an event with code 51.
		Car car = Armed(1, out Car other);
		car.Weapon.FireAt(other);
		Engine.Frame();
		Server(PhotonManager.EvtCode.Server.FIRE_WEAPON, new object[] { car.NetworkViewID, other.NetworkViewID, new WeaponFireResult { m_time = Sent<WeaponFireRequest>(49).m_time, m_misses = 1 } });
		Engine.RunFor(1.6f);

		car.Weapon.FireAt(other);
		Engine.RunFor(3f);

		Assert.Equal(1, m_sent.Count(code => code == 49));
		Assert.Contains((byte)51, m_sent);
		Assert.False(car.HasWeapon);
		// the server hands the weapon back
		Server(PhotonManager.EvtCode.Server.EQUIP_WEAPON, new object[] { car.NetworkViewID, (int)Game.Instance.GetWeapon("Rockets").CRC });
		// EQUIP_WEAPON carries the weapon's CRC as an int and restores full ammo.
		Assert.True(car.Weapon.HasFullAmmo);
	}

	// J25

	static UISelfDestruct SelfDestructButton()
	{
		GameObject button = new GameObject("SelfDestruct");
		// The object stays inactive while the component and its texts are added, so it becomes
		// active only once m_version and m_error are set.
		button.SetActive(false);
		UISelfDestruct selfDestruct = button.AddComponent<UISelfDestruct>();
		selfDestruct.m_version = Make<Text>("Version");
		selfDestruct.m_error = Make<Text>("Error");
		button.SetActive(true);
		return selfDestruct;
	}

	[Fact]
	public void SelfDestructBlowsTheCarUpAndTheDriverGoesBackToTheMenu()
	{
		Car car = Play();

		SelfDestructButton().Selfdestruct();
		Engine.Frame();

		Assert.True(car.IsDead);
		Assert.False(car.gameObject.activeSelf);
		Assert.NotNull(Object.FindObjectOfType<CarExplosion>());
		Assert.Contains((byte)60, m_sent);
		// 4.5 seconds after the blast the driver is back at the main menu, bound for the rewards
		// list.
		Engine.RunFor(4.5f);
		Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
		Assert.True(Bootstrap.Instance.m_goToRewardsList);
	}

	[Fact]
	public void ACarThatSankCannotSelfDestruct()
	{
		Car car = Play();
		// At a height of -3 the car is below the surface, and a CarSink must appear within one
		// frame.
		car.transform.position = new Vector3(0f, -3f, 0f);
		Engine.Frame();
		Assert.NotNull(Object.FindObjectOfType<CarSink>());

		SelfDestructButton().Selfdestruct();
		Engine.Frame();

		// Once the car has sunk, self-destruct does nothing: the car is not dead and no event 60
		// is sent.
		Assert.False(car.IsDead);
		Assert.DoesNotContain((byte)60, m_sent);
	}

	// J18, J13

	[Fact]
	public void TheServerWearsTheCarDownAndWrecksItAndTheGameIsCountedAsLeftCleanly()
	{
		// the ad SDK answers each interstitial asked for (no fill, here)
		int interstitialsAsked = 0;
		System.Action<IronSourceError> answered = error => interstitialsAsked++;
		IronSourceEvents.onInterstitialAdLoadFailedEvent += answered;
		Car car = Play();
		// The handler comes off right after Play, so only interstitials asked for while the scene
		// was built are counted, and that count is one.
		IronSourceEvents.onInterstitialAdLoadFailedEvent -= answered;
		Assert.Equal(1, interstitialsAsked);
		Car other = RemotePlayer(2);
		// a sync packet with no health: the car looks wrecked until the server says how much it has
		Move(other, At(new Vector3(0f, 0f, 8f)));
		Assert.Equal(0, other.Health);

		// UPDATE_HEALTH carries the new health as a byte.
		Server(PhotonManager.EvtCode.Server.UPDATE_HEALTH, new object[] { other.NetworkViewID, (byte)2 });
		Assert.Equal(2, other.Health);
		// Main menu loads are counted before the death, so the check afterwards can demand exactly
		// one more.
		int menuLoads = SceneManager.Loaded.FindAll(loaded => loaded == "mainMenu").Count;
		// The local car dies, with the other car's view ID in the array after it.
		Server(PhotonManager.EvtCode.Server.PLAYER_DEATH, new object[] { car.NetworkViewID, new[] { other.NetworkViewID }, 50, 1 });
		// After 4.1 seconds the car is dead and the killer's definition is still held.
		Engine.RunFor(4.1f);
		Assert.True(car.IsDead);
		Assert.NotNull(other.m_carDefinition);
		Engine.RunFor(4.5f);

		// the results follow, with the car that wrecked the player, no error and no second menu load when the connection drops
		Assert.Same(other.m_carDefinition, Bootstrap.Instance.RewardManager.Killer);
		Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(menuLoads + 1, SceneManager.Loaded.FindAll(loaded => loaded == "mainMenu").Count);
		Assert.True(Bootstrap.Instance.m_goToRewardsList);
		Assert.False(Bootstrap.Instance.m_showDisconnectError);
		Assert.Equal(1, Get<int>(Bootstrap.Instance.AdManager, "m_gamesSinceIntersitial"));
		Assert.True(Get<bool>(Bootstrap.Instance.AdManager, "m_disconnectedCleanly"));
	}

	// J26

	// The town's smashables, as the scene holds them: each a collider tagged Smashable with a piece that flies off, numbered by the
	// editor (AssignGuids) when it built the scene, which then loads.
	static SmashableMaster Smashables(int count)
	{
		SmashableMaster smashables = GameObject.CreatePrefab("Smashables", typeof(SmashableMaster)).GetComponent<SmashableMaster>();
		GameObject town = smashables.gameObject;
		smashables.m_smashables = new Smashable[count];
		for (int i = 0; i < count; i++)
		{
			GameObject smashable = new GameObject("Hydrant " + i, typeof(BoxCollider));
			smashable.tag = "Smashable";
			smashable.transform.SetParent(town.transform, false);
			// Each hydrant's piece is a kinematic Rigidbody child. A smash gives it an upward
			// velocity, and RESPAWN_SMASHABLE with -1 brings it back to zero.
			Make<Rigidbody>("Piece", smashable.transform).isKinematic = true;
			smashables.m_smashables[i] = smashable.AddComponent<Smashable>();
		}
		// AssignGuids numbers the smashables on the prefab before it is instantiated, so the copy
		// carries the same numbers.
		smashables.AssignGuids();
		return Object.Instantiate(smashables);
	}

	[Fact]
	public void SmashingScoresAndPicksUpTheTokenAndTheGemItHolds()
	{
		Car car = Play();
		SmashableMaster smashables = Smashables(2);
		// The server's daily gem goes on smashable 1, the hydrant hit below.
		Server(PhotonManager.EvtCode.Server.DAILY_GEMS, new short[] { 1 });
		car.NextTokenReady = true;
		Collider hydrant = smashables.m_smashables[1].GetComponent<Collider>();

		car.OnTriggerEnter(hydrant);
		// The same trigger entered twice counts once: 10 points, one token and one gem.
		car.OnTriggerEnter(hydrant);
		Engine.Frames(2);

		Assert.Equal(10, car.Score);
		Assert.Equal(1, car.Tokens);
		Assert.Equal(1, Bootstrap.Instance.PlayfabManager.GetDailyGemsCollected(false));
		Assert.Equal(1, Bootstrap.Instance.PlayfabManager.GetCurrency("GM"));
		Assert.Contains((byte)53, m_sent);
		Assert.Equal(1, Sent<int>(68));
		Assert.True(hydrant.GetComponentInChildren<Rigidbody>().velocity.y > 0f);
		// the server puts the town back
		Server(PhotonManager.EvtCode.Server.RESPAWN_SMASHABLE, -1);
		Assert.Equal(Vector3.zero, hydrant.GetComponentInChildren<Rigidbody>().velocity);
	}

	[Fact]
	public void AGemOnASmashableThatIsNotThereIsLoggedAndNotMarked()
	{
		Play();
		SmashableMaster smashables = Smashables(2);

		// A gem on index 5 of a two-item list is logged and not placed, so the closest gem
		// distance stays float.MaxValue.
		Server(PhotonManager.EvtCode.Server.DAILY_GEMS, new short[] { 5 });

		Assert.True(Logged(LogType.Log, "Trying to respawn smashable 5, but list is 2 items long"));
		Assert.Equal(float.MaxValue, smashables.ClosestGemDistance());
	}

	// A combo style of the combo manager, as its prefab lists them: so many of a kind, each within the cut-off of the last, make the
	// combo, whose toast shows its progress ID.
	static void Combo(string type, float cutOff, int count, string id)
	{
		// Style is a non-public nested type of ComboManager, so it and its Sequence are built by
		// reflection and added to the manager's private m_styleList.
		System.Type style = typeof(ComboManager).GetNestedType("Style", System.Reflection.BindingFlags.NonPublic);
		object sequence = System.Activator.CreateInstance(style.GetNestedType("Sequence"));
		Set(sequence, "m_progressId", id);
		Set(sequence, "m_count", count);
		Set(sequence, "m_message", id);
		Set(sequence, "m_audio", new MasterAudioLink());
		// m_comboList needs an array of the Sequence type rather than object[], which is why
		// Array.CreateInstance is used.
		System.Array sequences = System.Array.CreateInstance(sequence.GetType(), 1);
		sequences.SetValue(sequence, 0);
		object combo = System.Activator.CreateInstance(style);
		Set(combo, "m_type", type);
		Set(combo, "m_cutOffTime", cutOff);
		Set(combo, "m_comboList", sequences);
		Get<System.Collections.IList>(Bootstrap.Instance.ComboManager, "m_styleList").Add(combo);
	}

	[Fact]
	public void KillsInQuickSuccessionMakeAComboThatIsShownSavedAndSent()
	{
		Play();
		Combo("kill", 5f, 2, "DoubleKill");
		ComboManager combos = Bootstrap.Instance.ComboManager;

		// Two kills within the 5-second cut-off reach the count of 2 and complete DoubleKill.
		combos.AddCombo("kill", 1);
		combos.AddCombo("kill", 2);
		Engine.RunFor(0.3f);

		Assert.Equal("DoubleKill", PlayerPrefs.GetString(ComboManager.COMBO_SAVE_KEY));
		Assert.True(combos.GetComboProgess()["DoubleKill"]);
		Assert.Contains(Game.Instance.UIMessageManager.GetComponentsInChildren<Text>(), text => text.text == "DoubleKill");
		Assert.True(Logged(LogType.Log, "Send combo string : DoubleKill"));
	}

	[Fact]
	public void CombosSharingAMessageAreListedOnceAsMadeWhenOneIs()
	{
		Play();
		Combo("kill", 5f, 2, "DoubleKill");
		// Two styles share the DoubleKill message. The progress dictionary must hold that message
		// once, marked as made.
		Combo("closeCall", 5f, 2, "DoubleKill");
		ComboManager combos = Bootstrap.Instance.ComboManager;

		combos.AddCombo("kill", 1);
		combos.AddCombo("kill", 2);

		Assert.Equal(new Dictionary<string, bool> { { "DoubleKill", true } }, combos.GetComboProgess());
	}

	[Fact]
	public void ASlowSecondKillStartsTheComboOver()
	{
		Play();
		// A cut-off of 0.01 seconds with 50 ms of real sleep between the kills. No engine frame
		// runs between the two calls, so breaking the combo needs a clock that moves during the
		// sleep.
		Combo("kill", 0.01f, 2, "DoubleKill");
		ComboManager combos = Bootstrap.Instance.ComboManager;

		combos.AddCombo("kill", 1);
		System.Threading.Thread.Sleep(50);
		combos.AddCombo("kill", 2);

		Assert.False(combos.GetComboProgess()["DoubleKill"]);
	}

	// J27

	// An upgrade of the scene's list: a speed-up, for good or for some seconds, with its particles on the body.
	static Upgrade SpeedUp(string name, float time = 0f, Upgrade prerequisite = null)
	{
		Upgrade upgrade = ScriptableObject.CreateInstance<Upgrade>();
		upgrade.name = name;
		upgrade.m_time = time;
		upgrade.m_prerequisite = prerequisite;
		// Multiplies MaxSpeed by 1.5, so two of these give 2.25 times the base.
		upgrade.m_functions.Add(new Upgrade.UpgradeFunction { m_slot = Upgrade.UpgradeFunction.Slot.MaxSpeed, m_function = Upgrade.UpgradeFunction.Function.Multiply, m_value = 1.5f });
		upgrade.m_particles = GameObject.CreatePrefab(name + " Particles", typeof(ParticleSystem)).transform;
		Game.Instance.m_registeredUpgrades.Add(upgrade);
		return upgrade;
	}

	[Fact]
	public void AnUpgradeBoughtIsSentAndWornAndAShieldGoesUpForItsTime()
	{
		Car car = Play();
		Upgrade engine = SpeedUp("Engine");
		float speed = car.MaxVelocity;

		// Passing true sends the purchase: the event with code 52 carries 1 and the upgrade's CRC.
		car.AddUpgrade(engine, true);
		car.DeployShield(1f);
		Engine.Frame();

		Assert.Equal(new[] { 1, (int)engine.CRC }, Sent<int[]>(52));
		Assert.Equal(speed * 1.5f, car.MaxVelocity);
		Assert.NotNull(car.Body.GetComponentInChildren<ParticleSystem>());
		Assert.True(car.HasShield);
		Engine.RunFor(1f);
		Assert.False(car.HasShield);
	}

	[Fact]
	public void TheServersTimedUpgradeRunsOutAndAPermanentOneStaysUntilTheServerRemovesIt()
	{
		Car car = Play();
		Upgrade engine = SpeedUp("Engine");
		Upgrade nitro = SpeedUp("Nitro", 2f);
		float speed = car.MaxVelocity;

		// The engine upgrade has no time and stays, while nitro lasts 2 seconds. After 1 second
		// both apply (× 2.25), and after 2.1 seconds only the engine does (× 1.5).
		Server(PhotonManager.EvtCode.Server.APPLY_UPGRADE, new object[] { car.NetworkViewID, (int)engine.CRC });
		Server(PhotonManager.EvtCode.Server.APPLY_UPGRADE, new object[] { car.NetworkViewID, (int)nitro.CRC });
		Engine.RunFor(1f);
		Assert.Equal(speed * 1.5f * 1.5f, car.MaxVelocity);
		Engine.RunFor(1.1f);

		Assert.False(car.HasUpgrade(nitro));
		Assert.Equal(speed * 1.5f, car.MaxVelocity);
		Server(PhotonManager.EvtCode.Server.REMOVE_UPGRADE, new object[] { car.NetworkViewID, (int)engine.CRC });
		Assert.Equal(speed, car.MaxVelocity);
	}

	[Fact]
	public void AnUpgradeNotOnOfferIsIgnored()
	{
		Car car = Play();
		Upgrade engine = SpeedUp("Engine");
		Upgrade turbo = SpeedUp("Turbo", 0f, engine);
		Upgrade unlisted = SpeedUp("Unlisted");
		Game.Instance.m_registeredUpgrades.Remove(unlisted);
		float speed = car.MaxVelocity;

		// Turbo needs the engine and is tried before the engine is owned, unlisted has been taken
		// off Game's list, and the second engine is a duplicate. Only the first engine counts,
		// giving one upgrade and × 1.5.
		car.AddUpgrade(turbo);
		car.AddUpgrade(unlisted);
		car.AddUpgrade(engine);
		car.AddUpgrade(engine);

		Assert.Equal(1, car.UpgradeCount);
		Assert.Equal(speed * 1.5f, car.MaxVelocity);
	}

	// J31

	// The car's sync packets as the server gets them, sent as it drives.
	List<Car.NetworkSyncPacket> Drive(float seconds)
	{
		Tap();
		Engine.RunFor(seconds);
		// Every sync packet recorded since Play, including any sent before the tap.
		return m_content.OfType<Car.NetworkSyncPacket>().ToList();
	}

	[Fact]
	public void TheCarSendsWhereItIsAndARemoteCarMovesToThePlacesItGets()
	{
		Car car = Play();
		List<Car.NetworkSyncPacket> packets = Drive(1f);
		// Between 9 and 12 movement packets (code 48) in one second, which is about ten a second.
		Assert.InRange(m_sent.Count(code => code == 48), 9, 12);
		Assert.Contains((byte)67, m_sent);
		// The last packet lies within 1.5 units behind where the car ends up.
		Assert.InRange(packets[packets.Count - 1].m_position.z, car.transform.position.z - 1.5f, car.transform.position.z);

		Car other = RemotePlayer(2);
		Move(other, packets[2]);
		Move(other, packets[3]);
		// The first packet places the fresh remote car at once. 0.05 seconds later it is between
		// the two positions, at least 0.01 clear of each end.
		Assert.Equal(packets[2].m_position, other.transform.position);
		Engine.RunFor(0.05f);
		Assert.InRange(other.transform.position.z, packets[2].m_position.z + 0.01f, packets[3].m_position.z - 0.01f);
	}

	[Fact]
	public void AnOldPacketIsDroppedAFarOneTeleportsAndACarOutOfSightIsHidden()
	{
		Play();
		List<Car.NetworkSyncPacket> packets = Drive(1f);
		Car other = RemotePlayer(2);
		for (int packet = 0; packet < 3; packet++)
		{
			Move(other, packets[packet]);
		}

		// packets[0] is older than the packets already applied, so its leaderboard position of 1
		// is ignored and the position stays 0.
		packets[0].m_lbPosition = 1;
		Move(other, packets[0]);
		Assert.Equal(0, other.LeaderboardPosition);

		Car.NetworkSyncPacket far = packets[packets.Count - 1];
		// The newest packet is moved 50 units to the side, too far to move toward, so the car
		// jumps there.
		far.m_position += new Vector3(50f, 0f, 0f);
		Move(other, far);
		Assert.Equal(far.m_position, other.transform.position);
		Server(PhotonManager.EvtCode.Server.UNREGISTER_ROI, new object[] { other.NetworkViewID, -1f });
		Assert.True(other.IsDisabledForROI);
	}

	[Fact]
	public void ARemoteCarShowsTheHealthBoostAndShieldItsSyncPacketsCarry()
	{
		Play();
		Car other = RemotePlayer(2);
		for (int packet = 0; packet < 2; packet++)
		{
			// Two packets at z 8 and 9, each with health 2, boost and shield. After one frame the
			// remote car shows all three.
			Car.NetworkSyncPacket state = At(new Vector3(0f, 0f, 8f + packet));
			state.m_health = 2;
			state.m_boosting = true;
			state.m_shield = true;
			Move(other, state);
		}
		Engine.Frame();

		Assert.Equal(2, other.Health);
		Assert.True(other.IsBoosting);
		Assert.NotNull(Get<Transform>(other, "m_shieldInstance"));
	}

	// The rules: damage and death, score, network packets

	// A local AI car, as AIManager makes one (a random car of the list), held still.
	static Car LocalAI(Vector3 position)
	{
		CarInstanceDefinition definition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[0]);
		// A random car from the first make in the list, as the AI manager would make one.
		definition.Randomise();
		Car ai = Object.Instantiate(Game.Instance.CarPrefab, position, Quaternion.identity);
		ai.SetAI(definition);
		ai.UpdateFromGarageInfo(definition);
		Engine.Frames(3);
		// Three frames let the car get ready, and the Stop behaviour then holds it still as a
		// target.
		ai.SetBehaviour(Car.AIBehaviour.Stop);
		return ai;
	}

	[Fact]
	public void RocketsWearAnAICarDownAQuarterAtATimeAndTheLastQuarterWrecksIt()
	{
		Car car = Play();
		Car ai = LocalAI(new Vector3(0f, 0f, 8f));
		// 25 damage per rocket. After each of the three shots the AI's health reads 2, 1 and then
		// 0, and the third shot wrecks it.
		Rockets(5).m_damagePerImpact = 25;
		car.GiveWeapon("Rockets");
		Engine.Frames(2);

		List<int> health = new List<int>();
		for (int shot = 0; shot < 3; shot++)
		{
			car.Weapon.FireAt(ai);
			Engine.RunFor(2f);
			health.Add(ai.Health);
		}

		Assert.Equal(new[] { 2, 1, 0 }, health);
		Assert.True(ai.IsDead);
		Assert.False(ai.gameObject.activeSelf);
		Assert.Equal(24, car.Score);
		// The wrecked AI's definition is recorded among RewardManager.Killed.
		Assert.Contains(ai.m_carDefinition, Bootstrap.Instance.RewardManager.Killed);
	}
}
