/*
 * Builds and runs a mine tile in which the bug rides a mine cart from an entry shack into a
 * generated cave maze, fetches a key there and rides back out through an exit shack. The tile's
 * transition stays disabled until the gate reports it opened. OnTileBuild picks the cave maze,
 * puts the key at its chosen end cell, spawns a random gate and wires the shack, gate and key
 * events. Two content roots, ContentGround and ContentMine, are toggled so only one world shows,
 * and mineEnter and mineExit swap them behind a screen blackout. The hasKey and isInMine flags are
 * shared by the event handlers and ShowHelp, and decide what the shacks allow and where help paths
 * lead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureMineCaveTileController : AdventureTileEmptyController
{
    /// <summary>
    /// Hides the base class's static MetaData; each read builds a fresh struct with this tile's own
    /// values.
    /// </summary>
    public static new TileMetaDataStruct MetaData
    {
        get
        {
            return new TileMetaDataStruct(TileIdEnum.MineCaveId, TileIdEnum.MineCaveId, 1, LevelEnum.CopperLevel, false, true, false, null);
        }
    }

    public GameObject[] GatePrefabs;
    public GameObject KeyPrefab;
    public MineCartShackController ShackEntry;
    public MineCartShackController ShackExit;
    public MineCartController MineCart;
    public Transform ContentGround;
    public Transform ContentMine;
    public GameObject CameraLens;
    public GameObject DesertCaveMazePrefab;
    public GameObject CaveEnvironmentalSoundsPrefab;
    public AdventureSignController EntrySign;
    public AdventureSignController CaveSign;

    /// <summary>
    /// Runs while the tile is built. The shadows get the camera's ParallaxManager before the base
    /// build runs. Then the cave maze, gate, key, carts, shacks and sounds are created and wired,
    /// with ContentGround visible and ContentMine hidden.
    /// </summary>
    protected override void OnTileBuild()
    {
        exitPosition = RandomExitPosition(ExitSide, EntrySide, EntryPosition);

        // maxDiff caps how far, in path cells, the key may sit from the cave start, and it grows
        // with the level: level 0 gives 0 * 10 + 2 = 2, and level 5 gives 1.0 * 10 + 2 = 12.
        float levelFac = (int)gameController.Adventure.Level / 5.0f;
        int maxDiff = (int)(levelFac * 10) + 2;

        var parallaxManager = gameController.CameraController.GetComponent<ParallaxManager>();
        ShadowController[] shadowControllers = transform.GetComponentsInChildren<ShadowController>();

        foreach (var shadowController in shadowControllers)
        {
            shadowController.ParallaxManager = parallaxManager;
        }

        base.OnTileBuild();

        ContentGround.gameObject.SetActive(true);
        ContentMine.gameObject.SetActive(false);

        // The lens is moved under the UI camera so mineTrackBug can place it in UI space, and it
        // stays hidden until the mine is entered.
        CameraLens.transform.parent = gameController.UICameraController.transform;
        CameraLens.transform.localPosition = new Vector3(0, 0, 500);
        CameraLens.SetActive(false);

        var go = (GameObject)Instantiate(DesertCaveMazePrefab);
        go.transform.parent = ContentMine;
        go.transform.position = transform.position;
        go.SetActive(true);

        // find a potential, reasonable hard and beatable maze.
        MazeGenerator.Maze potentialMaze = null;
        // An attempt's maze is kept only if cell (2,2) is not on its answer path, and among kept
        // mazes the one with the highest PossibleMistakeCount wins. The loop stops after attempt
        // index 21 once a maze was kept, so 22 mazes are tried when one qualifies early; otherwise
        // it ends at the first qualifying maze after that, or after 500 tries.
        for (int attemptIndex = 0; attemptIndex < 500; attemptIndex++)
        {
            var maze = new MazeGenerator.Maze(dimensionInCellsX, dimensionInCellsY, 1, 2, dimensionInCellsX - 1, dimensionInCellsY - 1);

            if (!maze.IsAnswerCell(2, 2))
            {
                if (potentialMaze == null)
                {
                    potentialMaze = maze;
                }

                if (maze.Solution.PossibleMistakeCount > potentialMaze.Solution.PossibleMistakeCount)
                {
                    potentialMaze = maze;
                }
            }

            if (attemptIndex > 20 && potentialMaze != null)
            {
                break;
            }
        }

        // get all the candidate end cells, so we can find an end that is far away from start
        var endCellCandidates = new MazeGenerator.CellPosition[potentialMaze.Width * potentialMaze.Height];
        var endCellCandidateDistances = new int[endCellCandidates.Length];

        int endCellCandidateIndex = 0;
        for (int xIndex = 0; xIndex < potentialMaze.Width; xIndex++)
        {
            for (int yIndex = 0; yIndex < potentialMaze.Height; yIndex++)
            {
                var cellPosition = new MazeGenerator.CellPosition(xIndex, yIndex);
                // The path length from the start to each cell serves as that cell's distance. The
                // arrays are sized for every cell, but only the first endCellCandidateIndex
                // entries get filled.
                var path = potentialMaze.FindPath(potentialMaze.Solution.StartCellPosition, cellPosition);
                int distance = path.Length;

                // don't allow start and end to overlap
                bool isValid = true;
                // A cell is rejected when its path from the start passes through (2,2), the cell
                // that gets walled in on three sides below.
                for (int pathIndex = 0; pathIndex < distance; pathIndex++)
                {
                    if ((int)path[pathIndex].x == 2 && (int)path[pathIndex].y == 2)
                    {
                        isValid = false;
                        break;
                    }
                }
                
                if (isValid)
                {
                    endCellCandidateDistances[endCellCandidateIndex] = distance;
                    endCellCandidates[endCellCandidateIndex++] = cellPosition;
                }
            }
        }

        // shuffle a bit to randomize end candidates as much as possible
        for (int index = 0; index < endCellCandidateIndex; index++)
        {
            // Each filled entry is swapped with a random filled entry, and positions stay paired
            // with their distances. The selection below replaces only on a strictly larger
            // distance, so this shuffle decides which of several equally distant cells wins.
            int randomIndex = Random.Range(0, endCellCandidateIndex);
            if (randomIndex != index)
            {
                var endCellPosition = endCellCandidates[index];
                int d = endCellCandidateDistances[index];

                endCellCandidates[index] = endCellCandidates[randomIndex];
                endCellCandidateDistances[index] = endCellCandidateDistances[randomIndex];

                endCellCandidates[randomIndex] = endCellPosition;
                endCellCandidateDistances[randomIndex] = d;
            }
        }

        // find the farthest end cell that is at most maxDiff away from start.
        var endCellCandidate = new MazeGenerator.CellPosition(1, 2);
        // Starting from (1,2) at distance 1, this keeps the largest distance in the range
        // 2..maxDiff. With maxDiff 2, only a cell exactly two steps away qualifies. If no cell
        // qualifies, the end stays at (1,2).
        int endCellDiff = 1;
        for (int index = 0; index < endCellCandidateIndex; index++)
        {
            if (endCellCandidateDistances[index] > endCellDiff && endCellCandidateDistances[index] <= maxDiff)
            {
                endCellCandidate = endCellCandidates[index];
                endCellDiff = endCellCandidateDistances[index];
            }
        }

        potentialMaze.Solution.EndCellPosition = endCellCandidate;
        // Resolve runs before the wall edits below, so the solution it computes comes from the
        // maze as it was before them.
        potentialMaze.Resolve();

        // add safety feature to start access (entrance -> path -> start)
        potentialMaze.KnockDownWall(1, 2, MazeGenerator.kEastWall);

        // remove entry to start (confusing)
        potentialMaze.AddWall(2, 2, MazeGenerator.kEastWall);

        // remove exit, as there is only ONE
        potentialMaze.AddWall(2, 2, MazeGenerator.kNorthWall);
        potentialMaze.AddWall(2, 2, MazeGenerator.kSouthWall);

        caveMazeController = go.GetComponent<MazeController>();
        // The cave is built from the edited maze. Its controller is later used for key placement,
        // for helper paths and for the bug's arrival point in mineEnter.
        caveMazeController.Build(Size, potentialMaze);

        var gatePrefab = GatePrefabs[Random.Range(0, GatePrefabs.Length)];
        var gateGameObject = (GameObject)Instantiate(gatePrefab);
        var gateTransform = gateGameObject.transform;
        // The gate is registered with the transition and kept on the ground side. OnSignApproached
        // can start the cart pan, and OnOpened re-enables the transition that OnTileStart turns
        // off.
        addGateToTransition(gateTransform);

        gateTransform.parent = ContentGround;
        gate = gateGameObject.GetComponent<AdventureGateController>();
        gate.OnSignApproached += GateSignApproached;
        gate.OnOpened += GateOpened;

        var keyPosition = new Vector2(potentialMaze.Solution.EndCellPosition.x, potentialMaze.Solution.EndCellPosition.y);

        var keyGameObject = (GameObject)Instantiate(KeyPrefab);
        key = keyGameObject.GetComponent<AdventureGateKeyController>();

        keyGameObject.transform.parent = ContentMine;
        // The key goes at the cave maze's end cell, shifted 60 units toward negative z. It sits
        // under ContentMine, so it only shows while the cave content is active.
        keyGameObject.transform.position = caveMazeController.PositionOfCell(keyPosition) + new Vector3(0, 0, -60);

        key = keyGameObject.GetComponent<AdventureGateKeyController>();
        key.OnAcquire += OnKeyAcquired;


        // setup mine cart!

        var gateSignMineCart = (GameObject)Instantiate(MineCart.gameObject);
        gateSignMineCart.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        gate.SignDisplayItem = gateSignMineCart;

        // This edits mazeController, the tile's ground maze and not the cave maze, closing the
        // west side of its cell (2,2).
        mazeController.Maze.AddWall(2, 2, MazeGenerator.kWestWall); // West

        ShackEntry.GameController = gameController;
        // Only the entry shack accepts a load at first, and OnKeyAcquired later enables the exit
        // shack. Each shack's OnLoaded event starts mineEnter or mineExit.
        ShackEntry.CanLoad = true;
        ShackEntry.OnLoaded += onMineCartLoadedEntry;

        ShackExit.GameController = gameController;
        ShackExit.CanLoad = false;
        ShackExit.OnLoaded += onMineCartLoadedExit;

        if (CaveEnvironmentalSoundsPrefab != null)
        {
            // The cave sounds sit under ContentMine, and the tile's existing EnvironmentSounds
            // child is moved under ContentGround. Toggling the two roots therefore also switches
            // which sound set is active.
            caveEnvironmentalSounds = (GameObject)Instantiate(CaveEnvironmentalSoundsPrefab);
            caveEnvironmentalSounds.transform.parent = ContentMine;
            caveEnvironmentalSounds.name = "EnvironmentSoundsCave";
            caveEnvironmentalSounds.SetActive(true);
        }

        environmentalSounds = transform.FindChild("EnvironmentSounds").gameObject;
        environmentalSounds.transform.parent = ContentGround;

        var entryMineCart = (GameObject)Instantiate(MineCart.gameObject);
        entryMineCart.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        EntrySign.DisplayItem = entryMineCart;

        // The entry sign shows another scaled cart copy and is placed at the cell and side where
        // the tile is entered.
        PlaceEntrySign(EntrySign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);
    }

    protected override IEnumerator OnTileStart()
    {
        yield return StartCoroutine(base.OnTileStart());

        // The transition stays disabled from here until GateOpened re-enables it.
        transitionController.IsEnabled = false;
    }

    private void OnKeyAcquired()
    {
        // Once the key is picked up, the exit shack starts accepting the cart and the gate sign is
        // switched off.
        hasKey = true;

        StartCoroutine(NarrationController.Manager.GoodJob(2));

        ShackExit.CanLoad = true;

        gate.Sign.IsEnabled = false;
    }

    private bool isInMine;
    private bool hasKey;
    private MazeController caveMazeController;
    public void GateOpened()
    {
        transitionController.IsEnabled = true;
    }

    private AdventureGateController gate;
    private AdventureGateKeyController key;
    public void GateSignApproached(AdventureSignController signController)
    {
        // The camera pan to the cart runs only when the key is not held and the level is below 4.
        if (!hasKey && (int)gameController.Adventure.Level < 4)
        {
            StartCoroutine(locateCart());
        }
    }

    private IEnumerator locateCart()
    {
        // Input and camera tracking stay off through the two-second wait and the pan. They come
        // back on only after HelperPanAndReturn completes.
        gameController.IsEnabled = false;
        gameController.IsTracking = false;

        yield return new WaitForSeconds(2);

        var endPosition = MineCart.transform.position;
        
        yield return StartCoroutine(HelperPanAndReturn(endPosition));
        
        gameController.IsEnabled = true;
        gameController.IsTracking = true;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        // CameraLens was reparented to the UI camera in OnTileBuild, so it is destroyed here
        // rather than with the tile's hierarchy.
        Destroy(CameraLens);
    }

    protected override IEnumerator OnTilePreStart()
    {
        yield return StartCoroutine(base.OnTilePreStart());

        // Moving these under ContentGround makes them hide with the ground whenever the cave
        // content is shown.
        mazeController.transform.parent = ContentGround;
        transitionController.transform.parent = ContentGround;
    }

    private string previousTrackName;
    private GameObject environmentalSounds;
    private GameObject caveEnvironmentalSounds;

    public IEnumerator mineEnter()
    {
        gameController.IsEnabled = false;

        // The cart moves 512 units left in two half-second legs, one before the blackout and one
        // after the content swap. Input stays off throughout.
        Vector3 movement = new Vector3(-512, 0, 0);
        yield return StartCoroutine(Vector3Easing.MoveBy(MineCart.transform, movement, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad));

        // The current track name is saved so mineExit can restore it.
        previousTrackName = MusicManager.Manager.ActiveTrackName;
        MusicManager.Manager.ChangeTrack(MusicManager.StyleEnum.CaveStyle);


        yield return StartCoroutine(LoaderController.Loader.ScreenBlackout());

        ContentGround.gameObject.SetActive(false);
        ContentMine.gameObject.SetActive(true);
        CameraLens.SetActive(true);

        // a copy of the key mind for the sign
        var signKeyCopy = (GameObject)Instantiate(key.gameObject);
        signKeyCopy.transform.localScale = new Vector3(1, 1, 1);
        signKeyCopy.GetComponent<AdventureGateKeyController>().Shape = key.Shape;
        signKeyCopy.collider.enabled = false;
        CaveSign.DisplayItem = signKeyCopy;

        HelperPathHide();

        // isInMine must be true before mineTrackBug starts, since that loop runs only while the
        // flag holds.
        isInMine = true;

        StartCoroutine(mineTrackBug());

        yield return StartCoroutine(LoaderController.Loader.ScreenClear());

        yield return StartCoroutine(Vector3Easing.MoveBy(MineCart.transform, movement, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        gameController.Bug.transform.parent = null;
        gameController.Bug.Actor.StartMoving();

        // The bug is moved, over one second, to the midpoint of the first two cells of the cave
        // solution path at z -50.
        var exitPosition0 = caveMazeController.PositionOfCell(caveMazeController.Maze.Solution.CellPositionArray[0].x,
                                                              caveMazeController.Maze.Solution.CellPositionArray[0].y);
        exitPosition0.z = -50;

        var exitPosition1 = caveMazeController.PositionOfCell(caveMazeController.Maze.Solution.CellPositionArray[1].x,
                                                     caveMazeController.Maze.Solution.CellPositionArray[1].y);
        exitPosition1.z = -50;

        var exitPosition = (exitPosition0 + exitPosition1) * 0.5f;
              
        yield return StartCoroutine(Vector3Easing.MoveTo(gameController.Bug.transform, exitPosition, 1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        gameController.Bug.Actor.StopMoving();

        StartCoroutine(NarrationController.Manager.ItsDark(0));

        gameController.Bug.IsEnabled = true;
        gameController.IsEnabled = true;
    }

    IEnumerator mineTrackBug()
    {
        // Until isInMine turns false, each frame maps the bug's world position to the screen
        // through the game camera and back into the UI camera's world. The lens is then put 1000
        // units beyond the UI camera's z, so it follows the bug on screen. Explore stays off for
        // as long as the loop runs.
        var bugTransform = gameController.Bug.transform;
        var lensTransform = CameraLens.transform;

        var gameCamera = gameController.CameraController.GetComponent<Camera>();
        var uiCamera = gameController.UICameraController.GetComponent<Camera>();
        var lensZ = uiCamera.transform.position.z + 1000.0f;

        gameController.Explore.IsEnabled = false;

        while (isInMine)
        {
            var bugPosition = bugTransform.position;
            var screenPosition = gameCamera.WorldToScreenPoint(bugPosition);
            var trackPosition = uiCamera.ScreenToWorldPoint(screenPosition);
            trackPosition.z = lensZ;
            lensTransform.position = trackPosition;

            yield return null;
        }

        gameController.Explore.IsEnabled = true;
    }

    public IEnumerator mineExit()
    {
        gameController.IsEnabled = false;

        // Here each cart leg moves kTileSpacing to the right instead of 512 to the left.
        Vector3 movement = new Vector3(kTileSpacing, 0, 0);
        yield return StartCoroutine(Vector3Easing.MoveBy(MineCart.transform, movement, 0.5f, Vector3Easing.EaseTypeEnum.EaseInQuad));

        MusicManager.Manager.ChangeTrack(previousTrackName);

        yield return StartCoroutine(LoaderController.Loader.ScreenBlackout());

        ContentGround.gameObject.SetActive(true);
        ContentMine.gameObject.SetActive(false);
        CameraLens.SetActive(false);

        HelperPathHide();

        // Clearing isInMine ends mineTrackBug's loop on its next frame, which re-enables Explore.
        isInMine = false;

        yield return StartCoroutine(LoaderController.Loader.ScreenClear());

        yield return StartCoroutine(Vector3Easing.MoveBy(MineCart.transform, movement, 0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        gameController.Bug.transform.parent = null;
        gameController.Bug.Actor.StartMoving();

        // The bug is moved 250 units up over half a second before control is handed back.
        yield return StartCoroutine(Vector3Easing.MoveBy(gameController.Bug.transform, new Vector3(0, 250f, 0), 0.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        gameController.Bug.Actor.StopMoving();

        gameController.Bug.IsEnabled = true;
        gameController.IsEnabled = true;
    }

    void onMineCartLoadedEntry(ActorController actor)
    {
        StartCoroutine(mineEnter());
    }
    
    void onMineCartLoadedExit(ActorController actor)
    {
        StartCoroutine(mineExit());
    }

    /// <summary>
    /// The help target depends on where the bug is and whether it holds the key. Outside without
    /// the key it is cell (2,2) of the ground maze, and outside with it the tile's exitPosition. In
    /// the cave without the key it is the key's cell, and in the cave with it, cave cell (1,2).
    /// </summary>
    public override IEnumerator ShowHelp()
    {
        if (!isInMine)
        {
            if (!hasKey)
            {
                var endCell = new Vector2(2, 2);
                yield return StartCoroutine(HelperPathShowTo(endCell));
            }
            else
            {
                yield return StartCoroutine(HelperPathShowTo(exitPosition));
            }
        }
        else
        {
            if (!hasKey)
            {
                var endCell = caveMazeController.CellForWorldPosition(key.transform.position);
                yield return StartCoroutine(HelperPathShowTo(caveMazeController, endCell, false));
            }
            else
            {
                var endCell = new Vector2(1, 2);
                yield return StartCoroutine(HelperPathShowTo(caveMazeController, endCell, false));
            }
        }
    }
}
