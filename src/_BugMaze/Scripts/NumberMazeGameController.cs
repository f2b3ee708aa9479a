/*
 * Runs the number-maze adventure. initialize wires up the cameras and UI, reuses a Bug and tile
 * already in a "NumberMaze" scene when both are found, picks the adventure and loads number
 * voice-overs for 1 to 20. Advance calls tileBuild for the next tile while tileCurrent still
 * points at the old one, because the entry position and alignment are worked out from the old
 * tile. It then runs the camera and transition steps, destroys the old tile and starts the new
 * one. tileBuild places each tile on a grid whose cell is held in tilePositionX and tilePositionY,
 * and moves that cell one step toward the tile's exit side.
 */
using UnityEngine;
using System.Collections;

public class NumberMazeGameController : AdventureGameController {
    public IntroductionDialogController IntroductionDialog;

    /// <summary>
    /// Grid cell, counted in tiles, where the next built tile goes; tileBuild updates it after
    /// placing each tile.
    /// </summary>
    private int tilePositionX = 0;
    private int tilePositionY = 0;

    protected override void initialize()
    {
        GameObject uiObject = GameObject.Find("UI Camera");
        if (uiObject != null)
        {
            uiCamera = uiObject.camera;
        }

        GameObject bug = GameObject.Find("Bug");
        AdventureTileController tile = FindObjectOfType<AdventureTileController>();

        // The scene counts as a restore only if it is named "NumberMaze" and already holds both a
        // "Bug" object and a tile.
        bool isRestore = false;
        if (Application.loadedLevelName == "NumberMaze" && bug != null && tile != null)
        {
            isRestore = true;
        }

        if (isRestore)
        {
            // Destroys any previously assigned Bug, so only the Bug found in the scene stays in
            // use.
            if (Bug != null)
            {
                Destroy(Bug.gameObject);
            }

            Bug = bug.GetComponent<BugTouchController>();
            Bug.UpdateCamera();

            tileCurrent = tile;
            tileCurrent.GameController = this;
            tileCurrent.UpdateCamera();
            StartCoroutine(tileCurrent.ConstrainCamera(true));

            if (isRestore) cameraController.SetPosition(Bug.transform.position);
        }


        if(Bug != null) Bug.gameObject.SetActive(true);

        Explore = GameObject.FindObjectOfType<AdventureExploreController>();
        Help = GameObject.FindObjectOfType<AdventureHelpController>();
        Pause = GameObject.FindObjectOfType<PauseController>();


        uiObject = GameObject.Find("UI Camera/Pause");
        if (uiObject != null)
        {
            pauseCollider = uiObject.collider;
        }

        uiObject = GameObject.Find("UI Camera/Explore");
        if (uiObject != null)
        {
            exploreCollider = uiObject.collider;
        }

        uiObject = GameObject.Find("UI Camera/Help");
        if (uiObject != null)
        {
            helpCollider = uiObject.collider;
        }

        // audio
        AudioManager = Camera.main.GetComponentInChildren<AudioManager>();

        if (Bug != null) Bug.GameController = this;


        // Uses the shared adventure when one is set; otherwise it builds a NumberMaze adventure at
        // gold level.
        if (BugMazing.Adventure != null)
        {
            adventure = BugMazing.Adventure;
        }
        else
        {
            adventure = AdventureFactory.CreateAdventure(ActivityEnum.NumberMaze, LevelEnum.GoldLevel);
        }


        // When the format string is null, no number voice-overs are loaded. Otherwise clips are
        // registered under the keys "1" to "20".
        string formatForNumberVoiceOvers = Localization.LocalizedString("VoiceOverNumberFormat");

        if (formatForNumberVoiceOvers != null)
        {
            for (int n = 1; n <= 20; n++)
            {
                string resourceNameForNumberVoiceOver = Localization.LocalizedResource(string.Format(formatForNumberVoiceOvers, n));
                AudioManager.LoadResource(n.ToString(), resourceNameForNumberVoiceOver);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Input is switched off for the whole sequence. With a previous tile, the camera constraint is
    /// widened across both tiles, the new tile pre-starts and the old one transitions out. The
    /// entry transition is then handed over, the camera is constrained to the new tile, and the old
    /// tile is destroyed. For the first tile the camera is constrained at once before pre-start.
    /// Tracking is off while the camera constraint changes.
    /// </summary>
    public override IEnumerator Advance()
    {
        tileCurrentIndex++;

        IsEnabled = false;
        IsTracking = true;
        Bug.IsEnabled = true;

        LoaderController.Loader.ShowMini();

        // Yields one frame so the mini loader can show before the tile is built.
        yield return null;

        AdventureTileController tileNext = tileBuild(tileCurrentIndex);
        ((NumberMazeTileController)tileNext).IntroductionDialog = IntroductionDialog;

        if (tileCurrent != null)
        {
            IsTracking = false;
            yield return StartCoroutine(ExpandCameraConstraint(tileCurrent, tileNext));
            IsTracking = true;

            yield return StartCoroutine(tileNext.TilePreStart());
            yield return StartCoroutine(tileCurrent.Transition());

            tileNext.PreserveEntryTransition(tileCurrent.TransitionController);

            IsTracking = false;
            yield return StartCoroutine(tileNext.ConstrainCamera(false));
            IsTracking = true;

            Destroy(tileCurrent.gameObject);
        }
        else
        {
            yield return StartCoroutine(tileNext.ConstrainCamera(true));
            yield return StartCoroutine(tileNext.TilePreStart());
        }

        tileCurrent = tileNext;

        // Pause, Explore and Help are shown only when a Pause controller exists and is currently
        // hidden.
        if (Pause != null && !Pause.IsVisible)
        {
            if (Pause != null) StartCoroutine(Pause.Show());
            if (Explore != null) StartCoroutine(Explore.Show());
            if (Help != null) StartCoroutine(Help.Show());
        }

        LoaderController.Loader.HideMini();

        yield return StartCoroutine(tileNext.TileStart());

        Resources.UnloadUnusedAssets();
        IsEnabled = true;
    }

    protected override AdventureTileController tileBuild(int index)
    {
        GameObject tileObject = Instantiate(Resources.Load("NumberMazeTile")) as GameObject;
        tileObject.SetActive(true);

        Transform tile = tileObject.transform;
        NumberMazeTileController tileController = tileObject.GetComponent<NumberMazeTileController>();
        tileController.GameController = this;
        tileController.TileIndex = index;

        tile.parent = transform;
        tileController.MazeType = adventure.Tiles[index].MetaData.Tag;
        tileController.ConfigureAnswers();

        TileSideEnum entrySide = adventure.Tiles[index].EntrySide;
        TilePositionStruct entryPosition = adventure.StartPosition;

        // Later tiles take their entry position from the current tile's exit; the first tile uses
        // adventure.StartPosition.
        if (index > 0)
        {
            entryPosition = AdventureTileController.CalculateEntryPosition(tileController, entrySide, tileCurrent.ExitPosition);
        }
        TileSideEnum exitSide = adventure.Tiles[index].ExitSide;
        tileController.EntrySide = entrySide;
        tileController.EntryPosition = entryPosition;
        tileController.ExitSide = exitSide;
        tileController.Build();

        // On a first tile with a tile already present, the offset lines up the entry cell with the
        // old transition. For example, with CellWidth 64 and entry column 2, x moves by 256 - 128
        // = +128. y drops by (row + 0.5) cell heights.
        if (index == 0)
        {
            if (tileCurrent != null)
            {
                offsetPosition = tileCurrent.TransitionController.transform.position;
                offsetPosition.x += 256;

                offsetPosition.x -= tileController.CellWidth * tileController.EntryPosition.X;
                offsetPosition.y -= tileController.CellHeight * (0.5f + tileController.EntryPosition.Y);

                offsetPosition.z = 0;

            }
        }

        // Tiles are spaced by their own size plus a 512 gap. For example, with SizeWidth 1024 and
        // tilePositionX 2, x is offset by 3072.
        Vector3 position = offsetPosition;
        position.x += (tileController.SizeWidth + 512) * tilePositionX;
        position.y += (tileController.SizeHeight + 512) * tilePositionY;
        tile.position = position;

        // On a fresh start the Bug is placed on the entry cell at z = -50.
        if (index == 0)
        {
            if (tileCurrent == null)
            {
                Vector3 bugPosition = tileController.CellPosition(tileController.EntryPosition.X, tileController.EntryPosition.Y);
                bugPosition.z = -50.0f;
                Bug.transform.position = bugPosition;
            }
        }

        tileCurrentExitPosition = tileController.ExitPosition;

        AssetGPULoader loader = AssetGPULoader.Loader;
        if (loader != null)
        {
            loader.PreLoadObject(tileController.gameObject);
        }

        // Moving the grid cell toward the exit side puts the next tile next to this tile's exit;
        // any other value leaves the cell unchanged.
        switch (exitSide)
        {
            case TileSideEnum.EastSide:
                tilePositionX++;
                break;

            case TileSideEnum.WestSide:
                tilePositionX--;
                break;

            case TileSideEnum.NorthSide:
                tilePositionY++;
                break;

            case TileSideEnum.SouthSide:
                tilePositionY--;
                break;
        }

        return tileController;
    }
}
