/*
 * Builds a 6x6 track maze out of prefab pieces under the tile's Content child, rolls a boulder
 * from one corner toward a goal piece at the opposite corner, and keeps the exit transition closed
 * until the goal completes. OnTileBuild picks the exit, generates the maze, renders it through
 * buildTrackMaze, scatters decorations, then spawns the boulder and the gate. buildTrackMaze is
 * also where the goal controller is captured, so it must run before the goal sign is wired at the
 * end of OnTileBuild. On completion, goalIsCompleted is set and a camera sequence opens the gate;
 * ShowHelp reads goalIsCompleted and the boulder's current cell to choose its hint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class AdventureBoulderTrackTileController : AdventureTileEmptyController
{
	private const float kTrackCellWidth = 512.0f;
	private const float kTrackCellHeight = 512.0f;
	private const int kTrackMazeDimensionX = 6;
	private const int kTrackMazeDimensionY = 6;
	/// <summary>
	/// Must equal kTrackMazeDimensionX times kTrackCellWidth (6 x 512 = 3072);
	/// trackCellLocalPosition and trackCellForWorldPosition use it to center the grid, so the two
	/// must change together.
	/// </summary>
	private const float kTrackMazeWidth = 3072.0f;
	private const float kTrackMazeHeight = 3072.0f;
	private const string kTrackNameFormat = "Track-{0}x{1}";

	public GameObject TrackPrefab;
	public GameObject[] GatePrefabs;
	public GameObject KeyPrefab;
	public GameObject BoulderPrefab;
	public GameObject TrackStraightPrefab;
	public GameObject TrackCurvePrefab;
	public GameObject TrackTPrefab;
	public GameObject TrackXPrefab;
	public GameObject TrackEndPrefab;
	public GameObject TrackGoalPrefab;
	public tk2dSprite SignSprite;
	public GameObject[] ActivityPrefabs;

	/// <summary>
	/// Parent of every spawned piece; all cell positions from trackCellLocalPosition are local to
	/// this transform.
	/// </summary>
	private Transform contentTransform;
	/// <summary>
	/// ShowHelp overwrites this maze's Solution start cell and re-resolves it, so the solution does
	/// not stay fixed after the build.
	/// </summary>
	private MazeGenerator.Maze trackMaze;
	private AdventureGateController gate;
	/// <summary>
	/// Assigned only inside buildTrackMaze, when the solution's end cell is rendered as a
	/// three-walled piece.
	/// </summary>
	private AdventureBoulderTrackGoalController goal;
	/// <summary>
	/// Switches ShowHelp from boulder and track hints to a hint toward the exit.
	/// </summary>
	private bool goalIsCompleted;
	private AdventureBoulderTrackBoulderController boulder;
	/// <summary>
	/// Makes BoulderApproached start the push narration at most once per tile.
	/// </summary>
	private bool hasNarrated = false;

	public static TileMetaDataStruct MetaData
	{
		get
		{
			return new TileMetaDataStruct(TileIdEnum.BoulderTrackTileId, TileIdEnum.BoulderTrackTileId, 1, LevelEnum.CopperLevel, false, true, true, null);
		}
	}

	protected override void OnTileBuild()
	{
		// Call this first so random exit position works
		this.exitPosition = this.RandomExitPosition(this.ExitSide, this.EntrySide, this.EntryPosition);

		base.OnTileBuild();

		this.contentTransform = this.transform.FindChild("Content");

		// Level divided by 5, so level 2 gives 0.4 and level 5 gives 1. Mathf.Lerp clamps, so
		// levels above 5 still give 25.
		float levelBase = (float)this.gameController.Adventure.Level / 5.0f;
		// Example: level 3 gives 0.6, so Lerp returns 5 + 20 * 0.6 = 17 and the requested length
		// is 17.
		int trackLength = Mathf.FloorToInt(Mathf.Lerp(5.0f, 25.0f, levelBase));
		// From level 4 up, the whole grid is rendered and no decorations are placed, because
		// isAnswerCell below is forced true.
		bool hasMistakes = (int)this.gameController.Adventure.Level >= 4;

		// Entrance and end are opposite corners of the 6x6 grid; the boulder is placed at the
		// entrance.
		MazeGenerator.CellPosition entrance = new MazeGenerator.CellPosition(0, 0);
		MazeGenerator.CellPosition end = new MazeGenerator.CellPosition(5, 5);

		this.trackMaze = MazeFactory.CreateLongest(kTrackMazeDimensionX, kTrackMazeDimensionY, entrance, end, trackLength, 80);
		if (!hasMistakes)
			this.trackMaze.RemovePossibleMistakes();

		// The second-to-last solution cell is the neighbour the path uses to enter the end cell,
		// which needs at least two cells in the solution. If it lies west, for example at (4,5),
		// the south side is closed; otherwise the west side is closed. The end cell is left with
		// one open side, so it renders as a three-walled goal piece.
		MazeGenerator.CellPosition answerEntry = this.trackMaze.Solution.CellPositionArray[this.trackMaze.Solution.CellPositionCount - 2];
		if (answerEntry.x < end.x)
			this.trackMaze.AddWall(end.x, end.y, MazeGenerator.kSouthWall);
		else
			this.trackMaze.AddWall(end.x, end.y, MazeGenerator.kWestWall);

		// Must come before the goal sign wiring below, because this call is what sets goal.
		this.buildTrackMaze(hasMistakes);

		// Build list of items to place in maze
		List<MazeGenerator.CellPosition> specialCellPositionList = new List<MazeGenerator.CellPosition>();
		for (int countX = 0; countX < this.trackMaze.Width; countX++)
		{
			for (int countY = 0; countY < this.trackMaze.Height; countY++)
			{
				// When hasMistakes is true, every cell counts as an answer cell, so this list
				// stays empty. Otherwise it collects only cells off the solution.
				bool isAnswerCell = this.trackMaze.IsAnswerCell(countX, countY) || hasMistakes;
				if (!isAnswerCell)
				{
					specialCellPositionList.Add(new MazeGenerator.CellPosition(countX, countY));
				}
			}
		}

		// Shuffle list
		for (int count = 0; count < specialCellPositionList.Count; count++)
		{
			// Swaps each position with a random index drawn from the whole list.
			int randomIndex = Random.Range(0, specialCellPositionList.Count);
			if (randomIndex != count)
			{
				MazeGenerator.CellPosition placeholder = specialCellPositionList[count];
				specialCellPositionList[count] = specialCellPositionList[randomIndex];
				specialCellPositionList[randomIndex] = placeholder;
			}
		}

		// Eliminate cells too close together, traverse count backward
		for (int count = specialCellPositionList.Count - 1; count > 0; count--)
		{
			for (int innerCount = 0; innerCount < specialCellPositionList.Count; innerCount++)
			{
				if (count != innerCount)
				{
					if (Mathf.Abs(specialCellPositionList[count].x - specialCellPositionList[innerCount].x) +
						Mathf.Abs(specialCellPositionList[count].y - specialCellPositionList[innerCount].y) < 2)
					{
						specialCellPositionList.RemoveAt(count);
						break;
					}
				}
			}
		}

		// The prefab references are deactivated, so instances start inactive and are only shown
		// once SetActive(true) runs after they are positioned.
		foreach (GameObject obj in this.ActivityPrefabs)
			obj.SetActive(false);

		// Build the flower field that leads in
		for (int count = 0; count < specialCellPositionList.Count; count++)
		{
			// The threshold lets almost every remaining cell receive an item.
			if (Random.value < 0.9999f)
			{
				GameObject flowerPrefab = this.ActivityPrefabs[Random.Range(0, this.ActivityPrefabs.Length)];
				GameObject flowerInstance = GameObject.Instantiate(flowerPrefab) as GameObject;
				Vector3 flowerPosition = this.trackCellLocalPosition(specialCellPositionList[count].x, specialCellPositionList[count].y);
				// Overrides the -25 depth from trackCellLocalPosition; controllers found below are
				// moved again to kEnvironmentFlowerZ.
				flowerPosition.z = 0.0f;

				flowerInstance.transform.parent = this.contentTransform;
				flowerInstance.transform.localPosition = flowerPosition;
				// Random quarter turn: 0, 90, 180 or 270 degrees.
				flowerInstance.transform.Rotate(0, 0, Random.Range(0, 4) * 90);
				flowerInstance.SetActive(true);

				EnvironmentFlowerController flowerController = flowerInstance.GetComponentInChildren<EnvironmentFlowerController>();
				if (flowerController != null)
					flowerController.ParallaxManager = this.mazeController.DefaultParallaxManager;
			}
		}

		// Set the parallax manager for the flower field that leads in
		EnvironmentFlowerController[] flowerControllers = this.contentTransform.GetComponentsInChildren<EnvironmentFlowerController>();
		foreach (EnvironmentFlowerController controller in flowerControllers)
		{
			controller.transform.position = new Vector3(controller.transform.position.x, controller.transform.position.y, kEnvironmentFlowerZ);
			controller.ParallaxManager = this.mazeController.DefaultParallaxManager;
		}

		// Add the boulder after the track is built so that it can exist in the track's parent transform
		GameObject boulderInstance = GameObject.Instantiate(this.BoulderPrefab) as GameObject;
		boulderInstance.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
		boulderInstance.transform.parent = this.contentTransform;
		// Entrance (0,0) maps to local (-1280, -1280, -25).
		boulderInstance.transform.localPosition = this.trackCellLocalPosition(entrance.x, entrance.y);
		this.boulder = boulderInstance.GetComponent<AdventureBoulderTrackBoulderController>();
		// Gives the boulder a reference back to this tile.
		this.boulder.TileController = this;

		GameObject gatePrefab = this.GatePrefabs[Random.Range(0, this.GatePrefabs.Length)];
		GameObject gateInstance = GameObject.Instantiate(gatePrefab) as GameObject;
		// A gate chosen at random from GatePrefabs is attached to the tile transition. Its sign
		// shows SignSprite's object, and the goal sign shows a copy with its scale and rotation
		// reset.
		this.addGateToTransition(gateInstance.transform);
		this.gate = gateInstance.GetComponent<AdventureGateController>();
		// The gate's sign and the goal's sign share one handler, so approaching either one can
		// trigger the boulder pan.
		this.gate.OnSignApproached += this.GateSignApproached;
		this.gate.OnOpened += this.GateOpened;
		this.gate.Sign.DisplayItem = this.SignSprite.gameObject;

		GameObject signpostInstance = GameObject.Instantiate(this.SignSprite.gameObject) as GameObject;
		signpostInstance.transform.localScale = Vector3.one;
		signpostInstance.transform.eulerAngles = Vector3.zero;

		// goal is null here if buildTrackMaze did not render the end cell with three walls.
		this.goal.Sign.DisplayItem = signpostInstance;
		this.goal.Sign.OnSignApproached += this.GateSignApproached;
	}

	/// <summary>
	/// Chooses a piece by the cell's wall count: 0 gives a crossing, 1 a T, 2 a straight or a
	/// curve, 3 an end cap or the goal. Any other count places nothing. When canHaveMistakes is
	/// false, only solution cells are rendered. Each positive 90-degree z step turns a piece
	/// counter-clockwise.
	/// </summary>
	protected void buildTrackMaze(bool canHaveMistakes)
	{
		for (int countX = 0; countX < this.trackMaze.Width; countX++)
		{
			for (int countY = 0; countY < this.trackMaze.Height; countY++)
			{
				bool isAnswerCell = this.trackMaze.IsAnswerCell(countX, countY) || canHaveMistakes;
				if (isAnswerCell)
				{
					MazeGenerator.Cell cell = this.trackMaze.CellAt(countX, countY);
					int wallCount = cell.WallCount;

					// Place main object and rotate it to align walls correctly
					Vector3 position = this.trackCellLocalPosition(countX, countY);
					GameObject mainInstance = null;
					switch (wallCount)
					{
						case 0:
							mainInstance = GameObject.Instantiate(this.TrackXPrefab) as GameObject;
							mainInstance.transform.parent = this.contentTransform;
							mainInstance.transform.localPosition = position;
							break;
						case 1:
							mainInstance = GameObject.Instantiate(this.TrackTPrefab) as GameObject;
							mainInstance.transform.parent = this.contentTransform;
							mainInstance.transform.localPosition = position;
							// The closed side sets the angle: south 0, east 90, north 180, west
							// -90. At 0 the T's closed side faces south.
							if (cell.HasWall(MazeGenerator.kSouthWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 0);
							else if (cell.HasWall(MazeGenerator.kEastWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 90);				
							else if (cell.HasWall(MazeGenerator.kNorthWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 180);				
							else
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, -90);											
							break;
						case 2:
							// North and south walls give 0 degrees; west and east walls give 90.
							bool hasStraightPathVertical = cell.HasWall(MazeGenerator.kNorthWall) && cell.HasWall(MazeGenerator.kSouthWall);
							bool hasStraightPathHorizontal = cell.HasWall(MazeGenerator.kWestWall) && cell.HasWall(MazeGenerator.kEastWall);

							if (hasStraightPathVertical || hasStraightPathHorizontal)
							{
								mainInstance = GameObject.Instantiate(this.TrackStraightPrefab) as GameObject;
								mainInstance.transform.parent = this.contentTransform;
								mainInstance.transform.localPosition = position;
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, hasStraightPathVertical ? 0 : 90);
							}
							else
							{
								mainInstance = GameObject.Instantiate(this.TrackCurvePrefab) as GameObject;
								mainInstance.transform.parent = this.contentTransform;
								mainInstance.transform.localPosition = position;
								// The pair of open sides sets the angle: west and south 0, south
								// and east 90, east and north 180, and the remaining pair, north
								// and west, -90.
								if (!cell.HasWall(MazeGenerator.kWestWall) && !cell.HasWall(MazeGenerator.kSouthWall))
								{
									mainInstance.transform.localEulerAngles = new Vector3(0, 0, 0);
								}
								else if (!cell.HasWall(MazeGenerator.kSouthWall) && !cell.HasWall(MazeGenerator.kEastWall))
								{
									mainInstance.transform.localEulerAngles = new Vector3(0, 0, 90);
								}
								else if (!cell.HasWall(MazeGenerator.kEastWall) && !cell.HasWall(MazeGenerator.kNorthWall))
								{
									mainInstance.transform.localEulerAngles = new Vector3(0, 0, 180);
								}
								else
								{
									mainInstance.transform.localEulerAngles = new Vector3(0, 0, -90);
								}
							}
							break;
						case 3:
							// Only the solution's end cell becomes the goal, and its completion
							// event is hooked here; every other dead end gets a plain end piece.
							if (countX == this.trackMaze.Solution.EndCellPosition.x && countY == this.trackMaze.Solution.EndCellPosition.y)
							{
								mainInstance = GameObject.Instantiate(this.TrackGoalPrefab) as GameObject;
								this.goal = mainInstance.GetComponent<AdventureBoulderTrackGoalController>();
								this.goal.OnCompleted += this.OnBoulderCompleted;
							}
							else
							{
								mainInstance = GameObject.Instantiate(this.TrackEndPrefab) as GameObject;
							}

							mainInstance.transform.parent = this.contentTransform;
							mainInstance.transform.localPosition = position;
							// The single open side sets the angle: west 180, south -90, east 0,
							// north 90. At 0 the opening faces east.
							if (!cell.HasWall(MazeGenerator.kWestWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 180);
							else if (!cell.HasWall(MazeGenerator.kSouthWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, -90);
							else if (!cell.HasWall(MazeGenerator.kEastWall))
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 0);
							else
								mainInstance.transform.localEulerAngles = new Vector3(0, 0, 90);
							break;
					}
				}
			}
		}
	}

	protected override IEnumerator OnTileStart()
	{
		yield return StartCoroutine(base.OnTileStart());

		this.gameController.Bug.Actor.IsPushBarrierEnabled = true;
		// The transition stays off until the gate's OnOpened handler, GateOpened, turns it back
		// on.
		this.transitionController.IsEnabled = false;
	}

	protected override IEnumerator OnTileFinished()
	{
		yield return StartCoroutine(base.OnTileFinished());

		// Undoes the push barrier enabled in OnTileStart.
		this.gameController.Bug.Actor.IsPushBarrierEnabled = false;
	}

	/// <summary>
	/// Handler for the goal's OnCompleted event, hooked in buildTrackMaze.
	/// </summary>
	private void OnBoulderCompleted()
	{
		this.goalIsCompleted = true;

		StartCoroutine(this.boulderCompleted());
	}

	private IEnumerator boulderCompleted()
	{
		// Input and tracking are suspended for the whole sequence and restored only at its end.
		// Sequence: sound, narration, a 2-second wait, a pan to the exit cell, opening the gate,
		// then a pan back to the saved camera position.
		this.gameController.IsEnabled = false;
		this.gameController.IsTracking = false;

		this.gameController.AudioManager.Play("Right");
		StartCoroutine(NarrationController.Manager.GoodJob(1.75f)); //Start good job talk

		yield return new WaitForSeconds(2.0f);

		//Pan to the exit gate
		Vector3 fromPosition = this.cameraController.transform.position;
		Vector3 toPosition = this.cameraController.ConstrainPosition(this.CellPosition(this.exitPosition.X, this.exitPosition.Y));
		yield return StartCoroutine(this.cameraController.MoveTo(toPosition, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0f, false));

		yield return StartCoroutine(this.gate.Open(false));

		//Pan back
		yield return StartCoroutine(this.cameraController.MoveTo(fromPosition, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, 0f, false));

		//Start up again
		this.gameController.IsTracking = true;
		this.gameController.IsEnabled = true;
	}

	private Vector3 trackCellLocalPosition(int x, int y)
	{
		Vector3 localPosition = Vector3.zero;
		// Cell centers sit at -1536 + (x + 0.5) * 512, so x = 0 gives -1280 and x = 5 gives 1280.
		localPosition.x = -kTrackMazeWidth / 2.0f + (x + 0.5f) * kTrackCellWidth;
		localPosition.y = -kTrackMazeHeight / 2.0f + (y + 0.5f) * kTrackCellHeight;
		localPosition.z = -25.0f;

		return localPosition;
	}

	private MazeGenerator.CellPosition trackCellForWorldPosition(Vector3 position)
	{
		// Inverse of trackCellLocalPosition: shifts by half the maze, then floor-divides by the
		// cell size. Local x -1280 becomes 256, and 256 / 512 floors to cell 0. Points outside the
		// grid yield -1 or 6 and are not clamped.
		Vector3 localPosition = this.contentTransform.InverseTransformPoint(position);
		localPosition.x += kTrackMazeWidth / 2.0f;
		localPosition.y += kTrackMazeHeight / 2.0f;

		int cellX = Mathf.FloorToInt(localPosition.x / kTrackCellWidth);
		int cellY = Mathf.FloorToInt(localPosition.y / kTrackCellHeight);

		return new MazeGenerator.CellPosition(cellX, cellY);
	}

	public void GateSignApproached(AdventureSignController signController)
	{
		// Only levels below 4 pan the camera to the boulder.
		if ((int)this.gameController.Adventure.Level < 4)
			StartCoroutine(this.locateBoulder(signController));
	}

	private IEnumerator locateBoulder(AdventureSignController signController)
	{
		this.gameController.IsEnabled = false;
		this.gameController.IsTracking = false;

		//Pan to boulder
		yield return new WaitForSeconds(2.0f); //Wait out current dialogue

		Vector3 endPosition = this.boulder.transform.position;
		yield return StartCoroutine(this.HelperPanAndReturn(endPosition));

		this.gameController.IsEnabled = true;

		// Tracking resumes softly for 0.25 seconds before full tracking is restored.
		signController.ResetShowTimer();

		this.gameController.IsTrackingSoft = true;
		yield return new WaitForSeconds(0.25f);
		this.gameController.IsTrackingSoft = false;
		this.gameController.IsTracking = true;
	}

	public void GateOpened()
	{
		this.transitionController.IsEnabled = true;
	}

	public override IEnumerator ShowHelp()
	{
		if (!this.goalIsCompleted)
		{
			// Detect if bug needs to push or not
			Vector3 distanceVector = this.gameController.Bug.transform.position - this.boulder.transform.position;
			distanceVector.z = 0.0f;
			float distanceFromBoulder = distanceVector.magnitude;

			// The bug-to-boulder distance, measured in x and y only, is compared with
			// kCameraPanSpeed to decide whether the bug is at the boulder.
			if (distanceFromBoulder < kCameraPanSpeed)
			{
				// Bug is at the boulder.  Hint at the track
				List<Vector3> pathList = new List<Vector3>();
				pathList.Add(this.gameController.Bug.transform.position);

				MazeGenerator.CellPosition boulderCell = this.trackCellForWorldPosition(this.boulder.transform.position);
				// Re-solves from the boulder's current cell so the hint follows the remaining
				// route. The hint path starts at the bug and passes through the world center of
				// each solution cell.
				this.trackMaze.Solution.StartCellPosition = boulderCell;
				this.trackMaze.Resolve();

				for (int count = 0; count < this.trackMaze.Solution.CellPositionCount; count++)
				{
					Vector3 trackPosition = this.trackCellLocalPosition(this.trackMaze.Solution.CellPositionArray[count].x, this.trackMaze.Solution.CellPositionArray[count].y);
					trackPosition = this.contentTransform.TransformPoint(trackPosition);
					pathList.Add(trackPosition);
				}

				Vector3[] path = pathList.ToArray();
				path = PathController.EqualizeBezierPath(path, 100.0f);

				yield return StartCoroutine(this.HelperPathShow(path, -26.0f, true));
			}
			else
			{
				// Bug is out of range.  Hint at a path to the boulder
				List<Vector3> pathList = new List<Vector3>();
				// Bug out of range: a straight two-point path to the boulder.
				pathList.Add(this.gameController.Bug.transform.position);
				pathList.Add(this.boulder.transform.position);

				Vector3[] path = pathList.ToArray();
				path = PathController.EqualizeBezierPath(path, 100.0f);

				yield return StartCoroutine(this.HelperPathShow(path, -26.0f, true));
			}
		}
		else
		{
			// After completion, the hint points from the bug to the exit cell, drawn at depth -30
			// instead of -26.
			Vector3 exitPosition = this.CellPosition(this.ExitPosition.X, this.ExitPosition.Y);

			Vector3[] path = new Vector3[2];
			path[0] = this.gameController.Bug.transform.position;
			path[1] = exitPosition;

			path = PathController.EqualizeBezierPath(path, 100.0f);

			yield return StartCoroutine(this.HelperPathShow(path, -30.0f));
		}
	}

	public void BoulderApproached()
	{
		// Public entry point; the push narration starts only on the first call.
		if (!this.hasNarrated)
		{
			StartCoroutine(NarrationController.Manager.BoulderPush(0.25f));
			this.hasNarrated = true;
		}
	}
}
