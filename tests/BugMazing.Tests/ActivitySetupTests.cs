/*
 * Drives the activity setup dialog through the test host by simulated taps and touches. Each test
 * resets the host, records a color maze win at copper, builds the main scene and opens the dialog
 * from its menu. It then moves the level slider, taps the dialog's buttons and reads back the
 * planned adventure, the profile and the loaded level. The helpers share the main field, so
 * openColorMaze (or the hand test's own copy of its steps) must run before slide or mapTiles.
 */
using com.galbevex.toolkit.profiles;

// AdventureDialogStartController with its map and difficulty slider plans an adventure and starts it.
public class ActivitySetupTests
{
	/// <summary>
	/// Set when the scene is opened; slide and mapTiles reach the dialog through it, so they need
	/// it set first.
	/// </summary>
	private MainScene main;

	// Main with the color maze won at copper (silver is open next), its dialog opened from the menu
	private void openColorMaze()
	{
		Host.Reset();
		// The win is recorded before MainScene is built, so the dialog opened from the menu
		// already sees copper as won.
		BugMazing.RecordActivityLevel(ActivityEnum.ColorMaze, LevelEnum.CopperLevel);
		main = new MainScene();
		UiScene.Tap(main.Menu("ColorMaze"));
		// Half a second lets the dialog open before the tests read its slider and adventure.
		Host.RunFor(0.5f);
	}

	/// <summary>
	/// Drags the slider's selector to the given transform with one finger: Began at the selector,
	/// Moved to the target, Ended there. Each phase is followed by its own frame, so the slider
	/// handles every phase in a separate update.
	/// </summary>
	private void slide(Transform to)
	{
		// Both ends go through the main camera, so the touch lands where the objects appear on
		// screen; z is dropped when the Vector2 is built.
		Vector3 from = Camera.main.WorldToScreenPoint(main.Dialog.Slider.Selector.transform.position);
		Vector3 end = Camera.main.WorldToScreenPoint(to.position);
		Host.Touch(0, new Vector2(from.x, from.y), TouchPhase.Began);
		Host.Frame();
		Host.Touch(0, new Vector2(end.x, end.y), TouchPhase.Moved);
		Host.Frame();
		Host.Touch(0, new Vector2(end.x, end.y), TouchPhase.Ended);
		Host.Frame();
	}

	/// <summary>
	/// Lists the map's visible tile clones in child order, so a test can compare the whole map with
	/// one array.
	/// </summary>
	private string[] mapTiles()
	{
		var names = new System.Collections.Generic.List<string>();
		foreach (Transform child in main.Dialog.Map.transform)
		{
			// Skips the map's other children and tile clones that are switched off, so only the
			// tiles shown count.
			if (child.name != "Tile(Clone)" || !child.gameObject.activeInHierarchy) continue;
			var sprite = child.GetComponent<tk2dSprite>();
			names.Add(sprite.spriteId == sprite.GetSpriteIdByName("icon-tile-ColorMaze2") ? "ColorMaze2" : "other");
		}
		return names.ToArray();
	}

	[Fact]
	public void TheSliderPlansTheChosenLevelAndContinueStartsTheActivity()
	{
		openColorMaze();
		var slider = main.Dialog.Slider;
		// With copper won, silver is the highest level the slider opens.
		Assert.Equal(LevelEnum.SilverLevel, slider.MaxLevel);

		// Plate 2 is where the selector rests at silver.
		slide(slider.LockPlates[2].transform);
		Host.RunFor(1f);

		Assert.Equal(LevelEnum.SilverLevel, slider.Level);
		Assert.Equal(ActivityEnum.ColorMaze, main.Dialog.Adventure.Activity);
		Assert.Equal(LevelEnum.SilverLevel, main.Dialog.Adventure.Level);
		// At silver the map shows two tiles, both with the ColorMaze2 icon.
		Assert.Equal(new[] { "ColorMaze2", "ColorMaze2" }, mapTiles());

		UiScene.Tap(main.Dialog.ContinueButton);
		// Continue hands over the dialog's own adventure object.
		Assert.Same(main.Dialog.Adventure, BugMazing.Adventure);
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "ColorMaze", 600));
		Assert.Equal(LevelEnum.SilverLevel, BugMazing.Adventure.Level);
		Assert.Equal(ActivityEnum.ColorMaze, BugMazing.Adventure.Activity);

		// the hero and the entry tile go on into the activity
		Assert.NotNull(GameObject.Find("Bug"));
		Assert.NotNull(GameObject.Find("AdventureEntryTile"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheSliderStopsAtTheLastOpenLevelAndTheChoiceIsRemembered()
	{
		openColorMaze();
		var slider = main.Dialog.Slider;
		Assert.True(slider.LockPlates[3].activeInHierarchy && slider.LockPlates[4].activeInHierarchy);
		Assert.False(slider.LockPlates[2].activeInHierarchy);
		Assert.True(slider.Lock.activeInHierarchy);

		slide(slider.LockPlates[4].transform);
		Host.RunFor(0.5f);
		Assert.Equal(LevelEnum.SilverLevel, slider.Level);
		// Dragged onto a locked plate, the selector goes back to the silver plate (x compared to
		// two decimal places).
		Assert.Equal(slider.LockPlates[2].transform.position.x, slider.Selector.transform.position.x, 2);
		// The choice reaches the profile as soon as the drag settles, before the dialog is closed.
		Assert.Equal(LevelEnum.SilverLevel, ProfileManagerExtensions.ProfileLastActivityLevel(ActivityEnum.ColorMaze));

		// closed and opened again, the dialog plans at the level last chosen
		UiScene.Tap(main.Dialog.HomeButton);
		Host.RunFor(1f);
		Assert.False(main.Dialog.gameObject.activeInHierarchy);
		Assert.True(main.Game.IsEnabled);
		Assert.Null(BugMazing.Adventure);
		UiScene.Tap(main.Menu("ColorMaze"));
		Host.RunFor(0.5f);
		Assert.Equal(LevelEnum.SilverLevel, main.Dialog.Adventure.Level);
		// No level was loaded, so home only closed the dialog.
		Assert.Equal("", Application.loadedLevelName);
	}

	[Fact]
	public void RandomPlansAnotherAdventureAtTheSameLevel()
	{
		openColorMaze();
		var first = main.Dialog.Adventure;

		// Random keeps the activity and level but plans a new Adventure object; the whoosh starts
		// on the tap itself.
		UiScene.Tap(main.Dialog.RandomButton);
		Assert.True(main.Dialog.FXWhooshing.isPlaying);
		Host.RunFor(1f);

		Assert.NotSame(first, main.Dialog.Adventure);
		Assert.Equal(first.Level, main.Dialog.Adventure.Level);
		Assert.Equal(ActivityEnum.ColorMaze, main.Dialog.Adventure.Activity);
	}

	[Fact]
	public void AHandShowsHowToSlideToANewlyOpenedLevel()
	{
		Host.Reset();
		BugMazing.RecordActivityLevel(ActivityEnum.ColorMaze, LevelEnum.CopperLevel);
		// A last chosen level of copper while silver is open is the case in which the hand is
		// shown.
		ProfileManagerExtensions.ProfileLastActivityLevelSet(ActivityEnum.ColorMaze, LevelEnum.CopperLevel);
		main = new MainScene();
		UiScene.Tap(main.Menu("ColorMaze"));

		Host.RunFor(1.2f);
		var hand = main.Dialog.Hand;
		Assert.True(hand.gameObject.activeInHierarchy);
		// The hand starts 60 units left of plate 1, the copper plate, and is checked to the whole
		// unit.
		Assert.Equal(main.Dialog.Slider.LockPlates[1].transform.position.x - 60f, hand.transform.position.x, 0);

		Assert.True(Host.RunUntil(() => !hand.gameObject.activeInHierarchy, 400));
		// The demonstration leaves the chosen level at copper.
		Assert.Equal(LevelEnum.CopperLevel, main.Dialog.Slider.Level);
		Assert.Empty(Host.Errors);
	}
}
