/*
 * Holds one square tile of an adventure world: picks and spawns a random maze prefab, places an
 * exit transition and gate, and converts between cell coordinates and world positions. A tile is
 * driven in order: Awake caches references, Build creates the maze and transition, then the
 * TilePreStart, TileStart, Finished and Transition coroutines run. Each step calls an empty
 * virtual hook that subclasses override to add their own content. The helper coroutines (path
 * display, pick-up-and-move, camera pans, wake) spawn prefabs supplied by the game controller and
 * wait for them. The camera controller, maze controller and game controller references are shared
 * by all of these and must be set before the helpers run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AdventureTileController : MonoBehaviour
{
    #region Settings

    public const float kTileWidth                     = 5120.0f;   // 20 * 256
    public const float kTileHeight                    = 5120.0f;  // 20 * 256
    /// <summary>
    /// The cell dimensions split the tile into a grid, so with the default 5120 size each cell is
    /// 1024 by 1024 units.
    /// </summary>
    public const int   kMazeDimensionX                = 5;        // in cells
    public const int   kMazeDimensionY                = 5;        // in cells
    /// <summary>
    /// Not read in this class; tile placement that needs spacing happens in the callers.
    /// </summary>
    public const float kTileSpacing                   = 512.0f;

    /// <summary>
    /// The depth constants below fix a drawing order along Z for each kind of scenery, with the
    /// ground at 0 and everything else at negative values.
    /// </summary>
    public const float kBugWalkSpeed                  = 768.0f;
    public const float kCameraPanSpeed                = 1024.0f;
    public const float kCameraShowDuration            = 1.5f;

    public const float kEnvironmentFireworkZ          = -1500.0f;
    public const float kEnvironmentAirborneZ          = -1200.0f;
    public const float kEnvironmentButterfly          =  -900.0f;
    public const float kEnvironmentWordBubbleZ        =  -775.0f;
    public const float kEnvironmentFlowerZ            =  -750.0f;
    public const float kEnvironmentSignZ              =  -480.0f;
    public const float kEnvironmentShrubZ             =  -475.0f;
    public const float kEnvironmentRockZ              =  -470.0f;
    public const float kEnvironmentDebrisZ            =  -465.0f;
    public const float kEnvironmentWeedZ              =  -460.0f;
    public const float kEnvironmentBrushZ             =  -455.0f;
    /// <summary>
    /// The only positive value in this group, unlike the absolute depths around it.
    /// </summary>
    public const float kEnvironmentSmallFlowerInWeedZ =    +7.0f;
    public const float kEnvironmentGrassZ             =  -450.0f;

    public const float kEnvironmentRampZ              =  -375.0f;
    public const float kEnvironmentSwitchZ            =  -250.0f;
    public const float kEnvironmentBoulderBugZ        =  -420.0f;
    public const float kEnvironmentBoulderZ           =  -200.0f;
    public const float kEnvironmentChestZ             =   -75.0f;
    public const float kEnvironmentKeyZ               =   -60.0f;
    public const float kEnvironmentBugZ               =   -50.0f;
    public const float kEnvironmentMineCartZ          =   -40.0f;
    public const float kEnvironmentGateZ              =   -40.0f;

    public const float kEnvironmentGroundWeedZ        =   -30.0f;
    public const float kEnvironmentAboveGroundZ       =   -25.0f;
    public const float kEnvironmentCentipedeZ         =   -25.0f;
    public const float kEnvironmentCrumbZ             =   -20.0f;
    public const float kEnvironmentGroundPatchZ       =   -15.0f;
    public const float kEnvironmentGroundZ            =     0.0f;

    /// <summary>
    /// The LocalZ values are offsets meant to be applied to a child object's local position, not
    /// world depths.
    /// </summary>
    public const float kEnvironmentFlowerLeavesLocalZ =    -5.0f;
    public const float kEnvironmentFlowerPetalLocalZ  =  -100.0f;
    public const float kEnvironmentShrubWheatLocalZ   =   -25.0f;

    #endregion

    #region Variables

    /// <summary>
    /// Each enabled flag adds its environment's maze prefab to the random pick in
    /// preferredMazePrefab; clearing all four leaves the tile without a maze.
    /// </summary>
    public bool EnvironmentDesert = true;
    public bool EnvironmentForest = true;
    public bool EnvironmentGarden = true;
    public bool EnvironmentPraire = true;
    /// <summary>
    /// Build picks one of these at random whenever ExitSide is not None, so the array must then
    /// hold at least one prefab.
    /// </summary>
    public GameObject[] TransitionPrefabs;

    public GameObject EnvironmentSoundsPrefab;
    [HideInInspector] public TileSideEnum EntrySide;
    [HideInInspector] public TileSideEnum ExitSide;
    /// <summary>
    /// Entry cell used by the sign placement; callers usually fill it from CalculateEntryPosition.
    /// </summary>
    [HideInInspector] public TilePositionStruct EntryPosition = new TilePositionStruct(0, 0);
    [HideInInspector] public int TileIndex = -1;
 
    //!< cached references
    protected Transform                 transformRef;
    /// <summary>
    /// Created by Build only when there is an exit side; Transition dereferences it, so a tile
    /// built with ExitSide None cannot run Transition.
    /// </summary>
    protected AdventureTransitionController transitionController;
    protected MazeController            mazeController;
    protected AdventureGameController   gameController;
    protected CameraController          cameraController;
    protected AudioManager              audioManager;
    /// <summary>
    /// Set to true once Finished starts.
    /// </summary>
    protected bool                      isFinished;

    //!< per tile data
    protected TilePositionStruct        exitPosition = new TilePositionStruct(-1, -1);

    //!< helpers
    protected AdventureHelperPathController pathHelper;

    //!< settings
    protected float sizeWidth           = kTileWidth;
    /// <summary>
    /// Kept as fields behind virtual properties so subclasses can change the tile or grid size, and
    /// every cell calculation follows.
    /// </summary>
    protected float sizeHeight          = kTileHeight;
    protected int   dimensionInCellsX   = kMazeDimensionX;   
    protected int   dimensionInCellsY   = kMazeDimensionY;   
    #endregion

    #region Overridables

    /// <summary>
    /// Called at the end of Awake, after the cached references are filled in.
    /// </summary>
    protected virtual void OnTileAwake()
    {
    }

    /// <summary>
    /// Called first in Build, before the maze prefab is spawned.
    /// </summary>
    protected virtual void OnTilePreBuild()
    {
    }

    /// <summary>
    /// Called after the maze exists but before the transition is placed, so an override can still
    /// set exitPosition here.
    /// </summary>
    protected virtual void OnTileBuild()
    {
    }

    protected virtual IEnumerator OnTilePreStart()
    {
        yield break;
    }

    protected virtual IEnumerator OnTileStart()
    {
        yield break;
    }

    protected virtual IEnumerator OnTileFinished()
    {
        yield break;
    }

    protected virtual IEnumerator OnTileExited()
    {
        yield break;
    }

    public virtual IEnumerator PrepareIntroduction()
    {
        yield break;
    }

    public virtual IEnumerator PlayIntroduction()
    {
        yield break;
    }

    public virtual IEnumerator ShowHelp()
    {
        yield break;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Transition reads this through reflection on the runtime type, so a subclass declaring its
    /// own static MetaData controls which tile id is recorded; this base version returns a struct
    /// whose ids are None.
    /// </summary>
    public static TileMetaDataStruct MetaData
    {
        get
        {
            return new TileMetaDataStruct(TileIdEnum.None, TileIdEnum.None, 0, LevelEnum.NONE, false, false, false, null);
        }
    }

    public virtual float SizeWidth
    {
        get { return sizeWidth; }
    }

    public virtual float SizeHeight
    {
        get { return sizeHeight; }
    }

    public virtual Vector2 Size
    {
        get { return new Vector2(sizeWidth, sizeHeight); }
    }

    public Vector3 BottomLeft
    {
        get { return transform.position; }
    }

    public Vector3 TopRight
    {
        get { return transform.position + new Vector3(SizeWidth, SizeHeight, 0.0f); }
    }

    public Vector3 Center
    {
        get { return transform.position + new Vector3(SizeWidth * 0.5f, SizeHeight * 0.5f, 0.0f); }
    }

    public virtual int DimensionInCellsX
    {
        get { return dimensionInCellsX; }
    }

    public virtual int DimensionInCellsY
    {
        get { return dimensionInCellsY; }
    }

    public virtual Vector2 DimensionInCells
    {
        get { return new Vector2(dimensionInCellsX, dimensionInCellsY); }
    }

    /// <summary>
    /// With the defaults this is 5120 / 5 = 1024.
    /// </summary>
    public virtual float CellWidth
    {
        get { return sizeWidth / dimensionInCellsX; }
    }

    public virtual float CellHeight
    {
        get { return sizeHeight / dimensionInCellsY; }
    }

    /// <summary>
    /// Returns the centre of cell (x, y) relative to the tile's bottom-left corner; for example
    /// cell (2, 0) gives (1024 * 2.5, 1024 * 0.5) = (2560, 512).
    /// </summary>
    public virtual Vector3 CellPositionLocal(int x, int y)
    {
        return new Vector3(CellWidth * (x + 0.5f), CellHeight * (y + 0.5f), 0.0f);
    }

    /// <summary>
    /// Adds the local cell offset straight onto the cached transform position, with no rotation or
    /// scale applied; transformRef is only set in Awake.
    /// </summary>
    public virtual Vector3 CellPosition(TilePositionStruct cellPosition)
    {
        return transformRef.position + this.CellPositionLocal(cellPosition.X, cellPosition.Y);
    }

    public virtual Vector3 CellPosition(int x, int y)
    {
        return transformRef.position + this.CellPositionLocal(x, y);
    }

    /// <summary>
    /// Converts through the tile transform, floors to a cell index and clamps the result to the
    /// range 0 to DimensionInCellsX (or Y); for example local x 3000 gives floor(3000 / 1024) = 2,
    /// and a point left of the tile gives 0.
    /// </summary>
    public virtual Vector2 CellForWorldPosition(Vector3 worldPosition)
    {
        Vector3 localPosition = transform.InverseTransformPoint(worldPosition);

        return new Vector2(
            Mathf.Clamp(Mathf.FloorToInt(localPosition.x / CellWidth), 0, DimensionInCellsX), 
            Mathf.Clamp(Mathf.FloorToInt(localPosition.y / CellHeight), 0, DimensionInCellsY)
            );
    }

    /// <summary>
    /// Needs GameController and its Bug to be set, otherwise it throws.
    /// </summary>
    public virtual Vector2 CellForBug
    {
        get { return CellForWorldPosition(gameController.Bug.transform.position); }
    }

    /// <summary>
    /// Returns null until Build has created a maze with a MazeController.
    /// </summary>
    public virtual MazeGenerator.Cell CellAt(TilePositionStruct cellPosition)
    {
        if (mazeController == null)
        {
            return null;
        }

        return mazeController.Maze.CellAt(cellPosition.X, cellPosition.Y);
    }

    public TilePositionStruct ExitPosition
    {
        get { return exitPosition; }
    }

    public AudioManager AudioManager
    {
        get { return audioManager; }
    }

    public AdventureGameController GameController
    {
        get
        {
            return gameController;
        }

        // The value must not be null, because its CameraController is read right away and replaces
        // the one found on the main camera.
        set
        {
            gameController = value;

            if (transitionController != null )
            {
                // Keeps the transition's controller in step when the tile already has one; a
                // transition created later gets the value inside Build.
                transitionController.GameController = gameController;
            }

            cameraController = gameController.CameraController;
        }
    }

    public AdventureTransitionController TransitionController
    {
        get { return transitionController; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Spawns the optional environment sounds as a child, removes any "Background" child, caches
    /// references and only then calls OnTileAwake, so overrides can rely on transformRef,
    /// audioManager and cameraController.
    /// </summary>
    public virtual void Awake()
    {
        if (EnvironmentSoundsPrefab != null)
        {
            GameObject soundsObject = Instantiate(EnvironmentSoundsPrefab) as GameObject;
            soundsObject.name = "EnvironmentSounds";
            soundsObject.transform.parent = transform;
            soundsObject.SetActive(true);
        }

        Transform background = transform.FindChild("Background");
        if (background != null)
        {
            // Destroy is deferred by Unity to the end of the frame, so the child is still present
            // during the rest of this call.
            Destroy(background.gameObject);
        }

        transformRef = transform;
        // Searched after the sounds object is attached, so an AudioManager on that prefab is found
        // as well.
        audioManager = gameObject.GetComponentInChildren<AudioManager>();
        cameraController = Camera.main.GetComponent<CameraController>();
        OnTileAwake();
    }

    /// <summary>
    /// Keeps the coordinate along the shared edge and pins the other coordinate to the entered
    /// side; for example lastPosition (3, 0) entered from NorthSide on a 5 by 5 tile gives (3, 4).
    /// Any side other than the four returns (0, 0).
    /// </summary>
    public static TilePositionStruct CalculateEntryPosition(AdventureTileController tileController, TileSideEnum entrySide, TilePositionStruct lastPosition)
    {
        switch (entrySide)
        {
            case TileSideEnum.NorthSide:
                return new TilePositionStruct(lastPosition.X, tileController.dimensionInCellsY - 1);
            case TileSideEnum.SouthSide:
                return new TilePositionStruct(lastPosition.X, 0);
            case TileSideEnum.EastSide:
                return new TilePositionStruct(tileController.dimensionInCellsX - 1, lastPosition.Y);
            case TileSideEnum.WestSide:
                return new TilePositionStruct(0, lastPosition.Y);
        }

        return new TilePositionStruct(0, 0);
    }

    /// <summary>
    /// Re-reads the controller from the current main camera, for when that camera has changed since
    /// Awake.
    /// </summary>
    public void UpdateCamera()
    {
        cameraController = Camera.main.GetComponent<CameraController>();
    }

    /// <summary>
    /// Returns the resource name of one enabled environment chosen uniformly at random, or null
    /// when none is enabled; each read can give a different name.
    /// </summary>
    protected string preferredMazePrefab
    {
        get
        {
            List<string> mazePrefabNames = new List<string>();
            if (EnvironmentDesert)
            {
                mazePrefabNames.Add("DesertMaze");
            }
            if (EnvironmentForest)
            {
                mazePrefabNames.Add("ForestMaze");
            }
            if (EnvironmentGarden)
            {
                mazePrefabNames.Add("GardenMaze");
            }
            if (EnvironmentPraire)
            {
                mazePrefabNames.Add("PraireMaze");
            }

            if (mazePrefabNames.Count < 1)
            {
                return null;
            }

            // The integer Random.Range excludes its upper bound, so the index stays within the
            // list.
            return mazePrefabNames[UnityEngine.Random.Range(0, mazePrefabNames.Count)];
        }
    }

    /// <summary>
    /// Runs OnTilePreBuild, creates the maze, runs OnTileBuild, then places the exit transition,
    /// starts the ambient effects and drops the shadow layer when quality settings turn it off. The
    /// order matters: the transition uses exitPosition, which an override may set in OnTileBuild,
    /// and ShadowLayerRemove needs the maze.
    /// </summary>
    public virtual void Build()
    {
        OnTilePreBuild();

        // The maze to use
        string mazePrefab = preferredMazePrefab;
        if (mazePrefab != null) {
            // The maze is loaded by name from a Resources folder and placed at the tile's
            // bottom-left corner.
            GameObject mazeObject = Instantiate(Resources.Load(mazePrefab)) as GameObject;
            mazeObject.transform.parent = transform;
            mazeObject.transform.localPosition = Vector3.zero;
            mazeController = mazeObject.GetComponent<MazeController>();

            if (mazeController != null) {
                if (gameController != null) {
                    // Uses the parallax manager on the game's camera when a game controller is
                    // set, otherwise the one on the main camera.
                    mazeController.DefaultParallaxManager = gameController.CameraController.GetComponent<ParallaxManager>();
                } else {
                    mazeController.DefaultParallaxManager = Camera.main.GetComponent<ParallaxManager>();
                }
            }
        }
        OnTileBuild();

        if (ExitSide != TileSideEnum.None) {
            GameObject prefab = TransitionPrefabs[UnityEngine.Random.Range(0, TransitionPrefabs.Length)];
            GameObject transitionObject = Instantiate(prefab) as GameObject;
            Transform transitionTransform = transitionObject.transform;
            transitionObject.name = prefab.name;
            transitionTransform.parent = transform;
            transitionController = transitionObject.GetComponent<AdventureTransitionController>();
            transitionController.GameController = this.GameController;

            // The transition sits half a cell plus 256 units past the exit cell centre on the exit
            // side, so with 1024-unit cells it is 512 + 256 = 768 units out, just beyond the tile
            // edge. It is turned 0, 180, 90 or -90 degrees to face east, west, north or south.
            Vector3 exitPositionLocal = this.CellPositionLocal(exitPosition.X, exitPosition.Y);
            switch (ExitSide) {
                case TileSideEnum.EastSide: {
                    float length = (CellWidth * 0.5f) + 256.0f;
                    transitionTransform.localPosition = exitPositionLocal + new Vector3(length, 0.0f, 0.0f);
                    transitionTransform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                    break;
                }
                case TileSideEnum.WestSide: {
                    float length = (CellWidth * 0.5f) + 256.0f;
                    transitionTransform.localPosition = exitPositionLocal + new Vector3(-length, 0.0f, 0.0f);
                    transitionTransform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    break;
                }
                case TileSideEnum.NorthSide: {
                    float length = (CellHeight * 0.5f) + 256.0f;
                    transitionTransform.localPosition = exitPositionLocal + new Vector3(0.0f, length, 0.0f);
                    transitionTransform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
                    break;
                }
                case TileSideEnum.SouthSide: {
                    float length = (CellHeight * 0.5f) + 256.0f;
                    transitionTransform.localPosition = exitPositionLocal + new Vector3(0.0f, -length, 0.0f);
                    transitionTransform.localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f);
                    break;
                }
            }
        }

        // Build the ambient particle system
        AmbientController ambientController = GetComponent<AmbientController>();
        if (ambientController != null) {
            // Receives the chosen maze name, which is null when no environment was enabled.
            ambientController.Initialize(this, mazePrefab);
        }

        if (!QualityController.EnableShadowLayer)
        {
            ShadowLayerRemove();
        }
    }
    
    public IEnumerator TilePreStart()
    {
        yield return StartCoroutine(OnTilePreStart());
    }

    public IEnumerator TileStart()
    {
        yield return StartCoroutine(OnTileStart());
    }

    /// <summary>
    /// Marks the tile finished and tells the shadow layer before the subclass hook runs.
    /// </summary>
    public IEnumerator Finished()
    {
        isFinished = true;

        if (ShadowLayer != null)
        {
            ShadowLayer.OnTileFinished();
        }

        yield return StartCoroutine(OnTileFinished());
    }

    /// <summary>
    /// Stops every environmental sound under the tile, records the tile id when the runtime type
    /// exposes a MetaData property, plays the exit transition and then runs OnTileExited.
    /// </summary>
    public virtual IEnumerator Transition()
    {
        EnvironmentalSoundController[] sounds = transform.GetComponentsInChildren<EnvironmentalSoundController>();
        foreach (EnvironmentalSoundController sound in sounds) {
            sound.Stop();
        }
       
        Type controllerType = GetType();
        PropertyInfo propertyInfo = controllerType.GetProperty("MetaData");
        if (propertyInfo != null) {
            // MetaData is static, so it is read with a null target.
            TileMetaDataStruct metaData = (TileMetaDataStruct)propertyInfo.GetValue(null, null);
            TileHistoryController.RecordTilePlayed(metaData.Id);
        }

        yield return StartCoroutine(transitionController.Transition());
        yield return StartCoroutine(OnTileExited());
    }

    /// <summary>
    /// Reparents the incoming transition under this tile so it stays in this tile's hierarchy.
    /// </summary>
    public void PreserveEntryTransition(AdventureTransitionController transitionController)
    {
        transitionController.transform.parent = transform;
    }

    /// <summary>
    /// In the non-instant case the tile bounds are applied only long enough to work out the clamped
    /// target for the bug, then the old bounds are put back so the animated move is not held by the
    /// new limits. The duration is distance / 2048, so a 4096-unit move takes 2 seconds, and
    /// without a bug the target is the start and the duration 0. The tile bounds are applied at the
    /// end either way.
    /// </summary>
    public IEnumerator ConstrainCamera(bool instant)
    {
        if (!instant) 
        {
            Vector3 startPosition = cameraController.transform.position;
            Vector3 originalConstrainBottomLeft = cameraController.ConstrainBottomLeft;
            Vector3 originalConstrainTopRight = cameraController.ConstrainTopRight;
            
            cameraController.Constrain(this.BottomLeft, this.TopRight);

            Vector3 endPosition = startPosition;
            if (this.GameController != null && this.GameController.Bug != null)
            {
                endPosition = cameraController.ConstrainPosition(this.GameController.Bug.transform.position);
            }

            cameraController.Constrain(originalConstrainBottomLeft, originalConstrainTopRight);

            float duration = (endPosition - startPosition).magnitude / 2048.0f;
            yield return StartCoroutine(cameraController.MoveTo(endPosition, duration, Vector3Easing.EaseTypeEnum.EaseInOutQuad));
        }

        cameraController.Constrain(this.BottomLeft, this.TopRight);
    }

    /// <summary>
    /// Turns off game control while a helper carries the bug to the given position, then destroys
    /// the helper and turns control back on.
    /// </summary>
    protected IEnumerator HelperPickupAndMove(Vector3 position, bool waitForClear)
    {
        gameController.IsEnabled = false;

        GameObject helperObject = Instantiate(gameController.MoveHelperPrefab) as GameObject;
        AdventureHelperMoveController helperController = helperObject.GetComponent<AdventureHelperMoveController>();

        yield return StartCoroutine(helperController.PickupAndMove(gameController.Bug.transform, position, true, waitForClear));

        Destroy(helperObject);

        gameController.IsEnabled = true;
    }

    /// <summary>
    /// Same as the two-argument form with waitForClear set to true.
    /// </summary>
    protected IEnumerator HelperPickupAndMove(Vector3 position)
    {
        yield return StartCoroutine(HelperPickupAndMove(position, true));
    }

    /// <summary>
    /// The shorter overloads fill in the crumb depth and camera panning by default.
    /// </summary>
    protected IEnumerator HelperPathShow(Vector3[] path)
    {
        yield return StartCoroutine(HelperPathShow(path, kEnvironmentCrumbZ));
    }

    protected IEnumerator HelperPathShow(Vector3[] path, float pathZ)
    {
        yield return StartCoroutine(HelperPathShow(path, pathZ, true));
    }

    /// <summary>
    /// The path helper is created on first use, parented to the tile and reused by later calls and
    /// by HelperPathHide.
    /// </summary>
    protected IEnumerator HelperPathShow(Vector3[] path, float pathZ, bool panCamera)
    {
        if (pathHelper == null)
        {
            GameObject pathHelperObject = Instantiate(gameController.PathHelperPrefab) as GameObject;
            pathHelperObject.transform.parent = transform;
            pathHelper = pathHelperObject.GetComponent<AdventureHelperPathController>();
        }

        yield return StartCoroutine(pathHelper.ShowPath(path, pathZ, panCamera));
    }

    /// <summary>
    /// The shorter HelperPathShowTo overloads default to this tile's own maze, the crumb depth and
    /// camera panning.
    /// </summary>
    protected IEnumerator HelperPathShowTo(Vector2 toCell)
    {
        yield return StartCoroutine(HelperPathShowTo(mazeController, toCell));
    }

    protected IEnumerator HelperPathShowTo(MazeController controller, Vector2 toCell)
    {
        yield return StartCoroutine(HelperPathShowTo(controller, toCell, kEnvironmentCrumbZ));
    }

    protected IEnumerator HelperPathShowTo(MazeController controller, Vector2 toCell, bool panCamera)
    {
        yield return StartCoroutine(HelperPathShowTo(controller, toCell, kEnvironmentCrumbZ, panCamera));
    }

    /// <summary>
    /// Finds a maze path from the bug's cell to the target cell and turns it into world points. The
    /// first point is replaced by the bug's exact position so the shown path starts at the bug, not
    /// at its cell centre; FindPath must return at least one cell.
    /// </summary>
    protected IEnumerator HelperPathShowTo(MazeController controller, Vector2 toCell, float pathZ, bool panCamera)
    {
        Vector2 bugCell = controller.CellForWorldPosition(gameController.Bug.transform.position);
        Vector2[] pathCells = controller.Maze.FindPath(bugCell, toCell);
        Vector3[] path = PathForCells(controller, pathCells);
        path[0] = gameController.Bug.transform.position;

        yield return StartCoroutine(HelperPathShow(path, pathZ, panCamera));
    }

    protected IEnumerator HelperPathShowTo(MazeController controller, Vector2 toCell, float pathZ)
    {
        yield return StartCoroutine(HelperPathShowTo(controller, toCell, pathZ, true));
    }

    protected IEnumerator HelperPathShowTo(MazeGenerator.CellPosition toCell)
    {
        Vector2 cell = new Vector2(toCell.x, toCell.y);
        yield return StartCoroutine(HelperPathShowTo(cell));
    }

    protected IEnumerator HelperPathShowTo(TilePositionStruct tilePosition)
    {
        Vector2 cell = new Vector2(tilePosition.X, tilePosition.Y);
        yield return StartCoroutine(HelperPathShowTo(cell));
    }

    /// <summary>
    /// Clamps the target into the camera's current bounds, then moves the camera using the pan
    /// speed and show duration.
    /// </summary>
    public IEnumerator HelperPanAndReturn(Vector3 position)
    {
        position = cameraController.ConstrainPosition(position);       
        yield return StartCoroutine(cameraController.MoveTo(position, kCameraPanSpeed, Vector3Easing.EaseTypeEnum.EaseInOutQuad, kCameraShowDuration, true));
    }

    /// <summary>
    /// Does nothing when no path has been shown yet.
    /// </summary>
    protected void HelperPathHide()
    {
        if (pathHelper != null)
        {
            pathHelper.ClearPathInstantly();
        }
    }

    /// <summary>
    /// Each cell index is turned into a point in the maze's local space and then into world space
    /// through the maze's transform, so the result follows the maze's placement on the tile.
    /// </summary>
    public Vector3[] PathForCells(MazeController maze, Vector2[] cells)
    {
        Vector3[] path = new Vector3[cells.Length];

        for (int ii = 0; ii < cells.Length; ii++)
        {
            Vector3 pathPos = maze.PositionOfCellLocal((int)cells[ii].x, (int)cells[ii].y);
            path[ii] = maze.transform.TransformPoint(pathPos);
        }

        return path;
    }


    /// <summary>
    /// The wake helper is parented to the tile and is not destroyed here.
    /// </summary>
    public IEnumerator HelperWake()
    {
        GameObject wakeHelperObject = Instantiate(gameController.WakeHelperPrefab) as GameObject;
        wakeHelperObject.transform.parent = transform;
        AdventureHelperWakeController wakeHelper = wakeHelperObject.GetComponent<AdventureHelperWakeController>();
        yield return StartCoroutine(wakeHelper.Wake());
    }

    /// <summary>
    /// Reads the position of each direct child, local or world as asked, optionally shuffles them
    /// and optionally destroys the container. The values are copied into the array first, so
    /// destroying the container does not affect the result.
    /// </summary>
    protected Vector3[] GetPositions(Transform positionsTransform, bool useLocal, bool randomize, bool destroy)
    {
        Vector3[] positions = new Vector3[positionsTransform.childCount];
        for (int ii = 0; ii < positions.Length; ii++)
        {
            positions[ii] = useLocal ? positionsTransform.GetChild(ii).localPosition : positionsTransform.GetChild(ii).position;
        }

        if (randomize)
        {
            positions = PathController.RandomizePositions(positions);
        }

        if (destroy)
        {
            Destroy(positionsTransform.gameObject);
        }

        return positions;
    }

    /// <summary>
    /// Two passes: the first counts and marks points at least minDistance from the given position,
    /// the second copies them into an array of exactly that size. For example with minDistance 500,
    /// a point 499 units away is dropped and one 500 units away is kept.
    /// </summary>
    protected Vector3[] RemovePositionsCloseTo(Vector3[] positions, Vector3 position, float minDistance)
    {
        bool[] stays = new bool[positions.Length];

        int stayingPositionsCount = 0;
        for (int ii = 0; ii < positions.Length; ii++)
        {
            bool stay = PathController.DistanceBetween(positions[ii], position) >= minDistance;
            stays[ii] = stay;

            if (stay)
            {
                stayingPositionsCount++;
            }
        }

        Vector3[] remainingPositions = new Vector3[stayingPositionsCount];
        int jj = 0;
        for (int ii = 0; ii < positions.Length; ii++)
        {
            if (stays[ii])
            {
                remainingPositions[jj++] = positions[ii];
            }
        }

        return remainingPositions;
    }

    /// <summary>
    /// Destroys every child closer than minDistance to the object's position; a child exactly at
    /// minDistance stays.
    /// </summary>
    protected void RemoveTransformsCloseToTransform(Transform parentTransform, Transform obj, float minDistance)
    {
        Vector3 point = obj.position;

        // Go through in reverse and remove points that are close
        for (int ii = parentTransform.childCount - 1; ii >= 0; ii--)
        {
            Transform checkTransform = parentTransform.GetChild(ii);
            float distance = PathController.DistanceBetween(point, checkTransform.position);
            if (distance < minDistance)
            {
                Destroy(checkTransform.gameObject);
            }
        }
    }


    /// <summary>
    /// Same rule as above, measured from a fixed position instead of an object.
    /// </summary>
    protected void RemoveTransformsCloseToPosition(Transform parentTransform, Vector3 position, float minDistance)
    {
        // Go through in reverse and remove points that are close
        for (int ii = parentTransform.childCount - 1; ii >= 0; ii--)
        {
            Transform checkTransform = parentTransform.GetChild(ii);
            float distance = PathController.DistanceBetween(position, checkTransform.position);
            if (distance < minDistance)
            {
                Destroy(checkTransform.gameObject);
            }
        }
    }

    /// <summary>
    /// Moves the gate under the tile and sets it 0.4 of a cell from the exit cell centre toward the
    /// exit side (409.6 units for 1024-unit cells), just inside the 0.5 edge. It uses the same
    /// facing angles as the transition in Build.
    /// </summary>
    protected void addGateToTransition(Transform gateTransform)
    {
        gateTransform.parent = transform;

        // CellPosition returns a world point, and the gate is given a world position and rotation.
        Vector3 gateCellLocal = CellPosition(ExitPosition.X, ExitPosition.Y);
        gateCellLocal.z = kEnvironmentGateZ;
        switch (ExitSide)
        {
            case TileSideEnum.EastSide:
            {
                gateCellLocal.x += (CellWidth * 0.4f);
                gateTransform.position = gateCellLocal;
                gateTransform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
                break;
            }

            case TileSideEnum.WestSide:
            {
                gateCellLocal.x -= (CellWidth * 0.4f);
                gateTransform.position = gateCellLocal;
                gateTransform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                break;
            }

            case TileSideEnum.SouthSide:
            {
                gateCellLocal.y -= (CellHeight * 0.4f);
                gateTransform.position = gateCellLocal;
                gateTransform.eulerAngles = new Vector3(0.0f, 0.0f, -90.0f);
                break;
            }

            case TileSideEnum.NorthSide:
            {
                gateCellLocal.y += (CellHeight * 0.4f);
                gateTransform.position = gateCellLocal;
                gateTransform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
                break;
            }
        }
    }

    /// <summary>
    /// Picks a random cell along the given edge; the integer Random.Range excludes its upper bound,
    /// so on a 5 by 5 grid the free coordinate is 0 to 4. Any other side gives (0, 0).
    /// </summary>
    public TilePositionStruct RandomPositionForSide(TileSideEnum side)
    {
        switch (side)
        {
            case TileSideEnum.NorthSide:
                return new TilePositionStruct(UnityEngine.Random.Range(0, DimensionInCellsX), DimensionInCellsY - 1);
            case TileSideEnum.SouthSide:
                return new TilePositionStruct(UnityEngine.Random.Range(0, DimensionInCellsX), 0);
            case TileSideEnum.EastSide:
                return new TilePositionStruct(DimensionInCellsX -1, UnityEngine.Random.Range(0, DimensionInCellsY));
            case TileSideEnum.WestSide:
                return new TilePositionStruct(0, UnityEngine.Random.Range(0, DimensionInCellsY));
        }

        return new TilePositionStruct(0, 0);
    }

    /// <summary>
    /// Mirrors the entry cell across the grid centre and then pins the coordinate for the exit
    /// side. The value 4 assumes a 5 by 5 grid. For example entry (1, 3) with exit EastSide gives
    /// (3, 1) and then (4, 1).
    /// </summary>
    public TilePositionStruct FurthestExitPosition(TileSideEnum exitSide, TileSideEnum entrySide, TilePositionStruct entryPosition)
    {
        TilePositionStruct furthestPosition = new TilePositionStruct();

        furthestPosition.X = 4 - entryPosition.X;
        furthestPosition.Y = 4 - entryPosition.Y;

        switch (exitSide)
        {
            case TileSideEnum.WestSide:
                furthestPosition.X = 0;
                break;
            case TileSideEnum.EastSide:
                furthestPosition.X = 4;
                break;
            case TileSideEnum.SouthSide:
                furthestPosition.Y = 0;
                break;
            case TileSideEnum.NorthSide:
                furthestPosition.Y = 4;
                break;
        }

        return furthestPosition;
    }

    /// <summary>
    /// Rolls random cells on the exit side until one differs from the entry cell. It only rolls
    /// again when the entry cell lies on that same side, and then it stops once another cell on the
    /// edge comes up.
    /// </summary>
    public TilePositionStruct RandomExitPosition(TileSideEnum exitSide, TileSideEnum entrySide, TilePositionStruct entryPosition)
    {
        if (exitSide == TileSideEnum.None)
        {
            return new TilePositionStruct(0, 0);
        }

        TilePositionStruct exitPosition = entryPosition;
        while (exitPosition.X == entryPosition.X && exitPosition.Y == entryPosition.Y)
        {
            exitPosition = RandomPositionForSide(exitSide);
        }

        return exitPosition;
    }

    public void ShadowLayerRemove()
    {
        if (ShadowLayer != null)
        {
            mazeController.ShadowLayerRemove();
        }
    }

    /// <summary>
    /// Null until Build has created a maze controller.
    /// </summary>
    public ShadowLayerController ShadowLayer
    {
        get
        {
            if (mazeController != null)
            {
                return mazeController.ShadowLayer;
            }
            return null;
        }
    }

    /// <summary>
    /// Chooses one of four diagonal corners of the cell from its walls along the side returned by
    /// OppositeSide, with a coin flip when neither wall is present. Index 1 is up-left, 2 up-right,
    /// 3 down-left and 4 down-right. For example with that side EastSide and a south wall present,
    /// index 4 puts the sign down-right.
    /// </summary>
    public void PlaceEntrySign(AdventureSignController sign, Vector3 cellPosition, MazeGenerator.Cell cell, TileSideEnum entrySide)
    {
        TileSideEnum exitSide = entrySide.OppositeSide();
        int index = 0;
        switch (exitSide) {
            case TileSideEnum.EastSide: {
                if (cell.HasWall(MazeGenerator.kSouthWall)) {
                    index = 4;
                } else if (cell.HasWall(MazeGenerator.kNorthWall)) {
                    index = 2;
                } else if (UnityEngine.Random.value < 0.5f) {
                    index = 4;
                } else {
                    index = 2;
                }
                break;
            }
            
            case TileSideEnum.WestSide: {
                if (cell.HasWall(MazeGenerator.kSouthWall)) {
                    index = 3;
                } else if (cell.HasWall(MazeGenerator.kNorthWall)) {
                    index = 1;
                } else if (UnityEngine.Random.value < 0.5f) {
                    index = 3;
                } else {
                    index = 1;
                }
                break;
            }
            
            case TileSideEnum.NorthSide: {
                if (cell.HasWall(MazeGenerator.kWestWall)) {
                    index = 1;
                } else if (cell.HasWall(MazeGenerator.kEastWall)) {
                    index = 2;
                } else if (UnityEngine.Random.value < 0.5f) {
                    index = 1;
                } else {
                    index = 2;
                }
                break;
            }
            
            case TileSideEnum.SouthSide: {
                if (cell.HasWall(MazeGenerator.kWestWall)) {
                    index = 3;
                } else if (cell.HasWall(MazeGenerator.kEastWall)) {
                    index = 4;
                } else if (UnityEngine.Random.value < 0.5f) {
                    index = 3;
                } else {
                    index = 4;
                }
                break;
            }
        }

        // The sign is moved 200 units diagonally from the cell centre; index 0, left when the side
        // is none of the four, gives (-200, -200).
        const float kOffset = 200.0f;
        Vector3 pos = cellPosition; pos.z = kEnvironmentSignZ;
        
        float offsetX = (index == 2 || index == 4) ? kOffset : -kOffset;
        float offsetY = (index == 2 || index == 1) ? kOffset : -kOffset;

        pos.x += (offsetX);
        pos.y += (offsetY);

        // The sign is turned to match the angle between its spot and the cell centre, plus 90
        // degrees.
        float angle = PathController.AngleBetween(pos, cellPosition);
        angle += 90.0f;
        sign.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        sign.transform.position = pos;
    }

    /// <summary>
    /// Places the sign 300 units along the entry edge from the entry cell, toward higher cells
    /// unless the entry is in row or column 4, where it flips to the other side. For example
    /// EntrySide WestSide with EntryPosition.Y 4 moves it down 300 and turns it to 200 degrees. The
    /// value 4 assumes a 5 by 5 grid.
    /// </summary>
    public void PlaceEntrySign(Transform signTransform)
    {
        switch (EntrySide) {
            case TileSideEnum.WestSide: {
                Vector3 positionCell = CellPosition(EntryPosition.X, EntryPosition.Y);
                positionCell.z = kEnvironmentSignZ;
                Vector3 positionCellOffset = positionCell + new Vector3(0.0f, (EntryPosition.Y < 4 ? 300 : -300), 0.0f);
                signTransform.position = positionCellOffset;
                signTransform.eulerAngles = new Vector3(0.0f, 0.0f, (EntryPosition.Y < 4 ? -20 : 200));
                break;
            }
            
            case TileSideEnum.EastSide: {
                Vector3 positionCell = CellPosition(EntryPosition.X, EntryPosition.Y);
                positionCell.z = kEnvironmentSignZ;
                Vector3 positionCellOffset = positionCell + new Vector3(0.0f, (EntryPosition.Y < 4 ? 300 : -300), 0.0f);
                signTransform.position = positionCellOffset;
                signTransform.eulerAngles = new Vector3(0.0f, 0.0f, (EntryPosition.Y < 4 ? 20 : 160));
                break;
            }

            case TileSideEnum.SouthSide: {
                Vector3 positionCell = CellPosition(EntryPosition.X, EntryPosition.Y);
                positionCell.z = kEnvironmentSignZ;
                Vector3 positionCellOffset = positionCell + new Vector3((EntryPosition.X < 4 ? 300 : -300), 0.0f, 0.0f);
                signTransform.position = positionCellOffset;
                signTransform.eulerAngles = new Vector3(0.0f, 0.0f, (EntryPosition.X < 4 ? -70 : 70));
                break;
            }

            case TileSideEnum.NorthSide: {
                Vector3 positionCell = CellPosition(EntryPosition.X, EntryPosition.Y);
                positionCell.z = kEnvironmentSignZ;
                Vector3 positionCellOffset = positionCell + new Vector3((EntryPosition.X < 4 ? 300 : -300), 0.0f, 0.0f);
                signTransform.position = positionCellOffset;
                signTransform.eulerAngles = new Vector3(0.0f, 0.0f, (EntryPosition.X < 4 ? -110 : 110));
                break;
            }
        }
    }    
    #endregion
}
