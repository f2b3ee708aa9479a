// The adventure scene for the run and tile tests: its objects as the editor lays them out, and the prefabs its tiles
// load from Resources, each holding the components and public fields that the code uses.
static class AdventureScene
{
	// the scene as Unity loads it: every object present before any of them wakes; the music and narration come
	// from "Main"
	public static AdventureGameController Load(Adventure adventure)
	{
		BugMazing.Adventure = adventure;
		TileHistoryController.Unload();
		new GameObject("Music").AddComponent<MusicManager>();
		new GameObject("Narration").AddComponent<NarrationController>();

		GameObject camera = UiScene.MainCamera();
		camera.AddComponent<AudioManager>();
		camera.AddComponent<ParallaxManager>();

		GameObject scene = new GameObject("Scene");
		// Kept inactive while it is filled, so no component under it wakes before the rest exist;
		// they all wake together at SetActive(true).
		scene.SetActive(false);
		Transform ui = UiScene.UICamera().transform;
		ui.parent = scene.transform;
		UiScene.Loader(ui);
		button<PauseController>(ui, "Pause");
		button<AdventureExploreController>(ui, "Explore");
		UiScene.Child("Ring", button<AdventureHelpController>(ui, "Help").transform, Vector3.zero).AddComponent<Renderer>();
		UiScene.Child("PropertyBag", ui, Vector3.zero).AddComponent<AdventurePropertyBagController>().ItemParticle = piece<ParticleEmitter>("ItemParticle");

		GameObject bug = UiScene.Child("Bug", scene.transform, Vector3.zero);
		bug.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 10f);
		// Kinematic, so the bug stays only where it is put, while the body still lets its collider
		// report the triggers it enters.
		bug.AddComponent<Rigidbody>().isKinematic = true;
		UiScene.Child("Stars", bug.transform, Vector3.zero).AddComponent<Renderer>();
		bug.AddComponent<BugHitController>();
		BugTouchController touch = bug.AddComponent<BugTouchController>();
		touch.Actor = bug.AddComponent<ActorController>();

		AdventureGameController game = UiScene.Child("Game", scene.transform, Vector3.zero).AddComponent<AdventureGameController>();
		game.Bug = touch;
		game.PathHelperPrefab = pathHelper();

		Host.Register("ForestMaze", mazePrefab());
		scene.SetActive(true);
		// The roots leave "Scene" only after they have woken, so they end at the top of the
		// hierarchy as the editor lays them out.
		foreach (Transform root in scene.transform) root.parent = null;
		return game;
	}

	// an interface button under the interface camera: its sprite, the sprite it shows disabled and its collider
	private static T button<T>(Transform ui, string name) where T : Component
	{
		GameObject button = UiScene.Child(name, ui, Vector3.zero);
		button.AddComponent<Renderer>();
		UiScene.Child("Disabled", button.transform, Vector3.zero).AddComponent<Renderer>();
		button.AddComponent<BoxCollider>().size = new Vector3(150f, 150f, 10f);
		return button.AddComponent<T>();
	}

	// an asset holding one component
	private static GameObject piece<T>(string name) where T : Component
	{
		GameObject prefab = Host.Prefab(name);
		prefab.AddComponent<T>();
		return prefab;
	}

	// a part of an asset (children are added before their components, so that they stay parked)
	public static GameObject Part(GameObject parent, string name, float x = 0f, float y = 0f)
	{
		return UiScene.Child(name, parent.transform, new Vector3(x, y, 0f));
	}

	// a trigger the bug walks into
	public static BoxCollider Trigger(GameObject on, float size)
	{
		BoxCollider box = on.AddComponent<BoxCollider>();
		// The box spans 500 either side of its centre in z, so the bug held at z -50 by MoveBug is
		// inside it for an unscaled object whose z lies between -550 and 450.
		box.size = new Vector3(size, size, 1000f);
		box.isTrigger = true;
		return box;
	}

	// the forest maze board with a piece of each scenery and the barrier the bug can't cross
	private static GameObject mazePrefab()
	{
		GameObject barrier = piece<MazeBarrierController>("Barrier");
		barrier.layer = 10;
		barrier.AddComponent<BoxCollider>();

		GameObject prefab = Host.Prefab("ForestMaze");
		ForestMazeController maze = prefab.AddComponent<ForestMazeController>();
		maze.BarrierPrefab = barrier;
		maze.DebrisPrefabs = new[] { Host.Prefab("Debris") };
		maze.PatchPrefabs = new[] { Host.Prefab("Patch") };
		maze.WeedPrefabs = new[] { Host.Prefab("Weed") };
		maze.MushroomPrefabs = new[] { Host.Prefab("Mushroom") };
		maze.SmallFlowerPrefabs = new[] { Host.Prefab("SmallFlower") };
		return prefab;
	}

	// the jester who flies the help path and the crumbs he drops
	private static GameObject pathHelper()
	{
		GameObject prefab = Host.Prefab("PathHelper");
		AdventureHelperPathController helper = prefab.AddComponent<AdventureHelperPathController>();
		helper.Jester = UiScene.Jester(prefab.transform);
		Part(helper.Jester.gameObject, "Sparkles").AddComponent<ParticleEmitter>();
		helper.CrumbPrefabs = new[] { Host.Prefab("Crumb") };
		return prefab;
	}

	// a tile's prefab, named as its class, living in the forest, and the exit transition it places
	public static T Tile<T>() where T : AdventureTileController
	{
		GameObject prefab = Host.Prefab(typeof(T).Name);
		GameObject transition = Host.Prefab("Transition");
		transition.AddComponent<AdventureTransitionController>();
		Trigger(transition, 400f);
		T tile = prefab.AddComponent<T>();
		// The other environments are off, leaving the forest as the tile's only one.
		tile.EnvironmentDesert = tile.EnvironmentGarden = tile.EnvironmentPraire = false;
		tile.TransitionPrefabs = new[] { transition };
		// Registered under the class name, which is the Name its MetaData gives, so the tile loads
		// by that name.
		Host.Register(typeof(T).Name, prefab);
		return tile;
	}

	// an adventure of the given tiles in a row from west to east, entered from the west
	public static Adventure Row(LevelEnum level, params TileIdEnum[] tiles)
	{
		// The metadata must be loaded before MetaDataForTileId is asked.
		AdventureFactory.LoadTileMetaData();
		Adventure adventure = new Adventure();
		adventure.Level = level;
		adventure.DimensionX = tiles.Length;
		adventure.DimensionY = 1;
		adventure.StartPosition = new TilePositionStruct(0, 0);
		adventure.Tiles = new TileConfigurationStruct[tiles.Length];
		for (int i = 0; i < tiles.Length; i++)
		{
			adventure.Tiles[i].X = i;
			adventure.Tiles[i].EntrySide = TileSideEnum.WestSide;
			// Only the last tile has no exit: for three tiles the exits are east, east and
			// unknown.
			adventure.Tiles[i].ExitSide = i < tiles.Length - 1 ? TileSideEnum.EastSide : TileSideEnum.UnknownSide;
			adventure.Tiles[i].MetaData = AdventureFactory.MetaDataForTileId(tiles[i]);
		}
		return adventure;
	}

	// whether the tile at index is in and the player may move the bug on it
	public static bool Playing(AdventureGameController game, int index)
	{
		// Tests wait on all three before they move the bug.
		return game.TileCurrentIndex == index && game.CurrentTile != null && game.IsEnabled;
	}

	// the bug put down at a point of the tile, as the player's drag would bring it there
	public static void MoveBug(AdventureGameController game, Vector3 position)
	{
		position.z = -50f;
		game.Bug.transform.position = position;
		// Two frames let the physics step see the move before the bug is moved again.
		Host.Frames(2);
	}

	// walks the bug out through the tile's exit transition
	public static void LeaveBy(AdventureGameController game)
	{
		AdventureTileController tile = game.CurrentTile;
		// The exit cell first, so the bug reaches the transition from the tile's side as a drag
		// would.
		MoveBug(game, tile.CellPosition(tile.ExitPosition.X, tile.ExitPosition.Y));
		MoveBug(game, tile.TransitionController.transform.position);
	}
}
