/*
 * Runs a key-and-gate tile. A randomly chosen guard camp prefab fills the tile, a gate is added to
 * the exit transition, and the gate sign and help path point the bug to a key held by the camp.
 * OnTilePreBuild places the camp and takes its environments, OnTileBuild wires up the gate, key,
 * walls and level, and OnTileStart disables the transition until the gate reports it has opened.
 * Each catch sends the bug back to the entry cell, and every second catch lowers the guard level.
 */
using System;
using UnityEngine;
using System.Collections;

using static MazeGenerator;

public class AdventureGuardKeyTileController : AdventureTileEmptyController {

  private const int kCatchCountTilDowngrade = 2;
  public GameObject[] CampPrefabs;
  public GameObject[] GatePrefabs;
  public AdventureSignController Sign;
  private Transform contentTransform;
  private GuardCampController camp;
  private bool hasKey;
  private AdventureGateController gate;
  private int caughtCount;
  private LevelEnum level = LevelEnum.WoodLevel;
  
  public static TileMetaDataStruct MetaData {
    get {
      return 
        new TileMetaDataStruct(TileIdEnum.GuardKeyTileId, TileIdEnum.GuardKeyTileId, 1,
          LevelEnum.CopperLevel, false, true, false, "SneakyStyle");
    }
  }

  protected override void OnTilePreBuild() {
    exitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);

    base.OnTilePreBuild();

    contentTransform = transform.FindChild("Content");

    // The camp is created only once; a repeated pre-build reuses it and only re-parents and
    // re-initializes it.
    if (camp == null) {
      int index = UnityEngine.Random.Range(0, CampPrefabs.Length);
      GameObject prefab = CampPrefabs[index];

      GameObject go = Instantiate(prefab) as GameObject;
      camp = go.GetComponent<GuardCampController>();
    }
    camp.transform.parent = contentTransform;
    camp.transform.localPosition = Vector3.zero;
    camp.transform.localEulerAngles = Vector3.zero;
    camp.ParallaxManager = Camera.main.GetComponent<ParallaxManager>();
    camp.Initialize();

    // The tile uses the camp's environment objects in place of its own.
    EnvironmentDesert = camp.EnvironmentDesert;
    EnvironmentForest = camp.EnvironmentForest;
    EnvironmentGarden = camp.EnvironmentGarden;
    EnvironmentPraire = camp.EnvironmentPraire;
  }

  protected override void OnTileBuild() {
    base.OnTileBuild();

    camp.GameController = gameController;
    camp.TileController = this;

    GameObject gatePrefab = GatePrefabs[UnityEngine.Random.Range(0, GatePrefabs.Length)];
    GameObject gateGameObject = Instantiate(gatePrefab) as GameObject;
    addGateToTransition(gateGameObject.transform);

    gate = gateGameObject.GetComponent<AdventureGateController>();
    gate.OnSignApproached += GateSignApproached;
    gate.OnOpened += GateOpened;

    // The acquire handler is attached to camp.Key itself, while a separate instance of the key is
    // given to the gate sign as its displayed item.
    camp.Key.GetComponent<AdventureGateKeyController>().OnAcquire += KeyAcquired;
    GameObject keyGameObject = Instantiate(camp.Key) as GameObject;
    gate.SignDisplayItem = keyGameObject;

    // Adds a north wall to every cell except those in the first and last columns and the last row.
    // On a 5x5 maze that covers x 1 to 3 and y 0 to 3, giving 12 walls.
    Maze maze = mazeController.Maze;
    for (int x = 1; x < maze.Width - 1; x++) {
      for (int y = 0; y < maze.Height - 1; y++) {
        maze.AddWall(x, y, kNorthWall);
      }
    }

    Level = gameController.Adventure.Level;

    PlaceEntrySign(Sign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);

  }

  /// <summary>
  /// Turns values at or below SentinelLevel into WoodLevel, resets the catch count, and pushes that
  /// level's stats onto every BugGuardController under the camp. Levels outside the five cases get
  /// the local defaults of 400, 600, 25 and 0.5.
  /// </summary>
  LevelEnum Level {
    get {
      return level;
    }
    set {
      if (value <= LevelEnum.SentinelLevel) {
        value = LevelEnum.WoodLevel;
      }
      caughtCount = 0;
      level = value;

      float speed = 400f;
      float sightDistance = 600f;
      float sightAngle = 25f;
      float pauseDuration = 0.5f;
      switch (level) {
        case LevelEnum.WoodLevel:
          speed = 200f;
          sightDistance = 300f;
          sightAngle = 35f;
          pauseDuration = kCameraShowDuration;
          break;
        case LevelEnum.CopperLevel:
          speed = 300f;
          sightDistance = 300f;
          sightAngle = 35f;
          pauseDuration = 1f;
          break;
        case LevelEnum.SilverLevel:
          speed = 400f;
          sightDistance = 350f;
          sightAngle = 50f;
          pauseDuration = 1f;
          break;
        case LevelEnum.PlatinumLevel:
          speed = 450f;
          sightDistance = 375f;
          sightAngle = 60f;
          pauseDuration = 0.75f;
          break;
        case LevelEnum.GoldLevel:
          speed = 500f;
          sightDistance = 400f;
          sightAngle = 70f;
          pauseDuration = 0.5f;
          break;
      }

      BugGuardController[] guards = camp.GetComponentsInChildren<BugGuardController>();
      foreach (BugGuardController guard in guards) {
        guard.Speed = speed;
        guard.SightDistance = sightDistance;
        guard.SightAngle = sightAngle;
        guard.PauseDuration = pauseDuration;
      }
    }
  }

  protected override IEnumerator OnTileStart() {
    yield return StartCoroutine(base.OnTileStart());

    // The exit stays closed until GateOpened re-enables the transition.
    transitionController.IsEnabled = false;
  }

  /// <summary>
  /// Handles a catch by a patrolling guard (isGuard true) or a sleeper (false). The narration
  /// differs, only a guard is paused and later resumed, and a sleeper is put back to sleep after
  /// the two-second wait. The exclamation is shown only if the transform has an ActorController.
  /// </summary>
  public IEnumerator OnSighted(Transform guardTransform, bool isGuard) {
    if (!gameController.IsEnabled) {
      yield break;
    }

    if (!isGuard) {
      StartCoroutine(NarrationController.Manager.CaughtWake(1.25f));
    } else {
      StartCoroutine(NarrationController.Manager.CaughtSeen(1.25f));
    }
    StartCoroutine(rescue());

    BugGuardController guard = null;
    if (isGuard) {
      guard = guardTransform.GetComponent<BugGuardController>();
    }
    if (guard != null) {
      guard.PausePatrolling();
    }

    caughtCount++;
    if (caughtCount >= kCatchCountTilDowngrade) {
      Level = Level - 1;
    }

    ActorController actor = guardTransform.GetComponent<ActorController>();
    if (actor != null) {
      actor.EmitExclamation(0.5f, gameController.Bug.transform.position, 120f);
    }
    gameController.AudioManager.Play("Caught");
    yield return new WaitForSeconds(2f);

    if (!isGuard) {
      BugSleepController sleep = guardTransform.GetComponent<BugSleepController>();
      sleep.Sleep();
    }

    if (guard != null) {
      guard.ResumePatrolling();
    }
  }

  IEnumerator rescue() {
    Vector3 homePosition = CellPosition(EntryPosition.X, EntryPosition.Y);
    homePosition.z = kEnvironmentBugZ;
    yield return StartCoroutine(HelperPickupAndMove(homePosition));
  }

  /// <summary>
  /// Once the key is held, the gate sign is switched off and any help path is hidden, so ShowHelp
  /// next leads to the exit.
  /// </summary>
  void KeyAcquired() {
    hasKey = true;
    gate.Sign.IsEnabled = false;
    HelperPathHide();

    StartCoroutine(NarrationController.Manager.GoodJob(1.75f));
  }

  public void GateSignApproached(AdventureSignController signController) {
    // The hint plays only without the key and only below Platinum. The check uses the adventure
    // level, not this tile's Level, which may have been lowered.
    if (!hasKey && gameController.Adventure.Level < LevelEnum.PlatinumLevel) {
      StartCoroutine(locateKey());
    }
  }

  /// <summary>
  /// Locks input and camera tracking while the sign shows for two seconds and the camera pans to
  /// the key (clamped by ConstrainPosition) and back. Both are restored only after the pan
  /// finishes.
  /// </summary>
  IEnumerator locateKey() {
    gameController.IsEnabled = false;
    gameController.IsTracking = false;
    gate.SignShow();

    yield return new WaitForSeconds(2f);

    Vector3 endPosition = cameraController.ConstrainPosition(camp.Key.transform.position);
    yield return StartCoroutine(HelperPanAndReturn(endPosition));

    gameController.IsEnabled = true;
    gameController.IsTracking = true;
  }

  public void GateOpened() {
    transitionController.IsEnabled = true;
  }

  /// <summary>
  /// Without the key, the path runs over the key grid from the bug to the grid's first point; with
  /// it, the path runs over the exit grid to the exit cell. Both are resampled at 100-unit spacing.
  /// </summary>
  public override IEnumerator ShowHelp() {
    if (!hasKey) {
      Vector3[] navigationGrid = camp.NavigationGridKey.Points(0f);
      Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, 
        kCameraPanSpeed, 
        gameController.Bug.transform.position, 
        navigationGrid[0], 
        -50f);
      path = PathController.EqualizeBezierPath(path, 100f);
      yield return StartCoroutine(HelperPathShow(path, -20f, false));
    } else {
      Vector3[] navigationGrid = camp.NavigationGridExit.Points(0f);
      Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, 
        kCameraPanSpeed, 
        gameController.Bug.transform.position, 
        CellPosition(exitPosition.X, exitPosition.Y), 
        -50f);
      path = PathController.EqualizeBezierPath(path, 100f);
      yield return StartCoroutine(HelperPathShow(path, -20f, false));
    }
  }
}
