/*
 * Drives the loader through whole level changes in the test host. Each test builds an activity's
 * game and interface cameras, with the loader parented under the interface camera, and starts one
 * loader routine on the game camera. It then steps simulated time until the loaded level name
 * changes and the "LOADER CAMERA" object disappears. The award tests also read what the award
 * writes to the profile and the activity record before any frame runs. LoadLevel ends in one of
 * two ways: at once, or after a covering transition that carries the loader across the scene
 * change.
 */
using com.galbevex.toolkit.profiles;

// LoaderController.LoadLevel, Award and AwardNothing record the result and go back to "Main".
public class LevelLoadingTests
{
	/// <summary>
	/// Reassigned by scene() at the start of every test, after Host.Reset, so they refer only to
	/// the current test's objects.
	/// </summary>
	private CameraController gameCamera;
	private CameraController uiCamera;
	private LoaderController loader;

	// an activity's cameras, with the loader under the interface camera as the activity scenes hold it
	private void scene()
	{
		// Reset runs before anything is created, so each test starts from the host's reset state.
		Host.Reset();
		gameCamera = UiScene.MainCamera().GetComponent<CameraController>();
		uiCamera = UiScene.UICamera().GetComponent<CameraController>();
		loader = UiScene.Loader(uiCamera.transform);
	}

	/// <summary>
	/// The loader's camera object outlives the old scene for a while, so the tests poll this after
	/// the level name has changed.
	/// </summary>
	private static bool loaderGone() { return GameObject.Find("LOADER CAMERA") == null; }

	private static CoinController newCoin(LevelEnum level)
	{
		var coin = new GameObject("Coin");
		// The coin stays inactive while it is wired, so when its controller wakes it already has
		// the pivot/model children and DefaultLevel.
		coin.SetActive(false);
		UiScene.Child("pivot", coin.transform, Vector3.zero);
		// The model is found under the child named "pivot", and it carries a Renderer.
		UiScene.Child("model", coin.transform.FindChild("pivot"), Vector3.zero).AddComponent<Renderer>();
		var controller = coin.AddComponent<CoinController>();
		controller.DefaultLevel = level;
		coin.transform.position = new Vector3(1300f, 900f, 0f);
		coin.SetActive(true);
		return controller;
	}

	[Fact]
	public void ACoinAwardRecordsTheLevelShowsTheCoinAndGoesBackToMain()
	{
		scene();
		var coin = newCoin(LevelEnum.SilverLevel);

		// what an activity's maze controller does when the maze is solved
		gameCamera.StartCoroutine(loader.Award(ActivityEnum.ColorMaze, gameCamera, uiCamera, coin.transform));

		// StartCoroutine runs the award up to its first yield at once, so the level and the coin's
		// hash are already written when these asserts run.
		Assert.Equal(LevelEnum.SilverLevel, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
		Assert.Contains(CoinController.HashEncode(LevelEnum.SilverLevel, false).ToString(),
			ProfileManagerExtensions.ProfileCoinsAwarded(ProfileManager.SignedInIndex));
		// The closure panel is already active before any frame is stepped.
		Assert.True(loader.ClosurePanel.activeInHierarchy);
		// After 1.5 s of simulated time the coin has been moved under the closure panel.
		Host.RunFor(1.5f);
		Assert.Same(loader.ClosurePanel.transform, coin.transform.parent);
		Assert.True(loader.ClosureLightBurst.activeInHierarchy);

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 1200));
		// Main is already in, but the loader camera still exists: the loader crossed the level
		// change and removes itself later.
		Assert.False(GameObject.Find("LOADER CAMERA") == null);
		Assert.True(Host.RunUntil(loaderGone, 600));
		Assert.Equal(1f, Time.timeScale);
		// Unity's overloaded == makes a destroyed coin compare equal to null.
		Assert.True(coin == null);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AJewelAwardRecordsTheJewelAndGoesBackToMain()
	{
		scene();
		var jewel = new GameObject("Jewel");
		jewel.SetActive(false);
		UiScene.Sprite("Sprite", jewel.transform, Vector3.zero);
		var controller = jewel.AddComponent<JewelController>();
		jewel.SetActive(true);
		// Configure is called after activation and sets the colour, the shape and the level; the
		// Hash read below follows from them.
		controller.Configure(JewelController.ColorEnum.RedColor, JewelController.ShapeEnum.HeartShape, LevelEnum.GoldLevel);

		gameCamera.StartCoroutine(loader.Award(ActivityEnum.LetterMaze, gameCamera, uiCamera, jewel.transform));

		Assert.Contains(controller.Hash.ToString(), ProfileManagerExtensions.ProfileJewelsAwarded());
		// A jewel award leaves the activity's recorded level at NONE, whereas the coin award
		// stored SilverLevel.
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.LetterMaze));
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 1200));
		Assert.True(Host.RunUntil(loaderGone, 600));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void NoAwardShowsTheGoodTryPanelAndGoesBackToMain()
	{
		scene();
		gameCamera.StartCoroutine(loader.AwardNothing());

		Host.RunFor(1f);
		Assert.True(loader.ClosurePanel.activeInHierarchy);
		Assert.True(loader.ClosureGoodTryEN.activeInHierarchy);
		Assert.False(loader.ClosureText.gameObject.activeInHierarchy);
		// The panel sits at the interface camera's centre, 25 units in front of it.
		Assert.Equal(new Vector3(0f, 0f, -25f), loader.ClosurePanel.transform.localPosition);

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 1200));
		Assert.True(Host.RunUntil(loaderGone, 600));
		// Awarding nothing records no level for the activity.
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void APlainLoadGoesStraightToTheLevelAndLeavesNoLoaderBehind()
	{
		scene();
		// Time is stopped first, so the test can show that LoadLevel puts the time scale back to
		// 1.
		Time.timeScale = 0f;

		// The one-argument form changes level within a single frame and destroys the loader, so
		// the reference compares equal to null afterwards.
		loader.LoadLevel("Settings");
		Host.Frame();

		Assert.Equal("Settings", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(loader == null);
	}

	[Fact]
	public void ABlackedOutLoadCoversTheScreenUntilTheNextLevelIsIn()
	{
		scene();
		var pause = UiScene.Child("Pause", uiCamera.transform, Vector3.zero).AddComponent<PauseController>();
		// With both flags true, a covering transition starts instead. Five frames in, time is
		// stopped, the loader has built more than 20 child pieces, and the level has not changed
		// yet.
		loader.LoadLevel("Profiles", true, true, null);

		Host.Frames(5);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(loader.transform.childCount > 20);
		Assert.Equal("", Application.loadedLevelName);

		// the interface camera goes on to the next level with the loader, but without its buttons
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Profiles", 300));
		Assert.NotNull(GameObject.Find("LOADER CAMERA"));
		// The pause controller that was added under the interface camera is gone once Profiles is
		// in.
		Assert.True(pause == null);
		Assert.True(Host.RunUntil(loaderGone, 600));
		Assert.Equal(1f, Time.timeScale);
	}
}
