/*
 * Runs the colour-maze board: it builds a grid of tappable blocks over the generated maze, colours
 * them, and moves the bug one block per tap. Build lays out the blocks, the start arrow and either
 * the exit arrow or a coin or jewel reward, and starts an endless water drift; AddColors must
 * follow Build because it reads the blocks grid. Taps go through hitCell, which compares the
 * block's solution index with currentAnswerIndex, and moveToCell then advances that index and the
 * current cell. Tapping a wrong off-path block drops it into the drifting container and triggers
 * the tile's rescue, while reaching the end cell advances the game or awards the reward.
 */
using UnityEngine;
using System.Collections;

public class ColorMazeMazeController : MazeController {
    private const string kConnectorName = "Connector";
    private const float kFrameZ = -100f;
    
    private const float kBarrierWidth = 100f;
    
    public AdventureGameController GameController;
    public ColorMazeTileController TileController;
    public AudioManager AudioManager;
    
    /// <summary>
    /// This class only compares it with zero: any non-zero value turns on the per-block countdown,
    /// and that countdown is always started with 5 seconds.
    /// </summary>
    [HideInInspector] public float TimeoutDuration;
    /// <summary>
    /// Colour name per solution cell, indexed like the maze's solution path. AddColors and
    /// moveToCell read it, and its length limits which moves add to the history bar.
    /// </summary>
    [HideInInspector] public string[] Answers;
    /// <summary>
    /// Pool from which AddColors draws random colours for off-path blocks.
    /// </summary>
    [HideInInspector] public string[] PossibleAnswers;
    [HideInInspector] public WalkingBugController Bug;
    
    public Transform Water;
    public GameObject BlockPrefab;
    public GameObject StarPrefab;
    public GameObject ArrowPrefab;
    public GameObject CoinPrefab;
    public GameObject JewelPrefab;
    
    
    /// <summary>
    /// Solution index of the block the bug must tap next. It starts at 1 because index 0 is the
    /// start cell the bug already stands on, and it returns to 1 after a rescue.
    /// </summary>
    private int currentAnswerIndex = 1;
    private bool isEnabled;
    /// <summary>
    /// True while hitCell runs, and OnTouchStarted drops taps meanwhile. For correct non-final
    /// moves it is cleared before the walk finishes, so a new tap can start a new walk.
    /// </summary>
    private bool isMoving;
    
    private ColorMazeBlockController[,] blocks;

    private int currentCellX;
    private int currentCellY;
    private ColorMazeBlockController currentBlockController;
    /// <summary>
    /// Increasing token for walks: each moveToCell takes the next value, and an older walk stops
    /// animating once a newer one has bumped it.
    /// </summary>
    private int moveToCellIndex;
    private int endCellX;
    private int endCellY;
    /// <summary>
    /// Child transform that addWater moves every frame; removeCell and blockTimerExpired drop
    /// blocks into it.
    /// </summary>
    private Transform currentContainer;
    
    /// <summary>
    /// True when the tile has no exit side, so reaching the end cell gives the coin or jewel
    /// instead of advancing.
    /// </summary>
    private bool isLastTile;
    private CoinController coin;
    private JewelController jewel;
    private HistoryBarController historyBar;
    
    public bool IsEnabled {
		get { return isEnabled; }
		set { isEnabled = value; }
	}
    
    protected override void initialize () {
        if (isInitialized) {
            return;
        }
        currentContainer = transform.FindChild ("CurrentContainer");
        historyBar = HistoryBarController.Bar;
        base.initialize ();
    }
    
    private void OnEnable () {
        // Touch moves go to the same handler as touch starts, so dragging across adjacent blocks
        // steps through them. OnDisable removes both subscriptions.
        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchStarted;
    }
    
    private void OnDisable () {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchStarted;
    }
    
    private void OnTouchStarted (TouchManagerTouch touch) {
        if (!isEnabled) {
            return;
        }
        if (isMoving) {
            return;
        }
        // Scans every block and starts hitCell for the first one whose collider is under the
        // touch.
        for (int _x = 0; _x < maze.Width; _x++) {
            for (int _y = 0; _y < maze.Height; _y++) {
                if (TouchManager.HitsCollider (touch, blocks[_x, _y].collider)) {
                    StartCoroutine (hitCell (blocks[_x, _y]));
                    return;
                }
            }
        }
    }
    
    private IEnumerator hitCell (ColorMazeBlockController blockController) {
        int deltaX = blockController.X - currentCellX;
        int deltaY = blockController.Y - currentCellY;
        // Only orthogonal neighbours of the current cell count. From (2,3), tapping (3,3) gives
        // 1+0 = 1 and proceeds, while (3,4) gives 2 and is ignored, and so is the current cell
        // itself.
        if (Mathf.Abs (deltaX) + Mathf.Abs (deltaY) != 1) {
            yield break;
        }
        bool isCorrect = false;
        // A block is correct only if it lies on the solution path at exactly the next expected
        // index, so an on-path block tapped out of order is not correct.
        if (blockController.IsAnswer && blockController.AnswerIndex == currentAnswerIndex) {
            isCorrect = true;
        }
        // Walls are checked only for wrong taps, so a correct move is never blocked. Wall 0 guards
        // +Y, 1 guards -Y, 2 guards +X and 3 guards -X, the same indices the tile controller uses
        // when knocking walls down.
        if (!isCorrect) {
            MazeGenerator.Cell cell = maze.CellAt (currentCellX, currentCellY);
            if (deltaY == 1 && cell.HasWall (0)) {
                yield break;
            }
            if (deltaY == -1 && cell.HasWall (1)) {
                yield break;
            }
            if (deltaX == 1 && cell.HasWall (2)) {
                yield break;
            }
            if (deltaX == -1 && cell.HasWall (3)) {
                yield break;
            }
        }
        isMoving = true;
        if (isCorrect) {
            // Stops the countdown on the block being left, since that block is no longer the
            // current one.
            if (currentBlockController != null && TimeoutDuration != 0.0f) {
                currentBlockController.CancelCountDown ();
            }
            // moveToCell updates currentCellX and currentCellY before its first yield, so the
            // finish check below already sees the new cell.
            Coroutine moveCoroutine = StartCoroutine (moveToCell (blockController));
            currentBlockController = blockController;
            // Finish?
            if (currentCellX == endCellX && currentCellY == endCellY) {
                yield return moveCoroutine;
                IsEnabled = false;
                historyBar.Clear ();
                // With an exit side, the narration and the tile advance run side by side. On the
                // last tile the narration finishes first, then the coin is awarded if Build
                // created one, otherwise the jewel.
                if (!isLastTile) {
                    StartCoroutine (NarrationController.Manager.GoodJob ());
                    StartCoroutine (GameController.Advance ());
                } else {
                    yield return StartCoroutine (NarrationController.Manager.GoodJob ());
                    if (coin != null) {
                        finishCoin ();
                    } else {
                        finishJewel ();
                    }
                }
            } else {
                // Starts the new current block's countdown; when it runs out, the block reports
                // back through BlockTimerExpired.
                if (TimeoutDuration != 0.0f) {
                    blockController.CountDown (5.0f);
                }
            }
        } else {
            // Off-path blocks are the trap: the bug walks onto one, the block drops, and the tile
            // rescue carries the bug back. An on-path block tapped out of order that passed the
            // wall check does nothing.
            if (!blockController.IsAnswer) {
                if (currentBlockController != null && TimeoutDuration != 0.0f) {
                    currentBlockController.CancelCountDown ();
                }
                yield return StartCoroutine (moveToCell (blockController));
                StartCoroutine (removeCell (blockController));
                StartCoroutine (TileController.Rescue ());
                // Progress is reset: the history bar keeps only its first group, the expected
                // index returns to 1, and the current cell returns to the tile's entry cell,
                // overriding what moveToCell set.
                historyBar.ClearAllButFirstGroup ();
                currentAnswerIndex = 1;
                currentCellX = TileController.EntryPosition.X;
                currentCellY = TileController.EntryPosition.Y;
            }
        }
        isMoving = false;
    }
    
    /// <summary>
    /// Maps the eight known colour names to fixed RGB values. Any other name, including the plain
    /// entries at both ends of the answers, gets pure black (0,0,0), which differs from the black
    /// entry.
    /// </summary>
    public static Color ColorByName (string colorName) {
        if (colorName == "red") {
            return new Color (198.0f / 255.0f, 34.0f / 255.0f, 31.0f / 255.0f);
        }
        if (colorName == "green") {
            return new Color (100.0f / 255.0f, 201.0f / 255.0f, 61.0f / 255.0f);
        }
        if (colorName == "blue") {
            return new Color (69.0f / 255.0f, 136.0f / 255.0f, 229.0f / 255.0f);
        }
        if (colorName == "white") {
            return new Color (1.0f, 1.0f, 1.0f);
        }
        if (colorName == "black") {
            return new Color (57.0f / 255.0f, 52.0f / 255.0f, 43.0f / 255.0f);
        }
        if (colorName == "yellow") {
            return new Color (1.0f, 213.0f / 255.0f, 12.0f / 255.0f);
        }
        if (colorName == "purple") {
            return new Color (152.0f / 255.0f, 86.0f / 255.0f, 196.0f / 255.0f);
        }
        if (colorName == "orange") {
            return new Color (241.0f / 255.0f, 101.0f / 255.0f, 17.0f / 255.0f);
        }
        return new Color (0.0f, 0.0f, 0.0f);
    }
    
    /// <summary>
    /// Appends the named colour to the shared history bar, with 0 as the second argument, and
    /// returns the created transform.
    /// </summary>
    public Transform addHistoryColor (string colorName) {
        return historyBar.AddColor (ColorByName (colorName), 0.0f);
    }
    
    
    private IEnumerator moveToCell (ColorMazeBlockController blockController) {
        // Takes a token for this walk so that a later walk can cut this one's animation short.
        moveToCellIndex++;
        int index = moveToCellIndex;
        
        Bug.AutoFace ();
        Bug.AutoWalk ();
        
        Vector3 startPosition = Bug.transform.position;
        Vector3 endPosition = blockController.transform.position;
        endPosition.z = startPosition.z;
        
        // The index and the cell change before any yield, so callers see the new state as soon as
        // StartCoroutine returns.
        currentAnswerIndex++;
        currentCellX = blockController.X;
        currentCellY = blockController.Y;
        
        // Only answer blocks whose new index is still inside Answers add history. With 12 answers,
        // stepping onto solution index 1 raises the index to 2 and adds its colour, while stepping
        // onto the final plain cell at index 11 raises it to 12 and adds nothing.
        if (blockController.IsAnswer && currentAnswerIndex < Answers.Length) {
            addHistoryColor (blockController.Color);
            if (blockController.Color != null) {
                blockController.Highlight (true);
            }
        }
        
        float time = 0.0f;
        // Time advances by deltaTime / 0.5, so an undisturbed walk takes half a second of eased
        // movement. The loop ends early if another walk has started.
        while (time < 1.0f && index == moveToCellIndex) {
            time = Mathf.Clamp01 (time + Time.deltaTime / 0.5f);
            Bug.transform.position = Vector3Easing.easeInOutQuad (startPosition, endPosition, time);
            yield return null;
        }
        
        // Only the newest walk snaps the bug to its target and stops the walk animation; a
        // superseded walk leaves this to the walk that replaced it.
        if (index == moveToCellIndex) {
            Bug.transform.position = endPosition;
            Bug.StopAutoFacing ();
            Bug.StopAutoWalking ();
        }
    }
    
    private IEnumerator removeCell (ColorMazeBlockController blockController) {
        // The collider is turned off first so the falling block can no longer be tapped.
        blockController.collider.enabled = false;
        
        // Each neighbour inside the grid that is still active in the hierarchy takes over the
        // border it shares with the removed block; inactive neighbours are skipped.
        if (blockController.X > 0) {
            ColorMazeBlockController remainingBlock = blocks [blockController.X - 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy) {
                remainingBlock.TakeBorderLeft (blockController);
            }
        }
        if (blockController.X < maze.Width - 1) {
            ColorMazeBlockController remainingBlock = blocks [blockController.X + 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy) {
                remainingBlock.TakeBorderRight (blockController);
            }
        }
        if (blockController.Y > 0) {
            ColorMazeBlockController remainingBlock = blocks [blockController.X, blockController.Y - 1];
            if (remainingBlock.gameObject.activeInHierarchy) {
                remainingBlock.TakeBorderBottom (blockController);
            }
        }
        if (blockController.Y < maze.Height - 1) {
            ColorMazeBlockController remainingBlock = blocks [blockController.X, blockController.Y + 1];
            if (remainingBlock.gameObject.activeInHierarchy) {
                remainingBlock.TakeBorderTop (blockController);
            }
        }
        
        // The drop runs under currentContainer, so the falling block drifts with the water.
        yield return StartCoroutine (blockController.Drop (currentContainer));
    }

    // MazeController overrides
    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition) {}
    
    /// <summary>
    /// base.Build runs first, then blocks and water are added, start and end are read from the maze
    /// solution, and markers are placed. The solution needs at least two cells, because the start
    /// arrow points at the cell at index 1.
    /// </summary>
    public override void Build(Vector2 size, MazeGenerator.Maze maze) {
        base.Build(size, maze);
        
        addGround ();
        StartCoroutine (addWater ());
        
        currentCellX = maze.Solution.StartCellPosition.x;
        currentCellY = maze.Solution.StartCellPosition.y;
        endCellX = maze.Solution.EndCellPosition.x;
        endCellY = maze.Solution.EndCellPosition.y;
        
        MazeGenerator.CellPosition cellPosition = maze.Solution.CellPositionArray [1];
        Vector3 positionNext = PositionOfCellLocal (cellPosition.x, cellPosition.y);
        Vector3 positionNow = PositionOfCellLocal (currentCellX, currentCellY);
        
        // The start arrow sits 5 units in front of the start block (negative z) and is rotated
        // toward the second path cell.
        float angleToNextTile = PathController.AngleBetween (positionNow, positionNext);
        GameObject obj = Instantiate (ArrowPrefab) as GameObject;
        obj.transform.parent = transform;
        obj.transform.localPosition = positionNow + new Vector3 (0.0f, 0.0f, -5.0f);
        obj.transform.eulerAngles = new Vector3 (0.0f, 0.0f, angleToNextTile);
        
        // There are three outcomes at the end cell. With an exit side, an exit arrow is placed.
        // Otherwise a jewel appears when the stored ColorMaze activity level is not below the
        // adventure level, and a coin when it is below.
        bool isExitSpecified = (TileController.ExitSide != TileSideEnum.UnknownSide);
        bool hasRewardingLevel = (int) BugMazing.ActivityLevel (ActivityEnum.ColorMaze) < (int) TileController.GameController.Adventure.Level;
        if (isExitSpecified) {
            obj = Instantiate (ArrowPrefab) as GameObject;
            obj.transform.parent = transform;
            obj.transform.localPosition = PositionOfCellLocal (endCellX, endCellY) + new Vector3 (0.0f, 0.0f, -5.0f);
            obj.transform.eulerAngles = new Vector3 (0.0f, 0.0f, TileSideEnumExtensions.Angle (TileController.ExitSide));
        }
        if (!isExitSpecified && !hasRewardingLevel) {
            obj = Instantiate (JewelPrefab) as GameObject;
            obj.transform.parent = transform;
            obj.transform.localPosition = PositionOfCellLocal (endCellX, endCellY) + new Vector3 (0.0f, 0.0f, -5.0f);
            obj.transform.eulerAngles = new Vector3 (0.0f, 0.0f, TileSideEnumExtensions.Angle (TileController.ExitSide));
            jewel = obj.GetComponent <JewelController> ();
            // Random.Range with int bounds excludes the upper one, so the jewel colour is one of
            // the values 0 to 3.
            jewel.Color = (JewelController.ColorEnum) Random.Range (0, 4);
            jewel.Level = TileController.GameController.Adventure.Level;
            obj.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
        }
        if (!isExitSpecified && hasRewardingLevel) {
            obj = Instantiate (CoinPrefab) as GameObject;
            obj.transform.parent = transform;
            obj.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
            obj.transform.localPosition = PositionOfCellLocal (endCellX, endCellY) + new Vector3 (0.0f, 0.0f, -5.0f);
            obj.transform.eulerAngles = new Vector3 (0.0f, 0.0f, TileSideEnumExtensions.Angle (TileController.ExitSide));
            coin = obj.GetComponent <CoinController> ();
            coin.Level = TileController.GameController.Adventure.Level;
        }
        
        // Sets the flag hitCell reads at the end cell: no exit side means a reward instead of
        // advancing.
        if (!isExitSpecified) {
            isLastTile = true;
        } else {
            isLastTile = false;
        }
    }
    
    // SECTION finish
    
    private void finishJewel () {
        // Disables the adventure controller, finds both cameras by object name, and starts the
        // award flow focused on the jewel; finishCoin below does the same for the coin.
        TileController.GameController.IsEnabled = false;
        CameraController camera = GameObject.Find ("Main Camera").GetComponent <CameraController> ();
        CameraController uiCamera = GameObject.Find ("UI Camera").GetComponent <CameraController> ();
        StartCoroutine (LoaderController.Loader.Award (ActivityEnum.ColorMaze, camera, uiCamera, jewel.transform));
    }
    
    private void finishCoin () {
        TileController.GameController.IsEnabled = false;
        CameraController camera = GameObject.Find ("Main Camera").GetComponent <CameraController> ();
        CameraController uiCamera = GameObject.Find ("UI Camera").GetComponent <CameraController> ();
        StartCoroutine (LoaderController.Loader.Award (ActivityEnum.ColorMaze, camera, uiCamera, coin.transform));
    }
    
    private void finishFail () {
        // Reached after a block timer runs out: starts the award flow that gives nothing.
        StartCoroutine (LoaderController.Loader.AwardNothing ());
    }
    
    // SECTION build
    
    private void addGround () {
        // One block per maze cell, indexed [x, y]. Touch lookup, removeCell, AddColors and
        // Highlight all use this grid.
        blocks = new ColorMazeBlockController[maze.Width, maze.Height];
        
        // Each block is scaled by cell size over 440; for example, a 390-unit cell gives about
        // 0.886.
        float blockWidthRatio = CellWidth / 440.0f;
        float blockHeightRatio = CellHeight / 440.0f;
        for (int _x = 0; _x < maze.Width; _x++) {
            for (int _y = 0; _y < maze.Height; _y++) {
                MazeGenerator.Cell cell = maze.CellAt (_x, _y);
                Vector3 blockPosition = PositionOfCellLocal (_x, _y);
                // Blocks sit at z = -1, while arrows and rewards are offset by a further -5 from
                // the cell position.
                blockPosition.z = -1.0f;
                
                GameObject blockObject = Instantiate (BlockPrefab) as GameObject;
                blockObject.SetActive (true);
                blockObject.transform.parent = transform;
                blockObject.transform.localPosition = blockPosition;
                blockObject.transform.localScale = new Vector3 (blockWidthRatio, blockHeightRatio, 1.0f);
                
                ColorMazeBlockController controller = blockObject.GetComponent <ColorMazeBlockController> ();
                // Only the top border (wall 0) and the right border (wall 2) are set from the cell
                // here.
                controller.HasBorderTop = cell.HasWall (0);
                controller.HasBorderRight = cell.HasWall (2);
                controller.AudioManager = AudioManager;
                controller.MazeController = this;
                
                blocks [_x, _y] = controller;
            }
        }
    }
    
    /// <summary>
    /// Must run after Build. The first pass marks each solution cell as an answer, with its path
    /// index and its colour from Answers; the second pass gives every off-path block a random
    /// colour.
    /// </summary>
    public void AddColors () {
        for (int _x = 0; _x < maze.Width; _x++) {
            for (int _y = 0; _y < maze.Height; _y++) {
                bool isAnswer = false;
                int answerIndex = -1;
                // Linear search of the solution; the first matching index is used.
                for (int i = 0; i < maze.Solution.CellPositionCount; i++) {
                    if (maze.Solution.CellPositionArray [i].x == _x && maze.Solution.CellPositionArray [i].y == _y) {
                        isAnswer = true;
                        answerIndex = i;
                        break;
                    }
                }
                
                string blockColor = null;
                if (isAnswer) {
                    blockColor = Answers [answerIndex];
                }
                
                ColorMazeBlockController controller = blocks [_x, _y];
                controller.X = _x;
                controller.Y = _y;
                if (blockColor != null) {
                    controller.Color = blockColor;
                }
                controller.IsAnswer = isAnswer;
                // Off-path blocks keep whatever AnswerIndex they already held, and the second pass
                // reads that value for them as well.
                controller.AnswerIndex = isAnswer ? answerIndex : controller.AnswerIndex;
            }
        }
        
        // Scratch buffer for up to four orthogonal neighbours, refilled for each off-path block.
        ColorMazeBlockController[] surroundingBlocks = new ColorMazeBlockController[4];
        int surroundingBlocksCount = 0;
        for (int _x = 0; _x < maze.Width; _x++) {
            for (int _y = 0; _y < maze.Height; _y++) {
                if (!blocks [_x, _y].IsAnswer) {
                    surroundingBlocksCount = 0;
                    if (_x > 0) {
                        surroundingBlocks [surroundingBlocksCount] = blocks [_x - 1, _y];
                        surroundingBlocksCount++;
                    }
                    if (_x < maze.Width - 1) {
                        surroundingBlocks [surroundingBlocksCount] = blocks [_x + 1, _y];
                        surroundingBlocksCount++;
                    }
                    if (_y > 0) {
                        surroundingBlocks [surroundingBlocksCount] = blocks [_x, _y - 1];
                        surroundingBlocksCount++;
                    }
                    if (_y < maze.Height - 1) {
                        surroundingBlocks [surroundingBlocksCount] = blocks [_x, _y + 1];
                        surroundingBlocksCount++;
                    }
                    string blockColor = null;
                    // Redraws until the colour differs from what each neighbour expects next: a
                    // neighbour at index i rules out Answers[i + 1]. An off-path block beside a
                    // path cell therefore never shows the colour that follows that cell. A
                    // neighbour at the last index adds no restriction.
                    while (blockColor == null) {
                        blockColor = PossibleAnswers [Random.Range (0, PossibleAnswers.Length)];
                        for (int i = 0; i < surroundingBlocksCount; i++) {
                            if (surroundingBlocks [i].AnswerIndex < Answers.Length - 1) {
                                string answerColor = Answers [surroundingBlocks [i].AnswerIndex + 1];
                                if (blockColor == answerColor) {
                                    blockColor = null;
                                }
                            }
                        }
                    }
                    blocks [_x, _y].Color = blockColor;
                }
            }
        }
    }
    
    // SECTION Animation
    
    private IEnumerator addWater () {
        // Stretches the water plane to the board size and tiles its texture once per 1024 units; a
        // 2730-unit board repeats it about 2.67 times.
        Water.localScale = new Vector3 (size.x, size.y, 1.0f);
        Material waterMaterial = Water.renderer.material;
        waterMaterial.mainTextureScale = new Vector2 (size.x / 1024.0f, size.y / 1024.0f);
        Vector2 materialOffset = waterMaterial.mainTextureOffset;
        
        Vector3 currentPosition = Vector3.zero;
        // Gives a random unit direction. Normalising only yields a short vector when both
        // components are zero, and the loop below redraws in that case.
        Vector3 flowDirection = new Vector3 (Random.Range (-1.0f, 1.0f), Random.Range (-1.0f, 1.0f), 0.0f).normalized;
        while (flowDirection.sqrMagnitude < 0.2f) {
            flowDirection = new Vector2 (Random.Range (-1.0f, 1.0f), Random.Range (-1.0f, 1.0f)).normalized;
        }
        // Both bounds are 20, so the speed is always 20 units per second.
        float flowSpeed = Random.Range (20.0f, 20.0f);
        
        // Runs for the life of the object. The container moves along the flow, and the texture
        // offset shifts opposite by the position over 1024, kept within (-1, 1) by the modulo, so
        // dropped blocks and the water pattern drift together.
        while (true) {
            currentPosition += flowDirection * Time.deltaTime * flowSpeed;
            currentContainer.position = currentPosition;
            materialOffset.x = -(currentPosition.x / 1024.0f) % 1.0f;
            materialOffset.y = -(currentPosition.y / 1024.0f) % 1.0f;
            waterMaterial.mainTextureOffset = materialOffset;
            yield return null;
        }
    }
    
    /// <summary>
    /// Highlights solution indices 1 to count, i.e. the first count cells after the start; count 2
    /// marks indices 1 and 2. It passes false, unlike the true passed when the bug steps onto a
    /// block.
    /// </summary>
    public void Highlight (int count) {
        for (int i = 0; i < count; i++) {
            MazeGenerator.CellPosition cellPosition = maze.Solution.CellPositionArray [i + 1];
            ColorMazeBlockController block = blocks [cellPosition.x, cellPosition.y];
            block.Highlight (false);
        }
    }
    
    /// <summary>
    /// Called by a block whose countdown ran out; ignored unless that block is still the one the
    /// bug stands on.
    /// </summary>
    public void BlockTimerExpired (ColorMazeBlockController blockController) {
        if (blockController == currentBlockController) {
            StartCoroutine (blockTimerExpired (blockController));
        }
    }
    
    /// <summary>
    /// Ends the tile as a failure: input is disabled, the block drops, the rescue finishes, and
    /// then the empty award runs.
    /// </summary>
    private IEnumerator blockTimerExpired (ColorMazeBlockController blockController) {
        IsEnabled = false;
        StartCoroutine (blockController.Drop (currentContainer));
        yield return StartCoroutine (TileController.Rescue ());
        finishFail ();
    }
}
