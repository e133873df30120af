/*
 * Boots the loading scene through Bootstrap and checks where a player ends up: the tutorial for a
 * new player, the main menu for one who has done it, and the game once a room is joined, plus the
 * two ways start-up goes wrong. Each test builds its scene with the SceneTest helpers and moves
 * time only with Engine.Frame or Frames, and with the stub SceneManager an async load finishes
 * only on the frame after it starts, unless activation is held back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J1: Bootstrap starts the managers, logs in, and goes on to the tutorial or the main menu, and to the game once a room is joined.
public class BootTests : SceneTest
{
	static Bootstrap Boot()
	{
		Bootstrap bootstrap = Booted(LoadingScene.Build());
		// One frame lets work queued with Engine.NextFrame run, such as an async scene load whose
		// activation is allowed.
		Engine.Frame();
		return bootstrap;
	}

	[Fact]
	public void ANewPlayerIsLoggedInAndSentToTheTutorial()
	{
		Bootstrap bootstrap = Boot();

		Assert.True(bootstrap.PlayfabManager.Connected);
		Assert.NotNull(bootstrap.InventoryManager);
		Assert.NotNull(bootstrap.RewardManager);
		Assert.NotNull(bootstrap.ComboManager);
		Assert.NotNull(bootstrap.AdManager);
		Assert.NotNull(bootstrap.MasterAudio);
		Assert.NotNull(bootstrap.PhotonManager);
		Assert.Equal("tutorial", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ANewPlayerLeavingTheTutorialGoesOnWithTheMainMenuLoadStartedAtTheStart()
	{
		Bootstrap bootstrap = Boot();
		// Read from the private field right after boot, so the check is on the load started at the
		// start and not on one started when the tutorial ends.
		AsyncOperation mainMenu = Get<AsyncOperation>(bootstrap, "m_mainMenuLoadAsync");

		bootstrap.FinishTutorial();
		Engine.Frame();

		// a load held back keeps every later load waiting behind it
		Assert.True(mainMenu.isDone);
		Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void APlayerWhoHasDoneTheTutorialGoesToTheMainMenu()
	{
		// Called before Boot so that login already finds the player past the tutorial.
		// SceneManager.Loaded then shows the tutorial scene was never loaded at all.
		GameScene.ReturningPlayer("returning-player");

		Boot();

		Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain("tutorial", SceneManager.Loaded);
	}

	[Fact]
	public void AReturningPlayerWhoJoinsARoomReachesTheGameWithTheCarSpawnedAndTheHudOn()
	{
		Game game = GameScene.Build();

		Assert.Equal("game", SceneManager.GetActiveScene().name);
		Assert.True(game.GotSpawnMessage);
		Assert.Same(Car.LocalPlayerCar, Car.GetByViewID(1));
		Assert.Equal(PhotonNetwork.player.ID, Car.LocalPlayerCar.NetworkActorID);
		Assert.True(game.Camera.enabled);
		Assert.True(Get<CanvasGroup>(game, "m_hud").gameObject.activeSelf);
	}

	[Fact]
	public void WithoutDeleteSceneObjectsNoManagerIsMade()
	{
		Bootstrap bootstrap = new GameObject("Bootstrap").AddComponent<Bootstrap>();

		// Five frames give Bootstrap time to start. The logged error and the missing
		// PlayfabManager are the only outcomes checked.
		Engine.Frames(5);

		Assert.True(Logged(LogType.Error, "Where is loading's DeleteSceneObject component?"));
		Assert.Null(bootstrap.PlayfabManager);
	}

	[Fact]
	public void AGameSceneStartedWithoutBootstrapLoadsTheLoadingScene()
	{
		// The game scene is already active when EnsureBootstrapper starts, so the frame after
		// shows it switched to loading.
		SceneManager.LoadScene("game");
		new GameObject("Ensure").AddComponent<EnsureBootstrapper>();

		Engine.Frame();

		Assert.Equal("loading", SceneManager.GetActiveScene().name);
	}
}
