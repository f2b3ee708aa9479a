/*
 * Runs a maze tile where the bug is loaded into a catapult, flung across four lanes of moving
 * traffic, and then either knocked back to the catapult or lands by parachute. OnTileBuild turns
 * the content to face the entry side, hooks the catapult's loading, loaded and launch events, adds
 * maze walls, sets Level (which configures every lane) and only then starts the lanes flowing. A
 * launch runs two coroutines side by side: launch moves the bug along a straight line, while
 * launchRaiseAndFall scales it. Hit sets the shared isHit flag, which both coroutines poll so they
 * can stop early. Two hits drop the level by one, and hasLoaded and hasLanded choose which hint
 * ShowHelp plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AdventureBeesEyeTileController : AdventureTileEmptyController {

    //
    // MetaData
    //

    public static TileMetaDataStruct MetaData {
        get {
            return new TileMetaDataStruct(
                TileIdEnum.BeesEyeTileId,
                TileIdEnum.BeesEyeTileId,
                1,
                LevelEnum.CopperLevel,
                false,
                true,
                true,
                null);
        }
    }

    //
    // Constants
    //

    private const int kHitCountToReduceLevel = 2;

    //
    // Children
    //

    public CatapultController Catapult;
    /// <summary>
    /// The Level setter indexes Lanes[0] to Lanes[3] directly, so this array needs at least four
    /// entries.
    /// </summary>
    public BeesEyeLaneController[] Lanes;
    public Transform Parachute;
    public GameObject Hand;
    public Transform CatapultLoadTransform;
    public PathController NavigationGrid0, NavigationGrid1;
    /// <summary>
    /// These are looked up by GameObject name in the Level setter ("BeeBug", "BeeIronBug",
    /// "DragonBug", "DragonIronBug"). A missing name makes the dictionary lookup throw when that
    /// level is set.
    /// </summary>
    public GameObject[] TrafficPrefabs;
    public GameObject SplashParticlePrefab;

    //
    // Variables
    //

    // For traffic prefab
    private Dictionary<string, GameObject> trafficPrefabs = new Dictionary<string, GameObject>();

    private LevelEnum level;
    /// <summary>
    /// Reset at the start of each launch, set by Hit, and polled by the loops in launch and
    /// launchRaiseAndFall.
    /// </summary>
    private bool isHit;
    /// <summary>
    /// hasLoaded and hasLanded pick the branch that ShowHelp takes.
    /// </summary>
    private bool hasLoaded, hasLanded;
    /// <summary>
    /// Counts hits at the current level; the Level setter resets it to zero.
    /// </summary>
    private int hitCount;

    //
    // Tile Methods
    //

    protected override void OnTileBuild() {

        foreach (var trafficPrefab in TrafficPrefabs) {
            // Keyed by name, so a later prefab with the same name replaces an earlier one.
            trafficPrefabs[trafficPrefab.name] = trafficPrefab;
        }

        var contentTransform = transform.FindChild("Content");
        // Rotates the content so its layout faces the entry side: east turns +90 degrees, west
        // turns -90 degrees, and north turns 180 degrees.
        switch (EntrySide) {
		    case TileSideEnum.SouthSide:
			    contentTransform.Rotate(0f, 0f, 0f);
			    break;
		    case TileSideEnum.EastSide:
			    contentTransform.Rotate(0f, 0f, 90f);
			    break;
		    case TileSideEnum.NorthSide:
			    contentTransform.Rotate(0f, 0f, 180f);
			    break;
		    case TileSideEnum.WestSide:
			    contentTransform.Rotate(0f, 0f, -90f);
			    break;
	    }

        Catapult.gameObject.SetActive(true);
        Catapult.GameController = gameController;
        Catapult.OnLoading += OnCatapultLoading;
        Catapult.OnLoaded += OnCatapultLoaded;
        Catapult.OnLaunch += OnCatapultLaunch;

        // ShowHelp uses this cell as the target of the after-landing path hint.
        exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

        base.OnTileBuild();

        var maze = mazeController.Maze;
        // For north or south entry, an east wall is added on rows 1 and Height-2 of every column
        // except the last. With Width 5, that is x = 0 to 3. East and west entries add no walls.
        switch (EntrySide) {
        case TileSideEnum.NorthSide:
        case TileSideEnum.SouthSide:
            for (var x = 0; x < maze.Width - 1; x++) {
                maze.AddWall(x, 1, MazeGenerator.kEastWall);
                maze.AddWall(x, maze.Height - 2, MazeGenerator.kEastWall);
            }
            break;
        }

        // Goes through the setter, so lane speed, prefab and spacing are set before the lanes
        // below start flowing.
        Level = gameController.Adventure.Level;

        // Start water lanes
        foreach (var lane in Lanes) {
            lane.gameObject.SetActive(true);
            // Each lane's Flow coroutine runs on this tile, so it stops if this component's
            // coroutines are stopped.
            StartCoroutine(lane.Flow(this));
        }

        var flowerControllers = contentTransform.GetComponentsInChildren<EnvironmentFlowerController>();
        foreach (var flowerController in flowerControllers) {
            flowerController.ParallaxManager = mazeController.DefaultParallaxManager;
        }

    }
    
    protected override IEnumerator OnTileStart() {
        yield return StartCoroutine(base.OnTileStart());
    }

    //
    // Properties
    //

    private LevelEnum Level {
        get { return level; }
        set {
            // Values at or below zero, which Level-- can produce, fall back to WoodLevel.
            if (value <= 0) {
                value = LevelEnum.WoodLevel;
            }
            // Resetting here means each new level needs another kHitCountToReduceLevel hits before
            // it drops again.
            hitCount = 0;
            level = value;
            // A level not listed here leaves the lanes as they were. Platinum adds a second
            // spacing value to lanes 0 and 1. Gold slows lanes 0 and 1 to 350, speeds lanes 2 and
            // 3 to 450, and uses longer spacing patterns.
            switch (level) {
            case LevelEnum.WoodLevel:
                Lanes[0].Speed = 400f;
                Lanes[0].TrafficPrefab = null;
                Lanes[0].SpacingPattern = new float[] { 2048f };

                Lanes[1].Speed = 400f;
                Lanes[1].TrafficPrefab = trafficPrefabs["BeeIronBug"];
                Lanes[1].SpacingPattern = new float[] { 2048f };
                
                Lanes[2].Speed = 400f;
                Lanes[2].TrafficPrefab = trafficPrefabs["BeeBug"];
                Lanes[2].SpacingPattern = new float[] { 2048f };
                
                Lanes[3].Speed = 400f;
                Lanes[3].TrafficPrefab = null;
                Lanes[3].SpacingPattern = new float[] { 2048f };

                break;
            case LevelEnum.CopperLevel:
                Lanes[0].Speed = 400f;
                Lanes[0].TrafficPrefab = null;
                Lanes[0].SpacingPattern = new float[] { 2048f };
                
                Lanes[1].Speed = 400f;
                Lanes[1].TrafficPrefab = trafficPrefabs["BeeIronBug"];
                Lanes[1].SpacingPattern = new float[] { 2048f };
                
                Lanes[2].Speed = 400f;
                Lanes[2].TrafficPrefab = trafficPrefabs["DragonBug"];
                Lanes[2].SpacingPattern = new float[] { 2048f };
                
                Lanes[3].Speed = 400f;
                Lanes[3].TrafficPrefab = trafficPrefabs["DragonIronBug"];
                Lanes[3].SpacingPattern = new float[] { 2048f };
                
                break;
            case LevelEnum.SilverLevel:
                Lanes[0].Speed = 400f;
                Lanes[0].TrafficPrefab = trafficPrefabs["BeeBug"];
                Lanes[0].SpacingPattern = new float[] { 2048f };
                
                Lanes[1].Speed = 400f;
                Lanes[1].TrafficPrefab = trafficPrefabs["BeeIronBug"];
                Lanes[1].SpacingPattern = new float[] { 2048f };
                
                Lanes[2].Speed = 400f;
                Lanes[2].TrafficPrefab = trafficPrefabs["DragonBug"];
                Lanes[2].SpacingPattern = new float[] { 2048f };
                
                Lanes[3].Speed = 400f;
                Lanes[3].TrafficPrefab = trafficPrefabs["DragonIronBug"];
                Lanes[3].SpacingPattern = new float[] { 2048f };

                break;
            case LevelEnum.PlatinumLevel:
                Lanes[0].Speed = 400f;
                Lanes[0].TrafficPrefab = trafficPrefabs["BeeBug"];
                Lanes[0].SpacingPattern = new float[] { 2048f, kCameraPanSpeed };
                
                Lanes[1].Speed = 400f;
                Lanes[1].TrafficPrefab = trafficPrefabs["BeeIronBug"];
                Lanes[1].SpacingPattern = new float[] { 2048f, kCameraPanSpeed };
                
                Lanes[2].Speed = 400f;
                Lanes[2].TrafficPrefab = trafficPrefabs["DragonBug"];
                Lanes[2].SpacingPattern = new float[] { 2048f };
                
                Lanes[3].Speed = 400f;
                Lanes[3].TrafficPrefab = trafficPrefabs["DragonIronBug"];
                Lanes[3].SpacingPattern = new float[] { 2048f };
                
                break;
            case LevelEnum.GoldLevel:
                Lanes[0].Speed = 350f;
                Lanes[0].TrafficPrefab = trafficPrefabs["BeeBug"];
                Lanes[0].SpacingPattern = new float[] { 2048f, kCameraPanSpeed, kTileSpacing };
                
                Lanes[1].Speed = 350f;
                Lanes[1].TrafficPrefab = trafficPrefabs["BeeIronBug"];
                Lanes[1].SpacingPattern = new float[] { 2048f, kCameraPanSpeed, kTileSpacing };
                
                Lanes[2].Speed = 450f;
                Lanes[2].TrafficPrefab = trafficPrefabs["DragonBug"];
                Lanes[2].SpacingPattern = new float[] { 2048f, kCameraPanSpeed };
                
                Lanes[3].Speed = 450f;
                Lanes[3].TrafficPrefab = trafficPrefabs["DragonIronBug"];
                Lanes[3].SpacingPattern = new float[] { 2048f, kCameraPanSpeed };

                break;
            }
        }
    }

    //
    // Catapult
    //

    private void OnCatapultLoaded(CatapultController catapult) {
        // Once set, ShowHelp no longer shows the path to the load point.
        hasLoaded = true;
        StartCoroutine(zoomOut());
    }
    
    private void OnCatapultLoading(CatapultController catapult) {
        // Shuts off player, bug and explore input while the catapult takes the bug. The bug's
        // collider is turned on so traffic can detect it.
        gameController.IsEnabled = false;
        GameController.Bug.IsEnabled = false;
        GameController.Bug.collider.enabled = true;
        GameController.Explore.IsEnabled = false;
    }
    
    private IEnumerator zoomOut() {
        gameController.IsEnabled = false;
        // Tracking is turned off so the camera moves below are not pulled back toward the bug.
        gameController.IsTracking = false;

        var contentTransform = transform.FindChild("Content");
        var centerPosition = contentTransform.position;
        // North and south entries shift the view 400 units along y. East and west entries centre
        // on the content itself.
        switch (EntrySide) {
        case TileSideEnum.SouthSide:
            centerPosition += new Vector3(0, -400f, 0);
            break;
        case TileSideEnum.NorthSide:
            centerPosition += new Vector3(0, 400f, 0);
            break;
        }

        // The zoom and the move both take 2 s. Only the move is awaited, so both finish together.
        StartCoroutine(cameraController.ZoomTo(cameraController.ZoomMin, 2f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(cameraController.MoveTo(centerPosition, 2f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        // The hint plays only the first time. At this point hasLoaded is true and hasLanded is
        // false, so ShowHelp plays the hand demonstration of the pull.
        if (!BugMazing.HasPlayedBeesEyeHelp) {
            yield return StartCoroutine(ShowHelp());
            BugMazing.HasPlayedBeesEyeHelp = true;
        }
        // Pulling is allowed only after the camera has settled and any hint has finished.
        Catapult.CanPull = true;
        gameController.IsEnabled = true;
    }

    //
    // Launching
    //

    public void OnCatapultLaunch(CatapultController catapult, Vector3 launchVector) {
        StartCoroutine(launch(launchVector));
    }

    /// <summary>
    /// The bug grows to 1.4 times its size over the first half of the flight, then holds for a
    /// quarter. At the 0.75 mark of the flight it checks isHit: a hit shrinks the bug and splashes,
    /// otherwise it parachutes down. Both waits end early once isHit is set.
    /// </summary>
    private IEnumerator launchRaiseAndFall(float duration) {

        var bugTransform = gameController.Bug.transform;
        var regularScale = bugTransform.localScale;
        var largeScale = regularScale * 1.4f;

        var halfDuration = duration * 0.5f;
        var quarterDuration = duration * 0.25f;

        GameController.Bug.Actor.RespondExcitement();

        var time = 0f;
        // Mathf.Clamp01 keeps time at exactly 1 on the last frame, so the final scale is exactly
        // largeScale.
        while (time < 1f && !isHit) {
            time = Mathf.Clamp01(time + Time.deltaTime / halfDuration);
            bugTransform.localScale = Vector3Easing.easeOutQuad(regularScale, largeScale, time);
            yield return null;
        }

        time = 0f;
        while (time < 1f && !isHit) {
            time = Mathf.Clamp01(time + Time.deltaTime / quarterDuration);
            yield return null;
        }

        if (isHit) {

            AudioManager.Play("Splash");
            
            // Shrinks back from whatever scale the bug had reached when hit, over 0.5 s.
            var currentScale = bugTransform.localScale;
            time = 0f;
            while (time < 1f) {
                time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
                bugTransform.localScale = Vector3Easing.easeInQuad(currentScale, regularScale, time);
                yield return null;
            }

            var splashPosition = bugTransform.position;
            splashPosition.z = -25f;
            var splashParticle = Instantiate(SplashParticlePrefab) as GameObject;
            splashParticle.transform.parent = transform;
            splashParticle.transform.position = splashPosition;
            splashParticle.SetActive(true);

        } else {

            // Parenting the parachute to the bug makes it follow the bug. It starts 200 units
            // below at zero scale, then rises 200 units over 1.25 s while growing to full size in
            // 0.25 s.
            Parachute.parent = gameController.Bug.transform;
            Parachute.localPosition = new Vector3(0f, -200f, kEnvironmentButterfly);
            Parachute.localScale = Vector3.zero;
            Parachute.gameObject.SetActive(true);
            
            audioManager.Play("Parachute");

            StartCoroutine(Vector3Easing.MoveByLocal(Parachute, new Vector3(0f, 200f, 0f), 1.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
            yield return StartCoroutine(Vector3Easing.ScaleTo(Parachute, new Vector3(1f, 1f, 1f), 0.25f, Vector3Easing.EaseTypeEnum.Linear));

            yield return new WaitForSeconds(1f);

            // The bug returns to its normal size, showing the descent.
            yield return StartCoroutine(Vector3Easing.ScaleTo(gameController.Bug.transform, regularScale, kCameraShowDuration, Vector3Easing.EaseTypeEnum.Linear));

            yield return new WaitForSeconds(0.5f);

            StartCoroutine(NarrationController.Manager.Landed(0f));

            // The parachute spins 180 degrees while shrinking to nothing, then it is hidden.
            StartCoroutine(Vector3Easing.RotateBy(Parachute, new Vector3(0f, 0f, 180f), 0.25f, Vector3Easing.EaseTypeEnum.Linear));
            yield return StartCoroutine(Vector3Easing.ScaleTo(Parachute, new Vector3(0f, 0f, 0f), 0.25f, Vector3Easing.EaseTypeEnum.Linear));

            Parachute.gameObject.SetActive(false);

        }

    }

    private IEnumerator launch(Vector3 launchVector) {

        gameController.IsEnabled = false;
        AudioManager.Play("Boing");
        
        gameController.Bug.collider.enabled = true;
        // Cleared before launchRaiseAndFall starts, because both loops read it.
        isHit = false;

        // Calculate start and end positions
        var targetOffset = new Vector3(0f, 2300f, 0f);
        var startPosition = Vector3.zero;
        var endPosition = startPosition;
        endPosition.y += targetOffset.y;
        endPosition.x += targetOffset.y / launchVector.y * launchVector.x;
        endPosition.x = Mathf.Clamp(endPosition.x, -2100f, 2100f);
        // The points are converted to world space, and both are put at the airborne depth.
        startPosition = Catapult.transform.TransformPoint(startPosition);
        startPosition.z = kEnvironmentAirborneZ;
        endPosition = Catapult.transform.TransformPoint(endPosition);
        endPosition.z = kEnvironmentAirborneZ;

        // A stronger pull gives a shorter flight. A magnitude of 500 gives strength 0.5 and a 3.5
        // s flight. A magnitude of 1000 or more gives 2 s, and zero gives 5 s.
        var strength = Mathf.Clamp01(launchVector.magnitude / 1000f);
        var duration = 5f - strength * 3f;

        // This is not awaited, so the scaling runs alongside the movement loop below.
        StartCoroutine(launchRaiseAndFall(duration));
        var time = 0f;
        // The bug moves linearly from start to end and stops where it is if isHit becomes set.
        while (time < 1f && !isHit) {
            time = Mathf.Clamp01(time + Time.deltaTime / duration);
            gameController.Bug.transform.position = Vector3.Lerp(startPosition, endPosition, time);
            yield return null;
        }

        if (isHit) {

            hitCount++;
            // On the second hit the level steps down. The setter then resets hitCount and
            // reconfigures all lanes.
            if (hitCount >= kHitCountToReduceLevel) {
                Level--;
            }
            // The collider stays off while the bug is carried back, so passing traffic cannot hit
            // it again.
            gameController.Bug.collider.enabled = false;
            gameController.Bug.Actor.RespondHit();

            // Move bug above water
            var bugPosition = gameController.Bug.transform.position;
            bugPosition.z = kEnvironmentBugZ;
            gameController.Bug.transform.position = bugPosition;

            // Place bug back at catapult
            var helperObject = Instantiate(gameController.MoveHelperPrefab) as GameObject;
            var helperController = helperObject.GetComponent<AdventureHelperMoveController>();
            var homePosition = Catapult.transform.TransformPoint(new Vector3(0, 0, -10f));
            yield return StartCoroutine(helperController.PickupAndMove(gameController.Bug.transform, homePosition, true, false));
            Catapult.Load(gameController.Bug.transform);
            Catapult.CanPull = true;
            gameController.IsEnabled = true;
            gameController.Bug.collider.enabled = true;

            yield return new WaitForSeconds(4f);
            Destroy(helperObject);
            
        } else {

            // Landing disables further pulls. hasLanded switches ShowHelp to the path toward the
            // exit.
            Catapult.CanPull = false;
            hasLanded = true;
            var bugPosition = GameController.Bug.transform.position;
            bugPosition.z = kEnvironmentBugZ;
            GameController.Bug.transform.position = bugPosition;
            // The camera move and zoom both take 3 s. Only the zoom is awaited, then tracking and
            // all input are restored.
            StartCoroutine(gameController.CameraController.MoveToWithoutConstraint(GameController.Bug.transform.position, 3f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
            yield return StartCoroutine(gameController.CameraController.ZoomTo(1f, 3f, FloatEasing.EaseTypeEnum.EaseInOutQuad));
            GameController.IsTracking = true;
            gameController.IsEnabled = true;
            gameController.Bug.IsEnabled = true;
            gameController.Explore.IsEnabled = true;
        }

    }

    //
    // Traffic hit
    //

    public void Hit(Transform traffic, Transform bug) {

        // The offset points from the traffic to the bug, flattened to the maze plane. flee uses it
        // to push the traffic away from the bug.
        var offset = bug.position - traffic.position;
        offset.z = 0f;

        isHit = true;

        StartCoroutine(flee(traffic, offset));
    }

    /// <summary>
    /// The collider is disabled first so the same traffic cannot hit the bug twice. The traffic is
    /// then moved under this tile before it is animated.
    /// </summary>
    private IEnumerator flee(Transform traffic, Vector3 offset) {

        traffic.collider.enabled = false;

        traffic.parent = transform;

        var startPosition = traffic.position;
        // The traffic is first knocked 300 units directly away from the bug, with a full spin
        // whose direction is chosen at random.
        var endPosition = startPosition - offset.normalized * 300f;
        var rotation = 360 * (UnityEngine.Random.value < 0.5f ? -1 : 1);
        StartCoroutine(Vector3Easing.RotateBy(traffic, new Vector3(0f, 0f, rotation), 1f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.MoveTo(traffic, endPosition, 1f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        // It then turns to face along the offset, plus 90 degrees, and travels a further 5120
        // units the same way over 4 s before it is destroyed.
        var angle = PathController.AngleOfVector(offset);
        StartCoroutine(FloatEasing.RotateTo(traffic, angle + 90f, 0.2f));
        endPosition -= offset.normalized * 5120f;
        yield return StartCoroutine(Vector3Easing.MoveTo(traffic, endPosition, 4f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        Destroy(traffic.gameObject);
    }

    //
    // Help
    //

    public override IEnumerator ShowHelp() {

        // There are three hints. Before loading, a path on grid 0 leads to the load point. After
        // landing, a path on grid 1 leads to the exit cell. Between the two, an animated hand
        // shows the pull.
        if (!hasLoaded) {
            var loadPosition = CatapultLoadTransform.position;
            var grid = NavigationGrid0.Points();
            var path = PathController.NavigationGridFindPath(grid, gameController.Bug.transform.position, loadPosition);
            yield return StartCoroutine(HelperPathShow(path));
        } else if (hasLanded) {
            var exitingPosition = mazeController.PositionOfCell(exitPosition.X, exitPosition.Y);
            var grid = NavigationGrid1.Points();
            var path = PathController.NavigationGridFindPath(grid, gameController.Bug.transform.position, exitingPosition);
            yield return StartCoroutine(HelperPathShow(path));
        } else {
            // Pulling is blocked during the demonstration and re-enabled at its end.
            Catapult.CanPull = false;

            // The bug's point, moved 800 units toward negative z, is projected through the game
            // camera to the screen and back out through the UI camera. This puts the hand in UI
            // space over the bug.
            var bugPosition = gameController.Bug.transform.position + new Vector3(0f, 0f, -800f);
            bugPosition = gameController.CameraController.camera.WorldToScreenPoint(bugPosition);
            bugPosition = gameController.UICameraController.camera.ScreenToWorldPoint(bugPosition);

            // The drag target lies 200 units beyond the bug, along the direction from the UI
            // camera's position to the bug.
            var angle = PathController.AngleBetween(gameController.UICameraController.transform.position, bugPosition);
            var pullPosition = bugPosition + PathController.ProjectedOffset(angle, 200f);
            pullPosition.z = bugPosition.z;

            // The sequence is: appear, press down, drag, release, then vanish.
            yield return StartCoroutine(handShow(bugPosition));
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(handRaiseLower(true));
            yield return new WaitForSeconds(0.25f);

            yield return StartCoroutine(Vector3Easing.MoveTo(Hand.transform, pullPosition, 1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

            yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(handRaiseLower(false));
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(handHide());

            Catapult.CanPull = true;
        }

    }

    private IEnumerator handShow(Vector3 position) {

        Hand.SetActive(true);
        // The hand starts one raise-offset away from the target, so handRaiseLower(true), which
        // adds the same offset, lands it exactly on the target. The shadow is set to the raised
        // radius of 60 to match.
        position -= PathController.ProjectedOffset(-45f, 60f);

        Hand.transform.localScale = new Vector3(1f, 1f, 1f);
        var shadow = Hand.GetComponent<ShadowController>();
        shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45f, 60f));
        Hand.transform.position = position;

        Hand.transform.localScale = Vector3.zero;
        // A pop-in: the hand scales from zero to 1.2, then to 0.9, then settles at 1.
        yield return StartCoroutine(Vector3Easing.ScaleTo(Hand.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.25f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(Hand.transform, new Vector3(0.9f, 0.9f, 0.9f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(Hand.transform, new Vector3(1f, 1f, 1f), 0.15f, Vector3Easing.EaseTypeEnum.EaseInQuad));
    }

    private IEnumerator handHide() {
        // The hand swells to 1.2 and then shrinks to zero. It stays active, and handShow later
        // resets its scale.
        yield return StartCoroutine(Vector3Easing.ScaleTo(Hand.transform, new Vector3(1.2f, 1.2f, 1.2f), 0.15f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(Hand.transform, Vector3.zero, 0.25f, Vector3Easing.EaseTypeEnum.EaseInQuad));
    }

    private IEnumerator handRaiseLower(bool lower) {

        var fromPosition = Hand.transform.position;
        // Lowering moves by the offset and shrinks the shadow from 60 to 0 to show contact.
        // Raising moves back by the opposite offset and grows the shadow again. Each takes 0.5 s.
        var toPosition = fromPosition + PathController.ProjectedOffset(-45f, 60f);
        var fromShadowRadius = 60f;
        var toShadowRadius = 0f;

        if (!lower) {
            toPosition = fromPosition + PathController.ProjectedOffset(-45f, -60f);
            toShadowRadius = 60f;
            fromShadowRadius = 0f;
        }

        var shadow = Hand.GetComponent<ShadowController>();
        var time = 0f;
        while (time < 1f) {
            time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
            var shadowRadius = FloatEasing.easeInOutQuad(fromShadowRadius, toShadowRadius, time);
            shadow.UpdateStaticShadow(PathController.ProjectedOffset(-45f, shadowRadius));
            Hand.transform.position = Vector3Easing.easeInOutQuad(fromPosition, toPosition, time);
            yield return null;
        }

    }

}
