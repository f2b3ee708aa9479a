/*
 * Runs the letter-maze tile: it lays a tappable block over every maze cell, moves the bug one cell
 * per tap, and checks each step against the next letter on the solution path. The tile controller
 * sets Answers, PossibleAnswers, TimeoutDuration, AudioManager and TileController, then calls
 * Build, Highlight and AddLetters, then sets GameController and Bug. Taps are ignored until
 * IsEnabled is set. A step onto a decoy drops that block into the water and rescues the bug back
 * to the entry cell. Reaching the end cell either advances the adventure or, on the last tile,
 * awards the coin or jewel placed by Build; an expired block timer ends the tile with no award.
 */
using UnityEngine;
using System.Collections;
using Vectrosity;

public class LetterMazeMazeController : MazeController
{
    private const string kConnectorName = "Connector";

    private const float kFrameZ = -100;
    private const float kBarrierWidth = 100;

    public AdventureGameController GameController;
    public LetterMazeTileController TileController;
    public AudioManager AudioManager;
    [HideInInspector]
    public float TimeoutDuration;
    [HideInInspector]
    public string[] Answers;
    [HideInInspector]
    public string[] PossibleAnswers;
    [HideInInspector]
    public WalkingBugController Bug;

    public Transform Water;
    public GameObject LetterPrefab;
    public GameObject BlockPrefab;
    public GameObject StarPrefab;
    public GameObject ArrowPrefab;
    public GameObject CoinPrefab;
    public GameObject JewelPrefab;
    private bool isEnabled;
    private bool isMoving;
    private LetterMazeBlockController[,] blocks;
    /// <summary>
    /// Path index 0 is the start cell, so the first block the player must step onto has AnswerIndex
    /// 1; wrong steps reset the counter back to 1.
    /// </summary>
    private int currentAnswerIndex = 1;
    private int currentCellX;
    private int currentCellY;
    private LetterMazeBlockController currentBlockController;
    /// <summary>
    /// Counter that identifies the latest moveToCell; an older move sees the value change and stops
    /// animating the bug.
    /// </summary>
    private int moveToCellIndex;
    private int endCellX;
    private int endCellY;
    private Transform currentContainer;
    private bool isLastTile;
    private CoinController coin;
    private JewelController jewel;
    private HistoryBarController historyBar;

    /// <summary>
    /// Runs once; the container found here receives dropped blocks and is moved by addWater, so it
    /// must be set before either of them runs.
    /// </summary>
    protected override void initialize()
    {
        if (isInitialized)
            return;

        currentContainer = transform.FindChild("CurrentContainer");
        historyBar = HistoryBarController.Bar;

        base.initialize();
    }

    public bool IsEnabled
    {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    private void OnEnable()
    {
        // Touch moves go to the same handler as touch starts, so dragging a finger across blocks
        // steps through them one at a time.
        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchStarted;
    }

    private void OnDisable()
    {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchStarted;
    }

    /// <summary>
    /// Scans columns, then rows, and starts hitCell for the first block whose collider the touch
    /// hits; the scan is skipped while input is disabled or a move is still running.
    /// </summary>
    private void OnTouchStarted(TouchManagerTouch touch)
    {
        if (! isEnabled)
            return;

        if (isMoving)
            return;

        for (int x = 0; x < maze.Width; x++)
        {
            for (int y = 0; y < maze.Height; y++)
            {
                if (TouchManager.HitsCollider(touch, blocks[x, y].collider))
                {
                    StartCoroutine(hitCell(blocks[x, y]));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The tapped block must share an edge with the current cell: deltas (1,0) sum to 1 and pass, a
    /// diagonal (1,1) sums to 2 and the current cell sums to 0, so both are ignored.
    /// </summary>
    private IEnumerator hitCell(LetterMazeBlockController blockController)
    {
        int deltaX = blockController.X - currentCellX;
        int deltaY = blockController.Y - currentCellY;

        if (Mathf.Abs(deltaX) + Mathf.Abs(deltaY) != 1)
            yield break;

        bool isCorrect = false;

        if (blockController.IsAnswer && blockController.AnswerIndex == currentAnswerIndex)
        {
            isCorrect = true;
        }

        // The expected next letter moves regardless of walls; any other block is refused when the
        // current cell has a wall on the side facing it. An answer-path block with the wrong index
        // passes this test but matches neither branch below, so that tap does nothing.
        if (!isCorrect)
        {
            MazeGenerator.Cell cell = maze.CellAt(currentCellX, currentCellY);

            if (deltaY == 1 && cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallTop))
                yield break;
            if (deltaY == -1 && cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallBottom))
                yield break;
            if (deltaX == 1 && cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallRight))
                yield break;
            if (deltaX == -1 && cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallLeft))
                yield break;
        }

        isMoving = true;

        // Stepping off the current block stops its countdown, but only when timers are in use.
        if (isCorrect || !blockController.IsAnswer)
            if (currentBlockController != null && TimeoutDuration != 0)
                currentBlockController.CancelCountDown();

        if (isCorrect)
        {
            string blockText = blockController.Letter;
            if (blockText != null)
                AudioManager.Play(blockText.ToUpper());

            // StartCoroutine runs moveToCell up to its first yield, which already updates
            // currentCellX/Y, so the end-cell test below sees the new cell.
            Coroutine moveCoroutine = StartCoroutine(moveToCell(blockController));
            currentBlockController = blockController;

            if (currentCellX == endCellX && currentCellY == endCellY)
            {
                yield return moveCoroutine;
                IsEnabled = false;
                historyBar.Clear();

                // On a normal tile the narration and Advance run side by side; on the last tile
                // the narration finishes before the award starts.
                if (! isLastTile)
                {
                    StartCoroutine(NarrationController.Manager.GoodJob(0f));
                    StartCoroutine(GameController.Advance());
                }
                else
                {
                    yield return StartCoroutine(NarrationController.Manager.GoodJob(0f));
                    // Build creates either a coin or a jewel on the last tile, so one of these
                    // always has an object to award.
                    if (coin != null)
                        finishCoin();
                    else
                        finishJewel();
                }
            }
            else if (TimeoutDuration != 0)
            {
                // TimeoutDuration only decides whether the new block counts down; the value passed
                // is 5.
                blockController.CountDown(5);
            }
        }
        else if (! blockController.IsAnswer)
        {
            if (currentBlockController != null && TimeoutDuration != 0)
                currentBlockController.CancelCountDown();

            // The bug walks onto the decoy before it is dropped; the drop and the rescue then run
            // together while the cell and letter index go back to the entry cell and the first
            // letter.
            yield return StartCoroutine(moveToCell(blockController));
            StartCoroutine(removeCell(blockController));
            StartCoroutine(TileController.Rescue());
            historyBar.Clear();
            currentAnswerIndex = 1;
            currentCellX = TileController.EntryPosition.X;
            currentCellY = TileController.EntryPosition.Y;
        }

        isMoving = false;
        yield break;
    }

    /// <summary>
    /// Advances currentAnswerIndex and the current cell before animating, then eases the bug to the
    /// block over 0.5 s; at 60 frames per second time grows by about 0.033 a frame, so roughly 30
    /// frames.
    /// </summary>
    private IEnumerator moveToCell(LetterMazeBlockController blockController)
    {
        moveToCellIndex++;
        int index = moveToCellIndex;

        Bug.AutoFace();
        Bug.AutoWalk();

        Vector3 startPosition = Bug.transform.position;
        Vector3 endPosition = blockController.transform.position;
        endPosition.z = startPosition.z;

        currentAnswerIndex++;
        currentCellX = blockController.X;
        currentCellY = blockController.Y;

        // The start and end path cells get null letters, so only lettered answer blocks are added
        // to the history bar and highlighted.
        if (blockController.IsAnswer)
        {
            if (blockController.Letter != null)
                historyBar.AddText(blockController.Letter, 0f);
            
            if (blockController.Letter != null)
                blockController.Highlight(true);
        }

        float time = 0;
        while (time < 1 && index == moveToCellIndex)
        {
            const float kDuration = 0.5f;
            time = Mathf.Clamp01(time + Time.deltaTime / kDuration);

            Bug.transform.position = Vector3Easing.easeInOutQuad(startPosition, endPosition, time);
            yield return null;
        }

        // Only the newest move snaps to the end and stops walking; a superseded move leaves the
        // bug to the move that replaced it.
        if (index == moveToCellIndex)
        {
            Bug.transform.position = endPosition;
            Bug.StopAutoFacing();
            Bug.StopAutoWalking();
        }
    }

    /// <summary>
    /// Disabling the collider first keeps the falling block from being tapped again; each neighbour
    /// still active takes over the border it shared with this block before the block drops into the
    /// drifting container.
    /// </summary>
    private IEnumerator removeCell(LetterMazeBlockController blockController)
    {
        blockController.collider.enabled = false;

        if (blockController.X > 0)
        {
            LetterMazeBlockController remainingBlock = blocks[blockController.X - 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy)
                remainingBlock.TakeBorderLeft(blockController);
        }

        if (blockController.X < maze.Width - 1)
        {
            LetterMazeBlockController remainingBlock = blocks[blockController.X + 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy)
                remainingBlock.TakeBorderRight(blockController);
        }

        if (blockController.Y > 0)
        {
            LetterMazeBlockController remainingBlock = blocks[blockController.X, blockController.Y - 1];
            if (remainingBlock.gameObject.activeInHierarchy)
                remainingBlock.TakeBorderBottom(blockController);
        }

        if (blockController.Y < maze.Height - 1)
        {
            LetterMazeBlockController remainingBlock = blocks[blockController.X, blockController.Y + 1];
            if (remainingBlock.gameObject.activeInHierarchy)
                remainingBlock.TakeBorderTop(blockController);
        }

        yield return StartCoroutine(blockController.Drop(currentContainer));
    }

    /// <summary>
    /// Left empty, so the base Build adds no boundaries to this maze.
    /// </summary>
    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
    {
    }

    /// <summary>
    /// After the base build the blocks and water are added, the start and end cells are read from
    /// the solution, and an arrow at the start points toward path index 1, the first letter.
    /// </summary>
    public override void Build(Vector2 size, MazeGenerator.Maze maze)
    {
        base.Build(size, maze);
        addGround();
        StartCoroutine(addWater());

        currentCellX = maze.Solution.StartCellPosition.x;
        currentCellY = maze.Solution.StartCellPosition.y;
        endCellX = maze.Solution.EndCellPosition.x;
        endCellY = maze.Solution.EndCellPosition.y;

        MazeGenerator.CellPosition firstPosition = maze.Solution.CellPositionArray[1];
        Vector3 firstAnswerPosition = PositionOfCellLocal(firstPosition.x, firstPosition.y);
        Vector3 startCellPosition = PositionOfCellLocal(currentCellX, currentCellY);
        float angle = PathController.AngleBetween(startCellPosition, firstAnswerPosition);

        GameObject arrow = Instantiate(ArrowPrefab) as GameObject;
        arrow.transform.parent = transform;
        arrow.transform.localPosition = startCellPosition + new Vector3(0, 0, -5);
        arrow.transform.eulerAngles = new Vector3(0, 0, angle);

        // An unknown exit side marks the last tile: no exit arrow is drawn, and a prize goes on
        // the end cell. It is a coin when the stored activity level is below the adventure level,
        // and a jewel otherwise.
        bool unknown = TileController.ExitSide == TileSideEnum.UnknownSide;
        bool oldLevel = (int)BugMazing.ActivityLevel(ActivityEnum.LetterMaze) < (int)TileController.GameController.Adventure.Level;

        if (! unknown)
        {
            GameObject endArrow = Instantiate(ArrowPrefab) as GameObject;
            endArrow.transform.parent = transform;
            endArrow.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0, 0, -5);
            endArrow.transform.eulerAngles = new Vector3(0, 0, TileSideEnumExtensions.Angle(TileController.ExitSide));
        }

        if (unknown && ! oldLevel)
        {
            GameObject newJewel = Instantiate(JewelPrefab) as GameObject;
            newJewel.transform.parent = transform;
            newJewel.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0, 0, -5);
            newJewel.transform.eulerAngles = new Vector3(0, 0, TileSideEnumExtensions.Angle(TileController.ExitSide));

            jewel = newJewel.GetComponent<JewelController>();
            // The integer overload excludes its upper bound, so the color is one of values 0 to 3.
            jewel.Color = (JewelController.ColorEnum)UnityEngine.Random.Range(0, 4);
            jewel.Level = TileController.GameController.Adventure.Level;

            newJewel.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
        if (unknown && oldLevel)
        {
            GameObject newCoin = Instantiate(CoinPrefab) as GameObject;
            newCoin.transform.parent = transform;
            newCoin.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            newCoin.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0, 0, -5);
            newCoin.transform.eulerAngles = new Vector3(0, 0, TileSideEnumExtensions.Angle(TileController.ExitSide));

            coin = newCoin.GetComponent<CoinController>();
            coin.Level = TileController.GameController.Adventure.Level;
        }

        isLastTile = unknown;
    }

    /// <summary>
    /// Both finishers disable the game, find the two cameras by object name and run the award
    /// animation for the prize placed on the end cell.
    /// </summary>
    private void finishJewel()
    {
        TileController.GameController.IsEnabled = false;
        CameraController camera = GameObject.Find("Main Camera").GetComponent<CameraController>();
        CameraController uiCamera = GameObject.Find("UI Camera").GetComponent<CameraController>();
        StartCoroutine(LoaderController.Loader.Award(ActivityEnum.LetterMaze, camera, uiCamera, jewel.transform));
    }

    private void finishCoin()
    {
        TileController.GameController.IsEnabled = false;
        CameraController camera = GameObject.Find("Main Camera").GetComponent<CameraController>();
        CameraController uiCamera = GameObject.Find("UI Camera").GetComponent<CameraController>();
        StartCoroutine(LoaderController.Loader.Award(ActivityEnum.LetterMaze, camera, uiCamera, coin.transform));
    }

    /// <summary>
    /// Used after a block timer runs out: the tile ends without a prize.
    /// </summary>
    private void finishFail()
    {
        StartCoroutine(LoaderController.Loader.AwardNothing());
    }

    /// <summary>
    /// Allocates the block grid and creates one block per cell at z -1, scaled to 0.9 so
    /// neighbouring blocks leave a gap; only the top and right walls of each cell are copied onto
    /// its block as borders.
    /// </summary>
    private void addGround()
    {
        blocks = new LetterMazeBlockController[maze.Width, maze.Height];

        const float kBlockXScale = 0.9f;
        const float kBlockYScale = 0.9f;

        for (int x = 0; x < maze.Width; x++)
        {
            for (int y = 0; y < maze.Height; y++)
            {
                MazeGenerator.Cell cell = maze.CellAt(x, y);

                Vector3 localPosition = PositionOfCellLocal(x, y);
                localPosition.z = -1;

                GameObject newBlock = Instantiate(BlockPrefab) as GameObject;
                newBlock.SetActive(true);
                newBlock.transform.parent = transform;
                newBlock.transform.localPosition = localPosition;
                newBlock.transform.localScale = new Vector3(kBlockXScale, kBlockYScale, 1);

                LetterMazeBlockController controller = newBlock.GetComponent<LetterMazeBlockController>();
                controller.HasBorderTop = cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallTop);
                controller.HasBorderRight = cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallRight);
		controller.AudioManager = AudioManager;
                controller.MazeController = this;

                blocks[x, y] = controller;
            }
        }
    }

    /// <summary>
    /// First pass: each cell on the solution path gets its path index and Answers at that index,
    /// which leaves the start and end cells with null letters. Cells off the path keep the
    /// AnswerIndex their block already has.
    /// </summary>
    public void AddLetters()
    {
        for (int x = 0; x < maze.Width; x++)
        {
            for (int y = 0; y < maze.Height; y++)
            {
                bool isAnswer = false;
                int answer = -1;

                for (int i = 0; i < maze.Solution.CellPositionCount; i++)
                {
                    if (maze.Solution.CellPositionArray[i].x == x && maze.Solution.CellPositionArray[i].y == y)
                    {
                        isAnswer = true;
                        answer = i;
                        break;
                    }
                }

                string letter = null;

                if (isAnswer)
                    letter = Answers[answer];

                LetterMazeBlockController blockController = blocks[x, y];
                blockController.X = x;
                blockController.Y = y;
                blockController.Letter = letter;
                blockController.IsAnswer = isAnswer;
                blockController.AnswerIndex = isAnswer ? answer : blockController.AnswerIndex;
            }
        }

        // Second pass: each off-path block draws a decoy from PossibleAnswers and rerolls while it
        // matches, ignoring case, the letter that follows any neighbour's AnswerIndex. For
        // example, next to path index 3 a decoy can never show Answers[4]. Null entries in
        // PossibleAnswers are rerolled by the same loop.
        LetterMazeBlockController[] neighbors = new LetterMazeBlockController[4];
        int neighborCount = 0;

        for (int x = 0; x < maze.Width; x++)
        {
            for (int y = 0; y < maze.Height; y++)
            {
                if (blocks[x, y].IsAnswer)
                    continue;

                neighborCount = 0;

                if (x > 0)
                {
                    neighbors[neighborCount++] = blocks[x - 1, y];
                }
                if (x < maze.Width - 1)
                {
                    neighbors[neighborCount++] = blocks[x + 1, y];
                }
                if (y > 0)
                {
                    neighbors[neighborCount++] = blocks[x, y - 1];
                }
                if (y < maze.Height - 1)
                {
                    neighbors[neighborCount++] = blocks[x, y + 1];
                }

                string answer = null;
                while (answer == null)
                {
                    answer = PossibleAnswers[Random.Range(0, PossibleAnswers.Length)];

                    for (int i = 0; i < neighborCount; i++)
                    {
                        // The bound keeps AnswerIndex + 1 inside Answers.
                        if (neighbors[i].AnswerIndex < Answers.Length - 1)
                        {
                            string neighborNextAnswer = Answers[neighbors[i].AnswerIndex + 1];
                            if (string.Equals(answer, neighborNextAnswer, System.StringComparison.OrdinalIgnoreCase))
                            {
                                answer = null;
                            }
                        }
                    }
                }

                blocks[x, y].Letter = answer;
            }
        }
    }

    /// <summary>
    /// Scales the water to the maze and tiles its texture once per 1024 units, then drifts the
    /// texture and the container of dropped blocks in a random direction forever, so the sunken
    /// blocks float with the water.
    /// </summary>
    private IEnumerator addWater()
    {
        Water.localScale = new Vector3(size.x, size.y, 1);

        Material waterMaterial = Water.renderer.material;
        waterMaterial.mainTextureScale = new Vector2(size.x / 1024, size.y / 1024);

        Vector2 materialOffset = waterMaterial.mainTextureOffset;

        Vector3 currentPosition = Vector3.zero;
        Vector3 flowDirection = new Vector3(Random.Range(-1f, 1), Random.Range(-1f, 1), 0).normalized;
        // A normalized vector has squared length 1, so this repeats only when normalization
        // produced a zero vector.
        while (flowDirection.sqrMagnitude < 0.2f)
        {
            flowDirection = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        }
        // With equal integer bounds Range returns 50, so the flow speed is always 50 units per
        // second.
        float flowSpeed = Random.Range(50, 50);

        while (true)
        {
            currentPosition += flowDirection * Time.deltaTime * flowSpeed;
            currentContainer.position = currentPosition;

            // The texture offset follows the container at 1/1024 scale, wrapped by % 1; after 2 s
            // moving along x at 50 units/s the position is 100 and the offset x is about -0.098.
            materialOffset.x = -(currentPosition.x / 1024) % 1;
            materialOffset.y = -(currentPosition.y / 1024) % 1;
            waterMaterial.mainTextureOffset = materialOffset;

            yield return null;
        }
    }

    /// <summary>
    /// Marks the first count letters of the path, path indices 1 to count; a count of 3 highlights
    /// indices 1, 2 and 3.
    /// </summary>
    public void Highlight(int count)
    {
        for (int index = 0; index < count; index++)
        {
            MazeGenerator.CellPosition cellPosition = maze.Solution.CellPositionArray[index + 1];
            LetterMazeBlockController controller = blocks[cellPosition.x, cellPosition.y];
            controller.Highlight(false);
        }
    }

    /// <summary>
    /// Only the block the bug is standing on can end the tile; timers from blocks already left are
    /// ignored.
    /// </summary>
    public void BlockTimerExpired(LetterMazeBlockController blockController)
    {
        if (blockController == currentBlockController)
            StartCoroutine(blockTimerExpired(blockController));
    }

    /// <summary>
    /// Input stays off while the block drops and the bug is rescued, and the tile then ends with no
    /// award.
    /// </summary>
    private IEnumerator blockTimerExpired(LetterMazeBlockController blockController)
    {
        IsEnabled = false;
        StartCoroutine(blockController.Drop(currentContainer));

        yield return StartCoroutine(TileController.Rescue());
        finishFail();
    }
}
