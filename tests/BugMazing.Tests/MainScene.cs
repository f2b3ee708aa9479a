// The Main scene as the menu and activity-setup tests need it: the camera with its loader, the menu on the
// adventure entry tile (the map above, the hero bugs' loot area below), the bugs and their paths, the activity
// dialog with its map and slider, and the catalog tab. Objects with scripts are wired while inactive and
// switched on at the end, as a scene loads.
public class MainScene
{
	/// <summary>
	/// Index i ties BugTouchController Bugs[i], the park box "&lt;name&gt;Park" and collider slot 5
	/// + i together.
	/// </summary>
	public static readonly string[] kBugNames = { "BeeBug", "DragonBug", "IndyBug" };

	public readonly GameObject Camera;
	public readonly MainGameController Game;
	public readonly AdventureDialogStartController Dialog;
	public readonly CatalogImpressionController Catalog;
	public readonly BugTouchController[] Bugs = new BugTouchController[kBugNames.Length];
	/// <summary>
	/// The point where the current hero bug waits, at 300,200 under the bugs root.
	/// </summary>
	public readonly Transform BugPark;

	public MainScene()
	{
		// the app's first visit to Main (nothing planned yet) by a returning player (the introduction seen)
		BugMazing.Adventure = null;
		SettingsManager.IntroductionPlayedRecently = true;

		// The loader goes under the main camera, as the Main scene holds it.
		Camera = UiScene.MainCamera();
		UiScene.Loader(Camera.transform);
		// Main's loader and narration objects are created before the menu switches on.
		new GameObject("AssetGPULoader").AddComponent<AssetGPULoader>();
		new GameObject("Narration").AddComponent<NarrationController>();

		var tile = new GameObject("AdventureEntryTile");
		tile.SetActive(false);
		var tileController = tile.AddComponent<AdventureTileController>();
		var menu = UiScene.Child("MenuOptions", tile.transform, Vector3.zero).transform;
		UiScene.Child("BackgroundMap", tile.transform, Vector3.zero);
		UiScene.Child("BackgroundTransition", tile.transform, Vector3.zero);
		// The bottom backgrounds sit one screen height (1536) below, where the Change button sends
		// the camera.
		UiScene.Child("BackgroundBottom", tile.transform, new Vector3(0f, -1536f, 0f));
		UiScene.Child("BackgroundBottomPath", tile.transform, new Vector3(0f, -1536f, 0f));
		var profiles = UiScene.Box("Profiles", menu, new Vector3(150f, 1400f, 0f));
		UiScene.Text("Name", profiles.transform, Vector3.zero);
		var bugs = new GameObject("Bugs");
		bugs.SetActive(false);
		BugPark = UiScene.Child("CurrentBugParkPoint", bugs.transform, new Vector3(300f, 200f, 0f)).transform;
		path("StartPath", bugs.transform, new Vector3(0f, 200f, 0f), new Vector3(-600f, 300f, 0f));
		path("ChangePathReturn", bugs.transform, new Vector3(600f, -700f, 0f), new Vector3(-600f, -700f, 0f));

		var mainObject = new GameObject("MainGameController");
		mainObject.SetActive(false);
		Game = mainObject.AddComponent<MainGameController>();
		Game.AdventureEntryTile = tileController;
		Game.Titles = new GameObject[0];
		Game.SettingsButton = UiScene.Box("Settings", menu, new Vector3(1900f, 1400f, 0f));
		Game.ProfilesButton = profiles;
		Game.ChangeButton = UiScene.Box("Change", menu, new Vector3(1900f, 150f, 0f));
		Game.BackButton = UiScene.Box("BackButton", menu, new Vector3(1900f, -1400f, 0f));
		// Five activity boxes followed by one park box per bug: 5 + 3 = 8 slots, with the parks at
		// indices 5, 6 and 7.
		Game.MenuColliders = new Collider[5 + kBugNames.Length];
		string[] activities = { "Adventure", "ColorMaze", "LetterMaze", "NumberMaze", "TraceMaze" };
		for (int i = 0; i < activities.Length; i++)
			Game.MenuColliders[i] = UiScene.Box(activities[i], menu, new Vector3(400f + i * 300f, 700f, 0f), 200f);
		Game.BugActors = Bugs;
		for (int i = 0; i < kBugNames.Length; i++)
		{
			// Park boxes run along y -800 at x 700, 1100 and 1500.
			var park = UiScene.Box(kBugNames[i] + "Park", menu, new Vector3(700f + i * 400f, -800f, 0f), 200f);
			Game.MenuColliders[5 + i] = park;
			var bug = UiScene.Child(kBugNames[i], bugs.transform, Vector3.zero);
			// Each bug starts on its own park box; after start-up the tests find the hero bug at
			// BugPark instead.
			bug.transform.position = park.transform.position;
			Bugs[i] = bug.AddComponent<BugTouchController>();
			Bugs[i].Actor = bug.AddComponent<ActorController>();
		}
		var loot = new GameObject("Loot");
		loot.SetActive(false);
		Game.Loot = loot.AddComponent<MainLootController>();
		UiScene.Child("ProtectCard", loot.transform, Vector3.zero);
		UiScene.Child("AllowableArea", loot.transform, Vector3.zero);

		Dialog = dialog();
		Game.AdventureDialog = Dialog;
		Catalog = catalog();
		Game.CatalogImpression = Catalog;

		// The dialog and catalog roots stay inactive; only the tile, the bugs and the controller
		// are switched on, in that order. One frame then runs so their start-up code has finished
		// before a test taps anything.
		tile.SetActive(true);
		bugs.SetActive(true);
		mainObject.SetActive(true);
		Host.Frame();
	}

	/// <summary>
	/// Lays a three-node path. The middle node is raised 100 above the midpoint, so StartPath from
	/// 0,200 to -600,300 has its middle at -300,350.
	/// </summary>
	private static void path(string name, Transform parent, Vector3 from, Vector3 to)
	{
		var path = UiScene.Child(name, parent, Vector3.zero).AddComponent<PathController>();
		UiScene.Child("0", path.transform, from);
		UiScene.Child("1", path.transform, (from + to) * 0.5f + new Vector3(0f, 100f, 0f));
		UiScene.Child("2", path.transform, to);
	}

	// the activity dialog, shown by the menu (its slider's plates run left to right, wood to gold)
	private static AdventureDialogStartController dialog()
	{
		var root = new GameObject("AdventureDialog");
		root.SetActive(false);
		var dialog = root.AddComponent<AdventureDialogStartController>();
		UiScene.AdventureDialog(dialog);
		var slider = UiScene.Child("Slider", root.transform, new Vector3(0f, -250f, 0f)).AddComponent<AdventureDialogSliderController>();
		// Five plates at x -400, -200, 0, 200 and 400.
		slider.LockPlates = new GameObject[5];
		for (int i = 0; i < 5; i++)
			slider.LockPlates[i] = UiScene.Child("Plate" + i, slider.transform, new Vector3(-400f + i * 200f, 0f, 0f));
		slider.EndCaps = new[] { UiScene.Child("EndCapLeft", slider.transform, Vector3.zero), UiScene.Child("EndCapRight", slider.transform, Vector3.zero) };
		slider.Lock = UiScene.Child("Lock", slider.transform, Vector3.zero);
		// The selector starts on the left plate (wood), 10 units in front of it.
		slider.Selector = UiScene.Box("Selector", slider.transform, new Vector3(-400f, 0f, -10f));
		slider.FXTick = UiScene.Sound("Tick", slider.transform);
		dialog.Slider = slider;
		dialog.Hand = UiScene.Sprite("Hand", root.transform, Vector3.zero).gameObject.AddComponent<TutorialHandController>();
		return dialog;
	}

	// the catalog's tab, switched on by the menu once it has started
	private static CatalogImpressionController catalog()
	{
		var root = new GameObject("CatalogImpression");
		root.SetActive(false);
		var catalog = root.AddComponent<CatalogImpressionController>();
		catalog.TabSprite = UiScene.Sprite("Tab", root.transform, Vector3.zero);
		// The tab's own object starts inactive even though the catalog root is also inactive, so
		// it stays hidden until the impression shows it.
		catalog.TabSprite.gameObject.AddComponent<BoxCollider>().size = new Vector3(300f, 150f, 10f);
		catalog.TabSprite.gameObject.SetActive(false);
		catalog.IconTransform = UiScene.Sprite("Icon", catalog.TabSprite.transform, Vector3.zero).transform;
		catalog.Text = UiScene.Text("Text", catalog.TabSprite.transform, Vector3.zero);
		return catalog;
	}

	/// <summary>
	/// A linear search of the menu colliders by object name, such as "ColorMaze" or
	/// "DragonBugPark"; returns null when no collider has the name.
	/// </summary>
	public Collider Menu(string name)
	{
		foreach (Collider collider in Game.MenuColliders)
			if (collider.name == name) return collider;
		return null;
	}
}
