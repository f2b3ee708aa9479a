using System.Linq;
using com.galbevex.toolkit.profiles;

// The trace maze. A path drawn with a finger is walked by the bug; walls stop the line, floor switches open
// the gate before the exit, traps fling the bug off, and the exit finishes the maze.
public class TraceMazeTests : System.IDisposable
{
	/// <summary>
	/// The maze's barriers and the gate's barrier are all put on this one layer.
	/// </summary>
	private const int kBarrierLayer = 10;

	private TraceMazeGameController game;

	// the planned adventure is the app's own state: none is left behind
	public void Dispose() { BugMazing.Adventure = null; }

	// the TraceMaze scene, and "TraceMazeTile": grass rods along the walls with the barriers the finger's line
	// stops at, stone blocks, the exit's arrow sticker, the floor switch, the spring trap and the gate
	private void scene(Adventure adventure)
	{
		Host.Reset();
		// Set before the activity is made at the end; null leaves the game to choose its own maze.
		BugMazing.Adventure = adventure;
		var tile = MazeGamesScene.Tile<TraceMazeTileController>("TraceMazeTile");
		var controller = tile.GetComponent<TraceMazeTileController>();
		controller.LineMaterial = Resources.Load<Material>("TraceLine");
		controller.SwitchPrefab = Host.Prefab("Switch");
		var button = UiScene.Sprite("Button", controller.SwitchPrefab.transform, Vector3.zero);
		button.gameObject.AddComponent<ShadowController>();
		UiScene.Sprite("Color", button.transform, Vector3.zero);
		controller.SwitchPrefab.AddComponent<AdventureSwitchFloorController>();
		// The switch, trap and arrow colliders are triggers, so the bug passes over them.
		controller.SwitchPrefab.GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 200f);
		controller.SwitchPrefab.GetComponent<BoxCollider>().isTrigger = true;
		controller.TrapPrefab = Host.Prefab("Trap");
		UiScene.Sprite("SpringCompressed", controller.TrapPrefab.transform, Vector3.zero);
		UiScene.Sprite("SpringUncompressed", controller.TrapPrefab.transform, Vector3.zero);
		controller.TrapPrefab.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("spring");
		var trap = controller.TrapPrefab.AddComponent<BoxCollider>();
		trap.size = new Vector3(120f, 120f, 200f);
		trap.isTrigger = true;
		controller.TrapPrefab.AddComponent<AdventureTrapFloorController>();
		controller.GatePrefab = Host.Prefab("Gate");
		barrier(UiScene.Child("Barrier", controller.GatePrefab.transform, Vector3.zero)).size = new Vector3(100f, 800f, 1000f);
		controller.GatePrefab.AddComponent<AdventureGateController>();

		var maze = tile.AddComponent<TraceMazeMazeController>();
		UiScene.Child("GrassBackground", tile.transform, Vector3.zero).AddComponent<Renderer>();
		maze.BarrierPrefab = Host.Prefab("Barrier");
		barrier(maze.BarrierPrefab).size = new Vector3(1f, 1f, 1000f);
		maze.BarrierPrefab.AddComponent<MazeBarrierController>();
		maze.RodPrefab = Host.Prefab("Rod");
		var rod = maze.RodPrefab.AddComponent<GrassRodController>();
		rod.Rod = UiScene.Child("Rod", maze.RodPrefab.transform, Vector3.zero);
		rod.Rod.AddComponent<Renderer>();
		rod.WeedPrefabs = new[] { UiScene.Inactive("Weed", maze.RodPrefab.transform) };
		maze.ConnectorPrefab = Host.Prefab("Connector");
		maze.BlockPrefab = Host.Prefab("Block");
		maze.BlockPrefab.AddComponent<tk2dSprite>();
		UiScene.Sprite("Stain", maze.BlockPrefab.transform, Vector3.zero);
		maze.ArrowPrefab = MazeGamesScene.Arrow();
		var sticker = maze.ArrowPrefab.AddComponent<BoxCollider>();
		sticker.size = new Vector3(200f, 200f, 200f);
		sticker.isTrigger = true;
		maze.ArrowPrefab.AddComponent<ArrowStickerController>();
		maze.CoinPrefab = MazeGamesScene.Coin();
		maze.JewelPrefab = MazeGamesScene.Jewel();

		game = MazeGamesScene.Activity<TraceMazeGameController>();
	}

	private static BoxCollider barrier(GameObject obj)
	{
		obj.layer = kBarrierLayer;
		return obj.AddComponent<BoxCollider>();
	}

	private TraceMazeMazeController maze { get { return game.CurrentTile.GetComponent<TraceMazeMazeController>(); } }

	private Vector2 bugCell { get { return maze.CellForWorldPosition(game.Bug.transform.position); } }

	// waits for the tile (0, 1, ...) to be built and to take the finger
	private void ready(int tileIndex)
	{
		// The tile must also be enabled, or the finger is not taken yet.
		Assert.True(Host.RunUntil(() => game.TileCurrentIndex == tileIndex && game.CurrentTile != null && game.IsEnabled, 3000));
	}

	// the finger goes down on the first point, moves through the others and lifts; then the bug walks the line
	private void trace(params Vector3[] points)
	{
		Vector3 bug = game.Bug.transform.position;
		// Leading points within 60 of the bug in x and y are dropped, so the finger goes down off
		// the bug, for traceTo the first cell's centre. If every point is that near, no touch
		// begins and only the lift is sent.
		points = points.SkipWhile(p => new Vector3(p.x - bug.x, p.y - bug.y, 0f).magnitude < 60f).ToArray();
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 screen = Camera.main.WorldToScreenPoint(points[i]);
			Host.Touch(0, new Vector2(screen.x, screen.y), i == 0 ? TouchPhase.Began : TouchPhase.Moved);
			Host.Frame();
		}
		// The lift's position is ignored here; only its phase matters.
		Host.Touch(0, Vector2.zero, TouchPhase.Ended);
		Host.Frame();
		// About one second of walking per point, plus half a second.
		Host.RunFor(1f * points.Length + 0.5f);
	}

	// a line through the centres of the cells the maze leads through from the bug's cell to the given one
	private void traceTo(Vector2 cell)
	{
		trace(maze.Maze.FindPath(bugCell, cell).Select(c => maze.PositionOfCell(c)).ToArray());
	}

	// a player who has won the wood coin plays the level again for a jewel
	[Fact]
	public void AWoodLevelIsTracedTileByTileToAJewelOnceItsCoinIsWon()
	{
		scene(AdventureFactory.CreateAdventure(ActivityEnum.TraceMaze, LevelEnum.WoodLevel));
		// Recording the level as won makes this a replay, which must end with one jewel awarded.
		BugMazing.RecordActivityLevel(ActivityEnum.TraceMaze, LevelEnum.WoodLevel);

		// A wood level is played over three tiles, each traced from the bug to its solution's end
		// cell.
		for (int tile = 0; tile < 3; tile++)
		{
			ready(tile);
			var solution = maze.Maze.Solution;
			traceTo(new Vector2(solution.EndCellPosition.x, solution.EndCellPosition.y));
		}

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		Assert.Single(ProfileManagerExtensions.ProfileJewelsAwarded());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ALineDrawnThroughAWallStopsAtTheWall()
	{
		scene(AdventureFactory.CreateAdventure(ActivityEnum.TraceMaze, LevelEnum.WoodLevel));
		ready(0);
		Vector2 start = bugCell;
		Vector2[] steps = { new Vector2(0f, 1f), new Vector2(0f, -1f), new Vector2(1f, 0f), new Vector2(-1f, 0f) };
		// Steps are up, down, right, left, in the order HasWall numbers walls. The neighbour must
		// lie in the 5 by 4 grid; First throws if the bug's cell has no such wall.
		int wall = Enumerable.Range(0, 4).First(w => maze.Maze.CellAt((int)start.x, (int)start.y).HasWall(w) && (start + steps[w]).x >= 0f && (start + steps[w]).y >= 0f && (start + steps[w]).x < 5f && (start + steps[w]).y < 4f);

		Vector3 across = maze.PositionOfCell(start + steps[wall]);
		// The finger goes down a quarter of the way across, still in the bug's cell, and is
		// dragged into the walled-off cell.
		trace(Vector3.Lerp(maze.PositionOfCell(start), across, 0.25f), across);

		Assert.Equal(start, bugCell);
		Assert.Empty(Host.Errors);
	}

	// the game's own maze when the scene is played on its own: a gold switch maze with three switches and two traps
	[Fact]
	public void TheSwitchesOpenTheGateToTheExitAndATrapFlingsTheBugOff()
	{
		scene(null);
		ready(0);
		var tile = game.CurrentTile;
		var exit = new Vector2(maze.Maze.Solution.EndCellPosition.x, maze.Maze.Solution.EndCellPosition.y);
		var switches = tile.GetComponentsInChildren<AdventureSwitchFloorController>();
		var gate = tile.GetComponentInChildren<AdventureGateController>();
		Assert.Equal(3, switches.Length);
		Assert.Equal(2, tile.GetComponentsInChildren<AdventureTrapFloorController>().Length);

		// the closed gate keeps the exit shut
		traceTo(exit);
		Assert.Equal(exit, bugCell);
		// The tile is still current a second after the bug reaches the exit.
		Host.RunFor(1f);
		Assert.Same(tile, game.CurrentTile);

		// a trap throws the bug into another cell
		var spring = tile.GetComponentsInChildren<AdventureTrapFloorController>()[0];
		Vector2 trapCell = maze.CellForWorldPosition(spring.transform.position);
		traceTo(trapCell);
		// Having reached the trap's cell, the bug is led onto the spring itself.
		trace(spring.transform.position);
		Host.RunFor(2f);
		Assert.NotEqual(trapCell, bugCell);
		Assert.NotEqual(exit, bugCell);
		// After the fling the bug rests at z -50.
		Assert.Equal(-50f, game.Bug.transform.position.z);

		// each switch is pressed and checked; the last one opens the gate
		foreach (var floorSwitch in switches)
		{
			traceTo(maze.CellForWorldPosition(floorSwitch.transform.position));
			Assert.True(floorSwitch.IsSwitched);
		}
		// The gate opens half a second after the last switch.
		Host.RunFor(0.5f);
		Assert.True(gate.IsOpen);
		Assert.True(tile.TransitionController.IsEnabled);

		traceTo(exit);
		// Reaching the opened exit moves the game on to the second tile.
		Assert.True(Host.RunUntil(() => game.TileCurrentIndex == 1 && game.CurrentTile != tile, 1200));
		Assert.Empty(Host.Errors);
	}
}
