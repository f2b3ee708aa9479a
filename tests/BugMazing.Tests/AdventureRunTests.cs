using com.galbevex.toolkit.profiles;

// AdventureGameController builds each tile from its metadata, advances through the transitions to the
// finish castle; help, explore, pause and the property bag.
public class AdventureRunTests
{
	// a path of the castle: its nodes are its children
	private static void path(GameObject parent, string name, params float[] xy)
	{
		GameObject path = AdventureScene.Part(parent, name);
		// Coordinates come in x, y pairs, so nodes are named Node0, Node2 and so on; an odd count
		// throws.
		for (int i = 0; i < xy.Length; i += 2) AdventureScene.Part(path, "Node" + i, xy[i], xy[i + 1]);
		// The controller is added only after all its nodes exist.
		path.AddComponent<PathController>();
	}

	// the finish castle tile with the wood level's castle: its simple finish (the king brings a jewel), as it
	// plays for a player who has won this level's coin before
	private static void finishCastle()
	{
		AdventureFinishCastleTileController tile = AdventureScene.Tile<AdventureFinishCastleTileController>();
		AdventureScene.Part(tile.gameObject, "Content", 2560f, 2560f);

		GameObject prefab = Host.Prefab("FinishCastle1Level1");
		GameObject simple = AdventureScene.Part(prefab, "SimpleFinish");
		path(AdventureScene.Part(simple, "User"), "ApproachPath", -400f, 0f, -200f, 0f);
		GameObject king = AdventureScene.Part(simple, "King");
		GameObject kingBug = AdventureScene.Part(king, "Bug", 300f, 0f);
		kingBug.AddComponent<ActorController>();
		GameObject jewel = AdventureScene.Part(kingBug, "Jewel");
		UiScene.Sprite("Sprite", jewel.transform, Vector3.zero);
		jewel.AddComponent<JewelController>();
		path(king, "EnterPath", 300f, 0f, 0f, 0f);
		path(king, "PresentPath", 0f, 0f, -100f, 0f);
		prefab.AddComponent<AudioManager>();
		AdventureScene.Trigger(prefab, 600f);
		FinishCastle1Level1Controller castle = prefab.AddComponent<FinishCastle1Level1Controller>();
		castle.SimpleFinish = simple;
		castle.ComplexFinish = AdventureScene.Part(prefab, "ComplexFinish");
		castle.ComplexIntroduction = AdventureScene.Part(prefab, "ComplexIntroduction");
		castle.FireworkPrefabs = new[] { Host.Prefab("Firework") };
		castle.EnvironmentDesert = castle.EnvironmentGarden = castle.EnvironmentPraire = false;
		tile.CastlePrefabs = new[] { prefab };
	}

	[Fact]
	public void AnAdventureRunsTileByTileToTheCastleWhoseAwardTakesThePlayerHome()
	{
		Host.Reset();
		AdventureScene.Tile<AdventureMazeTileController>();
		finishCastle();
		// Recording the wood level as won gives the simple finish that the castle is set up with.
		BugMazing.RecordActivityLevel(ActivityEnum.Adventure, LevelEnum.WoodLevel);
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeTileId, TileIdEnum.FinishCastleTileId));

		// the first tile is built from its metadata's name, the bug is put on its start cell and the buttons come in
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventureMazeTileController maze = Assert.IsType<AdventureMazeTileController>(game.CurrentTile);
		UiScene.Near(new Vector3(512f, 512f, -50f), game.Bug.transform.position);
		Host.RunFor(1f);
		Assert.True(game.Pause.IsVisible && game.Explore.IsVisible && game.Help.IsVisible);

		// into the exit: the castle is built beside it, the bug walks over and the maze tile is recorded and dropped
		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		AdventureFinishCastleTileController castleTile = Assert.IsType<AdventureFinishCastleTileController>(game.CurrentTile);
		Assert.Equal(new Vector3(5632f, 0f, 0f), castleTile.transform.position);
		// Unity's == is true for a destroyed object, so this checks that the maze tile was
		// destroyed, not just left unreferenced.
		Assert.True(maze == null);
		// The history holds tile ids as numbers; only the maze has been left so far.
		Assert.Equal(((int)TileIdEnum.MazeTileId).ToString(), ProfileManagerExtensions.ProfileTileHistory());

		// into the castle: the king hands over the jewel, the loader awards it and goes back to Main
		AdventureScene.MoveBug(game, castleTile.Castle.transform.position);
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 3000));
		// The simple finish awards exactly one jewel.
		Assert.Equal(1, ProfileManagerExtensions.ProfileJewelsAwarded().Length);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void HelpShowsTheWayToTheExitOfTheTileAndExploreLooksOverIt()
	{
		Host.Reset();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		Host.RunFor(1f);
		AdventureTileController tile = game.CurrentTile;
		Camera ui = game.UICameraController.camera;

		// the jester flies the maze's way from the bug to the exit cell, dropping crumbs on it
		UiScene.Tap(ui, game.Help);
		Assert.True(game.IsHelping);
		Assert.True(Host.RunUntil(() => !game.IsHelping, 3000));
		Transform crumbs = tile.GetComponentInChildren<AdventureHelperPathController>().transform.FindChild("Crumbs");
		Assert.True(crumbs.childCount > 5);
		Vector3 exit = tile.CellPosition(tile.ExitPosition.X, tile.ExitPosition.Y);
		Vector3 last = crumbs.GetChild(crumbs.childCount - 1).position;
		// The jester's way ends near the exit cell, within 400 units of it; the message gives both
		// points on failure.
		Assert.True((last - exit).magnitude < 400f, "last crumb at " + last + ", exit cell at " + exit);
		Assert.True(game.IsEnabled);

		// explore stops the game and zooms out over the tile, without the other buttons, until tapped again
		UiScene.Tap(ui, game.Explore);
		Host.RunFor(2.5f);
		// Explore freezes time while it shows the tile.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(game.CameraController.ZoomMin, game.CameraController.Zoom);
		Assert.False(game.IsEnabled || game.Help.IsVisible || game.Pause.IsVisible);
		UiScene.Tap(ui, game.Explore);
		Host.RunFor(3f);
		Assert.Equal(1f, Time.timeScale);
		// Leaving explore restores normal time and a zoom of 1.
		Assert.Equal(1f, game.CameraController.Zoom);
		Assert.True(game.IsEnabled && game.Help.IsVisible && game.Pause.IsVisible);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ThePropertyBagLaysANewItemInThePlaceThatAReturnedOneLeft()
	{
		Host.Reset();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventurePropertyBagController bag = game.PropertyBag;
		Transform tile = game.CurrentTile.transform;
		Transform[] items = new Transform[3];
		for (int i = 0; i < items.Length; i++) items[i] = UiScene.Child("Item" + i, tile, new Vector3(1000f, 1000f, -50f)).transform;

		// two items side by side; the first goes back to the tile and the third takes its place, not the second's
		bag.AddItem("Item0", items[0].gameObject, Vector3.one, Vector3.zero);
		bag.AddItem("Item1", items[1].gameObject, Vector3.one, Vector3.zero);
		Host.RunFor(2f);
		Vector3 first = items[0].localPosition;
		// The two items must get separate places for the reuse checked below to mean anything.
		Assert.NotEqual(first, items[1].localPosition);
		// ReturnItem is a coroutine and does nothing unless it is started.
		bag.StartCoroutine(bag.ReturnItem("Item0", tile.position));
		Host.RunFor(2f);
		bag.AddItem("Item2", items[2].gameObject, Vector3.one, Vector3.zero);
		Host.RunFor(2f);
		// The place freed by the first item is reused, not a new one after the second.
		Assert.Equal(first, items[2].localPosition);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void WithoutAPlannedAdventureTheGamePlansAWoodLevelOne()
	{
		Host.Reset();
		// Null stands for no adventure planned beforehand.
		AdventureGameController game = AdventureScene.Load(null);
		Assert.Equal(ActivityEnum.Adventure, game.Adventure.Activity);
		Assert.Equal(LevelEnum.WoodLevel, game.Adventure.Level);
		Assert.True(game.Adventure.Tiles[game.Adventure.Tiles.Length - 1].MetaData.IsFinish);
	}
}
