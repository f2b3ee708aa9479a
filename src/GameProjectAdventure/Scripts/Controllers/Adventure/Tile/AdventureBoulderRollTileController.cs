/*
 * Builds a tile where boulders roll along preset paths over a crack maze. OnTileBuild derives
 * difficulty from the level and orients Content. It generates the crack maze and draws it, builds
 * an open 5x5 walking maze with entry, exit and one border axis opened, and caches the path
 * endpoints. It then swaps mazeController.Maze to the crack maze and prelaunches boulders.
 * OnTileStart starts the timed launches and makes every reported bug collision a hit, and
 * OnTileExited removes that handler. ShowHelp shows the way to the crack maze's solution end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRollTileController : AdventureTileController {

    public static TileMetaDataStruct MetaData {
        get { return new TileMetaDataStruct(TileIdEnum.BoulderRollTileId, TileIdEnum.BoulderRollTileId, 1, LevelEnum.NONE, false, true, false, "FastStyle"); }
    }

    public GameObject BoulderPaths;
    public GameObject BoulderPrefab;
    public GameObject CrackMazePrefab;

    /// <summary>
    /// Both leveling defaults are overwritten at the start of OnTileBuild.
    /// </summary>
    private float levelingMaxSolutionCount = 999;
    private float levelingLaunchDelay = 1.0f;
    private int pathCount;
    /// <summary>
    /// Row i holds path i's start position in column 0 and its end in column 1, both world
    /// positions taken at build time.
    /// </summary>
    private Vector3[,] boulderPaths;
    /// <summary>
    /// -1 lets the very first launch use any path.
    /// </summary>
    private int pathLastIndex = -1;
    private DesertCrackMazeController crackMazeController;

    protected override void OnTileBuild() {
        // The factor is level / 5 clamped to 0..1. Level 2 gives 0.4, so the solution cap is 5 +
        // 8.8 = 13.8 and the launch delay is 2 - 0.5 = 1.5 seconds. Level 5 or higher gives 27 and
        // 0.75.
        float levelingFactor = Mathf.Clamp01(((int)gameController.Adventure.Level)/5f);
        levelingMaxSolutionCount = 5 + 22 * levelingFactor;
        levelingLaunchDelay = Mathf.Lerp(2f, 0.75f, levelingFactor);
        
        exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);
        
        Transform contentTransform = transform.FindChild("Content");

        // If the entry and exit pair matches none of the cases below, this stays UnknownSide and
        // no border walls are opened.
        TileSideEnum crackMazeGatewaySide = TileSideEnum.UnknownSide;
        // eulerAngles is set outright rather than added to. Pairs that assign nothing, such as an
        // east entry with a north exit, keep Content's existing rotation.
        switch (EntrySide) {
            case TileSideEnum.EastSide:
                if (ExitSide == TileSideEnum.WestSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, 180);
                    crackMazeGatewaySide = TileSideEnum.NorthSide;
                } else if (ExitSide == TileSideEnum.SouthSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, 180);
                    crackMazeGatewaySide = TileSideEnum.NorthSide;
                } else if (ExitSide == TileSideEnum.NorthSide) {
                    crackMazeGatewaySide = TileSideEnum.SouthSide;
                }
                break;
            case TileSideEnum.WestSide:
                if (ExitSide == TileSideEnum.EastSide) {
                    crackMazeGatewaySide = TileSideEnum.SouthSide;
                } else if (ExitSide == TileSideEnum.NorthSide) {
                    crackMazeGatewaySide = TileSideEnum.SouthSide;
                } else if (ExitSide == TileSideEnum.SouthSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, 180);
                    crackMazeGatewaySide = TileSideEnum.NorthSide;
                }
                break;
            case TileSideEnum.SouthSide:
                if (ExitSide == TileSideEnum.NorthSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, -90);
                    crackMazeGatewaySide = TileSideEnum.WestSide;
                } else if (ExitSide == TileSideEnum.EastSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, -90);
                    crackMazeGatewaySide = TileSideEnum.WestSide;
                } else {
                    contentTransform.eulerAngles = new Vector3(0, 0, 90);
                    crackMazeGatewaySide = TileSideEnum.EastSide;
                }
                break;
            case TileSideEnum.NorthSide:
                if (ExitSide == TileSideEnum.SouthSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, -90);
                    crackMazeGatewaySide = TileSideEnum.WestSide;
                } else if (ExitSide == TileSideEnum.WestSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, 90);
                    crackMazeGatewaySide = TileSideEnum.EastSide;
                } else if (ExitSide == TileSideEnum.EastSide) {
                    contentTransform.eulerAngles = new Vector3(0, 0, -90);
                    crackMazeGatewaySide = TileSideEnum.WestSide;
                }
                break;
        }

        MazeGenerator.CellPosition crackStartPosition = new MazeGenerator.CellPosition(EntryPosition.X, EntryPosition.Y);
        MazeGenerator.CellPosition crackEndPosition = new MazeGenerator.CellPosition(ExitPosition.X, ExitPosition.Y);
        // The solution cap is truncated to an int, so 13.8 becomes 13.
        MazeGenerator.Maze crackMaze = MazeFactory.CreateLongest(crackStartPosition, crackEndPosition, (int)levelingMaxSolutionCount, 20);

        GameObject crackMazeObject = Instantiate(CrackMazePrefab) as GameObject;
        crackMazeController = crackMazeObject.GetComponent<DesertCrackMazeController>();
        crackMazeObject.transform.parent = transform;
        // The crack maze hangs off the tile itself, not Content, so Content's rotation does not
        // turn it.
        crackMazeObject.transform.localPosition = new Vector3(0, 0, -20);
        crackMazeController.Build(new Vector2(5120, 5120), crackMaze);

        // An open 5x5 walking maze with every inner wall removed. Next, the outer wall is opened
        // at the entry and exit cells, then along the whole border on both ends of the gateway
        // axis.
        MazeGenerator.Maze maze = new MazeGenerator.Maze(5, 5);
        maze.KnockDownInnerWalls();
        switch (EntrySide) {
            case TileSideEnum.NorthSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
                break;
            case TileSideEnum.SouthSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
                break;
            case TileSideEnum.EastSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
                break;
            case TileSideEnum.WestSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
                break;
        }
        switch (ExitSide) {
            case TileSideEnum.NorthSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
                break;
            case TileSideEnum.SouthSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
                break;
            case TileSideEnum.EastSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
                break;
            case TileSideEnum.WestSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
                break;
        }
        switch (crackMazeGatewaySide) {
            case TileSideEnum.EastSide:
            case TileSideEnum.WestSide:
                for (int yIndex = 0; yIndex < maze.Height; yIndex++) {
                    maze.KnockDownWall(0, yIndex, MazeGenerator.kWestWall);
                }
                for (int yIndex = 0; yIndex < maze.Height; yIndex++) {
                    maze.KnockDownWall(maze.Width - 1, yIndex, MazeGenerator.kEastWall);
                }
                break;
            case TileSideEnum.NorthSide:
            case TileSideEnum.SouthSide:
                for (int xIndex = 0; xIndex < maze.Width; xIndex++) {
                    maze.KnockDownWall(xIndex, maze.Height - 1, MazeGenerator.kNorthWall);
                }
                for (int xIndex = 0; xIndex < maze.Width; xIndex++) {
                    maze.KnockDownWall(xIndex, 0, MazeGenerator.kSouthWall);
                }
                break;
        }

        mazeController.Build(new Vector2(5120, 5120), maze);

        // Every child of BoulderPaths must contain children named StartPoint and EndPoint.
        pathCount = BoulderPaths.transform.childCount;
        boulderPaths = new Vector3[pathCount, 2];
        for (int pathIndex = 0; pathIndex < pathCount; pathIndex++) {
            Transform pathTransform = BoulderPaths.transform.GetChild(pathIndex);
            boulderPaths[pathIndex, 0] = pathTransform.FindChild("StartPoint").position;
            boulderPaths[pathIndex, 1] = pathTransform.FindChild("EndPoint").position;
        }

        // The walls are built from the open maze first. Swapping in the crack maze afterwards
        // makes later Maze lookups, such as ShowHelp's Solution, use the crack maze.
        mazeController.Maze = crackMaze;

        // Runs after boulderPaths is filled, which it depends on.
        prelaunch();
    }

    protected override IEnumerator OnTileStart() {
        base.OnTileStart();
        
        StartCoroutine(launch());
        
        // This handler is removed again in OnTileExited.
        gameController.Bug.GetComponent<BugHitController>().CollisionEnter += BugCollisionEnter; 

        yield break;
    }

    private void BugCollisionEnter(Collision obj) {
        gameController.Bug.Actor.Hit();
    }

    protected override IEnumerator OnTileExited() {
        yield return StartCoroutine(base.OnTileExited());

        gameController.Bug.GetComponent<BugHitController>().CollisionEnter -= BugCollisionEnter; 
        
        yield break;
    }

    /// <summary>
    /// Fills the tile with boulders already part-way along when it appears. The spacing is the
    /// launch delay times 750, and every offset is measured against path 0's length. Example: a 1.5
    /// second delay gives 1125, so a path of length 4000 gets boulders at 1125, 2250 and 3375.
    /// </summary>
    private void prelaunch() {
        Vector3 startPosition = boulderPaths[0, 0];
        Vector3 endPosition = boulderPaths[0, 1];
        float distance = (endPosition - startPosition).magnitude;
        
        float prelaunchOffset = levelingLaunchDelay * 750f;
        float launchOffset = prelaunchOffset;
        while (launchOffset < distance) {
            StartCoroutine(launchBoulder(launchOffset));
            launchOffset += prelaunchOffset;
        }
    }

    /// <summary>
    /// Loops forever, spawning one boulder at the start of a path every levelingLaunchDelay seconds
    /// until the coroutine stops with its object.
    /// </summary>
    private IEnumerator launch() {
        while (true) {
            yield return new WaitForSeconds(levelingLaunchDelay);

            StartCoroutine(launchBoulder(0));
        }
    }

    private IEnumerator launchBoulder(float offset) {
        // Rerolls until the path differs from the previous launch, so two launches in a row never
        // share a path; any launch after the first needs at least two paths for this loop to end.
        int randomPathIndex = pathLastIndex;
        while (randomPathIndex == pathLastIndex) {
            randomPathIndex = Random.Range(0, pathCount);
        }
        Vector3 startPosition = boulderPaths[randomPathIndex, 0];
        Vector3 endPosition = boulderPaths[randomPathIndex, 1];

        if (offset != 0) {
            // A non-zero offset moves the start forward along the path's direction by that many
            // units.
            Vector3 delta = (endPosition - startPosition).normalized * offset;
            startPosition = startPosition + delta;
        }

        // New launches start at 1.2 scale and, after 0.6 seconds, ease down to 1 over 0.5 seconds;
        // prelaunched boulders start at 1.
        Vector3 startScale = new Vector3(1.2f, 1.2f, 1.2f);
        if (offset != 0) {
            startScale = new Vector3(1, 1, 1);
        }
        Vector3 endScale = new Vector3(1, 1, 1);
            
        GameObject boulder = Instantiate(BoulderPrefab) as GameObject;
        boulder.transform.parent = transform;
        boulder.transform.position = startPosition;
        AdventureBoulderRollBoulderController boulderController = boulder.GetComponent<AdventureBoulderRollBoulderController>();
        boulderController.Chase(endPosition);
        // This runs before the first yield, so launches started one right after another, as in
        // prelaunch, already see the updated last index.
        pathLastIndex = randomPathIndex;

        boulder.transform.localScale = startScale;
        if (offset == 0) {
            yield return new WaitForSeconds(0.6f);        
            StartCoroutine(Vector3Easing.ScaleTo(boulder.transform, endScale, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad));
        }
    }

    public override IEnumerator ShowHelp() {
        // Because OnTileBuild swapped the maze, this end cell comes from the crack maze's
        // solution.
        Vector2 endCell = new Vector2(mazeController.Maze.Solution.EndCellPosition.x, mazeController.Maze.Solution.EndCellPosition.y);
        yield return StartCoroutine(HelperPathShowTo(mazeController, endCell, false));
    }

}
