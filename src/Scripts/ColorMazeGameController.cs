/*
 * Runs the color maze adventure one tile at a time. initialize wires up the bug, the UI buttons,
 * audio and the adventure data, and adopts a bug and tile that already exist in the ColorMaze
 * scene. Advance builds each next tile with tileBuild, which places tiles on a grid whose slot
 * moves one step toward the previous tile's exit side. It then runs the camera and transition
 * coroutines between the old and new tile, destroys the old one and re-enables input. tileBuild
 * reads tileCurrent as the previous tile, so Advance reassigns tileCurrent only after building.
 */
using System.Timers;
using System.Collections;

using UnityEngine;

public class ColorMazeGameController : AdventureGameController 
{
    /// <summary>
    /// Handed to every tile that Advance builds.
    /// </summary>
    public ColorIntroductionDialogController IntroductionDialog;
    /// <summary>
    /// Grid slot for the next tile, starting at (0, 0) and stepped by tileBuild toward each tile's
    /// exit side.
    /// </summary>
    private int tilePositionX;
    private int tilePositionY;

    protected override void initialize()
    {
        if (GameObject.Find("UI Camera") != null)
        {
            uiCamera = GameObject.Find("UI Camera").camera;
        }
        
        GameObject gameObjectBug = GameObject.Find("Bug");
        AdventureTileController existingTile = UnityEngine.Object.FindObjectOfType<AdventureTileController>();
        bool isLoadingLevel = false;
        // Treated as resuming a loaded level only when the active scene is ColorMaze and it
        // already holds both a Bug object and a tile.
        if (Application.loadedLevelName == "ColorMaze" && gameObjectBug != null && existingTile != null)
        {
            isLoadingLevel = true;
        }

        if (isLoadingLevel == true)
        {
            // A bug created earlier is destroyed, so only the scene's bug stays in use.
            if (Bug != null)
            {
                Destroy(Bug.gameObject);
            }
            Bug = gameObjectBug.GetComponent<BugTouchController>();
            Bug.UpdateCamera();
            
            tileCurrent = existingTile;
            tileCurrent.GameController = this;
            tileCurrent.UpdateCamera();
            StartCoroutine(tileCurrent.ConstrainCamera(true));
            if (isLoadingLevel == true)
            {
                cameraController.SetPosition(Bug.transform.position);
            }
        }

        if (Bug != null)
        {
            Bug.gameObject.SetActive(true);
        }

        Explore = UnityEngine.Object.FindObjectOfType<AdventureExploreController>();
        Help = UnityEngine.Object.FindObjectOfType<AdventureHelpController>();
        Pause = UnityEngine.Object.FindObjectOfType<PauseController>();

        // initialize UI components
        GameObject pauseGameObject = GameObject.Find("UI Camera/Pause");
        if (pauseGameObject != null)
        {
            pauseCollider = pauseGameObject.collider;
        }
        GameObject exploreGameObject = GameObject.Find("UI Camera/Explore");
        if (exploreGameObject != null)
        {
            exploreCollider = exploreGameObject.collider;
        }
        GameObject helpGameObject = GameObject.Find("UI Camera/Help");
        if (helpGameObject != null)
        {
            helpCollider = helpGameObject.collider;
        }

        AudioManager = Camera.main.GetComponentInChildren<AudioManager>();
        if (Bug != null)
        {
            Bug.GameController = this;
        }

        // create adventure
        if (BugMazing.Adventure != null)
        {
            // A shared adventure from BugMazing is reused; otherwise a gold-level color maze
            // adventure is generated.
            adventure = BugMazing.Adventure;
        }
        else
        {
            adventure = AdventureFactory.CreateAdventure(ActivityEnum.ColorMaze, LevelEnum.GoldLevel);
        }

        // Voice-overs load only if the localized format string exists. Each is registered under
        // the upper-cased color name, so playback must use that key.
        string formatVoiceoverColor = Localization.LocalizedString("VoiceOverColorFormat");
        if (formatVoiceoverColor != null)
        {
            foreach (string color in ColorMazeTileController.Colors)
            {
                string colorResource = Localization.LocalizedResource(string.Format(formatVoiceoverColor, color));
                AudioManager.LoadResource(color.ToUpper(), colorResource);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override IEnumerator Advance()
    {
        // advance tile
        tileCurrentIndex++;

        // Input stays off for the whole switch and is restored only at the end.
        IsEnabled = false;
        IsTracking = true;
        Bug.IsEnabled = true;

        // show mini-loader while building assets
        LoaderController.Loader.ShowMini();
        // Waiting one frame lets the mini loader draw before the tile is built.
        yield return null;

        // build next tile
        AdventureTileController tileNext = tileBuild(tileCurrentIndex);
        (tileNext as ColorMazeTileController).IntroductionDialog = IntroductionDialog;

        // handle transition
        if (tileCurrent != null)
        {
            // expand constraint to next tile and interpolate while next tile is created
            IsTracking = false;
            // Tracking is off while each camera-constraint coroutine runs and on again afterwards.
            yield return StartCoroutine(ExpandCameraConstraint(tileCurrent, tileNext));
            IsTracking = true;
            // The next tile prestarts before the current one runs its transition, and it takes
            // over the current tile's TransitionController before that tile is destroyed.
            yield return StartCoroutine(tileNext.TilePreStart());
            yield return StartCoroutine(tileCurrent.Transition());
            tileNext.PreserveEntryTransition(tileCurrent.TransitionController);

            // constrain to next tile
            IsTracking = false;
            yield return StartCoroutine(tileNext.ConstrainCamera(false));
            IsTracking = true;

            // destroy current tile
            Destroy(tileCurrent.gameObject);
        }
        else
        {
            // constrain to next tile
            yield return StartCoroutine(tileNext.ConstrainCamera(true));

            // start transition child
            yield return StartCoroutine(tileNext.TilePreStart());
        }

        // reset current tile
        tileCurrent = tileNext;

        // activate explore button if not open
        if (Pause != null && Pause.IsVisible == false)
        {
            // The Pause, Explore and Help buttons are shown only when Pause exists and is hidden.
            if (Pause != null)
            {
                StartCoroutine(Pause.Show());
            }
            if (Explore != null)
            {
                StartCoroutine(Explore.Show());
            }
            if (Help != null)
            {
                StartCoroutine(Help.Show());
            }
        }

        // clean up after new tile is drawn
        LoaderController.Loader.HideMini();
        // TileStart runs after the loader is hidden. Unused assets are unloaded and input
        // re-enabled only once it finishes.
        yield return StartCoroutine(tileNext.TileStart());

        // release unused resources
        Resources.UnloadUnusedAssets();

        IsEnabled = true;
    }

    /// <summary>
    /// Creates tile number index from the ColorMazeTile resource. MazeType and the answers are set
    /// before Build. Tile 0 enters at adventure.StartPosition; later tiles derive the entry from
    /// tileCurrent's exit, so tileCurrent must be the previous tile whenever index &gt; 0.
    /// </summary>
    protected override AdventureTileController tileBuild(int index)
    {
        // instantiate a tile
        GameObject gameObjectTile = Instantiate(Resources.Load("ColorMazeTile")) as GameObject;
        gameObjectTile.SetActive(true);
        Transform transformTile = gameObjectTile.transform;
        ColorMazeTileController controller = gameObjectTile.GetComponent<ColorMazeTileController>();
        controller.GameController = this;
        controller.TileIndex = index;

        // move optimized prefab inside main script location
        transformTile.parent = transform;

        // configure layout
        controller.MazeType = adventure.Tiles[index].MetaData.Tag;
        controller.ConfigureAnswers();

        // calculate entry / exit
        TileSideEnum entrySide = adventure.Tiles[index].EntrySide;
        TilePositionStruct entryPosition = adventure.StartPosition;
        if (index > 0)
        {
            entryPosition = ColorMazeTileController.CalculateEntryPosition(controller, entrySide, tileCurrent.ExitPosition);
        }
        TileSideEnum exitSide = adventure.Tiles[index].ExitSide;
        controller.EntrySide = entrySide;
        controller.EntryPosition = entryPosition;
        controller.ExitSide = exitSide;

        // create grid layout
        controller.Build();

        // calc offsetPosition needed for first tile to overlap last tile
        if (index == 0 && tileCurrent != null)
        {
            // When the first tile follows an adopted tile, the new tile is placed so its entry
            // lines up with the old tile's transition point. Example: transition at (1000, 400),
            // cells of 128, entry (2, 3) gives x = 1000 + 256 - 256 = 1000 and y = 400 - 128 * 3.5
            // = -48.
            offsetPosition = tileCurrent.TransitionController.transform.position;
            offsetPosition.x += 256;
            offsetPosition.x -= controller.CellWidth * controller.EntryPosition.X;
            offsetPosition.y -= controller.CellHeight * (controller.EntryPosition.Y + 0.5f);
            offsetPosition.z = 0;
        }

        // position tile and bug
        Vector3 position = offsetPosition;
        // Tiles sit on a grid spaced by tile size plus 512. For example, SizeWidth 1024 at slot x
        // = 2 adds 3072 to the offset.
        position.x += (controller.SizeWidth + 512) * tilePositionX;
        position.y += (controller.SizeHeight + 512) * tilePositionY;
        transformTile.position = position;

        // position bug in new tile
        if (index == 0 && tileCurrent == null)
        {
            // Only a fresh start, with the first tile and nothing adopted, puts the bug on the
            // entry cell at z -50.
            Vector3 v = controller.CellPosition(controller.EntryPosition.X, controller.EntryPosition.Y);
            v.z = -50;
            Bug.transform.position = v;;
        }

        // save exit position for udpate
        tileCurrentExitPosition = controller.ExitPosition;

        // preload tile assets
        AssetGPULoader assetGPULoader = AssetGPULoader.Loader;
        if (assetGPULoader != null)
        {
            assetGPULoader.PreLoadObject(controller.gameObject);
        }

        // next tile positions
        switch (exitSide)
        {
            // Moves the grid slot one step toward this tile's exit for the next tile; any other
            // side leaves the slot unchanged.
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

        return controller;
    }
}
