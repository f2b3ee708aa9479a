/*
 * Runs a tile where boulders chase the bug on its way from the entry cell to the exit cell.
 * OnTileBuild reads the adventure level to choose how many boulders to spawn and whether a
 * collection goal and gate appear, then sets the Level property, which tunes boulder speed and
 * retreat time. OnTileStart subscribes to the bug's collisions and, when there are goals, scatters
 * goal pieces while the game is paused; the exit transition stays disabled until the gate opens.
 * Each bug hit sends the boulders back to shuffled spawn points, and every kHitsToLevelDown hits
 * lower the level by one step.
 */
using System;
using System.Collections;
using UnityEngine;

public class AdventureBoulderRunTileController : AdventureTileEmptyController
{
    /// <summary>
    /// Hits counted since the last Level change; reaching this value drops Level by one, and the
    /// Level setter resets the counter.
    /// </summary>
    private const int kHitsToLevelDown = 2;
	
	// Editor variables
	public GameObject SafeStart;
	public PathController GoalPositions;
	public GameObject BoulderPrefab;
	public GameObject CollectionGoalPrefab;
	public GameObject CollectionPiecePrefab;
	public GameObject[] GatePrefabs;

	// Tile meta data
	public static TileMetaDataStruct MetaData
	{
		get { return new TileMetaDataStruct(TileIdEnum.BoulderRunTileId, TileIdEnum.BoulderRideTileId, 1, LevelEnum.NONE, false, true, true, "FastStyle"); }
	}

	// Tile data
	private AdventureBoulderRideBoulderController[] enemies;
	/// <summary>
	/// Spawn points read from Content/EnemyPoints. It must hold at least levelingEnemyCount
	/// entries, and retreat shuffles it in place.
	/// </summary>
	private Vector3[] enemyPositions;
    private LevelEnum levelingLevel;
    private int levelingEnemyCount;
    private bool levelingHasGoals;
    private int levelingHitsSinceLeveling;
    private CollectionGoalController.SizeEnum levelingGoalSize;
	private AdventureGateController gate;
	private GameObject goalObject;
	private CollectionGoalController collectionGoal;
	private Transform[] collectionPieces;
	/// <summary>
	/// Start values only; the Level setter replaces both during OnTileBuild.
	/// </summary>
	private float levelingRetreatDuration = 4.0f;
	private float levelingAttackForce = 1500.0f;

	protected override void OnTileBuild()
	{
		// Call base
		base.OnTileBuild();

        // Set variables based on level
        switch (gameController.Adventure.Level)
        {
        // A level not listed here leaves levelingEnemyCount at 0 and levelingHasGoals false, so no
        // boulders or gate are created.
        case LevelEnum.WoodLevel:
            levelingHasGoals = false;
            levelingEnemyCount = 2;
			break;
        case LevelEnum.CopperLevel:
            levelingHasGoals = true;
            levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
            levelingEnemyCount = 2;
			break;
        case LevelEnum.SilverLevel:
            levelingHasGoals = true;
            levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
            levelingEnemyCount = 3;
			break;
        case LevelEnum.PlatinumLevel:
            levelingHasGoals = true;
            levelingGoalSize = CollectionGoalController.SizeEnum.OneSixthSize;
            levelingEnemyCount = 4;
			break;
        case LevelEnum.GoldLevel:
            levelingHasGoals = true;
            levelingGoalSize = CollectionGoalController.SizeEnum.OneEighthSzie;
            levelingEnemyCount = 4;
			break;
        }
		
		// Position safe block
		SafeStart.transform.position = CellPosition(EntryPosition.X, EntryPosition.Y);
		
		// Rotate content to match the entry position
		Transform contentTransform = transform.FindChild("Content");
		// A SouthSide entry, or any side not listed, leaves the content unrotated.
		switch (EntrySide)
		{
		case TileSideEnum.NorthSide: contentTransform.Rotate(0.0f, 0.0f, 180.0f); break;
		case TileSideEnum.EastSide: contentTransform.Rotate(0.0f, 0.0f, 90.0f); break;
		case TileSideEnum.WestSide: contentTransform.Rotate(0.0f, 0.0f, -90.0f); break;
		}
		
		// Remove blocks near start and finish
		Transform obstaclesTransform = transform.FindChild("Content/Obstacles");
		// Deletes obstacles within 500 units of the entry and exit cells so they don't sit on
		// either opening.
		RemoveTransformsCloseToPosition(obstaclesTransform, CellPosition(EntryPosition.X, EntryPosition.Y), 500.0f);
		RemoveTransformsCloseToPosition(obstaclesTransform, CellPosition(ExitPosition.X, ExitPosition.Y), 500.0f);
		
		// Setup obstacles
		ParallaxManager parallaxManager = Camera.main.GetComponent<ParallaxManager>();
		DesertObstacleController[] obstacles = obstaclesTransform.GetComponentsInChildren<DesertObstacleController>();
		foreach (DesertObstacleController obstacle in obstacles)
		{
			obstacle.AudioManager = audioManager;
			obstacle.GetComponent<ShadowController>().ParallaxManager = parallaxManager;
			// Moves each obstacle along z only, by the gap between its depth and
			// kEnvironmentFlowerZ, so its depth ends up at that constant.
			obstacle.transform.Translate(0.0f, 0.0f, kEnvironmentFlowerZ - obstacle.transform.position.z);
		}
		
		// Get points for boulders
		Transform enemiesPositionsTransform = transform.FindChild("Content/EnemyPoints");
		enemyPositions = GetPositions(enemiesPositionsTransform, false, true, false);

		// Create boulders
		enemies = new AdventureBoulderRideBoulderController[levelingEnemyCount];
		// Boulders start with a force of 50, but the Level assignment at the end of this method
		// overwrites TrackForce. That assignment must stay after this array is built, because the
		// setter loops over enemies.
		for (int i = 0; i < levelingEnemyCount; i++)
			enemies[i] = AddEnemy(enemyPositions[i], 50.0f);
		
		// Create gate
		if (levelingHasGoals)
		{
			// Instantiate gate
			GameObject gatePrefab = GatePrefabs[UnityEngine.Random.Range(0, GatePrefabs.Length)];
			GameObject gateObject = Instantiate(gatePrefab) as GameObject;
			addGateToTransition(gateObject.transform);
			gate = gateObject.GetComponent<AdventureGateController>();
			// Sign approaches show hints toward pieces, and opening the gate turns the exit
			// transition back on.
			gate.OnSignApproached += GateSignApproached;
			gate.OnOpened += GateOpened;
		}

		// Reset level
		Level = gameController.Adventure.Level;
	}

	private LevelEnum Level
	{ 
		get { return levelingLevel; }
		set
		{
			// Clamps at the lowest level, so repeated Level-- at WoodLevel just resets the hit
			// counter.
			if (value < LevelEnum.WoodLevel)
				value = LevelEnum.WoodLevel;
			levelingLevel = value;
			levelingHitsSinceLeveling = 0;

			// For example, at SilverLevel boulders retreat for 5 s and track with 2000. After two
			// hits Level becomes CopperLevel, giving 6 s and 1500.
			switch (levelingLevel)
			{
			case LevelEnum.WoodLevel:
				levelingRetreatDuration = 8.0f;
				levelingAttackForce = 1500.0f;
				break;
			case LevelEnum.CopperLevel:
                levelingRetreatDuration = 6.0f;
                levelingAttackForce = 1500.0f;
				break;
			case LevelEnum.SilverLevel:
                levelingRetreatDuration = 5.0f;
                levelingAttackForce = 2000.0f;
				break;
			case LevelEnum.PlatinumLevel:
                levelingRetreatDuration = 4.0f;
                levelingAttackForce = 2300.0f;
				break;
			case LevelEnum.GoldLevel:
                levelingRetreatDuration = 3.0f;
                levelingAttackForce = 2700.0f;
				break;
			}

			// Configure enemies
			foreach (AdventureBoulderRideBoulderController enemy in enemies)
				enemy.TrackForce = levelingAttackForce;
		}
	}

	protected override IEnumerator OnTileStart()
	{
		// Call base
		base.OnTileStart();

		// Pause game
		gameController.IsEnabled = false;
		// Paired with the unsubscribe in OnTileFinished; without it, hits on later tiles would
		// still reach this handler.
		gameController.Bug.GetComponent<BugHitController>().CollisionEnter += BugCollisionEnter;

		// Show goals
		if (levelingHasGoals)
		{
			// Keeps the exit closed until GateOpened re-enables the transition, which happens only
			// after the goal is completed.
			transitionController.IsEnabled = false;
			yield return new WaitForSeconds(0.5f);
			yield return StartCoroutine(goalIntroduce());
		}
			
		// Un-pause game
		gameController.IsEnabled = true;
	}

	/// <summary>
	/// Unsubscribes from collisions and sends the boulders back with a 999 s retreat, which keeps
	/// them away for the rest of the tile.
	/// </summary>
	protected override IEnumerator OnTileFinished()
	{
		// Call base
		base.OnTileFinished();
		gameController.Bug.GetComponent<BugHitController>().CollisionEnter -= BugCollisionEnter;
		
		// Stop enemies
		retreat(999.0f);
		yield break;
	}
	
	// Introduce the goal pieces
	protected IEnumerator goalIntroduce()
	{
		// Get goal piece positions
		Vector3[] goalPositions = GoalPositions.Points(-50.0f);
		goalPositions = PathController.RandomizePositions(goalPositions);

		// Spawn goal
		goalObject = Instantiate(CollectionGoalPrefab) as GameObject;
		goalObject.transform.parent = transform;
		// The goal starts at zero scale, placed at the bug's x and y with a fixed depth.
		goalObject.transform.localScale = Vector3.zero;

		// Position at player
		Vector3 goalPosition = gameController.Bug.transform.position;
		goalPosition.z = -1190.0f;
		goalObject.transform.position = goalPosition;

		// Configure goal
		collectionGoal = goalObject.GetComponent<CollectionGoalController>();
		collectionGoal.PropertyBag = gameController.PropertyBag;
		collectionGoal.OnCompleted += OnGoalCompleted;
		collectionGoal.Size = levelingGoalSize;

		// Create pieces
		collectionPieces = collectionGoal.CreatePieces();
		audioManager.Play("Pop");

		// Show goal panel
		yield return StartCoroutine(collectionGoal.Show());

		// Transition pieces to goal positions
		for (int i = 0; i < collectionPieces.Length; i++)
		{
			// Start distribute
			StartCoroutine(goalPieceDistribute(collectionPieces[i], goalPositions[i]));

			// Wait interval
			yield return new WaitForSeconds(0.15f);
		}

		// Wait a little
		yield return new WaitForSeconds(0.35f);

		// Add collection goal to property bag
		gameController.PropertyBag.AddItem(CollectionGoalController.kPropertyBagItemName, goalObject, new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero);

		// Add goal to sign
		GameObject pieceCopy = Instantiate(collectionPieces[0].gameObject) as GameObject;
		tk2dSprite pieceCopySprite = pieceCopy.GetComponentInChildren<tk2dSprite>();
		Bounds pieceCopySpriteBounds = pieceCopySprite.GetBounds();
		pieceCopySprite.transform.localPosition = -pieceCopySpriteBounds.center;
        gate.SignDisplayItem = pieceCopy;
	}

	/// <summary>
	/// Reparents the piece to the tile and hooks its trigger. It then flies the piece at airborne
	/// depth to its target and sets it down at rock depth.
	/// </summary>
	private IEnumerator goalPieceDistribute(Transform pieceTransform, Vector3 worldPosition)
	{
		// Set parent
		pieceTransform.parent = transform;
		
		// Get controller
		CollectionGoalPieceController pieceController = pieceTransform.GetComponent<CollectionGoalPieceController>();
		pieceController.OnTrigger += OnGoalTrigger;
		pieceController.ParallaxManager = mazeController.DefaultParallaxManager;
		
		// Position and play sound
		Vector3 piecePosition = pieceTransform.position;
		piecePosition.z = kEnvironmentAirborneZ;
		pieceTransform.position = piecePosition;
		float pitch = UnityEngine.Random.Range(kCameraShowDuration, 2.0f);
		audioManager.Play("Whoosh", pitch);
		
		// Animate
		float distance = (pieceTransform.position - worldPosition).magnitude;
		// The piece flies at a fixed speed of 6000 units per second, so 3000 units away takes 0.5
		// s.
		float duration = distance / 6000.0f;
		worldPosition.z = kEnvironmentAirborneZ;
		yield return StartCoroutine(Vector3Easing.MoveTo(pieceTransform, worldPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad));
		worldPosition.z = kEnvironmentRockZ;
		pieceTransform.position = worldPosition;
		
		// Force recalculation of shadow planes
		pieceTransform.gameObject.SetActive(false);
		yield return null;
		pieceTransform.gameObject.SetActive(true);
	}
	
	public void OnGoalCompleted()
	{
		// Play sound effect
		StartCoroutine(NarrationController.Manager.GoodJob(0.25f));

		// Return the property bag item
		StartCoroutine(returnCollection());

		// Open gate
		StartCoroutine(gate.Open(false));
	}

	public void OnGoalTrigger(CollectionGoalPieceController piece, Collider other)
	{
		// Only the bug collects pieces; other colliders entering the trigger are ignored.
		if (other.name == "Bug")
		{
			StartCoroutine(collectionGoal.AddPiece(piece));
			audioManager.Play("Pop");
		}
	}
	
	public void GateSignApproached(AdventureSignController signController)
	{
		// Show hint to the closest piece while the goal is not complete
		if (!collectionGoal.IsDone && gameController.Adventure.Level < LevelEnum.GoldLevel)
			StartCoroutine(locatePiece(signController));
	}
	
	/// <summary>
	/// Returns the uncollected piece nearest the bug, where a piece still counts if its collider is
	/// enabled. It returns null when none is left. -1 marks that no distance has been taken yet,
	/// and squared distances skip the square root.
	/// </summary>
	private Transform closestCollectionPiece()
	{
		Transform result = null;
		float closestDistanceSquared = -1.0f;
		foreach (Transform traverseTransform in collectionPieces)
		{
			// Check if piece has been added
			CollectionGoalPieceController pieceController = traverseTransform.GetComponent<CollectionGoalPieceController>();
			if (pieceController.collider.enabled)
			{
				float distanceSquared = (traverseTransform.position - gameController.Bug.transform.position).sqrMagnitude;
				if (distanceSquared < closestDistanceSquared || closestDistanceSquared == -1.0f)
				{
					closestDistanceSquared = distanceSquared;
					result = traverseTransform;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Pauses play and camera tracking for 2 s and pans the camera to the nearest piece and back.
	/// It then resumes play and restarts the sign's show timer.
	/// </summary>
	private IEnumerator locatePiece(AdventureSignController signController)
	{
		// Pause game
		gameController.IsEnabled = false;
		gameController.IsTracking = false;
		yield return new WaitForSeconds(2.00f);
		
		// Find closest piece to player
		Transform piece = closestCollectionPiece();
		
		// Zoom to find
		Vector3 endPosition = cameraController.ConstrainPosition(piece.position);
		yield return StartCoroutine(HelperPanAndReturn(endPosition));
		
		// Un-pause game
		gameController.IsEnabled = true;
		gameController.IsTracking = true;
			
		// Reset timer
		signController.ResetShowTimer();
	}
	
	public void GateOpened()
	{
		// Re-enable transition
		transitionController.IsEnabled = true;
	}
	
	private IEnumerator returnCollection()
	{
		// Play sound effect
		gameController.AudioManager.Play("Right");
		
		// Move collection goal to the center
		yield return StartCoroutine(gameController.PropertyBag.RemoveItemToCenter(CollectionGoalController.kPropertyBagItemName));
		
		// Disappear panel
		yield return new WaitForSeconds(0.5f);
		audioManager.Play("Pop");
		yield return StartCoroutine(collectionGoal.Hide());
	}
	
	private AdventureBoulderRideBoulderController AddEnemy(Vector3 worldPosition, float attackForce)
	{
		// Setup boulder
		worldPosition.z = kEnvironmentBoulderZ;
		GameObject enemyObject = Instantiate(BoulderPrefab) as GameObject;
		enemyObject.transform.parent = transform;
		enemyObject.transform.position = worldPosition;
		
		// Get controller
		AdventureBoulderRideBoulderController enemyController = enemyObject.GetComponent<AdventureBoulderRideBoulderController>();
		enemyController.SetTarget(gameController.Bug.transform);
		enemyController.TrackForce = attackForce;
		return enemyController;
	}
	
	private void BugCollisionEnter(Collision obj)
	{
		// Only react when not already hit
		if (gameController.Bug.Actor.IsHit == false)
		{
			// Hit the bug
			gameController.Bug.Actor.Hit();

			// Boulders retreat
			retreat(levelingRetreatDuration);
			levelingHitsSinceLeveling++;

			// Level down
			if (levelingHitsSinceLeveling >= kHitsToLevelDown)
				Level--;
		}
	}

	private void retreat(float duration)
	{
		// Shuffle enemyPositions
		for (int i = 0; i < enemyPositions.Length; ++i)
		{
			int r = UnityEngine.Random.Range(0, enemyPositions.Length);
			if (r != i)
			{
				Vector3 temp = enemyPositions[i];
				enemyPositions[i] = enemyPositions[r];
				enemyPositions[r] = temp;
			}
		}

		// Configure enemies
		for (int i = 0; i < enemies.Length; i++)
			enemies[i].Retreat(enemyPositions[i], duration);
	}

	public override IEnumerator ShowHelp()
	{
		// Get navigation path
		Transform navigationPointsTransform = transform.FindChild("Content/NavigationPoints");
		// The help path runs over Content/NavigationPoints, from the bug's current position to the
		// exit cell.
		Vector3 endPosition = CellPosition(ExitPosition.X, ExitPosition.Y);
		Vector3 startPosition = gameController.Bug.transform.position;
		Vector3[] path = PathController.FindPath(navigationPointsTransform, startPosition, endPosition, true, true, false, kEnvironmentAirborneZ);
		path = PathController.EqualizeBezierPath(path);
		
		// Show navigation help
		yield return StartCoroutine(HelperPathShow(path, kEnvironmentCrumbZ, false));
	}

	public void Attack()
	{
		// Tells every boulder to start chasing again.
		foreach (AdventureBoulderRideBoulderController enemy in enemies)
			enemy.Chase();
	}
}
