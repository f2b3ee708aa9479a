/*
 * Builds and runs a boulder-ride tile. OnTileBuild scales difficulty by adventure level, places
 * the start and end ramps, filters enemy points, goal points and obstacles against the ramps,
 * keeps or removes mosquitoes and spawns paused enemy boulders. OnTileStart mounts the bug on the
 * user boulder, reveals the collection goal and flings its pieces to shuffled goal points, then
 * enables play and unpauses the enemies. A piece counts when the user boulder touches it.
 * Completing the goal lets the end ramp accept a landing, which parks the enemies at shuffled
 * points, returns the goal and advances the transition.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRideTileController : AdventureTileEmptyController
{
    /// <summary>
    /// OnGoalTrigger and OnUserBoulderIsStationary match collider and boulder names against this
    /// value.
    /// </summary>
    public const string kUserBoulderName = "UserBoulder";
    /// <summary>
    /// Clearance passed to the filters that strip enemy points, goal points and obstacles near
    /// either ramp.
    /// </summary>
    private const float kMinObstacleDistance = 900f;
    
    public GameObject RampStartPrefab;
    public GameObject RampEndPrefab;
    public GameObject BoulderPrefab;
    public GameObject CollectionGoalPrefab;
    public GameObject CollectionPiecePrefab;

    private AdventureBoulderRideRampStartController rampStartController;
    private AdventureBoulderRideRampEndController rampEndController;
    private CollectionGoalController collectionGoal;
    
    /// <summary>
    /// Indexes line up with enemyPositions when retreat assigns each enemy a point.
    /// </summary>
    private AdventureBoulderRideBoulderController[] enemies;
    private Vector3[] enemyPositions;
    private Vector3[] goalPositions;
    private GameObject goalObject;

    private CollectionGoalController.SizeEnum levelingGoalSize;
    
    private AdventureBoulderRideUserBoulderController userBoulder;
    /// <summary>
    /// These defaults are replaced in OnTileBuild by level-scaled values before any mosquito
    /// receives them.
    /// </summary>
    private float levelingMosquitoAttackDelay = 4f;
    private float levelingMosquitoLockDelay = 1f;
    private float levelingMosquitoAttackSpeed = 2048f;
        
	public static TileMetaDataStruct MetaData
	{
	    get
	    {
	        return new TileMetaDataStruct(
                TileIdEnum.BoulderRideTileId,
                TileIdEnum.BoulderRideTileId,
                1,
                LevelEnum.CopperLevel,
                false,
                true,
                false,
                null);              
	    }
	}

    protected override void OnTileBuild()
    {
        // Levels not listed keep 3 rocks, and below they keep the quarter goal size.
        int rockCount = 3;
        switch (gameController.Adventure.Level)
        {
            case LevelEnum.WoodLevel:
                rockCount = 2;
                break;
            case LevelEnum.CopperLevel:
                rockCount = 3;
                break;
            case LevelEnum.SilverLevel:
                rockCount = 3;
                break;
            case LevelEnum.PlatinumLevel:
                rockCount = 4;
                break;
            case LevelEnum.GoldLevel:
                rockCount = 5;
                break;
        }

        levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
        switch (gameController.Adventure.Level)
        {
            case LevelEnum.WoodLevel:
                levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
                break;
            case LevelEnum.CopperLevel:
                levelingGoalSize = CollectionGoalController.SizeEnum.QuarterSize;
                break;
            case LevelEnum.SilverLevel:
                levelingGoalSize = CollectionGoalController.SizeEnum.OneSixthSize;
                break;
            case LevelEnum.PlatinumLevel:
                levelingGoalSize = CollectionGoalController.SizeEnum.OneSixthSize;
                break;
            case LevelEnum.GoldLevel:
                levelingGoalSize = CollectionGoalController.SizeEnum.OneEighthSzie;
                break;
        }

        // Percent is the level's numeric value over 5. For a value of 2 it is 0.4: mosquito share
        // Lerp(0.3,1,0.4)=0.58, attack delay 0.6*2+1=2.2, lock delay 0.6*0.75+0.25=0.7, speed
        // 2048+0.4*2048=2867.2. The ranges run from 3 to 1, 1 to 0.25 and 2048 to 4096.
        float levelingPercent = Mathf.Clamp01((float)gameController.Adventure.Level / 5f);
		float levelingMosquitoPercent = Mathf.Lerp(0.3f, 1f, levelingPercent);
		levelingMosquitoAttackDelay = (1f - levelingPercent) * 2f + 1f;
		levelingMosquitoLockDelay = (1f - levelingPercent) * 0.75f + 0.25f;
		levelingMosquitoAttackSpeed = 2048f + levelingPercent * 2048f;    
		
	    exitPosition = base.FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

        // Each ramp is turned about z to face its tile side: west 0, east 180, north -90, south 90
        // degrees.
        float rampEntryAngle = 0f;
        switch (EntrySide)
        {
            case TileSideEnum.WestSide:
                rampEntryAngle = 0f;
                break;
            case TileSideEnum.EastSide:
                rampEntryAngle = 180f;
                break;
            case TileSideEnum.NorthSide:
                rampEntryAngle = -90f;
                break;
            case TileSideEnum.SouthSide:
                rampEntryAngle = 90f;
                break;
        }

        float rampExitAngle = 0f;
        switch (ExitSide)
        {
            case TileSideEnum.WestSide:
                rampExitAngle = 0f;
                break;
            case TileSideEnum.EastSide:
                rampExitAngle = 180f;
                break;
            case TileSideEnum.NorthSide:
                rampExitAngle = -90f;
                break;
            case TileSideEnum.SouthSide:
                rampExitAngle = 90f;
                break;
        }

        // Add ramp entry.

        GameObject rampStartObject = Instantiate(RampStartPrefab) as GameObject;
        Vector3 rampStartPosition = CellPositionLocal(EntryPosition.X, EntryPosition.Y);
        rampStartPosition.z = kEnvironmentRampZ;
        rampStartObject.transform.parent = transform;
        rampStartObject.transform.eulerAngles = new Vector3(0f, 0f, rampEntryAngle);
        rampStartController = rampStartObject.GetComponent<AdventureBoulderRideRampStartController>();
        // SetLocalPosition forces the ramp z again and also sets the depths of the ground and
        // boulder children.
        rampStartController.SetLocalPosition(rampStartPosition);
        
        // The name must be set before play, since piece triggers and the stationary handler match
        // on it; a user boulder that keeps still makes the enemies retreat.
        rampStartController.Boulder.name = kUserBoulderName;
        rampStartController.Boulder.OnStationary += OnUserBoulderIsStationary;
        rampStartController.Boulder.TrackStationary();
        rampStartController.Boulder.GameController = gameController;
        
        userBoulder = rampStartController.GetComponentInChildren<AdventureBoulderRideUserBoulderController>();

        // Add ramp exit.
        GameObject rampEndObject = Instantiate(RampEndPrefab) as GameObject;
        Vector3 rampEndPosition = CellPositionLocal(ExitPosition.X, ExitPosition.Y);
        rampEndPosition.z = kEnvironmentRampZ;
        rampEndObject.transform.parent = transform;
        rampEndObject.transform.eulerAngles = new Vector3(0f, 0f, rampExitAngle);
        rampEndController = rampEndObject.GetComponent<AdventureBoulderRideRampEndController>();
        rampEndController.SetLocalPosition(rampEndPosition);
        // Landing stays off until OnGoalCompleted; OnLanding starts the enemy retreat and OnLanded
        // finishes the tile.
        rampEndController.CanLand = false;
        rampEndController.OnLanding += OnLanding;
        rampEndController.OnLanded += OnLanded;        
        
        // Get enemy points;
        Transform enemiesTransform = transform.FindChild("EnemyPoints");
        enemyPositions = GetPositions(enemiesTransform, false, true, false);
        enemyPositions = RemovePositionsCloseTo(enemyPositions, rampStartObject.transform.position, kMinObstacleDistance);
        enemyPositions = RemovePositionsCloseTo(enemyPositions, rampEndObject.transform.position, kMinObstacleDistance);
        
        // Get goal points.
        Transform goalTransform = transform.FindChild("GoalPoints");
        // goalPositions must keep at least as many entries as the goal has pieces, because
        // goalIntroduce indexes it once per piece.
        goalPositions = GetPositions(goalTransform, false, true, false);
        goalPositions = RemovePositionsCloseTo(goalPositions, rampStartObject.transform.position, kMinObstacleDistance);
        goalPositions = RemovePositionsCloseTo(goalPositions, rampEndObject.transform.position, kMinObstacleDistance);
        
        // Remove any obstacles in the way of the ramps.
        Transform obstaclesTransform = transform.FindChild("Obstacles");
        // The ramp clearing runs before the loop below, so only the remaining obstacles get audio,
        // shadow and mosquito setup.
        RemoveTransformsCloseToTransform(obstaclesTransform, rampStartObject.transform, kMinObstacleDistance);
        RemoveTransformsCloseToTransform(obstaclesTransform, rampEndObject.transform, kMinObstacleDistance);
        
		ParallaxManager parallaxManager = Camera.main.GetComponent<ParallaxManager>();
        DesertObstacleController[] obstacles = obstaclesTransform.GetComponentsInChildren<DesertObstacleController>();			
		foreach (DesertObstacleController desertObstacle in obstacles)
		{
            desertObstacle.AudioManager = audioManager;
            desertObstacle.GetComponent<ShadowController>().ParallaxManager = parallaxManager;
            // Translating by the z difference moves each obstacle to kEnvironmentFlowerZ and
            // leaves x and y alone.
            desertObstacle.transform.Translate(0f, 0f, kEnvironmentFlowerZ - desertObstacle.transform.position.z);
            AdventureBoulderRideMosquitoController mosquitoController = desertObstacle.GetComponentInChildren<AdventureBoulderRideMosquitoController>();
            if (mosquitoController != null)
            {
                // A mosquito is removed when the roll exceeds the share, so about that share
                // survives, e.g. 58% at 0.58.
                if (UnityEngine.Random.value > levelingMosquitoPercent)
				{
				    GameObject.Destroy(mosquitoController.gameObject);
				}
				else
				{
				    mosquitoController.AttackDelay = levelingMosquitoAttackDelay;
				    mosquitoController.AttackLockDelay = levelingMosquitoLockDelay;
				    mosquitoController.AttackSpeed = levelingMosquitoAttackSpeed;
				}
            }
        }
        
        // Add enemies
        enemies = new AdventureBoulderRideBoulderController[rockCount];
        // Needs at least rockCount enemy points after filtering, or indexing throws; points are
        // taken in order, not at random.
        for (int i = 0; i< rockCount; i++)
        {
            enemies[i] = AddEnemy(enemyPositions[i]);
        }
        
        // Force colliders to be set before starting.
        foreach (Transform child in obstaclesTransform)
        {
            // Each obstacle child must have a collider.
            child.gameObject.SetActive(false);
            child.collider.enabled = false;
            child.collider.enabled = true;
            child.gameObject.SetActive(true);
        }

        // The base build runs last, after all children are placed.
        base.OnTileBuild();
    }

    protected override IEnumerator OnTilePreStart()
    {
        yield return StartCoroutine(base.OnTilePreStart());
        
        // Move the arrow laterally to sit on the ramp if it's there.
        Transform arrowTransform = transitionController.transform.FindChild("Arrow");
        if (arrowTransform != null)
        {
            arrowTransform.parent = rampEndController.transform;
            arrowTransform.localPosition = new Vector3(450f, 0f, 335f);
            arrowTransform.localEulerAngles = new Vector3(0f, 0f, 180f);
        }
    }

    protected override IEnumerator OnTileStart()
    {
        yield return StartCoroutine(base.OnTileStart());
        
        // The transition and game controller stay disabled until the mount and goal intro finish;
        // the bug is switched on and then straight off.
        transitionController.IsEnabled = false;
        gameController.Bug.IsEnabled = true;
        gameController.Bug.IsEnabled = false;
        gameController.IsEnabled = false;
        yield return new WaitForSeconds(0.5f);
        gameController.Bug.Actor.StartMoving();
        
        // Each stage waits for the previous coroutine before the next one starts.
        yield return StartCoroutine(rampStartController.MountBoulder(this, gameController.Bug.transform));
        
        yield return StartCoroutine(goalIntroduce());
        
        // The enemies have been paused since AddEnemy; they move only after control is returned
        // here.
        rampStartController.Boulder.IsEnabled = true;
        gameController.IsEnabled = true;
        
        gameController.Bug.Actor.StartMoving();
        foreach (AdventureBoulderRideBoulderController enemy in enemies)
        {
            enemy.IsPaused = false;
        }
    }
    
    protected IEnumerator goalIntroduce()
    {
        // The goal starts at zero scale at the bug's xy position with a fixed z of -1190.
        goalObject = Instantiate(CollectionGoalPrefab) as GameObject;
        goalObject.transform.parent = transform;
        goalObject.transform.localScale = Vector3.zero;
        Vector3 goalPosition = gameController.Bug.transform.position;
        goalPosition.z = -1190f;
        goalObject.transform.position = goalPosition; 
        collectionGoal = goalObject.GetComponent<CollectionGoalController>();
        collectionGoal.PropertyBag = gameController.PropertyBag;
        collectionGoal.OnCompleted += OnGoalCompleted;
  
        collectionGoal.Size = levelingGoalSize;
        Transform[] pieces = collectionGoal.CreatePieces();

        audioManager.Play("Pop");
        yield return StartCoroutine(collectionGoal.Show());
        
        // After shuffling, piece i flies to point i. A piece launches every 0.15 seconds without
        // waiting for earlier flights, and the goal goes into the property bag at half scale after
        // a final 0.35 seconds.
        goalPositions = PathController.RandomizePositions(goalPositions);
        for (int i = 0; i < pieces.Length; i++)
        {
            StartCoroutine(goalPieceDistribute(pieces[i], goalPositions[i]));
            yield return new WaitForSeconds(0.15f);
        }

        yield return new WaitForSeconds(0.35f);
                
        gameController.PropertyBag.AddItem("CollectionGoal", goalObject, new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero); 
    }
    
    private IEnumerator goalPieceDistribute(Transform pieceTransform, Vector3 worldPosition)
    {
        pieceTransform.parent = transform;
        CollectionGoalPieceController pieceController = pieceTransform.GetComponent<CollectionGoalPieceController>();
        pieceController.OnTrigger += OnGoalTrigger;
        pieceController.ParallaxManager = mazeController.DefaultParallaxManager;
        
        Vector3 piecePosition = pieceTransform.position;
        piecePosition.z = kEnvironmentAirborneZ;
        pieceTransform.position = piecePosition;
        
        // Animate piece into position.
        float pitch = UnityEngine.Random.Range(kCameraShowDuration, 2f);
        audioManager.Play("Whoosh", pitch);
        
        float distance = (pieceTransform.position - worldPosition).magnitude;
        // Flight time scales with distance: 3000 units gives 3000/6000 = 0.5 seconds.
        float duration = distance / 6000f;

        worldPosition.z = kEnvironmentAirborneZ;
        yield return StartCoroutine(Vector3Easing.MoveTo(pieceTransform, worldPosition, duration, Vector3Easing.EaseTypeEnum.EaseInQuad, null));
        
        // Once it lands the piece is dropped to z -25 and its collider is toggled so it can
        // trigger.
        worldPosition.z = -25f;
        pieceTransform.position = worldPosition;

        // Force the collider to take.
        pieceTransform.gameObject.SetActive(false);
        pieceTransform.collider.enabled = false;
        pieceTransform.collider.enabled = true;
        pieceTransform.gameObject.SetActive(true);
    }
    
    private AdventureBoulderRideBoulderController AddEnemy(Vector3 worldPosition)
    {
        // The enemy depth is forced and its target is the bug. Chase arms the pushing, but the
        // enemy stays paused until OnTileStart.
        worldPosition.z = kEnvironmentBoulderZ;
        GameObject enemyObject = GameObject.Instantiate(BoulderPrefab) as GameObject;
        enemyObject.transform.parent = transform;
        enemyObject.transform.position = worldPosition;
        AdventureBoulderRideBoulderController boulderController = enemyObject.GetComponent<AdventureBoulderRideBoulderController>();
        boulderController.SetTarget(GameController.Bug.transform);
        boulderController.IsPaused = true;
        boulderController.Chase();
        
        return boulderController;
    }
    
 	public void OnGoalCompleted()
	{
	    StartCoroutine(NarrationController.Manager.GoodJob(0.25f));
        // Only now can the end ramp accept a landing.
        rampEndController.CanLand = true;
	}
	
	public IEnumerator HitByMosquito()
	{
	    // The user boulder is disabled while the hit plays; afterwards the bug stays disabled and
	    // the boulder is enabled again.
	    userBoulder.IsEnabled = false;
	    yield return StartCoroutine(gameController.Bug.Actor.HitAndWait());
	    gameController.Bug.IsEnabled = false;
        userBoulder.IsEnabled = true;
	}
	
	private void retreat(float duration)
	{
        // Shuffles in place by swapping each index with a random one, so each call starts from the
        // previous shuffle.
        for (int i = 0; i < enemyPositions.Length; i++)
        {
            int index = UnityEngine.Random.Range(0, enemyPositions.Length);
            if (index != i)
            {
                Vector3 position = enemyPositions[i];
                enemyPositions[i] = enemyPositions[index];
                enemyPositions[index] = position;
            }
        }
        
        // Enemy i goes to point i; an enemy already retreating ignores the call.
        for (int i= 0; i < enemies.Length; i++)
        {
            enemies[i].Retreat(enemyPositions[i], duration); 
        }
	}
	
	public void OnLanding()
	{
        // Zero duration means each enemy moves until it is within 10 units of its point and then
        // stays parked.
        retreat(0f);
	}

	public void OnLanded()
	{
	    StartCoroutine(onLanded());
	}
	
	private IEnumerator onLanded()
	{
        // The bug is detached first, then the goal returns next to the bug before it hides and the
        // transition advances.
        rampStartController.Boulder.DetachBug();
        Vector3 returnPosition = gameController.Bug.transform.position + new Vector3(0f, 0f, -50f);
        yield return StartCoroutine(gameController.PropertyBag.ReturnItem("CollectionGoal", returnPosition));

        yield return new WaitForSeconds(0.5f);
        audioManager.Play("Pop");
        yield return StartCoroutine(collectionGoal.Hide());
        transitionController.IsEnabled = true;
        transitionController.Advance();	    
	}
	
	public void OnGoalTrigger(CollectionGoalPieceController piece, Collider other)
	{
	    // Only the user boulder collects pieces; enemies and other colliders are ignored.
	    if (other.name == kUserBoulderName)
	    {
	        StartCoroutine(collectionGoal.AddPiece(piece));
            audioManager.Play("Pop");
	    }
	}
	
	private void OnUserBoulderIsStationary(AdventureBoulderRideBoulderController boulder)
	{
	    if (boulder.name == kUserBoulderName)
	    {
	        // A 6-second retreat; the enemies then chase again.
	        retreat(6f);    
	    }
	}
	
	public override IEnumerator ShowHelp()
	{
	    // Find the closes collectible piece
	    CollectionGoalPieceController[] pieces = transform.GetComponentsInChildren<CollectionGoalPieceController>();
	    CollectionGoalPieceController closestPiece = null;
	    // The -1 sentinel makes the first piece the starting candidate; after that only a strictly
	    // shorter distance replaces it.
	    float closestDistance = -1f;
	    foreach (CollectionGoalPieceController piece in pieces)
	    {
	        float distance = (gameController.Bug.transform.position - piece.transform.position).magnitude;
	        if (distance < closestDistance || closestDistance < 0f)
	        {
	            closestDistance = distance;
	            closestPiece = piece;
	        }
	    }

	    if (closestPiece != null)
	    {
	        Vector3[] path = new Vector3[3];
	        path[0] = gameController.Bug.transform.position;
	        path[2] = closestPiece.transform.position;
	        // The control point is the midpoint; EqualizeBezierPath is given a spacing of 150
	        // before ModifyPath and the display.
	        path[1] = (path[0] + path[2]) * 0.5f;
	        path = PathController.EqualizeBezierPath(path, 150f);
	        path = PathController.ModifyPath(path, 0, path.Length -1, true, true);
            yield return StartCoroutine(HelperPathShow(path, -20f, false));            
	    }
	    else
	    {
            // Throw back to the exit.
            Vector3 rampPosition = rampEndController.transform.TransformPoint(new Vector3(500f, 0f, 0f));
            Vector3[] path = new Vector3[3];
	        path[0] = gameController.Bug.transform.position;
	        path[2] = rampPosition;
	        path[1] = (path[0] + path[2]) * 0.5f;
	        path = PathController.EqualizeBezierPath(path, 150f);
	        path = PathController.ModifyPath(path, 0, path.Length -1, true, true);
            yield return StartCoroutine(HelperPathShow(path, -20f, false));            
	    }
	}
}
