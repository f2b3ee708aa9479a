/*
 * Lays out the pond maze as barrier colliders and scattered rocks. Build removes the maze's outer
 * walls, runs the base build, then puts its own barrier along every outer cell edge except the
 * start cell's south and the end cell's north edge. It then walks the solution path from half a
 * cell before the first cell to half a cell past the last, dropping rocks around evenly spaced
 * points. Rocks are children of boundaryTransform named "Rock", and that name is how later
 * placements find them to keep rocks more than 120 units apart.
 */
using UnityEngine;

public class MosquitoWaterMazeController : MazeController {

	[HideInInspector] public TileSideEnum EntrySide;
	[HideInInspector] public TileSideEnum ExitSide;

	/// <summary>
	/// Obstacle names indexed by ObstacleTypeEnum. The array is filled in initialize and used both
	/// to name rocks and to find them again.
	/// </summary>
	private string[] obstacleNameArray = new string[1];

	private const float kBarrierWidth = 20f;
	public GameObject[] RockPrefabs;
	private enum ObstacleTypeEnum {
		RockObstacle,
		MAX
	};
	private const float kMinRockDistance = 120f;
	private const float kChanceRock = 1f;
	private const float kChanceTotal = 1f;

	//
	// Initialize
	//

	protected override void initialize() {
		// Repeated calls return early once isInitialized is true.
		if (isInitialized) {
			return;
		}
		obstacleNameArray[0] = "Rock";
		base.initialize();
	}

	//
	// Creation
	//
	
	public override void Build(Vector2 size, MazeGenerator.Maze maze) {

		// Outer walls are dropped from the maze data before the base build; the loops below add
		// this class's own barriers on every outer edge instead.
		maze.KnockDownOuterWalls();
		base.Build(size, maze);

		for (int x = 0; x < maze.Width; x++) {
			AddCellWallBoundary(new MazeGenerator.CellPosition(x, 0), TileSideEnum.SouthSide);
		}
		for (int x = 0; x < maze.Width; x++) {
			AddCellWallBoundary(new MazeGenerator.CellPosition(x, maze.Height - 1), TileSideEnum.NorthSide);
		}
		for (int y = 0; y < maze.Height; y++) {
			AddCellWallBoundary(new MazeGenerator.CellPosition(0, y), TileSideEnum.WestSide);
		}
		for (int y = 0; y < maze.Height; y++) {
			AddCellWallBoundary(new MazeGenerator.CellPosition(maze.Width - 1, y), TileSideEnum.EastSide);
		}

		// The trail starts half a CellWidth below the first solution cell, so the approach into
		// the maze also gets rocks.
		Vector3 lastPosition = PositionOfCellLocal(maze.Solution.CellPositionArray[0].x, maze.Solution.CellPositionArray[0].y);
		lastPosition += new Vector3(0f, -CellWidth * 0.5f, 0f);
		for (int pathIndex = 0; pathIndex < maze.Solution.CellPositionCount; pathIndex++) {
			MazeGenerator.CellPosition cellPosition = maze.Solution.CellPositionArray[pathIndex];
			Vector3 cellPositionLocal = PositionOfCellLocal(cellPosition.x, cellPosition.y);
			AddPath(lastPosition, cellPositionLocal);
			lastPosition = cellPositionLocal;
		}
		// The trail ends half a cell past the last solution cell; AddPath samples both ends, so
		// the argument order does not matter.
		Vector3 endPosition = lastPosition + new Vector3(0f, CellWidth * 0.5f, 0f);
		AddPath(endPosition, lastPosition);
	}

	/// <summary>
	/// Returns the x/y distance from point to the nearest boundaryTransform child with the
	/// obstacle's name, or 4096 if there is none. point must be in boundaryTransform's local space
	/// because it is compared with localPosition.
	/// </summary>
	private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point) {
		string obstacleName = obstacleNameArray[(int)obstacleType];
		float distance = 4096;
		foreach (Transform t in boundaryTransform) {
			if (t.name == obstacleName) {
				Vector3 p = point - t.localPosition;
				p.z = 0f;
				float d = p.magnitude;
				if (d < distance) {
					distance = d;
				}
			}
		}
		return distance;
	}

	/// <summary>
	/// Creates a random rock prefab jittered up to 20 units in x and y, flattened to z = 0, named
	/// after its type so distance checks find it, and spun to a random whole degree from 0 to 359.
	/// Nothing is created when RockPrefabs is empty or the type has no case.
	/// </summary>
	private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
		GameObject prefab = null;
		switch (obstacleType) {
			case ObstacleTypeEnum.RockObstacle: {
				if (RockPrefabs.Length > 0) {
					position.z = 0f;
					position += new Vector3(Random.Range(-kBarrierWidth, kBarrierWidth), Random.Range(-kBarrierWidth, kBarrierWidth), 0f);
					prefab = RockPrefabs[Random.Range(0, RockPrefabs.Length)];
				}
				break;
			}
			default: {
				break;
			}
		}
		if (prefab == null) {
			return;
		}
		GameObject item = (GameObject)Instantiate(prefab);
		item.SetActive(true);
		item.name = obstacleNameArray[(int)obstacleType];
		item.transform.parent = boundaryTransform;
		item.transform.localPosition = position;
		item.transform.Rotate(0f, 0f, (float)Random.Range(0, 360));
	}

	private void randomObstacleForPosition(Vector3 position) {
		ObstacleTypeEnum obstacleType = ObstacleTypeEnum.RockObstacle;
		// The spacing is checked at the unjittered position, so a placed rock can land up to about
		// 28 units closer than 120. With no rocks the distance is 4096, so the first rock always
		// passes.
		bool makeRock = (closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) > kMinRockDistance);
		if (!makeRock) {
			return;
		}
		placeObstacle(position, obstacleType, true);
	}

	/// <summary>
	/// Barriers from the base build get a box collider of size 1 by 20 by 500.
	/// </summary>
	public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {
		GameObject barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;

		MazeBarrierController barrierController = barrier.GetComponent<MazeBarrierController>();
		barrierController.Connect(fromPosition, toPosition, 15f);
		((BoxCollider)barrierController.collider).size = new Vector3(1f, kBarrierWidth, 500f);
	}

	/// <summary>
	/// Places one barrier along the given outer side of a cell, corner to corner, with a box
	/// collider 10 thick shifted 5 along its local y. For example, the south side runs from
	/// (-CellWidth/2, -CellHeight/2) to (CellWidth/2, -CellHeight/2) around the cell center.
	/// </summary>
	public void AddCellWallBoundary(MazeGenerator.CellPosition cellPosition, TileSideEnum side) {

		// The AdventureMosquitoTileController explicitly places the entrance and exit positions
		if (side == TileSideEnum.SouthSide || side == TileSideEnum.NorthSide) {
			// Build asks for south barriers only on row 0 and north barriers only on the last row,
			// which is where the start and end cells sit.
			if (cellPosition.Equals(maze.Solution.StartCellPosition)) {
				return;
			} else if (cellPosition.Equals(maze.Solution.EndCellPosition)) {
				return;
			}
		}

		GameObject barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;
		MazeBarrierController barrierController = barrier.GetComponent<MazeBarrierController>();
		Vector3 local = PositionOfCellLocal(cellPosition.x, cellPosition.y);
		Vector3 otherLocal = local;

		switch (side) {
			case TileSideEnum.SouthSide: {
				local += new Vector3(-CellWidth * 0.5f, -CellHeight * 0.5f, 0f);
				otherLocal += new Vector3(CellWidth * 0.5f, -CellHeight * 0.5f, 0f);
				barrierController.Connect(local, otherLocal, 15f);
				BoxCollider collider = (BoxCollider)barrierController.collider;
				collider.size = new Vector3(1f, 10f, 500f);
				collider.center = new Vector3(0f, 5f, 0f);
				break;
			}
			case TileSideEnum.NorthSide: {
				local += new Vector3(-CellWidth * 0.5f, CellHeight * 0.5f, 0f);
				otherLocal += new Vector3(CellWidth * 0.5f, CellHeight * 0.5f, 0f);
				barrierController.Connect(local, otherLocal, 15f);
				BoxCollider collider = (BoxCollider)barrierController.collider;
				collider.size = new Vector3(1f, 10f, 500f);
				collider.center = new Vector3(0f, -5f, 0f);
				break;
			}
			case TileSideEnum.WestSide: {
				local += new Vector3(-CellWidth * 0.5f, CellHeight * 0.5f, 0f);
				otherLocal += new Vector3(-CellWidth * 0.5f, -CellHeight * 0.5f, 0f);
				barrierController.Connect(local, otherLocal, 15f);
				BoxCollider collider = (BoxCollider)barrierController.collider;
				collider.size = new Vector3(1f, 10f, 500f);
				collider.center = new Vector3(0f, 5f, 0f);
				break;
			}
			case TileSideEnum.EastSide: {
				local += new Vector3(CellWidth * 0.5f, CellHeight * 0.5f, 0f);
				otherLocal += new Vector3(CellWidth * 0.5f, -CellHeight * 0.5f, 0f);
				barrierController.Connect(local, otherLocal, 15f);
				BoxCollider collider = (BoxCollider)barrierController.collider;
				collider.size = new Vector3(1f, 10f, 500f);
				collider.center = new Vector3(0f, -5f, 0f);
				break;
			}
			default: {
				break;
			}
		}
	}

	/// <summary>
	/// Samples points about every 25 units between the two positions, endpoints included. A length
	/// of 100 gives steps 4, spanAdjusted 25 and 5 points at u = 0, 0.25, 0.5, 0.75, 1. A point is
	/// skipped when any boundaryTransform child lies within half a span of it. Otherwise 30 rock
	/// attempts are made at offsets from -90 to 89 in x and y, each subject to the rock spacing
	/// check.
	/// </summary>
	public void AddPath(Vector3 fromPosition, Vector3 toPosition) {
		Vector3 delta = toPosition - fromPosition;
		float distance = (toPosition - fromPosition).magnitude;
		float span = 25f;
		float steps = Mathf.Round(distance / span);
		float spanAdjusted = distance / steps;
		for (int step = 0; step <= steps; step++) {
			float u = step / steps;
			Vector3 position = fromPosition + delta * u;
			bool canPlace = true;
			foreach (Transform t in boundaryTransform) {
				Vector3 p = t.localPosition - position;
				if (p.magnitude < spanAdjusted * 0.5f) {
					canPlace = false;
					break;
				}
			}
			if (canPlace) {
				for (int i = 0; i < 30; i++) {
					Vector3 p = position + new Vector3((float)Random.Range(-90, 90), (float)Random.Range(-90, 90), 0f);
					randomObstacleForPosition(p);
				}
			}
		}
	}

}
