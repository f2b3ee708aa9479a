/*
 * Builds a guarded maze tile. It tries fifteen random 5x5 mazes that run from the entry cell to a
 * cell on the exit side, and keeps the one with the most free cells beside the solution path. It
 * then turns up to a level-dependent number of those cells into walled alcoves, each holding one
 * guard whose short patrol path leads to the neighboring solution cell. When a guard sights the
 * bug, the helper carries the bug back to the entry cell. Every second catch lowers the Level
 * property, which resets the count and weakens all guards. OnTileBuild() chooses the maze and
 * places the guards, then passes the maze to OnTileBuild(Maze), which opens the entry and exit
 * walls and builds it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using static MazeGenerator;

public class AdventureGuardMazeTileController : AdventureTileController {

  /// <summary>
  /// Size of guardPositions. The highest guardTarget, at Gold, equals this size, so guardAdd never
  /// writes past the array.
  /// </summary>
  private const int kMaxGuardCount = 6;
  /// <summary>
  /// Catches needed before onSighted lowers the level. The Level setter resets caughtCount to zero,
  /// so each further drop needs two more catches.
  /// </summary>
  private const int kCatchCountTilDowngrade = 2;

  public GameObject[] GuardPrefabs;
  public AdventureSignController Sign;

  private int guardCount = 0;
  private int caughtCount = 0;

  /// <summary>
  /// Holds the solution cell that each placed guard patrols to, not the guard's own cell; only the
  /// first guardCount entries are valid. solutionCellForGuard reads it so that no two guards share
  /// a solution cell.
  /// </summary>
  private CellPosition[] guardPositions = new CellPosition[kMaxGuardCount];

  private LevelEnum level = LevelEnum.WoodLevel;

  /// <summary>
  /// Guard stats for the current Level, written by the Level setter and copied onto each new guard
  /// in guardAdd. These starting values remain only if Level is never set to one of the five levels
  /// in the setter's switch.
  /// </summary>
  private float levelingGuardSpeed = 400f;
  private float levelingGuardSightDistance = 600f;
  private float levelingGuardSightAngle = 25f;
  private float levelingGuardPauseDuration = 0.5f;

  public static TileMetaDataStruct MetaData {
    get {
      return 
        new TileMetaDataStruct(TileIdEnum.GuardMazeTileId, TileIdEnum.GuardMazeTileId, 1,
          LevelEnum.CopperLevel, false, true, true, "SneakyStyle");
    }
  }

  /// <summary>
  /// Second build stage for the chosen maze. It sets exitPosition from the maze's end cell and
  /// knocks out the entry and exit cells' walls on the sides they face. Only then does it call
  /// mazeController.Build, so the built maze includes those openings, followed by base.OnTileBuild
  /// and the entry sign.
  /// </summary>
  protected virtual void OnTileBuild(Maze maze) {
    exitPosition = new TilePositionStruct(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y);

    switch (EntrySide) {
      case TileSideEnum.NorthSide:
        maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(kNorthWall);
        break;
      case TileSideEnum.SouthSide:
        maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(kSouthWall);
        break;
      case TileSideEnum.EastSide:
        maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(kEastWall);
        break;
      case TileSideEnum.WestSide:
        maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(kWestWall);
        break;
    }
    switch (ExitSide) {
      case TileSideEnum.NorthSide:
        maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(kNorthWall);
        break;
      case TileSideEnum.SouthSide:
        maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(kSouthWall);
        break;
      case TileSideEnum.EastSide:
        maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(kEastWall);
        break;
      case TileSideEnum.WestSide:
        maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(kWestWall);
        break;
    }

    mazeController.Build(new Vector2(5120f, 5120f), maze);

    base.OnTileBuild();

    PlaceEntrySign(Sign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);
  }

  protected override void OnTileBuild() {
    // Guard count per level runs from 2 at Wood to 6 at Gold; any other level leaves 0, so no
    // guards are placed.
    int guardTarget = 0;

    LevelEnum level = gameController.Adventure.Level;
    // Setting Level here writes the guard stat fields before any guard exists, and guardAdd copies
    // those fields onto each guard it creates.
    Level = level;
    switch (level) {
      case LevelEnum.WoodLevel:
        guardTarget = 2;
        break;
      case LevelEnum.CopperLevel:
        guardTarget = 3;
        break;
      case LevelEnum.SilverLevel:
        guardTarget = 4;
        break;
      case LevelEnum.PlatinumLevel:
        guardTarget = 5;
        break;
      case LevelEnum.GoldLevel:
        guardTarget = 6;
        break;
    }

    Maze bestMaze = null;
    TilePositionStruct[] bestPossibleGuardCells = null;
    // Keeps the maze with the most candidate guard cells, breaking ties by the longer solution
    // path. Example: a first maze with 5 candidates and a 9-cell solution loses to one with 7
    // candidates, which in turn loses only to a later maze with more than 7 candidates, or with 7
    // and a longer solution.
    for (int t = 0; t < 15; t++) {
      TilePositionStruct endPosition = RandomPositionForSide(ExitSide);
      Maze maze = new Maze(5, 5, EntryPosition.X, EntryPosition.Y, endPosition.X, endPosition.Y);
      TilePositionStruct[] candidateGuardCells = possibleGuardCells(maze);

      bool better = false;

      // The first maze is always taken, so bestMaze is never null after the loop.
      if (bestMaze == null) {
        better = true;
      } else if (candidateGuardCells.Length > bestPossibleGuardCells.Length) {
        better = true;
      } else if (candidateGuardCells.Length >= bestPossibleGuardCells.Length &&
        maze.Solution.CellPositionCount > bestMaze.Solution.CellPositionCount) {
        better = true;
      }

      if (better) {
        bestMaze = maze;
        bestPossibleGuardCells = candidateGuardCells;
      }
    }
    // exitPosition must be set before guardAdd runs, because guardAdd refuses any guard whose
    // solution cell is the exit cell.
    exitPosition = new TilePositionStruct(bestMaze.Solution.EndCellPosition.x, bestMaze.Solution.EndCellPosition.y);

    // Swaps each slot with a random slot anywhere in the array, so which candidates receive guards
    // changes from build to build.
    for (int i = 0; i < bestPossibleGuardCells.Length; i++) {
      int j = UnityEngine.Random.Range(0, bestPossibleGuardCells.Length);
      if (j != i) {
        TilePositionStruct temp = bestPossibleGuardCells[i];
        bestPossibleGuardCells[i] = bestPossibleGuardCells[j];
        bestPossibleGuardCells[j] = temp;
      }
    }

    // Walks every candidate but adds guards only while guardCount is below guardTarget. guardAdd
    // can reject a cell, so fewer guards than the target appear when the candidates run out.
    for (int k = 0; k < bestPossibleGuardCells.Length; k++) {
      if (guardCount < guardTarget) {
        guardAdd(bestMaze, new CellPosition(bestPossibleGuardCells[k].X, bestPossibleGuardCells[k].Y));
      }
    }
    OnTileBuild(bestMaze);
  }

  /// <summary>
  /// Turns one candidate cell into a guard alcove beside the solution path and spawns a guard
  /// there. It returns without changes when no free solution cell neighbors the cell, when the
  /// chosen neighbor is the exit cell, or when the cell already appears in guardPositions.
  /// </summary>
  protected void guardAdd(Maze maze, CellPosition guardCellPosition) {
    CellPosition solutionCellPosition = solutionCellForGuard(maze, guardCellPosition);
    if (solutionCellPosition.x < 0 || solutionCellPosition.y < 0) {
      return;
    }
    if (solutionCellPosition.x == exitPosition.X && solutionCellPosition.y == exitPosition.Y) {
      return;
    }

    // side names the solution cell's wall that gets knocked down, derived from where that cell
    // lies relative to the guard cell. Example: guard (1,2) and solution (2,2) give WestSide, so
    // the solution cell's west wall falls. The guard cell is walled on west, north and south,
    // leaving only its east side, toward the solution cell, open. The y cases follow the same
    // pattern.
    TileSideEnum side = TileSideEnum.UnknownSide;
    if (solutionCellPosition.x > guardCellPosition.x) {
      side = TileSideEnum.WestSide;
    } else if (solutionCellPosition.x < guardCellPosition.x) {
      side = TileSideEnum.EastSide;
    } else if (solutionCellPosition.y > guardCellPosition.y) {
      side = TileSideEnum.SouthSide;
    } else if (solutionCellPosition.y < guardCellPosition.y) {
      side = TileSideEnum.NorthSide;
    }

    for (int i = 0; i < guardCount; i++) {
      if (guardPositions[i].Equals(guardCellPosition)) {
        return;
      }
    }

    switch (side) {
      case TileSideEnum.NorthSide:
        maze.KnockDownWall(solutionCellPosition.x, solutionCellPosition.y, kNorthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kNorthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kWestWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kEastWall);
        break;
      case TileSideEnum.SouthSide:
        maze.KnockDownWall(solutionCellPosition.x, solutionCellPosition.y, kSouthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kSouthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kWestWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kEastWall);
        break;
      case TileSideEnum.WestSide:
        maze.KnockDownWall(solutionCellPosition.x, solutionCellPosition.y, kWestWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kWestWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kNorthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kSouthWall);
        break;
      case TileSideEnum.EastSide:
        maze.KnockDownWall(solutionCellPosition.x, solutionCellPosition.y, kEastWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kEastWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kNorthWall);
        maze.AddWall(guardCellPosition.x, guardCellPosition.y, kSouthWall);
        break;
    }

    Vector3 solutionPosition = CellPosition(solutionCellPosition.x, solutionCellPosition.y) + new Vector3(0f, 0f, -50f);
    Vector3 guardPosition = CellPosition(guardCellPosition.x, guardCellPosition.y) + new Vector3(0f, 0f, -50f);

    // Picks a random prefab for each guard, parents it to the tile, places it in its alcove and
    // turns it toward the solution cell.
    GameObject guard = GuardPrefabs[UnityEngine.Random.Range(0, GuardPrefabs.Length)];
    GameObject go = Instantiate(guard) as GameObject;
    go.transform.parent = transform;
    go.transform.position = guardPosition;
    go.transform.eulerAngles = new Vector3(0f, 0f, PathController.AngleBetween(guardPosition, solutionPosition) - 90f);
    // The patrol path is three points (the alcove, the midpoint and the solution cell), reshaped
    // by PathController.ModifyPath before it is passed to Patrol.
    Vector3[] divert = new Vector3[3];
    divert[0] = guardPosition;
    divert[1] = (guardPosition + solutionPosition) * 0.5f;
    divert[2] = solutionPosition;
    divert = PathController.ModifyPath(divert, 0, divert.Length - 1, true, true);
    BugGuardController actor = go.GetComponent<BugGuardController>();
    actor.Speed = levelingGuardSpeed;
    actor.PauseDuration = levelingGuardPauseDuration;
    actor.SightAngle = levelingGuardSightAngle;
    actor.SightDistance = levelingGuardSightDistance;
    actor.Patrol(divert, false);
    // Any of this tile's guards that sights the tracked bug triggers this tile's OnSighted.
    actor.OnSighted += OnSighted;
    actor.Track(gameController.Bug.transform);
    
    // Records the solution cell, not the guard cell, then advances guardCount.
    guardPositions[guardCount++] = solutionCellPosition;
  }

  void OnSighted(BugGuardController guard) {
    StartCoroutine(onSighted(guard));
  }

  /// <summary>
  /// When the game is enabled, starts the narration and the rescue, and freezes the guard for two
  /// seconds with an exclamation and the Caught sound before resuming its patrol. The second catch
  /// at a level drops Level by one. Example: at Silver, two catches give Copper, and every guard's
  /// speed falls from 400 to 300, sight distance from 350 to 300 and sight angle from 50 to 35.
  /// </summary>
  protected IEnumerator onSighted(BugGuardController guard) {
    if (!gameController.IsEnabled) {
      yield break;
    }

    StartCoroutine(NarrationController.Manager.CaughtSeen(1.25f));
    StartCoroutine(rescue());

    guard.PausePatrolling();

    caughtCount++;
    if (caughtCount >= kCatchCountTilDowngrade) {
      Level = Level - 1;
    }

    ActorController actor = guard.GetComponent<ActorController>();
    actor.EmitExclamation(0.5f, gameController.Bug.transform.position, 120f);
    gameController.AudioManager.Play("Caught");
    yield return new WaitForSeconds(2f);

    guard.ResumePatrolling();
  }

  IEnumerator rescue() {
    // Targets the entry cell's position with its z replaced by kEnvironmentBugZ, then waits while
    // HelperPickupAndMove carries the bug there.
    Vector3 homePosition = CellPosition(EntryPosition.X, EntryPosition.Y);
    homePosition.z = kEnvironmentBugZ;
    yield return StartCoroutine(HelperPickupAndMove(homePosition));
  }

  public override IEnumerator ShowHelp() {

    // Uses the end cell of the maze actually built, read from mazeController.
    Vector2 endCell = new Vector2(mazeController.Maze.Solution.EndCellPosition.x, 
      mazeController.Maze.Solution.EndCellPosition.y);

    yield return StartCoroutine(HelperPathShowTo(endCell));
  }

  /// <summary>
  /// Each set resets caughtCount and turns values at or below SentinelLevel into WoodLevel. It then
  /// writes that level's guard stats and pushes them onto every BugGuardController under this tile.
  /// Levels outside the five cases keep the previous stats.
  /// </summary>
  LevelEnum Level {
    get {
      return level;
    }
    set {
      caughtCount = 0;
      if (value <= LevelEnum.SentinelLevel) {
        value = LevelEnum.WoodLevel;
      }
      level = value;
      switch (level) {
        case LevelEnum.WoodLevel:
          levelingGuardSpeed = 200f;
          levelingGuardSightDistance = 300f;
          levelingGuardSightAngle = 35f;
          levelingGuardPauseDuration = kCameraShowDuration;
          break;
        case LevelEnum.CopperLevel:
          levelingGuardSpeed = 300f;
          levelingGuardSightDistance = 300f;
          levelingGuardSightAngle = 35f;
          levelingGuardPauseDuration = 1f;
          break;
        case LevelEnum.SilverLevel:
          levelingGuardSpeed = 400f;
          levelingGuardSightDistance = 350f;
          levelingGuardSightAngle = 50f;
          levelingGuardPauseDuration = 1f;
          break;
        case LevelEnum.PlatinumLevel:
          levelingGuardSpeed = 450f;
          levelingGuardSightDistance = 375f;
          levelingGuardSightAngle = 60f;
          levelingGuardPauseDuration = 0.75f;
          break;
        case LevelEnum.GoldLevel:
          levelingGuardSpeed = 500f;
          levelingGuardSightDistance = 400f;
          levelingGuardSightAngle = 70f;
          levelingGuardPauseDuration = 0.5f;
          break;
      }

      BugGuardController[] guards = transform.GetComponentsInChildren<BugGuardController>();
      foreach (BugGuardController guard in guards) {
        guard.Speed = levelingGuardSpeed;
        guard.SightDistance = levelingGuardSightDistance;
        guard.SightAngle = levelingGuardSightAngle;
        guard.PauseDuration = levelingGuardPauseDuration;
      }
    }
  }

  /*
   * Returns all cells outside the solution that border a solution cell other than the start cell
   */
  TilePositionStruct[] possibleGuardCells(Maze maze) {
    // Marks the solution cells in a grid, then tests each other cell's four neighbors. A cell
    // beside only the start cell is skipped, but a cell beside the start and another solution cell
    // is kept. The exit cell counts as a neighbor here, and guardAdd later rejects a guard whose
    // chosen solution cell is the exit.
    List<TilePositionStruct> positions = new List<TilePositionStruct>();
    bool[,] isAnswerCell = new bool[maze.Width, maze.Height];
    for (int x = 0; x < maze.Width; x++) {
      for (int y = 0; y < maze.Height; y++) {
        isAnswerCell[x, y] = false;
      }
    }
    for (int i = 0; i < maze.Solution.CellPositionCount; i++) {
      isAnswerCell[maze.Solution.CellPositionArray[i].x, maze.Solution.CellPositionArray[i].y] = true;
    }
    for (int x = 0; x < maze.Width; x++) {
      for (int y = 0; y < maze.Height; y++) {
        if (!isAnswerCell[x, y]) {
          bool add = false;
          if (x > 0 && isAnswerCell[x - 1, y]) {
            if (maze.Solution.StartCellPosition.x != x - 1 ||
              maze.Solution.StartCellPosition.y != y) {
              add = true;
            }
          }
          if (x < maze.Width - 1 && isAnswerCell[x + 1, y]) {
            if (maze.Solution.StartCellPosition.x != x + 1 ||
              maze.Solution.StartCellPosition.y != y) {
              add = true;
            }
          }
          if (y > 0 && isAnswerCell[x, y - 1]) {
            if (maze.Solution.StartCellPosition.x != x ||
              maze.Solution.StartCellPosition.y != y - 1) {
              add = true;
            }
          }
          if (y < maze.Height - 1 && isAnswerCell[x, y + 1]) {
            if (maze.Solution.StartCellPosition.x != x ||
              maze.Solution.StartCellPosition.y != y + 1) {
              add = true;
            }
          }
          if (add) {
            positions.Add(new TilePositionStruct(x, y));
          }
        }
      }
    }
    return positions.ToArray();
  }

  /// <summary>
  /// Collects up to four solution cells beside the guard cell, checked at y+1, y-1, x-1 and x+1,
  /// skipping the start cell and any cell already in guardPositions. It returns one of them at
  /// random, or (-1, -1) when none qualify. Example: free solution neighbors at y+1 and x-1 are
  /// each returned with equal chance.
  /// </summary>
  protected CellPosition solutionCellForGuard(Maze maze, CellPosition guardCellPosition) {
    CellPosition[] cellPosition = new CellPosition[4];

    int possibleCount = 0;
    if (guardCellPosition.y < maze.Height - 1 && maze.IsAnswerCell(guardCellPosition.x, guardCellPosition.y + 1)) {
      if (guardCellPosition.x != maze.Solution.StartCellPosition.x ||
        guardCellPosition.y + 1 != maze.Solution.StartCellPosition.y) {
        bool isOpen = true;
        for (int i = 0; i < guardCount; i++) {
          if (guardPositions[i].x == guardCellPosition.x && guardPositions[i].y == guardCellPosition.y + 1) {
            isOpen = false;
          }
        }
        if (isOpen) {
          cellPosition[possibleCount++] = new CellPosition(guardCellPosition.x, guardCellPosition.y + 1);
        }
      }
    }
    if (guardCellPosition.y > 0 && maze.IsAnswerCell(guardCellPosition.x, guardCellPosition.y - 1)) {
      if (guardCellPosition.x != maze.Solution.StartCellPosition.x ||
        guardCellPosition.y - 1 != maze.Solution.StartCellPosition.y) {
        bool isOpen = true;
        for (int i = 0; i < guardCount; i++) {
          if (guardPositions[i].x == guardCellPosition.x && guardPositions[i].y == guardCellPosition.y - 1) {
            isOpen = false;
          }
        }
        if (isOpen) {
          cellPosition[possibleCount++] = new CellPosition(guardCellPosition.x, guardCellPosition.y - 1);
        }
      }
    }
    if (guardCellPosition.x > 0 && maze.IsAnswerCell(guardCellPosition.x - 1, guardCellPosition.y)) {
      if (guardCellPosition.x - 1 != maze.Solution.StartCellPosition.x ||
        guardCellPosition.y != maze.Solution.StartCellPosition.y) {
        bool isOpen = true;
        for (int i = 0; i < guardCount; i++) {
          if (guardPositions[i].x == guardCellPosition.x - 1 && guardPositions[i].y == guardCellPosition.y) {
            isOpen = false;
          }
        }
        if (isOpen) {
          cellPosition[possibleCount++] = new CellPosition(guardCellPosition.x - 1, guardCellPosition.y);
        }
      }
    }
    if (guardCellPosition.x < maze.Width - 1 && maze.IsAnswerCell(guardCellPosition.x + 1, guardCellPosition.y)) {
      if (guardCellPosition.x + 1 != maze.Solution.StartCellPosition.x ||
        guardCellPosition.y != maze.Solution.StartCellPosition.y) {
        bool isOpen = true;
        for (int i = 0; i < guardCount; i++) {
          if (guardPositions[i].x == guardCellPosition.x + 1 && guardPositions[i].y == guardCellPosition.y) {
            isOpen = false;
          }
        }
        if (isOpen) {
          cellPosition[possibleCount++] = new CellPosition(guardCellPosition.x + 1, guardCellPosition.y);
        }
      }
    }

    if (possibleCount == 0) {
      return new CellPosition(-1, -1);
    }

    return cellPosition[UnityEngine.Random.Range(0, possibleCount)];
  }
}
