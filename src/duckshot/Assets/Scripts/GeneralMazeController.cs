/*
 * Turns a maze from MazeGenerator into scenery: each wall becomes a line of randomly chosen
 * obstacle prefabs, and each wall segment also gets a barrier object. Build merges the maze's
 * outer edges and interior north and east walls into straight segments in cell-grid units. It then
 * scales each segment to local space by the cell size and spaces obstacles along it. Obstacles are
 * parented under a "Boundary" child and barriers under a "Barrier" child; Clear destroys both
 * before each rebuild. An obstacle's name doubles as its type tag, which lets the spacing rules
 * find existing flowers and rocks. The start and goal cell centres and the placed flowers are
 * exposed to other components.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralMazeController : MonoBehaviour {
	
	/// <summary>
	/// Depth of each obstacle layer along z. Obstacles get a further random ±1, so each layer sits
	/// in a band around its value.
	/// </summary>
	private const float kPatchZ = 0.0f;
	private const float kGrassZ = -29.0f;

	private const float kGoalZ = -30.0f;
	
	private const float kRockZ = -40.0f;
	private const float kWeedZ = -50.0f;
	private const float kFlowerZ = -60.0f;
	/// <summary>
	/// Minimum XY distance, in local units, from an existing flower or rock before another of the
	/// same kind may be placed.
	/// </summary>
	private const float kMinFlowerDistance = 400.0f;
	private const float kMinRockDistance = 200.0f;
		
	/// <summary>
	/// MAX is only the count used to size obstacleNameArray.
	/// </summary>
	private enum ObstacleTypeEnum {
		GrassObstacle,
		RockObstacle,
		WeedObstacle,
		FlowerObstacle,
		SmallFlowerObstacle,
		PatchObstacle,
		MAX
	};
	
	/// <summary>
	/// Names given to spawned obstacles. The name is the only tag
	/// closestDistanceToObstacleTypeFromPoint uses to find obstacles of a type.
	/// </summary>
	private string[] obstacleNameArray = new string[(int)ObstacleTypeEnum.MAX];
	
	public ParallaxManager DefaultParallaxManager;
	
	public GameObject[] GrassPrefabs;
	public GameObject[] PatchPrefabs;
	public GameObject[] RockPrefabs;
	public GameObject[] WeedPrefabs;
	public GameObject[] FlowerPrefabs;
	public GameObject[] SmallFlowerPrefabs;
	public GameObject[] MediumFlowerPrefabs;
	
	public GameObject BarrierPrefab;
	
	private bool isInitialized = false;
	
	/// <summary>
	/// Runs only once. It is also called from Build, so the names exist even if Build runs before
	/// Awake.
	/// </summary>
	private void initialize() {
		if (isInitialized) {
			return;
		}
		
		obstacleNameArray[(int)ObstacleTypeEnum.GrassObstacle] = "Grass";
		obstacleNameArray[(int)ObstacleTypeEnum.RockObstacle] = "Rock";
		obstacleNameArray[(int)ObstacleTypeEnum.WeedObstacle] = "Weed";
		obstacleNameArray[(int)ObstacleTypeEnum.FlowerObstacle] = "Flower";
		obstacleNameArray[(int)ObstacleTypeEnum.SmallFlowerObstacle] = "SmallFlower";
		obstacleNameArray[(int)ObstacleTypeEnum.PatchObstacle] = "Patch";
		isInitialized = true;
	}
	
	private void Awake() {
		initialize();
	}
	
	private MazeGenerator.Maze maze = null;
	
	private Transform boundaryTransform = null;
	
	/// <summary>
	/// Local size of the whole maze; a cell's size is this divided by the maze's cell counts.
	/// </summary>
	private Vector2 size = Vector2.zero;
	
	/// <summary>
	/// Width and height in cells; valid only after a Build.
	/// </summary>
	public Vector2 Dimensions {
		get {
			return new Vector2(maze.Width, maze.Height);
		}
	}
	
	/// <summary>
	/// World position of a cell's centre: transform.position plus the centre in cell units.
	/// Example: size (1000, 800) on a 10×8 maze gives 100×100 cells, so cell (2, 3) is offset by
	/// (250, 350, 0). The transform's rotation and scale aren't applied.
	/// </summary>
	public Vector3 PositionOfCell(Vector2 cell) {
		float cellWidth = size.x / maze.Width;
		float cellHeight = size.y / maze.Height;
		
		Vector3 localPosition = new Vector3(cellWidth * (cell.x + 0.5f), cellHeight * (cell.y + 0.5f), 0);
		return transform.position + localPosition; 
	}
	
	/// <summary>
	/// Flowers placed by placeObstacle; emptied by Clear.
	/// </summary>
	private List<GameObject> flowerList = new List<GameObject>();
	
	/// <summary>
	/// Same centre as PositionOfCell, but in local space, without the transform's position.
	/// </summary>
	public Vector3 MazePositionCentered(MazeGenerator.CellPosition cellPosition) {
		float cellWidth = size.x / maze.Width;
		float cellHeight = size.y / maze.Height;
		
		Vector3 localPosition = new Vector3(cellWidth * (cellPosition.x + 0.5f), cellHeight * (cellPosition.y + 0.5f), 0);
		return localPosition; 
	}
	
	public List<GameObject> FlowerList {
		get {
			return flowerList;
		}
	}
	
	public Vector3 StartPosition {
		get {return startPosition;}
	}
	
	public Vector3 EndPosition {
		get {return endPosition;}
	}
	
	private Vector3 startPosition = Vector3.zero;
	private Vector3 endPosition = Vector3.zero;
	
	private Transform barrierTransform = null;
	
	/// <summary>
	/// Flower objects are children of the Boundary container, so destroying it removes them. Unity
	/// defers Destroy to the end of the frame.
	/// </summary>
	public void Clear() {
		flowerList.Clear();
		
		if (barrierTransform != null) {
			Destroy(barrierTransform.gameObject);
			barrierTransform = null;
		}
		
		if (boundaryTransform != null) {
			Destroy(boundaryTransform.gameObject);
			boundaryTransform = null;
		}
	}
	
	/// <summary>
	/// Order matters. Clear runs before the new containers are created, and size must be set before
	/// MazePositionCentered and boundaryBuild divide by it. Segments are collected in cell units
	/// first and turned into objects only at the end.
	/// </summary>
	public void Build(Vector2 size, MazeGenerator.Maze maze) {
		initialize();
		
		this.maze = maze;

		Clear();
		
		this.size = size;
		
		boundaryTransform = new GameObject("Boundary").transform;
		boundaryTransform.parent = transform;
		boundaryTransform.localPosition = Vector3.zero;

		barrierTransform = new GameObject("Barrier").transform;
		barrierTransform.parent = transform;
		barrierTransform.localPosition = Vector3.zero;
		
		// The start stays at z 0; the goal is moved to kGoalZ.
		startPosition = MazePositionCentered(maze.Solution.StartCellPosition);
		endPosition = MazePositionCentered(maze.Solution.EndCellPosition);
		endPosition.z = kGoalZ;
		
		List<SegmentStruct> boundaryList = new List<SegmentStruct>();
		
		// The four outer edges in cell units, e.g. (0,0) to (Width,0) along the bottom.
		boundaryAdd(boundaryList, new Vector2(0,0), new Vector2(maze.Width,0));
		boundaryAdd(boundaryList, Vector2.zero, new Vector2(0,maze.Height));
		boundaryAdd(boundaryList, new Vector2(0,maze.Height), new Vector2(maze.Width, maze.Height));
		boundaryAdd(boundaryList, new Vector2(maze.Width,0), new Vector2(maze.Width, maze.Height));
		
		// Merges consecutive north walls in each row into one horizontal segment. The top row is
		// skipped because its north side is the outer edge already added. A run ends on the first
		// cell without a wall, or on the last column if that cell still has one.
		for (int y = 0; y < maze.Height-1; y++) {
			bool runStarted = false;
			int runStart = 0;
			bool lastColumn = false;
			for (int x = 0; x < maze.Width; x++) {
				lastColumn = x == maze.Width-1;
				MazeGenerator.Cell cell = maze.CellAt(x,y);
				bool hasWall = cell.HasWall(MazeGenerator.kNorthWall);
				
				bool startRun = hasWall && !runStarted;
				bool endRun = (runStarted || hasWall) && (!hasWall || lastColumn);
				
				if (startRun) {
					runStart = x;
				}
				
				runStarted = hasWall;
				
				if (endRun) {
					// A run that ends on a wall-less cell x covered cells runStart to x-1, so its
					// end coordinate is x; a run ending on a last column with a wall gives x+1.
					// Example: width 5 with walls at x=1 and 2 ends at x=3 and yields (1,y+1) to
					// (3,y+1).
					int count = x+1;
					if (!hasWall) {
						count--;
					}
					boundaryAdd(boundaryList, new Vector2(runStart,y+1), new Vector2(count,y+1));
				}
			}
		}
		
		// Same merging for east walls down each column, giving vertical segments at x+1; the last
		// column's east side is the outer edge.
		for (int x = 0; x < maze.Width-1; x++) {
			bool runStarted = false;
			int runStart = 0;
			bool lastRow = false;
			for (int y = 0; y < maze.Height; y++) {
				lastRow = y == maze.Height-1;
				MazeGenerator.Cell cell = maze.CellAt(x,y);
				bool hasWall = cell.HasWall(MazeGenerator.kEastWall);
				
				bool startRun = hasWall && !runStarted;
				bool endRun = (runStarted || hasWall) && (!hasWall || lastRow);
				
				if (startRun) {
					runStart = y;
				}
				
				runStarted = hasWall;
				
				if (endRun) {
					int count = y+1;
					if (!hasWall) {
						count--;
					}
					boundaryAdd(boundaryList, new Vector2(x+1,runStart), new Vector2(x+1,count));
				}
			}
		}
		
		foreach (SegmentStruct boundary in boundaryList) {
			boundaryBuild(boundary);
		}
	}
	
	/// <summary>
	/// Generates bestOfCount mazes and keeps the highest score, solution length plus five per
	/// possible mistake; a tie keeps the earlier maze. Example: 40 cells with 3 mistakes scores 55
	/// and beats 50 cells with none, which scores 50. bestOfCount must be at least 1, or maze stays
	/// null for Build. The result is then mirrored on each axis with a 50% chance.
	/// </summary>
	public void Build(Vector2 size, int w, int h, int bestOfCount) {
		maze = null;
		for (int i = 0; i < bestOfCount; i++) {
			MazeGenerator.Maze mr = new MazeGenerator.Maze(w,h);
			if (maze == null) {
				maze = mr;
			}
			if (mr.Solution.CellPositionCount+mr.Solution.PossibleMistakeCount*5 > maze.Solution.CellPositionCount+maze.Solution.PossibleMistakeCount*5) {
				maze = mr;
			}
		}
		if (UnityEngine.Random.value < 0.5f) {
			maze.FlipY();
		}
		if (UnityEngine.Random.value < 0.5f) {
			maze.FlipX();
		}

		Build(size, maze);
	}
	
	struct SegmentStruct {
		public Vector2 From;
		public Vector2 To;
	}
	
	private void boundaryAdd(List<SegmentStruct> boundaryList, Vector2 from, Vector2 to) {
		SegmentStruct boundary;
		boundary = new SegmentStruct();
		boundary.From = from;
		boundary.To = to;
		boundaryList.Add(boundary);
	}
	
	/// <summary>
	/// Scans Boundary's direct children whose name matches the type and returns the smallest XY
	/// distance. If there are none it returns 4096, which passes both minimum-distance checks.
	/// </summary>
	private float closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum obstacleType, Vector3 point) {
		float distance = 4096.0f;
		string obstacleName = obstacleNameArray[(int)obstacleType];
		foreach (Transform child in boundaryTransform) {
			if (child.name == obstacleName) {
				Vector3 delta = point - child.localPosition;
				delta.z = 0;
				float subDistance = delta.magnitude;
				if (subDistance < distance) {
					distance = subDistance;
				}
			}
		}
		return distance;
	}
	
	/// <summary>
	/// One random value decides the type: grass 30%, weed 20%, flower 10%, rock 40%.
	/// </summary>
	private ObstacleTypeEnum randomObstacleTypeForPosition(Vector3 position) {
		float chance = UnityEngine.Random.value;
		
		
		if (chance < 0.3f) {
			return ObstacleTypeEnum.GrassObstacle;
		}
		
		if (chance < 0.5f) {
			return ObstacleTypeEnum.WeedObstacle;
		}
		
		if (chance < 0.6f) {
			return ObstacleTypeEnum.FlowerObstacle;
		}
		
		return ObstacleTypeEnum.RockObstacle;
	}
	
	/// <summary>
	/// Picks a random prefab and depth for the type; an empty prefab array places nothing. A type
	/// without its own case, such as rock, uses the rock prefabs.
	/// </summary>
	private void placeObstacle(Vector3 position, ObstacleTypeEnum obstacleType, bool allowFlowers) {
		GameObject prefab = null;
		
		
		switch (obstacleType) {
		case ObstacleTypeEnum.GrassObstacle:
			if (GrassPrefabs.Length > 0) {
				position.z = kGrassZ;
				prefab = GrassPrefabs[UnityEngine.Random.Range(0, GrassPrefabs.Length)];
			}
			break;
		case ObstacleTypeEnum.WeedObstacle:
			if (WeedPrefabs.Length > 0) {
				position.z = kWeedZ;
				prefab = WeedPrefabs[UnityEngine.Random.Range(0, WeedPrefabs.Length)];
			}
			break;
		case ObstacleTypeEnum.FlowerObstacle:
			if (FlowerPrefabs.Length > 0) {
				position.z = kFlowerZ;
				prefab = FlowerPrefabs[UnityEngine.Random.Range(0, FlowerPrefabs.Length)];
			}
			
			break;
		case ObstacleTypeEnum.PatchObstacle:
			if (PatchPrefabs.Length > 0) {
				position.z = kPatchZ;
				prefab = PatchPrefabs[UnityEngine.Random.Range(0, PatchPrefabs.Length)];
			}
			break;
		default:
			if (RockPrefabs.Length > 0) {
				position.z = kRockZ;
				prefab = RockPrefabs[UnityEngine.Random.Range(0, RockPrefabs.Length)];
			}
			break;
		}
		
		if (prefab == null) {
			return;
		}
		
		// Gives obstacles of the same layer slightly different depths, within ±1 of the layer's
		// value.
		position.z += UnityEngine.Random.Range(-1.0f,1.0f);
		
		GameObject obstacle = (GameObject)Instantiate(prefab);
		obstacle.SetActive(true);
		// The name is the type tag that closestDistanceToObstacleTypeFromPoint reads.
		obstacle.name = obstacleNameArray[(int)obstacleType];
		obstacle.transform.parent = boundaryTransform;
		obstacle.transform.localPosition = position;
		// The integer Random.Range excludes its upper bound, so the z rotation is a whole degree
		// from 0 to 359.
		obstacle.transform.Rotate(0,0,UnityEngine.Random.Range(0,360));
		
		if (obstacleType == ObstacleTypeEnum.FlowerObstacle) {
			// Flower prefabs must carry EnvironmentFlowerController. For other obstacles, the
			// ShadowController's manager is set only if the component is present.
			obstacle.GetComponent<EnvironmentFlowerController>().ParallaxManager = DefaultParallaxManager;
		} else {
			ShadowController sc = obstacle.GetComponent<ShadowController>();
			if (sc != null) {
				sc.ParallaxManager = DefaultParallaxManager;
			}
		}
		
		
		if (obstacleType == ObstacleTypeEnum.FlowerObstacle) {
			flowerList.Add(obstacle);
		}
		
		// Grass may carry decorative flowers: an 80% chance, then 65% that they are small. The
		// integer Random.Range excludes its maximum, so small gives 1 to 4 flowers and medium 1 to
		// 2.
		if (obstacleType == ObstacleTypeEnum.GrassObstacle && allowFlowers && UnityEngine.Random.value < 0.8f) {
			bool small = UnityEngine.Random.value < 0.65f;
			int count = UnityEngine.Random.Range(1,(small ? 5 : 3));
			for (int i = 0; i < count; i++) {
				GameObject child = null;
				if (small && SmallFlowerPrefabs.Length > 0) {
					child = (GameObject)Instantiate(SmallFlowerPrefabs[UnityEngine.Random.Range(0, SmallFlowerPrefabs.Length)]);
				}
				if (!small && MediumFlowerPrefabs.Length > 0) {
					child = (GameObject)Instantiate(MediumFlowerPrefabs[UnityEngine.Random.Range(0, MediumFlowerPrefabs.Length)]);
				}
				
				// Each flower sits within -100 to 99 of the grass in x and y, at kGoalZ relative
				// to it. These flowers aren't named as obstacles and aren't direct children of
				// Boundary, so the spacing checks ignore them.
				if (child != null) {
					child.transform.parent = obstacle.transform;
					Vector3 subPosition = Vector3.zero;
					subPosition.x = UnityEngine.Random.Range(-100,100);
					subPosition.y = UnityEngine.Random.Range(-100,100);
					subPosition.z = kGoalZ;
					child.transform.localPosition = subPosition;
					child.transform.Rotate(0,0,UnityEngine.Random.Range(0,360));
					ShadowController sc = child.GetComponent<ShadowController>();
					if (sc != null) {
						sc.ParallaxManager = DefaultParallaxManager;
					}
					
				}
			}
		}
		
	}
	
	/// <summary>
	/// Rerolls the type while it is a flower too near another flower or a rock too near another
	/// rock. Grass and weed are always allowed, so some reroll succeeds. A rock also gets grass
	/// without flowers at the same spot 40% of the time, and 70% of points get a ground patch as
	/// well.
	/// </summary>
	private void randomObstacleForPosition(Vector3 position) {		
		ObstacleTypeEnum desiredType = randomObstacleTypeForPosition(position);
		
		bool canFlower = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.FlowerObstacle, position) > kMinFlowerDistance;
		bool canRock = closestDistanceToObstacleTypeFromPoint(ObstacleTypeEnum.RockObstacle, position) > kMinRockDistance;
		
		while ((!canFlower && desiredType == ObstacleTypeEnum.FlowerObstacle) || (!canRock && desiredType == ObstacleTypeEnum.RockObstacle)) {
			desiredType = randomObstacleTypeForPosition(position);
		}
		
		placeObstacle(position, desiredType, true);
		
		if (desiredType == ObstacleTypeEnum.RockObstacle && UnityEngine.Random.value < 0.4f) {
			placeObstacle(position, ObstacleTypeEnum.GrassObstacle, false);
		}
		
		if (UnityEngine.Random.value < 0.7f) {
			placeObstacle(position, ObstacleTypeEnum.PatchObstacle, false);
		}
	}
	
	/// <summary>
	/// Converts the segment from cell units to local units and places count + 1 evenly spaced
	/// points, both ends included, about 150 apart. Example: a 3-cell wall with 100-unit cells is
	/// 300 long, so count is 2 and points fall at 0, 150 and 300.
	/// </summary>
	private void boundaryBuild(SegmentStruct boundary) {
		float cellWidth = size.x / maze.Width;
		float cellHeight = size.y / maze.Height;
		
		Vector3 from = new Vector3(cellWidth*boundary.From.x,cellHeight*boundary.From.y,0);
		Vector3 to = new Vector3(cellWidth*boundary.To.x,cellHeight*boundary.To.y,0);
		
		Vector3 delta = to-from;
		
		float distance = (to-from).magnitude;
		float spacing = 150.0f;
		
		float count = Mathf.Round(distance/spacing);
		float spaceSize = distance/count;
		for (int i = 0; i <= count; i++) {
			float fraction = i/count;
			
			Vector3 subPosition = from + delta*fraction;
			
			bool overlaps = false;
			// A point is skipped when any existing obstacle lies within half the spacing, such as
			// at an endpoint shared by two segments.
			foreach (Transform child in boundaryTransform) {
				Vector3 relativePosition = child.position - subPosition;
				if (relativePosition.magnitude < spaceSize*0.5f) {
					overlaps = true;
					break;
				}
			}
			
			if (!overlaps) {
				randomObstacleForPosition(subPosition);
			}
		}
		
		// Each segment gets one barrier, built by passing the segment's local endpoints and the
		// value 50 to MazeBarrierController.Connect.
		GameObject barrier = (GameObject)Instantiate(BarrierPrefab);
		barrier.name = "Barrier";
		barrier.transform.parent = barrierTransform;
		
		MazeBarrierController controller = barrier.GetComponent<MazeBarrierController>();
		controller.Connect(from,to,50);
	}
	
}
