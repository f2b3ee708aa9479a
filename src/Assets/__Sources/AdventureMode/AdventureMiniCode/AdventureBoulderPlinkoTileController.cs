/*
 * Builds and runs a tile where boulders roll across a maze while the bug collects scattered goal
 * pieces and then leaves through a gate. OnTileBuild scales difficulty from the adventure level,
 * rotates the content, carves a 5x5 maze and places the gate, rocks, optional bombers and the
 * navigation grid, then fills the lane with boulders. OnTileStart locks input, starts the endless
 * launch loop, hooks bug collisions and introduces the goal, whose pieces fly to shuffled goal
 * positions. Completing the goal opens the gate, and GateOpened re-enables the transition disabled
 * at start.
 */
using UnityEngine;
using System.Collections;

public class AdventureBoulderPlinkoTileController : AdventureTileController {
	/// <summary>
	/// Defaults only; OnTileBuild overwrites every leveling field from the adventure level before
	/// anything reads them.
	/// </summary>
	protected float levelingLaunchDelay = 0.2f;
	protected float levelingBoulderForce = 1500f;
	protected float levelingBomberPercent = 0f;
	protected float levelingBomberAttackDelay = 0f;
	protected float levelingBomberTurnSpeed = 0f;
	protected CollectionGoalController.SizeEnum levelingGoalSize;

	public static TileMetaDataStruct MetaData { get {
		return new TileMetaDataStruct(TileIdEnum.BoulderPlinkoTileId, TileIdEnum.BoulderPlinkoTileId, 1, LevelEnum.SilverLevel, false, false, false, "FastStyle");
	} }
		
	//# Content References
	
	public Transform LaunchPoint;
	public PathController GoalPositions;
	public PathController RockPositions;

	public GameObject BoulderPrefab;
	public GameObject[] RockPrefabs;
	public GameObject CollectionGoalPrefab;
	public GameObject CollectionPiecePrefab;
	public GameObject[] GatePrefabs;
	
	//# Content Cache
	
	protected 							Transform 						contentTransform;
	protected 							AdventureGateController 		gate;
	protected							GameObject						goalObject;
	protected 							CollectionGoalController 		collectionGoal;
	protected							Transform[]						collectionPieces;
	protected							Vector3							launchLocalPosition = Vector3.zero;
	protected							Vector3[]						goalPositions;
	protected 							Vector3[]						navigationGrid;
	protected							Vector3							boulderDirection = Vector3.zero;
	
	//# Event Handling Methods
	
	protected override void OnTileBuild() {
		//update leveling status
		float levelingPercent = Mathf.Clamp01((int)gameController.Adventure.Level / 5f);
		levelingLaunchDelay = ((1f - levelingPercent) * 1.25f) + 0.5f;
		levelingBoulderForce = (800f * levelingPercent) + 700f;
		levelingBomberPercent = levelingPercent * 0.8f;
		levelingBomberAttackDelay = ((1f - levelingPercent) * (2f)) + 0.25f;
		levelingBomberTurnSpeed = levelingPercent * (180f);
		// Levels not listed in the switch keep this quarter size.
		levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
		switch(gameController.Adventure.Level) {
			case LevelEnum.WoodLevel: levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize; break;
			case LevelEnum.CopperLevel: levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize; break;
			case LevelEnum.SilverLevel: levelingGoalSize = CollectionGoalController.SizeEnum.OneSixthSize; break;
			case LevelEnum.PlatinumLevel: levelingGoalSize = CollectionGoalController.SizeEnum.OneSixthSize; break;
			case LevelEnum.GoldLevel: levelingGoalSize = CollectionGoalController.SizeEnum.OneEighthSzie; break;
		}
		
		//determine appropriate exit position
		exitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);
		
		
		//determine the maze rotation
		contentTransform = transform.FindChild("Content");
		// Stays UnknownSide for any other entry side, which leaves the rotation unchanged and
		// skips the edge-wall pass below.
		TileSideEnum boulderSide = TileSideEnum.UnknownSide;
		switch(EntrySide) {
			case TileSideEnum.WestSide:
			case TileSideEnum.EastSide:
				contentTransform.eulerAngles = new Vector3(0f, 0f, 180f);
				boulderSide = TileSideEnum.NorthSide;
				break;
			case TileSideEnum.NorthSide:
				contentTransform.eulerAngles = new Vector3(0f, 0f, 90f);
				boulderSide = TileSideEnum.EastSide;
				break;
			case TileSideEnum.SouthSide:
				contentTransform.eulerAngles = new Vector3(0f, 0f, -90f);
				boulderSide = TileSideEnum.WestSide;
				break;
		}
		// The content's local +Y axis in world space, scale included; after the rotation it points
		// along the boulder lane, and every boulder chases along it.
		boulderDirection = contentTransform.TransformPoint(new Vector3(0f, 1f, 0f)) - contentTransform.position;
		
		//generate the maze
		MazeGenerator.Maze maze = new MazeGenerator.Maze(5, 5);
		maze.KnockDownInnerWalls();
		
		//prevent windy
		switch(boulderSide) {
			case TileSideEnum.SouthSide:
			case TileSideEnum.NorthSide:
				for(int x = 0; x < maze.Width; x++) {
					// Opens the outer walls on both ends of the boulder axis, so boulders can
					// enter and leave the grid on every row or column.
					maze.KnockDownWall(x, maze.Height - 1, MazeGenerator.Cell.NorthWall);
					maze.KnockDownWall(x, 0, MazeGenerator.Cell.SouthWall);
				}
				break;
			case TileSideEnum.EastSide:
			case TileSideEnum.WestSide:
				for(int y = 0; y < maze.Height; y++) {
					maze.KnockDownWall(0, y, MazeGenerator.Cell.WestWall);
					maze.KnockDownWall(maze.Width - 1, y, MazeGenerator.Cell.EastWall);
				}
				break;
		}
		
		//prevent windy for entry and exit sides
		switch(EntrySide) {
			// Opens the outer wall of the entry cell, and below that of the exit cell, on the side
			// the tile connects through.
			case TileSideEnum.NorthSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.Cell.NorthWall); break;
			case TileSideEnum.SouthSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.Cell.SouthWall); break;
			case TileSideEnum.EastSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.Cell.EastWall); break;
			case TileSideEnum.WestSide: maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.Cell.WestWall); break;
		}
		switch(ExitSide) {
			case TileSideEnum.NorthSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.Cell.NorthWall); break;
			case TileSideEnum.SouthSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.Cell.SouthWall); break;
			case TileSideEnum.EastSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.Cell.EastWall); break;
			case TileSideEnum.WestSide: maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.Cell.WestWall); break;
		}
		
		//build the maze
		mazeController.Build(new Vector2(5120f, 5120f), maze);

		
		//build the rest of the tile
		base.OnTileBuild();
		
		//build gate
		GameObject gatePrefab = GatePrefabs[Random.Range(0, GatePrefabs.Length)];
		GameObject gateObject = Instantiate(gatePrefab) as GameObject;
		Transform gateTransform = gateObject.transform;
		addGateToTransition(gateTransform);
		gate = gateObject.GetComponent<AdventureGateController>();
		gate.OnSignApproached += GateSignApproached;
		gate.OnOpened += GateOpened;
		
		launchLocalPosition = LaunchPoint.localPosition;
		goalPositions = GoalPositions.Points(-50f);
		ParallaxManager localParallaxManager = gameController.CameraController.GetComponent<ParallaxManager>();
		Vector3[] rockPositions = RockPositions.Points(kEnvironmentRockZ);
		// Rock spots within 800 units of the gate are dropped; the filtered list is also what the
		// navigation grid avoids below.
		rockPositions = PathController.NavigationGridRemoveNear(rockPositions, new Vector3[] { gate.transform.position }, 800f);
		foreach(Vector3 rockPosition in rockPositions) {
			//create rock
			GameObject rockPrefab = RockPrefabs[Random.Range(0, RockPrefabs.Length)];
			GameObject rockObject = Instantiate(rockPrefab) as GameObject;
			rockObject.SetActive(true);
			rockObject.transform.parent = contentTransform;
			rockObject.transform.position = rockPosition;
			rockObject.transform.Rotate(0f, 0f, Random.Range(0, 360));
			rockObject.GetComponent<ShadowController>().ParallaxManager = localParallaxManager;
			AdventureBoulderPlinkoBomberController bomberController = rockObject.GetComponentInChildren<AdventureBoulderPlinkoBomberController>();
			// A bomber survives with probability levelingBomberPercent; at percent 0 nearly every
			// bomber is destroyed and the rock stays plain.
			if (Random.value > levelingBomberPercent) {
				Destroy(bomberController.gameObject);
				continue;
			}
			bomberController.AttackDelay = levelingBomberAttackDelay;
			bomberController.TurnSpeed = levelingBomberTurnSpeed;
		}
		
		//create navigation
		navigationGrid = PathController.NavigationGridCreate(BottomLeft, new Vector2(5120f, 5120f), new Vector2(256f, 256f));
		// Grid points within 300 units of a rock are removed, so help paths in ShowHelp route
		// around rocks.
		navigationGrid = PathController.NavigationGridRemoveNear(navigationGrid, rockPositions, 300f);
		
		// Must come last: prelaunch reads launchLocalPosition and levelingLaunchDelay, both set
		// above.
		prelaunch();
	}
	
	protected override IEnumerator OnTileStart() {
		yield return StartCoroutine(base.OnTileStart());

		// Input stays off from here until the goal pieces have been distributed; the transition
		// stays off until the gate opens.
		gameController.IsEnabled = false;
		StartCoroutine(launch());
		gameController.Bug.GetComponent<BugHitController>().CollisionEnter += BugCollisionEnter;
		transitionController.IsEnabled = false;
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(goalIntroduce());
		gameController.IsEnabled = true;
	}
	
	protected override IEnumerator OnTileExited() {
		yield return StartCoroutine(base.OnTileExited());
		// Undoes the subscription made in OnTileStart so the shared bug does not keep calling into
		// this tile.
		gameController.Bug.GetComponent<BugHitController>().CollisionEnter -= BugCollisionEnter;
		yield break;
	}
	
	protected IEnumerator goalIntroduce() {
		//start with the appropriate options
		goalObject = Instantiate(CollectionGoalPrefab) as GameObject;
		goalObject.transform.parent = transform;
		// Starts at zero scale at the bug's position; collectionGoal.Show is expected to grow it.
		goalObject.transform.localScale = Vector3.zero;
		Vector3 goalPosition = gameController.Bug.transform.position;
		goalPosition.z = -1190f;
		goalObject.transform.position = goalPosition;
		collectionGoal = goalObject.GetComponent<CollectionGoalController>();
		collectionGoal.PropertyBag = gameController.PropertyBag;
		collectionGoal.OnCompleted += OnGoalCompleted;
		collectionGoal.Size = levelingGoalSize;
		collectionPieces = collectionGoal.CreatePieces();

		audioManager.Play("Pop");
		yield return StartCoroutine(collectionGoal.Show());

		// Shuffled each intro; piece i goes to position i, so there must be at least as many goal
		// positions as pieces.
		goalPositions = PathController.RandomizePositions(goalPositions);
		for(int i = 0; i < collectionPieces.Length; i++) {
			StartCoroutine(goalPieceDistribute(collectionPieces[i], goalPositions[i]));
			// Pieces leave 0.15 s apart, and each flight runs as its own coroutine.
			yield return new WaitForSeconds(0.15f);
		}

		yield return new WaitForSeconds(0.35f);
		gameController.PropertyBag.AddItem("CollectionGoal", goalObject, new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero);
		
		//get a good item to display at the gate
		GameObject pieceCopy = Instantiate(collectionPieces[0].gameObject) as GameObject;
		tk2dSprite pieceCopySprite = pieceCopy.GetComponentInChildren<tk2dSprite>();
		Bounds pieceCopySpriteBounds = pieceCopySprite.GetBounds();
		pieceCopySprite.transform.localPosition = -pieceCopySpriteBounds.center;
		gate.SignDisplayItem = pieceCopy;
	}
	
	private IEnumerator goalPieceDistribute(Transform pieceTransform, Vector3 worldPosition) {
		pieceTransform.parent = transform;
		CollectionGoalPieceController pieceController = pieceTransform.GetComponent<CollectionGoalPieceController>();
		pieceController.OnTrigger += OnGoalTrigger;
		pieceController.ParallaxManager = mazeController.DefaultParallaxManager;
		Vector3 piecePosition = pieceTransform.position;
		piecePosition.z = kEnvironmentAirborneZ;
		pieceTransform.position = piecePosition;
		
		// A random pitch from kCameraShowDuration up to 2 gives each whoosh a different sound.
		float pitch = Random.Range(kCameraShowDuration, 2f);
		audioManager.Play("Whoosh", pitch);
		
		float distance = (pieceTransform.position - worldPosition).magnitude;
		// Flies at 6000 units per second, so a piece 3000 units away lands after 0.5 s.
		float duration = distance / 6000f;
		
		worldPosition.z = kEnvironmentAirborneZ;
		yield return StartCoroutine(Vector3Easing.MoveTo(pieceTransform, worldPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		// Flies at airborne height, then drops to rock height once it arrives.
		worldPosition.z = kEnvironmentRockZ;
		pieceTransform.position = worldPosition;
		
		// The piece is turned off for one frame and back on after landing at its new height.
		pieceTransform.gameObject.SetActive(false);
		yield return null;
		pieceTransform.gameObject.SetActive(true);
	}
	
	//# Event Handling Methods
	
	public void OnGoalCompleted() {
		// Three coroutines run side by side: the goal returns and hides, the gate opens, and
		// narration plays.
		StartCoroutine(returnCollection());
		StartCoroutine(gate.Open(false));
		StartCoroutine(NarrationController.Manager.GoodJob(1.25f));
	}

	public void OnGoalTrigger(CollectionGoalPieceController piece, Collider other) {
		// Only the collider named "Bug" collects a piece; anything else that touches it is
		// ignored.
		if (other.name != "Bug") {
			return;
		}
		
		StartCoroutine(collectionGoal.AddPiece(piece));
		audioManager.Play("Pop");
	}

	private void BugCollisionEnter(Collision obj) {
		// Any collision the bug reports while this tile is active counts as a hit, whatever it
		// struck.
		gameController.Bug.Actor.Hit();
	}
	
	//# Content Methods
	
	private void prelaunch() {
		// The lane runs from launch y to its mirror -y, so its length is twice -y. With launch y
		// -2560 and delay 1.25, boulders are spaced 687.5 apart, giving 7 at y = 687.5 up to
		// 4812.5.
		float rangeY = -launchLocalPosition.y * 2f;
		float stepDistance = levelingLaunchDelay * 550f;
		Vector3[] rockPositions = RockPositions.Points(0f);
		
		for(float y = stepDistance; y < rangeY; y += stepDistance) {
			bool isValid = false;
			Vector3 startLocalPosition = Vector3.zero;
			Vector3 endLocalPosition = Vector3.zero;
			// Re-rolls x until the start point is at least 200 units from every rock, measured in
			// x and y only.
			while(!isValid) {
				isValid = true;
				startLocalPosition = launchLocalPosition;
				// x is drawn between the launch x and its mirror -x across the lane.
				startLocalPosition.x = startLocalPosition.x + Random.Range(0f, -startLocalPosition.x * 2f);
				endLocalPosition = startLocalPosition;
				endLocalPosition.y *= -1f;
				Vector3 startPosition = startLocalPosition + new Vector3(0f, y, 0f);
				for(int i = 0; i < rockPositions.Length; i++) {
					Vector3 diff = rockPositions[i] - startPosition;
					diff.z = 0f;
					if (diff.magnitude < 200) {
						isValid = false;
						break;
					}
				}
			}
			
			StartCoroutine(launchBoulder(startLocalPosition, endLocalPosition, y));
		}
	}
	
	/// <summary>
	/// Runs for the tile's lifetime, spawning one boulder at the lane start every
	/// levelingLaunchDelay seconds.
	/// </summary>
	private IEnumerator launch() {
		while(true) {
			yield return new WaitForSeconds(levelingLaunchDelay);
			Vector3 startLocalPosition = launchLocalPosition;
			startLocalPosition.x = startLocalPosition.x + Random.Range(0f, -startLocalPosition.x * 2f);
			Vector3 endLocalPosition = startLocalPosition;
			endLocalPosition.y *= -1f;
			
			StartCoroutine(launchBoulder(startLocalPosition, endLocalPosition, 0f));
		}
	}
	
	private IEnumerator launchBoulder(Vector3 startLocalPosition, Vector3 endLocalPosition, float offset) {
		startLocalPosition = startLocalPosition + new Vector3(0f, offset, 0f);
		
		//create boulder
		GameObject boulder = Instantiate(BoulderPrefab) as GameObject;
		boulder.transform.parent = contentTransform;
		boulder.transform.localPosition = startLocalPosition;
		AdventureBoulderPlinkoBoulderController boulderController = boulder.GetComponent<AdventureBoulderPlinkoBoulderController>();
		boulderController.ChaseForce = levelingBoulderForce;
		boulderController.Chase(boulderDirection);
		Vector3 startScale = new Vector3(0.6f, 0.6f, 0.6f);
		Vector3 endScale = new Vector3(0.5f, 0.5f, 0.5f);
		// A nonzero offset marks a boulder from prelaunch, which starts already at its final 0.5
		// scale. A fresh boulder starts at 0.6 and shrinks after 0.6 s.
		if(offset != 0f) {
			startScale = endScale;
		}
		boulder.transform.localScale = startScale;

		if(offset == 0f) {
			yield return new WaitForSeconds(0.6f);
			
			StartCoroutine(Vector3Easing.ScaleTo(boulder.transform, endScale, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad));
		}
	}
	
	//## Gate Sign Methods
	
	public void GateSignApproached(AdventureSignController signController) {
		bool isGoalVisible = !collectionGoal.IsDone;
		// The sign leads to a piece only while the goal is unfinished and the level's integer
		// value is below 4.
		bool didSignFlip = (int)gameController.Adventure.Level < 4;
		if (isGoalVisible && didSignFlip) {
			StartCoroutine(locatePiece(signController));
		}
	}
	
	private Transform closestCollectionGoal() {
		Transform closestGoal = null;
		// -1 marks "nothing found yet". Squared distances are compared, which keeps the same order
		// as real distances.
		float closestDistance = -1f;
		foreach(Transform piece in collectionPieces) {
			CollectionGoalPieceController pieceController = piece.GetComponent<CollectionGoalPieceController>();
			// Pieces whose collider is disabled are skipped; if every piece is skipped the result
			// is null.
			if (!pieceController.collider.enabled) {
				continue;
			}
			
			float distance = (piece.position - gameController.Bug.transform.position).sqrMagnitude;
			if ((distance < closestDistance) || (closestDistance == -1f)) {
				closestDistance = distance;
				closestGoal = piece;
			}
		}
		return closestGoal;
	}
	
	private IEnumerator locatePiece(AdventureSignController signController) {
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		// Input and camera tracking are held for 2 s before the camera pans to the nearest piece
		// and back.
		yield return new WaitForSeconds(2f);
		
		Transform piece = closestCollectionGoal();
		Vector3 endPosition = cameraController.ConstrainPosition(piece.position);
		yield return StartCoroutine(HelperPanAndReturn(endPosition));
		
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
		// Restarts the sign's timer once control is back with the player.
		signController.ResetShowTimer();
	}
	
	public void GateOpened() {
		transitionController.IsEnabled = true;
	}

	private IEnumerator returnCollection() {
		gameController.AudioManager.Play("Right");
		yield return StartCoroutine(gameController.PropertyBag.RemoveItemToCenter("CollectionGoal"));
		yield return new WaitForSeconds(0.5f);
		
		audioManager.Play("Pop");
		yield return StartCoroutine(collectionGoal.Hide());
	}
	
	//# Tips Methods
	
	public override IEnumerator ShowHelp() {
		if (!collectionGoal.IsDone) {
			Transform piece = closestCollectionGoal();
			Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, gameController.Bug.transform.position, piece.transform.position, -50f);
			path = PathController.EqualizeBezierPath(path, 150f);
			// Both branches route through the rock-free navigation grid, to the nearest open piece
			// or, once the goal is done, to the exit cell.
			path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
			yield return StartCoroutine(HelperPathShow(path, -20f, false));
		} else {
			Vector3 exitCellPosition = mazeController.PositionOfCell(exitPosition.X, exitPosition.Y);
			Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, gameController.Bug.transform.position, exitCellPosition, -50f);
			path = PathController.EqualizeBezierPath(path, 150f);
			path = PathController.ModifyPath(path, 0, path.Length - 1, true, true);
			yield return StartCoroutine(HelperPathShow(path, -20f, false));
		}
	}
}
