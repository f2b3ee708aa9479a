/*
 * Runs one number-maze board: it lays out a grid of blocks over scrolling lava, turns taps and
 * drags into moves of the bug, and rewards or rescues it at the end. NumberMazeTileController
 * configures the public fields and calls Build, then Highlight, then AddNumbers, and finally sets
 * IsEnabled. A touch goes to hitCell. hitCell checks adjacency, answer order and walls, then
 * starts moveToCell, and removeCell as well for a wrong block. The coroutines share
 * currentCellX/Y, currentAnswerIndex and isMoving. Each board ends in one of three ways: advancing
 * to the next tile, a coin or jewel award, or a failed rescue when a block timer runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NumberMazeMazeController : MazeController
{
    private const string kConnectorName = "Connector";
    private const float kFrameZ = -100.0f;
    private const float kBarrierWidth = 100.0f;

    [HideInInspector]
    public float TimeoutDuration;
    [HideInInspector]
    public string[] Answers;
    [HideInInspector]
    public string[] PossibleAnswers;
    [HideInInspector]
    public WalkingBugController Bug;

    public AdventureGameController GameController;
    public NumberMazeTileController TileController;
    public Transform Lava;
    public GameObject BlockPrefab;
    public GameObject ArrowPrefab;
    public GameObject CoinPrefab;
    public GameObject JewelPrefab;
    public AudioManager AudioManager;

    /// <summary>
    /// Stays false until the tile controller enables it after the introduction dialog, so touches
    /// made before then are dropped.
    /// </summary>
    private bool isEnabled = false;
    /// <summary>
    /// True while hitCell is acting on a touch, so a second touch cannot start an overlapping move.
    /// </summary>
    private bool isMoving = false;
    private NumberMazeBlockController[,] blocks;
    private int currentCellX = 0;
    private int currentCellY = 0;
    /// <summary>
    /// The last answer block reached; it owns the running countdown and is the only block whose
    /// timer expiry counts in BlockTimerExpired.
    /// </summary>
    private NumberMazeBlockController currentBlockController;
    /// <summary>
    /// Incremented by each moveToCell call; a running move compares it with its own copy and stops
    /// animating once a newer move has started.
    /// </summary>
    private int moveToCellIndex = 0;
    private int endCellX = 0;
    private int endCellY = 0;
    private Transform currentContainer;
    private bool isLastTile;
    private CoinController coin;
    private HistoryBarController historyBar;
    private JewelController jewel;
    /// <summary>
    /// Index into Answers of the next number to touch. It starts at 1 because index 0 is the start
    /// cell, whose entry is null.
    /// </summary>
    private int currentAnswerIndex = 1;

    /// <summary>
    /// Repeated calls return early, so the child lookup and the history bar reference are taken
    /// once.
    /// </summary>
    protected override void initialize()
    {
        if (isInitialized)
        {
            return;
        }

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
        // Moved touches go to the same handler as started touches, so dragging a finger onto a
        // cell counts like tapping it. OnDisable removes both handlers again.
        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchStarted;
    }
    private void OnDisable()
    {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchStarted;
    }
    private void OnTouchStarted(TouchManagerTouch touch)
    {
        if (!isEnabled)
        {
            return;
        }
        if (isMoving)
        {
            return;
        }

        // Checks every block's collider in turn and acts on the first one hit only.
        for (int i = 0; i < maze.Width; i++)
        {
            for (int j = 0; j < maze.Height; j++)
            {
                if (TouchManager.HitsCollider(touch, blocks[i, j].collider))
                {
                    StartCoroutine(hitCell(blocks[i, j]));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Judges a touched block against the current cell. A correct answer moves the bug forward, a
    /// non-answer block moves it and then drops it, and anything else leaves the state unchanged.
    /// </summary>
    private IEnumerator hitCell(NumberMazeBlockController blockController)
    {
        // Evaluate touch attempt
        int deltaX = blockController.X - currentCellX;
        int deltaY = blockController.Y - currentCellY;

        // Did the kid touch an adjacent cell
        if (Mathf.Abs(deltaX) + Mathf.Abs(deltaY) != 1)
        {
            yield break;
        }

        // Is it the next correct answer?
        bool isCorrect = false;
        // The block is correct only when it is an answer cell and its position in the solution
        // equals the next expected index. An answer cell touched out of order matches neither
        // branch below and causes no move.
        if (blockController.IsAnswer && blockController.AnswerIndex == currentAnswerIndex)
        {
            isCorrect = true;
        }

        // Are there any walls obstructing PATH?
        if (!isCorrect)
        {
            MazeGenerator.Cell cell = maze.CellAt(currentCellX, currentCellY);
            if (deltaY == 1 && cell.HasWall(MazeGenerator.kNorthWall))
            {
                yield break;
            }
            if (deltaY == -1 && cell.HasWall(MazeGenerator.kSouthWall))
            {
                yield break;
            }
            if (deltaX == 1 && cell.HasWall(MazeGenerator.kEastWall))
            {
                yield break;
            }
            if (deltaX == -1 && cell.HasWall(MazeGenerator.kWestWall))
            {
                yield break;
            }
        }

        // Hit detected - no turning back
        isMoving = true;

		// Cancel block timer
        if (isCorrect || !blockController.IsAnswer)
        {
        	if (currentBlockController != null && TimeoutDuration != 0.0f)
        	{
        		currentBlockController.CancelCountDown();
        	}
        }

        if (isCorrect)
        {
			string blockText = blockController.Number;
			if (blockText != null)
			{
				AudioManager.Play(blockText.ToUpper());
			}

            // Move the bug to the indicated cell
            Coroutine moveCoroutine = StartCoroutine(moveToCell(blockController));

            // Update current cell for next hit test
            currentBlockController = blockController;

            // Finishing?
            if (currentCellX == endCellX && currentCellY == endCellY)
            {
                // Wait for move to finish
                yield return moveCoroutine;

                // Stop taking hits
                IsEnabled = false;

                historyBar.Clear();

                // Advance to next maze
                if (!isLastTile)
                {
                    // Say "Good job"
                    StartCoroutine(NarrationController.Manager.GoodJob(0.0f));

                    // Level up
                    StartCoroutine(GameController.Advance());
                }
                // Award coin
                else
                {
                    // Say "Good job"
                    yield return StartCoroutine(NarrationController.Manager.GoodJob(0.0f));

                    if (coin != null)
                    {
                        finishCoin();
                    }
                    else
                    {
                        finishJewel();
                    }
                }
            }
			// Adjacent block?
			else if (TimeoutDuration != 0.0f)
			{
				// Start the new block timeout
				blockController.CountDown(5f);
			}
        }
        else if (!blockController.IsAnswer)
        {
            if (currentBlockController != null && TimeoutDuration != 0.0f)
            {
                currentBlockController.CancelCountDown();
            }

            // Move the bug to the indicated cell (but don't change current cell)
            yield return StartCoroutine(moveToCell(blockController));

            // Drop the block
            StartCoroutine(removeCell(blockController));

			// Bring in the rescuer
            StartCoroutine(TileController.Rescue());

            historyBar.Clear();
            // Progress restarts from the first number at the tile entry, which is where Rescue
            // carries the bug.
            currentAnswerIndex = 1;
            currentCellX = TileController.EntryPosition.X;
            currentCellY = TileController.EntryPosition.Y;
        }

        // isMoving is cleared even while the drop and rescue coroutines are still running. Input
        // is then held off by the game controller disable inside Rescue.
        isMoving = false;
        yield break;
    }

    /// <summary>
    /// Moves the bug to a block over 0.5 seconds with ease-in-out. State changes happen before the
    /// first frame, and the move token lets a later move take over.
    /// </summary>
    private IEnumerator moveToCell(NumberMazeBlockController blockController)
    {
        // Concurent moves?
        moveToCellIndex++;
        int index = moveToCellIndex;

		Bug.AutoFace();
		Bug.AutoWalk();

        // Walk to destination
        Vector3 startPosition = Bug.transform.position;
        Vector3 endPosition = blockController.transform.position;
        endPosition.z = startPosition.z;

        // Adjust array index
        currentAnswerIndex++;

        // Adjust position
        currentCellX = blockController.X;
        currentCellY = blockController.Y;

        // Add the number to history
        if (blockController.IsAnswer)
        {
			if (blockController.Number != null)
			{
                historyBar.AddText(blockController.Number, 0.0f);
			}

            // Highlight the block until the move is complete
            if (blockController.Number != null)
            {
                blockController.Highlight(true);
            }
        }

        // Move bug to position
        float time = 0f;
        // time grows by deltaTime/0.5 and is clamped to 1. At 60 fps each frame adds about 0.033,
        // so the move takes about 30 frames. The loop also exits early when a newer move changes
        // moveToCellIndex.
        while (time < 1 && index == moveToCellIndex)
        {
            time = Mathf.Clamp01(time + Time.deltaTime / 0.5f);
            Bug.transform.position = Vector3Easing.easeInOutQuad(startPosition, endPosition, time);
            yield return null;
        }

        // A move that was superseded does not snap into place or stop the walk animation; the
        // newer move owns the bug.
        if (index == moveToCellIndex)
        {
            Bug.transform.position = endPosition;
            Bug.StopAutoFacing();
            Bug.StopAutoWalking();
        }
    }

    /// <summary>
    /// Removes a block from play. Its collider stops taking touches, each active neighbour on the
    /// four sides receives the matching border, and then the block drops into the lava container.
    /// </summary>
    private IEnumerator removeCell(NumberMazeBlockController blockController)
    {
        // Block no longer available
        blockController.collider.enabled = false;

        // Holes in the adjacent blocks
        if (blockController.X > 0)
        {
            NumberMazeBlockController remainingBlock = blocks[blockController.X - 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy)
            {
                remainingBlock.TakeBorderLeft(blockController);
            }
        }
        if (blockController.X < maze.Width - 1)
        {
            NumberMazeBlockController remainingBlock = blocks[blockController.X + 1, blockController.Y];
            if (remainingBlock.gameObject.activeInHierarchy)
            {
                remainingBlock.TakeBorderRight(blockController);
            }
        }
        if (blockController.Y > 0)
        {
            NumberMazeBlockController remainingBlock = blocks[blockController.X, blockController.Y - 1];
            if (remainingBlock.gameObject.activeInHierarchy)
            {
                remainingBlock.TakeBorderBottom(blockController);
            }
        }
        if (blockController.Y < maze.Height - 1)
        {
            NumberMazeBlockController remainingBlock = blocks[blockController.X, blockController.Y + 1];
            if (remainingBlock.gameObject.activeInHierarchy)
            {
                remainingBlock.TakeBorderTop(blockController);
            }
        }

        // Drop the block off the board
        yield return StartCoroutine(blockController.Drop(currentContainer));
    }

    /// <summary>
    /// Intentionally left empty, so the base maze adds no boundaries for this board.
    /// </summary>
    public override void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
    {
        // Do nothing
    }

    /// <summary>
    /// Builds the board from a solved maze. It creates the blocks and the lava, takes the start and
    /// end cells from the solution, and places the arrows and the reward. Block numbers are
    /// assigned later by AddNumbers.
    /// </summary>
    public override void Build(Vector2 size, MazeGenerator.Maze maze)
    {
        base.Build(size, maze);

        addGround();
        StartCoroutine(addLava());

        currentCellX = maze.Solution.StartCellPosition.x;
        currentCellY = maze.Solution.StartCellPosition.y;
        endCellX = maze.Solution.EndCellPosition.x;
        endCellY = maze.Solution.EndCellPosition.y;

        // Starting arrow
        MazeGenerator.CellPosition cellPosition = maze.Solution.CellPositionArray[1];
        Vector3 firstAnswerPosition = PositionOfCellLocal(cellPosition.x, cellPosition.y);
        Vector3 startCellPosition = PositionOfCellLocal(currentCellX, currentCellY);
        float angle = PathController.AngleBetween(startCellPosition, firstAnswerPosition);
        GameObject arrow = Instantiate(ArrowPrefab) as GameObject;
        arrow.transform.parent = transform;
        arrow.transform.localPosition = startCellPosition + new Vector3(0f, 0f, -5f);
        arrow.transform.eulerAngles = new Vector3(0f, 0f, angle);

        // Ending Reward?
        bool isReward = (TileController.ExitSide == TileSideEnum.UnknownSide);
        // True when the recorded activity level is below the current adventure level. That case
        // earns a coin; otherwise the reward is a jewel.
        bool isNewUser = BugMazing.ActivityLevel(ActivityEnum.NumberMaze) < TileController.GameController.Adventure.Level;
        if (!isReward)
        {
            // Ending arrow
            GameObject arrow2 = Instantiate(ArrowPrefab) as GameObject;
            arrow2.transform.parent = transform;
            arrow2.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0f, 0f, -5f);
            arrow2.transform.eulerAngles = new Vector3(0f, 0f, TileSideEnumExtensions.Angle(TileController.ExitSide));
        }

        // Jewel
        if (isReward && !isNewUser)
        {
            GameObject jewel = Instantiate(JewelPrefab) as GameObject;
            jewel.transform.parent = transform;
            jewel.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0f, 0f, -5f);
            jewel.transform.eulerAngles = new Vector3(0f, 0f, TileSideEnumExtensions.Angle(TileController.ExitSide));
            this.jewel = jewel.GetComponent<JewelController>();
            // The integer overload of Random.Range excludes its upper bound, so the colour index
            // is 0 to 3.
            this.jewel.Color = (JewelController.ColorEnum)UnityEngine.Random.Range(0,4);
            this.jewel.Level = TileController.GameController.Adventure.Level;

            // make big
            jewel.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }

        // Coin
        if (isReward && isNewUser)
        {
            GameObject coin = Instantiate(CoinPrefab) as GameObject;
            coin.transform.parent = transform;
            coin.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            coin.transform.localPosition = PositionOfCellLocal(endCellX, endCellY) + new Vector3(0f, 0f, -5f);
            coin.transform.eulerAngles = new Vector3(0f, 0f, TileSideEnumExtensions.Angle(TileController.ExitSide));
            this.coin = coin.GetComponent<CoinController>();
            this.coin.Level = TileController.GameController.Adventure.Level;
        }

        // hitCell reads this to choose between advancing and awarding.
        isLastTile = isReward;
    }
    /// <summary>
    /// Only reached when Build created a jewel, that is, on a reward tile for a player who is not
    /// new. The cameras are found by their scene object names.
    /// </summary>
    private void finishJewel()
    {
        // Freeze game
        TileController.GameController.IsEnabled = false;

        // Award
        CameraController mainCamera = GameObject.Find("Main Camera").GetComponent<CameraController>();
        CameraController uiCamera = GameObject.Find("UI Camera").GetComponent<CameraController>();
        StartCoroutine(LoaderController.Loader.Award(ActivityEnum.NumberMaze, mainCamera, uiCamera, jewel.transform));
    }
    private void finishCoin()
    {
        // Freeze game
        TileController.GameController.IsEnabled = false;

        // Award
        CameraController mainCamera = GameObject.Find("Main Camera").GetComponent<CameraController>();
        CameraController uiCamera = GameObject.Find("UI Camera").GetComponent<CameraController>();
        StartCoroutine(LoaderController.Loader.Award(ActivityEnum.NumberMaze, mainCamera, uiCamera, coin.transform));
    }
    /// <summary>
    /// Reached only from an expired block timer; the player receives no award.
    /// </summary>
    private void finishFail()
    {
        StartCoroutine(LoaderController.Loader.AwardNothing());
    }

    /// <summary>
    /// Creates one block per maze cell and stores it in blocks[x, y].
    /// </summary>
    private void addGround()
    {
        blocks = new NumberMazeBlockController[maze.Width, maze.Height];

        // Blocks are scaled below one cell, which leaves a visible gap between neighbours. They
        // sit at z -1.
        float blockScaleX = 0.925f;
        float blockScaleY = 0.9f;
        for (int i = 0; i < maze.Width; i++)
        {
            for (int j = 0; j < maze.Height; j++)
            {
                MazeGenerator.Cell cell = maze.CellAt(i, j);
                Vector3 position = PositionOfCellLocal(i, j);
                position.z = -1f;

                GameObject cube = Instantiate(BlockPrefab) as GameObject;
                cube.SetActive(true);
                cube.transform.parent = transform;
                cube.transform.localPosition = position;
                cube.transform.localScale = new Vector3(blockScaleX, blockScaleY, 1f);

                NumberMazeBlockController blockController = cube.GetComponent<NumberMazeBlockController>();
                // Each block takes only its north and east walls, as top and right borders.
                blockController.HasBorderTop = cell.HasWall(MazeGenerator.kNorthWall);
                blockController.HasBorderRight = cell.HasWall(MazeGenerator.kEastWall);
                blockController.AudioManager = this.AudioManager;
                blockController.MazeController = this;
                blocks[i, j] = blockController;
            }
        }
    }

    /// <summary>
    /// Gives every block its coordinates and text. Solution cells get Answers at their path index.
    /// Every other cell gets a random decoy that never shows the number a player standing on an
    /// adjacent answer cell needs next.
    /// </summary>
    public void AddNumbers()
    {
        for (int i = 0; i < maze.Width; i++)
        {
            for (int j = 0; j < maze.Height; j++)
            {
                bool isAnswer = false;
                int answerIndex = -1;
                // Linear search of the solution path for this cell; the first match sets the
                // answer index.
                for (int ai = 0; ai < maze.Solution.CellPositionCount; ai++)
                {
                    if (maze.Solution.CellPositionArray[ai].x == i && maze.Solution.CellPositionArray[ai].y == j)
                    {
                        isAnswer = true;
                        answerIndex = ai;
                        break;
                    }
                }

                string answer = null;
                if (isAnswer)
                {
                    answer = Answers[answerIndex];
                }

                NumberMazeBlockController controller = blocks[i, j];
                controller.X = i;
                controller.Y = j;
                controller.Number = answer;
                controller.IsAnswer = isAnswer;
                // Non-answer blocks keep whatever AnswerIndex they already had.
                controller.AnswerIndex = isAnswer ? answerIndex : controller.AnswerIndex;
            }
        }

        // The decoy pass runs only after every answer cell has been marked, because it reads the
        // neighbours' AnswerIndex values.
        NumberMazeBlockController[] neighbors = new NumberMazeBlockController[4];
        int index = 0;
        for (int i = 0; i < maze.Width; i++)
        {
            for (int j = 0; j < maze.Height; j++)
            {
                if (!blocks[i, j].IsAnswer)
                {
                    index = 0;

                    if (i > 0)
                    {
                        neighbors[index++] = blocks[i - 1, j];
                    }
                    if (i < maze.Width - 1)
                    {
                        neighbors[index++] = blocks[i + 1, j];
                    }
                    if (j > 0)
                    {
                        neighbors[index++] = blocks[i, j - 1];
                    }
                    if (j < maze.Height - 1)
                    {
                        neighbors[index++] = blocks[i, j + 1];
                    }

                    string answer = null;
                    // Draws until it gets a value that is not null and not blocked. The null
                    // padding at both ends of PossibleAnswers is redrawn like a rejected value.
                    while (answer == null)
                    {
                        answer = PossibleAnswers[UnityEngine.Random.Range(0, PossibleAnswers.Length)];
                        for (int n = 0; n < index; n++)
                        {
                            // Example with Answers 1..10: a neighbour with AnswerIndex 3 shows
                            // "3", so Answers[4] is "4", and this decoy may not be "4". The exit
                            // cell has the last index and is skipped by the bound check.
                            if (neighbors[n].AnswerIndex < Answers.Length - 1)
                            {
                                string neighbor = Answers[neighbors[n].AnswerIndex + 1];
                                if (answer == neighbor)
                                {
                                    answer = null;
                                    break;
                                }
                            }
                        }
                    }
                    blocks[i, j].Number = answer;
                }
            }
        }
    }

    private IEnumerator addLava()
    {
        // Lava.localScale
        Lava.localScale = new Vector3(size.x, size.y, 1f);

        // Texture tiling
        Material lavaMaterial = Lava.renderer.material;
        // Tiling by size/1024 repeats the texture once every 1024 units of board.
        lavaMaterial.mainTextureScale = new Vector2(size.x / 1024, size.y / 1024);

        // Start animation
        Vector2 materialOffset = lavaMaterial.mainTextureOffset;

        // Pick a direction
        Vector3 currentPosition = Vector3.zero;
        // Range values near zero in both axes can normalize to a zero vector. The loop below
        // redraws until the direction has length.
        Vector3 flowDirection = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f).normalized;
        while (flowDirection.sqrMagnitude < 0.2f)
        {
            flowDirection = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
        }
        float flowSpeed = UnityEngine.Random.Range(50f, 50f);
        // Runs every frame for the life of the board. It moves the drop container and offsets the
        // texture by the same displacement, so dropped blocks appear carried by the lava.
        while (true)
        {
            currentPosition += flowDirection * Time.deltaTime * flowSpeed;
            currentContainer.position = currentPosition;

            // The offset is the position divided by 1024, taken modulo 1, and negated. For
            // example, a position of 1536 gives -0.5.
            materialOffset.x = -(currentPosition.x / 1024f) % 1.0f;
            materialOffset.y = -(currentPosition.y / 1024f) % 1.0f;
            lavaMaterial.mainTextureOffset = materialOffset;
            yield return null;
        }
    }

    /// <summary>
    /// Highlights the first count numbered cells of the solution, starting at index 1 to skip the
    /// start cell. A count of 2 marks the cells for Answers[1] and Answers[2].
    /// </summary>
    public void Highlight(int count)
    {
        for (int i = 0; i < count; i++)
        {
            MazeGenerator.CellPosition position = maze.Solution.CellPositionArray[i + 1];
            NumberMazeBlockController blockController = blocks[position.x, position.y];
            blockController.Highlight(false);
        }
    }

    /// <summary>
    /// A timer from a block the bug has already left is ignored.
    /// </summary>
    public void BlockTimerExpired(NumberMazeBlockController blockController)
    {
        if (blockController == currentBlockController)
        {
            StartCoroutine(blockTimerExpired(blockController));
        }
    }
    /// <summary>
    /// Ends the board as a failure: it blocks input, drops the block, waits for the rescue and then
    /// awards nothing.
    /// </summary>
    private IEnumerator blockTimerExpired(NumberMazeBlockController blockController)
    {
        // Stop taking hits
        IsEnabled = false;

        // Drop the block off the board
        StartCoroutine(blockController.Drop(currentContainer));

        // Rescue
        yield return StartCoroutine(TileController.Rescue());

        finishFail();
    }
}
