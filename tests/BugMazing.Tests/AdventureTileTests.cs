/*
 * Builds each adventure tile's prefab by hand, with the parts and fields its controller reads. It
 * then loads a two-tile row with that tile first and a maze tile after it, and plays it through
 * the test host by placing the bug, tapping and touching. The prefab helpers run before
 * AdventureScene.Load, which builds the scene the registered prefabs are then built into. The
 * gated tiles' tests check that the exit does not lead on until the tile's goal is met, then that
 * leaving brings the game to index 1.
 */
using System;
using static MazeGenerator;

// Every tile is registered by its own MetaData, builds its board and exit, starts, keeps its exit shut
// until its goal is met and opens it then.
public class AdventureTileTests
{
	// a sign with the word bubble that shows what the player needs
	private static AdventureSignController sign(GameObject parent)
	{
		// The bubble prefab's one inner bubble is handed to its WordBubbleController.
		GameObject bubble = Host.Prefab("WordBubble");
		GameObject inner = AdventureScene.Part(bubble, "Bubble");
		bubble.AddComponent<WordBubbleController>().Bubbles = new[] { inner };
		// The sign is a direct child of the given parent and holds the bubble prefab.
		AdventureSignController sign = AdventureScene.Part(parent, "Sign").AddComponent<AdventureSignController>();
		sign.WordBubblePrefab = bubble;
		return sign;
	}

	// a gate: its barrier, its sign, its sounds and the trigger that notices the bug
	private static GameObject gate(string name)
	{
		GameObject gate = Host.Prefab(name);
		// The barrier child and the sign are added first, and the gate's 300-unit trigger after
		// them, following Part's order.
		AdventureScene.Part(gate, "Barrier").AddComponent<BoxCollider>();
		sign(gate);
		gate.AddComponent<AudioManager>();
		AdventureScene.Trigger(gate, 300f);
		return gate;
	}

	private static GameObject barsGate()
	{
		GameObject barsGate = gate("GateBars");
		GameObject bars = AdventureScene.Part(barsGate, "Bars");
		// Three bars, each a holder Bar0 to Bar2 with a child named Bar.
		for (int i = 0; i < 3; i++) AdventureScene.Part(AdventureScene.Part(bars, "Bar" + i), "Bar");
		// The key requirement is set on this gate; the lock tile's test uses it.
		barsGate.AddComponent<AdventureGateBarsController>().RequiresKey = true;
		return barsGate;
	}

	private static GameObject woodGate()
	{
		GameObject woodGate = gate("GateWood");
		// The wood gate's four parts, added bare before its controller.
		foreach (string part in new[] { "PostUpper", "PostLower", "DoorUpper", "DoorLower" }) AdventureScene.Part(woodGate, part);
		woodGate.AddComponent<AdventureWoodGateController>();
		return woodGate;
	}

	// the tile's own one, not the copies that its signs' bubbles show
	private static T inTile<T>(AdventureTileController tile) where T : Component
	{
		// Only a direct child of the tile root counts; null when there is none.
		foreach (T found in tile.GetComponentsInChildren<T>())
			if (found.transform.parent == tile.transform) return found;
		return null;
	}

	// the bug walks into the exit transition and back out of it
	private static void tryExit(AdventureGameController game)
	{
		// If the exit was shut, the tile is unchanged after the second, and the bug is put back on
		// the exit cell so it stands off the transition again.
		AdventureScene.LeaveBy(game);
		Host.RunFor(1f);
		AdventureTileController tile = game.CurrentTile;
		AdventureScene.MoveBug(game, tile.CellPosition(tile.ExitPosition.X, tile.ExitPosition.Y));
	}

	[Fact]
	public void EveryAdventureTileIsRegisteredOnceUnderItsOwnIdAndNamesItsTileClass()
	{
		Host.Reset();
		AdventureFactory.LoadTileMetaData();
		// Each id from BeesEye up to MazeTutorial must have exactly one metadata entry.
		for (TileIdEnum id = TileIdEnum.BeesEyeTileId; id <= TileIdEnum.MazeTutorialTileId; id++)
		{
			Assert.Single(AdventureFactory.TileMetaData, metaData => metaData.Id == id);
			TileMetaDataStruct found = AdventureFactory.MetaDataForTileId(id);
			Assert.Equal(id, found.Id);
			// The metadata's Name must name a tile class in the game's assembly; an unknown name
			// gives null here and the next line fails.
			Type tileType = typeof(AdventureTileController).Assembly.GetType(found.Name);
			Assert.True(tileType.IsSubclassOf(typeof(AdventureTileController)), found.Name);
		}
		Assert.Equal(25, AdventureFactory.TileMetaData.Count);	// the color, letter, number and trace maze tiles are the activities'
		Assert.Equal("AdventureRolliePenTileController", AdventureFactory.MetaDataForTileId(TileIdEnum.RolliePenTileId).Name);
	}

	[Fact]
	public void TheMazeTileBuildsABoardOpenAtItsEntryAndExitAndTheNextTileGoesOnFromItsExit()
	{
		Host.Reset();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));

		AdventureTileController tile = game.CurrentTile;
		TilePositionStruct exit = tile.ExitPosition;
		Maze maze = tile.GetComponentInChildren<MazeController>().Maze;
		// The exit is in column 4, on the east side, at a row the maze picks.
		Assert.Equal(4, exit.X);
		// The entry cell (0,0) is open to the west and the exit cell to the east, and the maze's
		// solution runs between them.
		Assert.False(maze.CellAt(0, 0).HasWall(kWestWall));
		Assert.False(maze.CellAt(4, exit.Y).HasWall(kEastWall));
		Assert.Equal(new CellPosition(0, 0), maze.Solution.StartCellPosition);
		Assert.Equal(new CellPosition(4, exit.Y), maze.Solution.EndCellPosition);
		// The transition is placed 768 units east of the exit cell.
		UiScene.Near(tile.CellPosition(4, exit.Y) + new Vector3(768f, 0f, 0f), tile.TransitionController.transform.position);

		// its exit is open from the start; the next tile is entered in the row of the exit
		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		AdventureTileController next = game.CurrentTile;
		// The next tile is entered at column 0 in the same row as the previous exit, so the path
		// lines up across the border.
		Assert.Equal(0, next.EntryPosition.X);
		Assert.Equal(exit.Y, next.EntryPosition.Y);
		Assert.False(next.GetComponentInChildren<MazeController>().Maze.CellAt(0, exit.Y).HasWall(kWestWall));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheLockTileOpensItsGateWithTheKeyTheBugFinds()
	{
		Host.Reset();
		// The controller returned by Tile is on the registered prefab itself, so the fields set
		// next are part of what Load builds from.
		AdventureMazeLockTileController lockTile = AdventureScene.Tile<AdventureMazeLockTileController>();
		lockTile.GatePrefabs = new[] { barsGate() };
		lockTile.KeyPrefab = Host.Prefab("Key");
		UiScene.Sprite("Sprite", lockTile.KeyPrefab.transform, Vector3.zero);
		// The key gets a sprite and a 200-unit trigger before its controller is added.
		AdventureScene.Trigger(lockTile.KeyPrefab, 200f);
		lockTile.KeyPrefab.AddComponent<AdventureGateKeyController>();
		lockTile.Sign = sign(lockTile.gameObject);
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeLockTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventureTileController tile = game.CurrentTile;
		// Looked up once the tile is in play, since the gate is placed while the tile builds.
		AdventureGateController gateController = inTile<AdventureGateController>(tile);

		// shut: neither the gate nor the exit lets the bug through without the key
		AdventureScene.MoveBug(game, gateController.transform.position);
		tryExit(game);
		Assert.Equal(0, game.TileCurrentIndex);
		Assert.False(gateController.IsOpen);

		// the key goes into the property bag, and from it into the lock
		AdventureScene.MoveBug(game, inTile<AdventureGateKeyController>(tile).transform.position);
		// The key is in the bag within MoveBug's two frames.
		Assert.True(game.PropertyBag.HasItem("Key"));
		Host.RunFor(2f);
		// The bug steps off to the exit cell first, so that moving onto the gate again enters its
		// trigger anew.
		AdventureScene.MoveBug(game, tile.CellPosition(tile.ExitPosition.X, tile.ExitPosition.Y));
		AdventureScene.MoveBug(game, gateController.transform.position);
		Assert.True(Host.RunUntil(() => gateController.IsOpen, 600));
		// The key leaves the bag once it opens the lock.
		Assert.False(game.PropertyBag.HasItem("Key"));

		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheSwitchTileOpensItsGateWhenTheBugStepsOnTheFloorSwitch()
	{
		Host.Reset();
		AdventureMazeSwitchTileController switchTile = AdventureScene.Tile<AdventureMazeSwitchTileController>();
		switchTile.GatePrefabs = new[] { woodGate() };
		// The floor switch: a button with a colour sprite and a shadow, and a 300-unit trigger,
		// all added before its controller.
		GameObject floorSwitch = Host.Prefab("FloorSwitch");
		GameObject button = AdventureScene.Part(floorSwitch, "Button");
		UiScene.Sprite("Color", button.transform, Vector3.zero);
		button.AddComponent<ShadowController>();
		AdventureScene.Trigger(floorSwitch, 300f);
		floorSwitch.AddComponent<AdventureSwitchFloorController>();
		switchTile.FloorSwitchPrefab = floorSwitch;
		switchTile.Sign = sign(switchTile.gameObject);
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MazeSwitchTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventureTileController tile = game.CurrentTile;
		AdventureGateController gateController = inTile<AdventureGateController>(tile);

		// Before the switch is pressed, the exit does not lead on.
		tryExit(game);
		Assert.Equal(0, game.TileCurrentIndex);

		AdventureSwitchFloorController switchController = inTile<AdventureSwitchFloorController>(tile);
		AdventureScene.MoveBug(game, switchController.transform.position);
		// Waits both for the gate to open and for the game to take input again.
		Assert.True(Host.RunUntil(() => gateController.IsOpen && game.IsEnabled, 1200));
		Assert.True(switchController.IsSwitched);

		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheGuardMazeTileSetsNoMoreGuardsThanItsLevelAsks()
	{
		Host.Reset();
		AdventureGuardMazeTileController guardTile = AdventureScene.Tile<AdventureGuardMazeTileController>();
		// A guard prefab carrying the walking and guard controllers.
		GameObject guard = Host.Prefab("Guard");
		guard.AddComponent<WalkingBugController>();
		guard.AddComponent<BugGuardController>();
		guardTile.GuardPrefabs = new[] { guard };
		guardTile.Sign = sign(guardTile.gameObject);
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.GuardMazeTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));

		// the wood level's two guards at most
		Assert.InRange(game.CurrentTile.GetComponentsInChildren<BugGuardController>().Length, 1, 2);
		Assert.Empty(Host.Errors);
	}

	/// <summary>
	/// A path whose nodes are the x,y pairs, named Node0, Node2, Node4 and so on by their index
	/// into xy; no pairs gives a path with no nodes.
	/// </summary>
	private static PathController path(GameObject parent, string name, params float[] xy)
	{
		GameObject path = AdventureScene.Part(parent, name);
		for (int i = 0; i < xy.Length; i += 2) AdventureScene.Part(path, "Node" + i, xy[i], xy[i + 1]);
		return path.AddComponent<PathController>();
	}

	// the mine cart tile: the shack where the bug boards the cart, the track's end with the miner, the track pieces
	// and the switches that turn them, the props for the empty cells and the entry sign showing a switch
	private static void mineCartTile()
	{
		AdventureMineCartTileController tile = AdventureScene.Tile<AdventureMineCartTileController>();
		GameObject prefab = tile.gameObject;
		// The content sits at (2560, 2560) from the tile's origin, as it does in the other built
		// tiles.
		GameObject content = AdventureScene.Part(prefab, "Content", 2560f, 2560f);
		prefab.AddComponent<AudioManager>();

		GameObject cart = AdventureScene.Part(content, "MineCart");
		cart.AddComponent<Animation>();
		// The cart sits under the content with an Animation and its controller; the start shack is
		// given the same cart.
		tile.MineCart = cart.AddComponent<MineCartController>();
		GameObject shack = AdventureScene.Part(prefab, "Shack");
		AdventureScene.Trigger(shack, 400f);
		tile.ShackStart = shack.AddComponent<MineCartShackController>();
		tile.ShackStart.MineCart = tile.MineCart;
		GameObject end = AdventureScene.Part(prefab, "TrackEnd");
		GameObject miner = AdventureScene.Part(end, "Miner");
		MinerBugController minerBug = miner.AddComponent<MinerBugController>();
		minerBug.Light = UiScene.Sprite("Light", miner.transform, Vector3.zero);
		minerBug.HonkAudio = UiScene.Sound("Honk", miner.transform);
		// The track end holds the miner and its own sign; the tile's second sign shows the switch
		// icon in its bubble.
		tile.TrackEnd = end.AddComponent<MineCartTrackEndController>();
		tile.TrackEnd.Miner = minerBug;
		tile.TrackEnd.Sign = sign(end);
		tile.Sign = sign(prefab);
		tile.Sign.BubbleDisplayItem = AdventureScene.Part(tile.Sign.gameObject, "SwitchIcon");
		tile.ActivityPrefabs = new[] { AdventureScene.Part(prefab, "Barrels") };
		tile.GatePrefabs = new[] { woodGate() };

		GameObject track = Host.Prefab("Track");
		track.AddComponent<Renderer>();
		MineCartTrackController trackController = track.AddComponent<MineCartTrackController>();
		// Straight runs from x 256 through the centre to x -256; Curve runs from (256,0) through
		// (75,75) to (0,256), joining two sides of a piece.
		trackController.StraightPathController = path(track, "Straight", 256f, 0f, 0f, 0f, -256f, 0f);
		trackController.CurvePathController = path(track, "Curve", 256f, 0f, 75f, 75f, 0f, 256f);
		trackController.OpaqueSprite = UiScene.Sprite("Opaque", track.transform, Vector3.zero);
		trackController.AlphaSprite = UiScene.Sprite("Alpha", track.transform, Vector3.zero);
		tile.TrackPrefab = track;

		GameObject trackSwitch = Host.Prefab("TrackSwitch");
		GameObject rotary = AdventureScene.Part(trackSwitch, "Rotary");
		GameObject flapper = AdventureScene.Part(rotary, "Flapper");
		foreach (string part in new[] { "Red", "Check", "Green" }) UiScene.Sprite(part, flapper.transform, Vector3.zero);
		AdventureScene.Part(rotary, "Center");
		UiScene.Sprite("Ground", rotary.transform, Vector3.zero);
		GameObject handle = AdventureScene.Part(rotary, "Handle");
		// A kinematic body and a 200-unit collider on the handle let the bug push it.
		handle.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 1000f);
		handle.AddComponent<Rigidbody>().isKinematic = true;
		handle.AddComponent<AdventureSwitchRotaryHandleController>();
		MineCartTrackSwitchController switchController = trackSwitch.AddComponent<MineCartTrackSwitchController>();
		switchController.RotarySwitch = rotary.AddComponent<AdventureSwitchRotaryController>();
		switchController.Gear = AdventureScene.Part(trackSwitch, "Gear").transform;
		// An empty patches array gives the switch none to handle.
		switchController.Patches = new Transform[0];
		tile.TrackSwitchPrefab = trackSwitch;
	}

	[Fact]
	public void TheMineCartTileOpensItsGateOnceTheSwitchesAreTurnedAndTheCartRidesTheWholeTrack()
	{
		Host.Reset();
		mineCartTile();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.MineCartId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventureMineCartTileController tile = Assert.IsType<AdventureMineCartTileController>(game.CurrentTile);
		AdventureGateController gateController = inTile<AdventureGateController>(tile);
		tryExit(game);
		Assert.Equal(0, game.TileCurrentIndex);

		// the bug pushes each switch's handle round (the hinge turning it as Unity's physics would)
		MineCartTrackSwitchController[] switches = tile.GetComponentsInChildren<MineCartTrackSwitchController>();
		// At wood level this tile lays two track switches.
		Assert.Equal(2, switches.Length);
		foreach (MineCartTrackSwitchController trackSwitch in switches)
		{
			Transform handle = trackSwitch.RotarySwitch.transform.FindChild("Handle");
			AdventureScene.MoveBug(game, handle.position);
			// Each frame turns the handle another 10 degrees about z, as a hinge would, until the
			// switch reports itself switched; it gives up after 300 tries.
			Assert.True(Host.RunUntil(() => { handle.Rotate(0f, 0f, -10f); return trackSwitch.IsSwitched; }, 300));
		}
		// Turning the switches alone does not open the gate; the cart must ride.
		Assert.False(gateController.IsOpen);

		// with every switch turned, help shows the way to the cart
		UiScene.Tap(game.UICameraController.camera, game.Help);
		// Waits first for help to start, then for it to end.
		Assert.True(Host.RunUntil(() => game.IsHelping, 10) && Host.RunUntil(() => !game.IsHelping, 3000));
		Transform crumbs = tile.GetComponentInChildren<AdventureHelperPathController>().transform.FindChild("Crumbs");
		// z is dropped, so only the distance across the tile counts.
		Vector3 lastCrumb = crumbs.GetChild(crumbs.childCount - 1).position - tile.MineCart.transform.position;
		Assert.True(new Vector3(lastCrumb.x, lastCrumb.y, 0f).magnitude < 400f, "the last crumb is " + lastCrumb + " from the cart");

		// into the shack: the cart runs the whole track to its end, the gate opens and the bug gets out
		AdventureScene.MoveBug(game, tile.ShackStart.transform.position);
		// The gate opens and the bug and game take input again only after the ride.
		Assert.True(Host.RunUntil(() => gateController.IsOpen && game.Bug.IsEnabled && game.IsEnabled, 3000));
		Vector3 cartToEnd = tile.TrackEnd.transform.position - tile.MineCart.transform.position;
		// The cart ends within 512 units of the track end, measured in x and y.
		Assert.True(new Vector3(cartToEnd.x, cartToEnd.y, 0f).magnitude < 512f, "the cart stopped " + cartToEnd + " from the track's end");

		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		Assert.Empty(Host.Errors);
	}

	// the dragonfly boat tile, its content laid out from the entry side up: the near dock and its loading path, the
	// boat with the dragonfly that flies it, the pond's maze of reeds over the water, and the far dock where the boat lands
	private static void dragonflyBoatTile()
	{
		AdventureDragonflyBoatTileController tile = AdventureScene.Tile<AdventureDragonflyBoatTileController>();
		GameObject prefab = tile.gameObject;
		prefab.AddComponent<AudioManager>();
		GameObject content = AdventureScene.Part(prefab, "Content", 2560f, 2560f);

		// The near dock is at y -2250 in the content; its load path runs from 150 above the dock
		// to the dock's centre.
		GameObject dockStart = AdventureScene.Part(content, "DockStart", 0f, -2250f);
		GameObject loadPath = AdventureScene.Part(dockStart, "LoadPath");
		AdventureScene.Part(loadPath, "Point0", 0f, 150f);
		AdventureScene.Part(loadPath, "Point1");
		loadPath.AddComponent<PathController>();
		AdventureScene.Trigger(dockStart, 300f);
		// Each dock and the boat point back to the tile controller.
		dockStart.AddComponent<AdventureDragonflyBoatDockStartController>().TileController = tile;

		GameObject boat = AdventureScene.Part(content, "Boat", 0f, -1900f);
		GameObject dragonfly = AdventureScene.Part(boat, "Dragonfly", 0f, 150f);
		AdventureScene.Part(dragonfly, "EyeLeft").AddComponent<Renderer>();
		AdventureScene.Part(dragonfly, "EyeRight").AddComponent<Renderer>();
		JesterDragonBugController dragonflyBug = dragonfly.AddComponent<JesterDragonBugController>();
		dragonflyBug.EyeLeft = dragonfly.transform.FindChild("EyeLeft");
		dragonflyBug.EyeRight = dragonfly.transform.FindChild("EyeRight");
		// The boat has a collider and a body left non-kinematic, unlike the bug's kinematic one.
		boat.AddComponent<BoxCollider>().size = new Vector3(300f, 400f, 1000f);
		boat.AddComponent<Rigidbody>();
		tile.Boat = boat.AddComponent<AdventureDragonflyBoatController>();
		tile.Boat.TileController = tile;
		tile.Boat.Dragonfly = dragonflyBug;

		GameObject dockEnd = AdventureScene.Part(content, "DockEnd", 0f, 2250f);
		// The landing lies 250 above the far dock; the unload path is one node 500 above it.
		AdventureScene.Part(dockEnd, "Landing", 0f, 250f);
		path(dockEnd, "UnloadPath", 0f, 500f);
		AdventureScene.Trigger(dockEnd, 300f);
		dockEnd.AddComponent<AdventureDragonflyBoatDockEndController>().TileController = tile;

		// The water surface is a renderer under Content/Water, scaled 5000 by 3500.
		AdventureScene.Part(AdventureScene.Part(content, "Water"), "Surfacewater").AddComponent<Renderer>().transform.localScale = new Vector3(5000f, 3500f, 1f);
		GameObject reed = Host.Prefab("Reed");
		// Each reed is a 1-unit trigger with a barrier controller, which the pond maze uses as its
		// barrier prefab.
		AdventureScene.Trigger(reed, 1f);
		reed.AddComponent<MazeBarrierController>();
		// The pond maze's origin is (-2500, -1750) in the content.
		tile.PondMaze = AdventureScene.Part(content, "PondMaze", -2500f, -1750f).AddComponent<MazeController>();
		tile.PondMaze.BarrierPrefab = reed;
	}

	[Fact]
	public void TheDragonflyBoatDraggedAcrossThePondLandsTheBugAtTheFarDockAndTheExitLeadsOn()
	{
		Host.Reset();
		dragonflyBoatTile();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.DragonflyBoatTileId, TileIdEnum.MazeTileId));
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		AdventureDragonflyBoatTileController tile = Assert.IsType<AdventureDragonflyBoatTileController>(game.CurrentTile);
		Transform boat = tile.Boat.transform;
		Transform dockEnd = tile.transform.FindChild("Content/DockEnd");

		// onto the near dock: the dragonfly comes, the bug boards and the boat takes the finger
		AdventureScene.MoveBug(game, tile.transform.FindChild("Content/DockStart").position);
		// The boat is enabled once the bug is aboard, which is when the bug is parented to it.
		Assert.True(Host.RunUntil(() => tile.Boat.IsEnabled, 600));
		Assert.Equal(boat, game.Bug.transform.parent);

		// the finger held a little ahead of the boat towards the far dock: the boat sails there and unloads the bug
		Vector3 start = boat.position;
		// Each frame holds the touch 300 units ahead of the boat towards the far dock, so the drag
		// keeps pulling it; the loop ends when the bug is enabled again or after 1200 frames.
		for (int frame = 0; !game.Bug.IsEnabled && frame < 1200; frame++)
		{
			Vector3 ahead = boat.position + (dockEnd.position - boat.position).normalized * 300f;
			// The first frame begins the touch, later frames move it.
			Host.Touch(0, BugScene.ScreenPoint(ahead), frame == 0 ? TouchPhase.Began : TouchPhase.Moved);
			Host.Frame();
		}
		Host.Touch(0, BugScene.ScreenPoint(boat.position), TouchPhase.Ended);
		Host.Frame();
		Assert.True(game.Bug.IsEnabled && game.IsEnabled);
		Assert.True(tile.Boat.HasExited);
		Assert.Null(game.Bug.transform.parent);
		// The boat's x and y must end near the landing; the landing's own z is used for both
		// points.
		UiScene.Near(dockEnd.FindChild("Landing").position, new Vector3(boat.position.x, boat.position.y, dockEnd.FindChild("Landing").position.z));
		// From the boat's start at y -1900 to the landing at 2250 + 250 = 2500 is 4400 units, so
		// more than 4000 means the boat crossed the pond.
		Assert.True((boat.position - start).magnitude > 4000f);

		AdventureScene.LeaveBy(game);
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 1), 1200));
		Assert.Empty(Host.Errors);
	}

	// the boulder plinko tile: the launch point at the top of its field, the places for the goal's pieces, no rocks,
	// the boulder that rolls down and the collection goal whose pieces the bug gathers
	private static void boulderPlinkoTile()
	{
		AdventureBoulderPlinkoTileController tile = AdventureScene.Tile<AdventureBoulderPlinkoTileController>();
		GameObject prefab = tile.gameObject;
		prefab.AddComponent<AudioManager>();
		GameObject content = AdventureScene.Part(prefab, "Content", 2560f, 2560f);
		// The launch point is at (-2300, -2400) from the content's centre.
		tile.LaunchPoint = AdventureScene.Part(content, "LaunchPoint", -2300f, -2400f).transform;
		// Four goal positions at the corners of a 2000-unit square about the content's centre; the
		// rock path gets no nodes.
		tile.GoalPositions = path(content, "GoalPositions", -1000f, -1000f, 1000f, -1000f, -1000f, 1000f, 1000f, 1000f);
		tile.RockPositions = path(content, "RockPositions");
		tile.GatePrefabs = new[] { woodGate() };

		tile.BoulderPrefab = Host.Prefab("Boulder");
		tile.BoulderPrefab.AddComponent<Rigidbody>();
		tile.BoulderPrefab.AddComponent<AdventureBoulderPlinkoBoulderController>();

		GameObject piece = Host.Prefab("CollectionPiece");
		UiScene.Sprite("Piece", piece.transform, Vector3.zero);
		AdventureScene.Trigger(piece, 200f);
		piece.AddComponent<CollectionGoalPieceController>();
		tile.CollectionGoalPrefab = Host.Prefab("CollectionGoal");
		// The goal's controller holds the piece prefab, which has a sprite and a 200-unit trigger.
		tile.CollectionGoalPrefab.AddComponent<CollectionGoalController>().CollectionPiecePrefab = piece;
	}

	[Fact]
	public void TheBoulderPlinkoTileLaysItsBouldersSmallAndEachDroppedOneShrinksAsItLands()
	{
		Host.Reset();
		boulderPlinkoTile();
		AdventureScene.Tile<AdventureMazeTileController>();
		AdventureGameController game = AdventureScene.Load(AdventureScene.Row(LevelEnum.WoodLevel, TileIdEnum.BoulderPlinkoTileId, TileIdEnum.MazeTileId));
		Vector3 small = new Vector3(0.5f, 0.5f, 0.5f);

		// the boulders laid on the field as the tile is built
		Assert.True(Host.RunUntil(() => game.CurrentTile != null, 600));
		// Read as soon as the tile exists, so this list holds only the boulders laid while the
		// tile was built.
		AdventureBoulderPlinkoBoulderController[] laid = game.CurrentTile.GetComponentsInChildren<AdventureBoulderPlinkoBoulderController>();
		Assert.NotEmpty(laid);
		// Laid boulders sit at half scale.
		foreach (AdventureBoulderPlinkoBoulderController boulder in laid) UiScene.Near(small, boulder.transform.localScale);

		// a boulder dropped at the top comes larger and shrinks as it lands
		AdventureBoulderPlinkoBoulderController dropped = null;
		// Polls until a boulder appears that is not in the laid list; the lambda stores it in
		// dropped.
		Assert.True(Host.RunUntil(() => (dropped = Array.Find(game.CurrentTile.GetComponentsInChildren<AdventureBoulderPlinkoBoulderController>(), boulder => Array.IndexOf(laid, boulder) < 0)) != null, 600));
		// A dropped boulder starts at 0.6 and is back to 0.5 after 1.2 seconds.
		UiScene.Near(new Vector3(0.6f, 0.6f, 0.6f), dropped.transform.localScale);
		Host.RunFor(1.2f);
		UiScene.Near(small, dropped.transform.localScale);

		// The tile still becomes playable once the boulders are down.
		Assert.True(Host.RunUntil(() => AdventureScene.Playing(game, 0), 600));
		Assert.Empty(Host.Errors);
	}
}
