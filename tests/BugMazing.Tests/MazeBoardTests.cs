/*
 * Builds maze boards the way their prefabs hold them and checks what they lay out. Build puts one
 * barrier along each maximal straight run of wall, maps positions on the board's edges to cells,
 * and keeps environment scenery more than 200 units from any walkable passage. wallRuns and
 * distanceToPassages recompute the expectations from the same Maze the board was built from, at
 * 1024 units per cell. The assertions therefore do not depend on which pieces a board picks. The
 * garden ring lays itself out when it is instantiated, with no Build call.
 */
using System;
using System.Collections.Generic;
using static MazeGenerator;

// MazeController.Build and the environment maze controllers.
public class MazeBoardTests
{
	/// <summary>
	/// 5 cells of 1024 make 5120.
	/// </summary>
	private const float kSize = 5120f;		// a tile's maze, 5 x 5 cells of 1024
	private const float kCell = 1024f;

	// an asset with one component, as the maze prefabs' scenery and barrier pieces are
	private static GameObject piece<T>(string name) where T : Component
	{
		GameObject prefab = Host.Prefab(name);
		prefab.AddComponent<T>();
		return prefab;
	}

	// a flower's asset: its controller with the "Upper" and "Lower" parts it lays out
	private static GameObject flower<T>() where T : EnvironmentFlowerController
	{
		GameObject prefab = Host.Prefab("Flower");
		new GameObject("Upper").transform.parent = prefab.transform;
		// The parts are added before the controller, so they already exist when it wakes.
		new GameObject("Lower").transform.parent = prefab.transform;
		prefab.AddComponent<T>();
		return prefab;
	}

	private static GameObject barrier() { return piece<MazeBarrierController>("Barrier"); }

	private static GameObject[] some(string name) { return new GameObject[] { Host.Prefab(name) }; }

	// a maze board as its prefab holds it, placed in the scene
	private static T board<T>(Action<T> wire) where T : MazeController
	{
		GameObject prefab = Host.Prefab(typeof(T).Name);
		T controller = prefab.AddComponent<T>();
		// Every board gets a barrier prefab before the test's own wiring runs.
		controller.BarrierPrefab = barrier();
		wire(controller);
		// The test builds on the instantiated copy's controller, not on the prefab's.
		return ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<T>();
	}

	private static List<Transform> children(Transform parent, string name)
	{
		List<Transform> found = new List<Transform>();
		// Iterating a Transform yields only its direct children.
		foreach (Transform child in parent.FindChild(name)) found.Add(child);
		return found;
	}

	// the runs of wall along the grid lines: maximal stretches of neighbouring cells with the wall
	private static int wallRuns(Maze maze)
	{
		int runs = 0;
		for (int line = 0; line <= maze.Height; line++)
			for (int x = 0; x < maze.Width; x++)
				if (horizontalWall(maze, x, line) && (x == 0 || !horizontalWall(maze, x - 1, line))) runs++;
		for (int line = 0; line <= maze.Width; line++)
			for (int y = 0; y < maze.Height; y++)
				if (verticalWall(maze, line, y) && (y == 0 || !verticalWall(maze, line, y - 1))) runs++;
		return runs;
	}

	private static bool horizontalWall(Maze maze, int x, int line)
	{
		return line == 0 ? maze.CellAt(x, 0).HasWall(kSouthWall) : maze.CellAt(x, line - 1).HasWall(kNorthWall);
	}

	private static bool verticalWall(Maze maze, int line, int y)
	{
		return line == 0 ? maze.CellAt(0, y).HasWall(kWestWall) : maze.CellAt(line - 1, y).HasWall(kEastWall);
	}

	// how far a point is from the ways the bug can walk: the lines between the centres of open neighbours
	private static float distanceToPassages(Maze maze, Vector3 point)
	{
		// Stays float.MaxValue if the maze has no open passage.
		float nearest = float.MaxValue;
		for (int x = 0; x < maze.Width; x++)
			for (int y = 0; y < maze.Height; y++)
			{
				// The cell centre, for example 512,512 for cell 0,0.
				Vector3 centre = new Vector3((x + 0.5f) * kCell, (y + 0.5f) * kCell, 0f);
				// Only east and north openings inside the grid count, so each passage is added
				// once and the outer edge never opens.
				if (x < maze.Width - 1 && !maze.CellAt(x, y).HasWall(kEastWall))
					nearest = Math.Min(nearest, distanceToSegment(point, centre, centre + new Vector3(kCell, 0f, 0f)));
				if (y < maze.Height - 1 && !maze.CellAt(x, y).HasWall(kNorthWall))
					nearest = Math.Min(nearest, distanceToSegment(point, centre, centre + new Vector3(0f, kCell, 0f)));
			}
		return nearest;
	}

	private static float distanceToSegment(Vector3 point, Vector3 from, Vector3 to)
	{
		// Vector3 is a struct, so dropping z changes only this copy; the distance is measured in
		// the board's plane.
		point.z = 0f;
		Vector3 along = to - from;
		// Projects onto the segment and clamps to its ends. Point 1536,900 against 512,512 to
		// 1536,512 gives t = 1 and a distance of 388.
		float t = Mathf.Clamp01(((point.x - from.x) * along.x + (point.y - from.y) * along.y) / along.sqrMagnitude);
		return (point - (from + along * t)).magnitude;
	}

	[Fact]
	public void BuildLaysOneBarrierAlongEachRunOfWall()
	{
		Host.Reset();
		MazeController controller = board<MazeController>(c => { });

		// only the outer walls, then a wall of two cells along y = 2 and one of two cells along x = 4
		Maze maze = new Maze(5, 5);
		// Leaves only the outer walls.
		maze.KnockDownInnerWalls();
		// North walls of cells 0,1 and 1,1 form the two-cell wall along y = 2048, centred at
		// 1024,2048.
		maze.AddWall(0, 1, kNorthWall);
		maze.AddWall(1, 1, kNorthWall);
		// East walls of cells 3,3 and 3,4 form the wall along x = 4096 from y 3072 to 5120,
		// centred at 4096,4096.
		maze.AddWall(3, 3, kEastWall);
		maze.AddWall(3, 4, kEastWall);
		controller.Build(new Vector2(kSize, kSize), maze);

		var barriers = new List<string>();
		foreach (Transform barrier in children(controller.transform, "Barrier"))
		{
			Vector3 position = barrier.localPosition;
			// The x scale less 50 gives the run's length; the z angle taken mod 180 gives its
			// direction, 0 along x and 90 along y.
			barriers.Add(string.Format("{0},{1} {2} {3}", position.x, position.y, barrier.localScale.x - 50f, Mathf.Round(barrier.localEulerAngles.z) % 180));
		}
		// Sorting makes the comparison independent of the order in which Build lays the barriers.
		barriers.Sort();
		Assert.Equal(new[] {
			"0,2560 5120 90", "1024,2048 2048 0", "2560,0 5120 0", "2560,5120 5120 0", "4096,4096 2048 90", "5120,2560 5120 90"
		}, barriers);
	}

	[Fact]
	public void APositionOnTheBoardsFarEdgeIsInItsLastCell()
	{
		Host.Reset();
		MazeController controller = board<MazeController>(c => { });
		controller.Build(new Vector2(kSize, kSize), new Maze(5, 5));

		// A position on the far edge, 5120, falls in cell 4 and not cell 5. A slightly negative x
		// maps to column 0, and y at 2.5 cells maps to row 2.
		Assert.Equal(new Vector2(4f, 4f), controller.CellForWorldPosition(new Vector3(kSize, kSize, 0f)));
		Assert.Equal(new Vector2(0f, 2f), controller.CellForWorldPosition(new Vector3(-10f, 2.5f * kCell, 0f)));
	}

	[Fact]
	public void EveryEnvironmentBoardPlacesItsSceneryAlongTheWallsClearOfThePassages()
	{
		Host.Reset();
		var boards = new List<MazeController> {
			board<DesertMazeController>(c => { c.PatchPrefabs = some("Patch"); c.RockPrefabs = some("Rock"); c.WeedPrefabs = some("Weed"); c.CactusPrefabs = some("Cactus"); }),
			board<DesertCaveMazeController>(c => { c.PatchPrefabs = some("Patch"); c.RockPrefabs = some("Rock"); }),
			board<ForestMazeController>(c => { c.DebrisPrefabs = some("Debris"); c.PatchPrefabs = some("Patch"); c.WeedPrefabs = some("Weed");
				c.MushroomPrefabs = some("Mushroom"); c.SmallFlowerPrefabs = some("SmallFlower"); }),
			board<GardenMazeController>(c => { c.PatchPrefabs = some("Patch"); c.WeedPrefabs = some("Weed"); c.ShrubPrefabs = some("Shrub");
				c.FlowerPrefabs = new[] { flower<GardenFlowerController>() }; c.SmallFlowerPrefabs = some("SmallFlower"); }),
			board<PraireMazeController>(c => { c.BrushPrefabs = some("Brush"); c.ShrubPrefabs = some("Shrub"); c.ShrubWheatPrefabs = some("Wheat");
				c.PatchPrefabs = some("Patch"); c.FlowerPrefabs = new[] { flower<PraireSunflowerController>() }; }),
			board<PondMazeController>(c => { c.RockPrefabs = some("Rock"); }),
		};

		foreach (MazeController controller in boards)
		{
			Maze maze = new Maze(5, 5);
			controller.Build(new Vector2(kSize, kSize), maze);

			// Barriers are counted against the runs of the same maze after Build.
			Assert.Equal(wallRuns(maze), children(controller.transform, "Barrier").Count);
			List<Transform> scenery = children(controller.transform, "Boundary");
			Assert.True(scenery.Count > 40, controller.name);
			foreach (Transform piece in scenery)
			{
				// Each piece and each of its direct children, such as a flower's Upper and Lower
				// parts, lies more than 200 units from every passage line.
				Assert.True(distanceToPassages(maze, piece.position) > 200f, controller.name + " " + piece.name + " at " + piece.position);
				foreach (Transform part in piece)
					Assert.True(distanceToPassages(maze, part.position) > 200f, controller.name + " " + part.name + " at " + part.position);
			}
		}

		// the crack board lays its crack segments along the walls themselves
		DesertCrackMazeController crack = board<DesertCrackMazeController>(c => { c.SegmentPrefab = Host.Prefab("Segment"); });
		Maze crackMaze = new Maze(5, 5);
		crack.Build(new Vector2(kSize, kSize), crackMaze);
		int segments = 0;
		foreach (Transform part in crack.transform)
		{
			// Crack segments are direct children carrying Unity's "(Clone)" suffix; other children
			// are skipped.
			if (part.name != "Segment(Clone)") continue;
			segments++;
			Assert.True(distanceToPassages(crackMaze, part.position) >= 300f, "crack at " + part.position);
		}
		// At least one segment per run; a run may take more.
		Assert.True(segments >= wallRuns(crackMaze));
	}

	[Fact]
	public void TheGardenRingPlacesItsSceneryAndBarriersAlongItsArc()
	{
		Host.Reset();
		GameObject prefab = Host.Prefab("GardenRing");
		GardenRingController ring = prefab.AddComponent<GardenRingController>();
		ring.AngleStart = 90f;
		// The arc runs from 90 down to 0 degrees, a span of 90 degrees.
		ring.AngleEnd = 0f;
		ring.PatchPrefabs = some("Patch");
		ring.WeedPrefabs = some("Weed");
		ring.ShrubPrefabs = some("Shrub");
		ring.FlowerPrefabs = new[] { flower<GardenFlowerController>() };
		ring.SmallFlowerPrefabs = some("SmallFlower");
		ring.BarrierPrefab = barrier();
		// The ring lays out its barriers and scenery when instantiated, with no Build call.
		GameObject placed = (GameObject)UnityEngine.Object.Instantiate(prefab);

		Assert.Equal(6, children(placed.transform, "Barrier").Count);	// one for each 15 degrees
		List<Transform> scenery = children(placed.transform, "Boundary");
		Assert.True(scenery.Count > 10);
		foreach (Transform piece in scenery)
		{
			Vector3 offset = piece.position;
			offset.z = 0f;
			// Every piece lies within 250 of radius 2048.
			Assert.InRange(offset.magnitude, 2048f - 250f, 2048f + 250f);
			// Angles must fall within the 0 to 90 degree arc, allowing 10 degrees either side.
			Assert.InRange(Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg, -10f, 100f);
		}
	}
}
