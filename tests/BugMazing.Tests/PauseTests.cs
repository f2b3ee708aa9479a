// ActivityPauseController and AdventurePauseController pause, continue and go home.
public class PauseTests
{
	/// <summary>
	/// The interface camera; UiScene.Tap sends taps through it to the pause button and the dialog
	/// buttons.
	/// </summary>
	private Camera ui;
	/// <summary>
	/// The looping sound that the adventure pause must stop and then start again.
	/// </summary>
	private AudioSource ambient;

	// an activity's cameras and loader, and the pause button under the interface camera
	private GameObject scene()
	{
		Host.Reset();
		UiScene.MainCamera();
		ui = UiScene.UICamera().camera;
		UiScene.Loader(ui.transform);
		// Built inactive, so the pause controller and its dialog prefab are in place before the
		// button is switched on at the end of each scene builder.
		var button = UiScene.Inactive("Pause", ui.transform);
		// A 150 by 150 box for the interface camera's taps to hit.
		button.AddComponent<BoxCollider>().size = new Vector3(150f, 150f, 10f);
		return button;
	}

	private ActivityPauseController activityScene()
	{
		var button = scene();
		var dialog = Host.Prefab("ActivityPauseDialog");
		var dialogController = dialog.AddComponent<ActivityPauseDialogController>();
		dialogController.ContinueButton = UiScene.Box("Continue", dialog.transform, new Vector3(-200f, -200f, 0f));
		dialogController.HomeButton = UiScene.Box("Home", dialog.transform, new Vector3(200f, -200f, 0f));
		dialogController.FXWhoosh = UiScene.Sound("Whoosh", dialog.transform);
		var pause = button.AddComponent<ActivityPauseController>();
		pause.DialogPrefab = dialog;
		button.SetActive(true);
		return pause;
	}

	// the adventure's game controller (its Start, which builds the first tile, is not needed here and stays off),
	// the game camera's sounds, and the pause button with its dialog prefab holding the adventure's map
	private AdventurePauseController adventureScene()
	{
		var button = scene();
		BugMazing.Adventure = AdventureFactory.CreateAdventure(ActivityEnum.Adventure, LevelEnum.CopperLevel);
		var sounds = UiScene.Inactive("Sounds", Camera.main.transform);
		ambient = UiScene.Sound("Ambient", sounds.transform);
		sounds.AddComponent<AudioManager>();
		sounds.SetActive(true);
		ambient.loop = true;
		ambient.Play();
		var game = UiScene.Inactive("Game", null).AddComponent<AdventureGameController>();
		game.enabled = false;
		game.gameObject.SetActive(true);

		var dialog = Host.Prefab("AdventurePauseDialog");
		UiScene.AdventureDialog(dialog.AddComponent<AdventureDialogPauseController>());
		var pause = button.AddComponent<AdventurePauseController>();
		pause.DialogPrefab = dialog;
		button.SetActive(true);
		return pause;
	}

	// what the activity's game controller does once its first tile is in
	private void show(PauseController pause)
	{
		// Show is a coroutine; running one second lets it finish before any tap.
		pause.StartCoroutine(pause.Show());
		Host.RunFor(1f);
	}

	[Fact]
	public void TheActivityPauseButtonPausesContinuesAndGoesHome()
	{
		var pause = activityScene();
		show(pause);
		// Where the shown button stands.
		UiScene.Near(new Vector3(1939f, 1446f, -2700f), pause.transform.position);

		UiScene.Tap(ui, pause);
		Assert.True(pause.IsPaused);
		// Checked with no frame run, so the tap stops time at once.
		Assert.Equal(0f, Time.timeScale);
		var dialog = Object.FindObjectOfType<ActivityPauseDialogController>();
		Host.RunFor(0.5f);
		// Half a second later the dialog has moved in to (1024, 768, 0).
		UiScene.Near(new Vector3(1024f, 768f, 0f), dialog.transform.position);

		UiScene.Tap(ui, dialog.ContinueButton);
		Host.RunFor(0.5f);
		Assert.False(pause.IsPaused);
		Assert.Equal(1f, Time.timeScale);
		// Continue hides the dialog rather than destroying it; the same reference is tapped for
		// Home below.
		Assert.False(dialog.gameObject.activeInHierarchy);

		UiScene.Tap(ui, pause);
		Host.RunFor(0.5f);
		UiScene.Tap(ui, dialog.HomeButton);
		// Home loads "Main" within 120 frames and sets time running again.
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 120));
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheButtonIsDeafUntilShownAndTogglesThePause()
	{
		var pause = activityScene();
		// Before Show has run, a tap leaves the game running.
		UiScene.Tap(ui, pause);
		Assert.False(pause.IsPaused);
		Assert.Equal(1f, Time.timeScale);

		show(pause);
		UiScene.Tap(ui, pause);
		Host.RunFor(0.5f);
		Assert.True(pause.IsPaused);
		UiScene.Tap(ui, pause);
		Host.RunFor(0.5f);
		Assert.False(pause.IsPaused);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheAdventurePauseButtonStopsTimeAndSoundsShowsTheMapContinuesAndGoesHome()
	{
		var pause = adventureScene();
		show(pause);

		UiScene.Tap(ui, pause);
		Host.RunFor(0.5f);
		Assert.True(pause.IsPaused);
		Assert.Equal(0f, Time.timeScale);
		// The ambient loop stops while paused and plays again after Continue.
		Assert.False(ambient.isPlaying);
		var dialog = Object.FindObjectOfType<AdventureDialogPauseController>();
		// The dialog shows the adventure that is being played, with its random button hidden and
		// its adventure tag showing.
		Assert.Same(BugMazing.Adventure, dialog.Adventure);
		Assert.False(dialog.RandomButton.gameObject.activeInHierarchy);
		Assert.True(dialog.transform.FindChild("Tag/Adventure").gameObject.activeInHierarchy);

		UiScene.Tap(ui, dialog.ContinueButton);
		Host.RunFor(0.5f);
		Assert.False(pause.IsPaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(ambient.isPlaying);

		UiScene.Tap(ui, pause);
		Host.RunFor(0.5f);
		UiScene.Tap(ui, dialog.HomeButton);
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 300));
		Assert.False(pause.IsPaused);
		// After "Main" loads, waits for the loader camera to go away before checking time.
		Assert.True(Host.RunUntil(() => GameObject.Find("LOADER CAMERA") == null, 600));
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Host.Errors);
	}
}
