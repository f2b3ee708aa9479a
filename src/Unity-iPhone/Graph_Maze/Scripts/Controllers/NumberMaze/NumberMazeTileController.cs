/*
 * Sets up one number-maze tile: it chooses the number sequence and difficulty, generates a maze
 * whose solution path has exactly one cell per number, and knocks extra openings into it.
 * ConfigureAnswers must run before OnTileBuild, which reads the fields it fills. OnTileBuild then
 * hands the maze and settings to NumberMazeMazeController, which builds the board. OnTileStart
 * shows the introduction and then enables input. Rescue is the shared coroutine that carries the
 * bug back to the entry cell after a failure.
 */
using System;
using System.Collections;
using UnityEngine;

public class NumberMazeTileController : AdventureTileController
{
    /// <summary>
    /// These strings are compared against MazeType in generateAnswers to choose the sequence.
    /// </summary>
    public const string k123_10Maze = "icon-tile-NumberMaze";
    public const string k123_15Maze = "icon-tile-NumberMaze2";
    public const string k123_20Maze = "icon-tile-NumberMaze3";
    public const string k246_20Maze = "icon-tile-NumberMaze4";
    public const string k321_10Maze = "icon-tile-NumberMaze5";
    public const string k321_20Maze = "icon-tile-NumberMaze6";

    private const float kCellWidth = 390f;
    private const float kCellHeight = 390f;

    [HideInInspector]
    public string MazeType;
    [HideInInspector]
    public IntroductionDialogController IntroductionDialog;

    /// <summary>
    /// Used as a budget that OnTileBuild counts down while opening walls.
    /// </summary>
    private float levelRemovalCount;
    private string[] levelAnswers;
    private string[] levelPossibleAnswers;
    private int levelShowCount;
    private float levelTimeoutDuration;
    private string descriptionText;

    /// <summary>
    /// Linear scan of the solution path; true when (x, y) is on it.
    /// </summary>
    private bool isAnswerCell(MazeGenerator.Maze maze, int x, int y)
    {
        for (int i = 0; i < maze.Solution.CellPositionCount; i++)
        {
            if (maze.Solution.CellPositionArray[i].x == x && maze.Solution.CellPositionArray[i].y == y)
            {
                return true;
            }
        }
        return false;
    }

    public string DescriptionText
    {
        get { return descriptionText; }
    }

    public void ConfigureAnswers()
    {
        // Fills the answer arrays, grid size and difficulty for this tile's level and position.
        generateAnswers(gameController.Adventure.Level, TileIndex);
    }

    protected override void OnTileBuild()
    {
        // Change background music
        if (MusicManager.Manager != null)
        {
            MusicManager.Manager.ChangeTrack(
                MusicManager.StyleEnum.SneakyStyle
                );
        }

        // Get reference to the maze generator
        mazeController = GetComponent<MazeController>();

        // Use all the cells which match the required length
        int answerCount = levelAnswers.Length;
        int startX = EntryPosition.X;
        int startY = EntryPosition.Y;
        int exitCellX = 0;
        int exitCellY = 0;

        // Resolve
        MazeGenerator.Maze maze = null;
        // Tries up to 100 random mazes. Within each maze, every cell along the exit edge is
        // tested, and the first path with exactly answerCount cells is accepted.
        for (int i = 0; i < 100 && maze == null; i++)
        {
            // Create maze 
            MazeGenerator.Maze m = new MazeGenerator.Maze(dimensionInCellsX, dimensionInCellsY);

            // Try to solve
            if (ExitSide == TileSideEnum.EastSide || ExitSide == TileSideEnum.WestSide)
            {
                int x = ExitSide == TileSideEnum.WestSide ? 0 : dimensionInCellsX - 1;
                for (int y = 0; y < dimensionInCellsY && maze == null; y++)
                {
                    Vector2[] path = m.FindPath(new Vector2(startX, startY), new Vector2(x, y));
                    if (path.Length == answerCount)
                    {
                        maze = m;
                        exitCellX = x;
                        exitCellY = y;
                    }
                }
            }
            else
            {
                // Every side other than east or west lands here. South uses row 0, and any other
                // side, including an unknown exit, uses the top row.
                int y = ExitSide == TileSideEnum.SouthSide ? 0 : dimensionInCellsY - 1;
                for (int x = 0; x < dimensionInCellsX && maze == null; x++)
                {
                    Vector2[] path = m.FindPath(new Vector2(startX, startY), new Vector2(x, y));
                    if (path.Length == answerCount)
                    {
                        maze = m;
                        exitCellX = x;
                        exitCellY = y;
                    }
                }
            }
        }

        // Check for fail
        if (maze == null)
        {
            print("no maze solution resolved");
            print("entry cell " + startX + "," + startY);
            print("exit cell " + exitCellX + "," + exitCellY);
            Application.LoadLevel("Main");
            return;
        }

        // Solver returns path solution 0-based. Remove start from cell list
        maze.Solution.StartCellPosition = new MazeGenerator.CellPosition(startX, startY);
        maze.Solution.EndCellPosition = new MazeGenerator.CellPosition(exitCellX, exitCellY);
        maze.Resolve();

        // Randomize mistakes
        maze.RemovePossibleMistakes();

        // Remove outer walls
        maze.KnockDownOuterWalls();

        // Make holes
        int validDirectionCount = 0;
        for (int i = 1; i < maze.Solution.CellPositionCount - 1; i++)
        {
            MazeGenerator.Cell cell = maze.CellAt(maze.Solution.CellPositionArray[i].x, maze.Solution.CellPositionArray[i].y);
            if (cell.HasWall(MazeGenerator.kNorthWall))
            {
                validDirectionCount ++;
            }
            if (cell.HasWall(MazeGenerator.kSouthWall))
            {
                validDirectionCount ++;
            }
            if (cell.HasWall(MazeGenerator.kEastWall))
            {
                validDirectionCount ++;
            }
            if (cell.HasWall(MazeGenerator.kWestWall))
            {
                validDirectionCount ++;
            }
        }

        // Remove each unimportant wall
        MazeGenerator.CellPosition[] shuffledCells = new MazeGenerator.CellPosition[maze.Solution.CellPositionCount - 2];
        for (int i = 0; i < shuffledCells.Length; i++)
        {
            shuffledCells[i] = maze.Solution.CellPositionArray[i + 1];
        }
        for (int i = 0; i < shuffledCells.Length; i++)
        {
            int rand = UnityEngine.Random.Range(0, shuffledCells.Length);
            if (rand != i)
            {
                MazeGenerator.CellPosition temp = shuffledCells[i];
                shuffledCells[i] = shuffledCells[rand];
                shuffledCells[rand] = temp;
            }
        }

        // Remove the walls
        int[] directions = new int[]{ 0, 0, 0, 0 };
        int directionCount = 0;
        // Makes at most four passes over the interior path cells and spends one removal per cell
        // that has an eligible wall. Gold's budget of 99 is therefore capped by passes: a 12-cell
        // path allows at most 40 removals.
        for (int cycles = 0; cycles < 4 && levelRemovalCount > 0; cycles++)
        {
            for (int i = 0; i < shuffledCells.Length && levelRemovalCount > 0; i++)
            {
                // Potential holes
                MazeGenerator.Cell cell = maze.CellAt(shuffledCells[i].x, shuffledCells[i].y);
                directionCount = 0;

                // West
                if (cell.HasWall(MazeGenerator.kWestWall) && shuffledCells[i].x > 0 && !isAnswerCell(maze, shuffledCells[i].x - 1, shuffledCells[i].y))
                {
                    directions[directionCount++] = 3;
                }
                // East
                if (cell.HasWall(MazeGenerator.kEastWall) && shuffledCells[i].x < maze.Width - 1 && !isAnswerCell(maze, shuffledCells[i].x + 1, shuffledCells[i].y))
                {
                    directions[directionCount++] = 2;
                }
                // North
                if (cell.HasWall(MazeGenerator.kNorthWall) && shuffledCells[i].y < maze.Height - 1 && !isAnswerCell(maze, shuffledCells[i].x, shuffledCells[i].y + 1))
                {
                    directions[directionCount++] = 0;
                }
                // South
                if (cell.HasWall(MazeGenerator.kSouthWall) && shuffledCells[i].y > 0 && !isAnswerCell(maze, shuffledCells[i].x, shuffledCells[i].y - 1))
                {
                    directions[directionCount++] = 1;
                }

                if (directionCount > 0)
                {
                    int dir = directions[UnityEngine.Random.Range(0, directionCount)];
                    maze.KnockDownWall(cell.ColumnIndex, cell.RowIndex, dir);
                    levelRemovalCount--;
                }
            }
        }

        // Size
        float boardWidth = dimensionInCellsX * kCellWidth;
        float boardHeight = dimensionInCellsY * kCellHeight;

        /// Build the maze
        NumberMazeMazeController numberMazeController = GetComponent<NumberMazeMazeController>();
        numberMazeController.TimeoutDuration = levelTimeoutDuration;
        numberMazeController.Answers = levelAnswers;
        numberMazeController.PossibleAnswers = levelPossibleAnswers;
        numberMazeController.Bug = gameController.Bug.GetComponent<WalkingBugController>();
        numberMazeController.GameController = gameController;
        numberMazeController.TileController = this;
        numberMazeController.AudioManager = gameController.AudioManager;
        // Build creates the blocks, so Highlight and AddNumbers have to run after it.
        numberMazeController.Build(new Vector2(boardWidth, boardHeight), maze);
        numberMazeController.Highlight(levelShowCount);

        // Remember this
        sizeWidth = boardWidth;
        sizeHeight = boardHeight;

        // Add all the numbers
        numberMazeController.AddNumbers();

        // Hide the main bug
        gameController.Bug.IsEnabled = false;

        // New exit position
        exitPosition = new TilePositionStruct(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y);

        // Finished
        base.OnTileBuild();
    }

    /// <summary>
    /// Runs the base entry, waits for the introduction dialog to close, and only then lets the maze
    /// accept touches.
    /// </summary>
    protected override IEnumerator OnTileStart()
    {
        // Start walking
        yield return StartCoroutine(base.OnTileStart());

        // Let's play a game!
        yield return StartCoroutine(IntroductionDialog.Show(descriptionText));

        // Come in
        ((NumberMazeMazeController)mazeController).IsEnabled = true;
    }

    /// <summary>
    /// Disables the game, plays the caught cue and exclamation, and after half a second carries the
    /// bug back to the entry cell before re-enabling play.
    /// </summary>
    public IEnumerator Rescue()
    {
        StartCoroutine(NarrationController.Manager.JesterSaved(2.5f));

        // Disable game
        gameController.IsEnabled = false;
        gameController.AudioManager.Play("Caught");

        // Head For Cover
        gameController.Bug.Actor.EmitExclamation(0.35f, cameraController.transform.position, 150);
        yield return new WaitForSeconds(0.5f);

        // Move returning bug to the home tile 1st block
        Vector3 homePosition = CellPosition(EntryPosition.X, EntryPosition.Y);
        // The carried bug is placed at z -50.
        homePosition.z = -50f;
        yield return StartCoroutine(HelperPickupAndMove(homePosition));

        // Resume game
        gameController.IsEnabled = true;
    }

    /// <summary>
    /// Sets the sequence from MazeType and the difficulty from the level. A MazeType that matches
    /// none of the constants leaves the answer arrays as they were. Decoys are drawn from a range
    /// at least as wide as the answers, for example 1..12 against 1..10.
    /// </summary>
    protected void generateAnswers(LevelEnum level, int tileIndex)
    {
        // Compose MazeType
        if (MazeType == k123_10Maze)
        {
            descriptionText = "1,2,3 - 10";
            levelAnswers = answersSequence(1, 1, 10);
            levelPossibleAnswers = answersSequence(1, 1, 12);
        }
        else if (MazeType == k123_15Maze)
        {
            descriptionText = "1,2,3 - 15";
            levelAnswers = answersSequence(1, 1, 15);
            levelPossibleAnswers = answersSequence(1, 1, 20);
        }
        else if (MazeType == k123_20Maze)
        {
            descriptionText = "1,2,3 - 20";
            levelAnswers = answersSequence(1, 1, 20);
            levelPossibleAnswers = answersSequence(1, 1, 25);
        }
        else if (MazeType == k246_20Maze)
        {
            descriptionText = "2,4,6 - 20";
            levelAnswers = answersSequence(2, 2, 10);
            levelPossibleAnswers = answersSequence(2, 2, 12);
        }
        else if (MazeType == k321_10Maze)
        {
            descriptionText = "10,9,8 - 1";
            // The descending sequence runs 10, 9 down to 1; its decoys come from the same numbers
            // 1..10.
            levelAnswers = answersSequence(10, -1, 10);
            levelPossibleAnswers = answersSequence(1, 1, 10);
        }
        else if (MazeType == k321_20Maze)
        {
            descriptionText = "20,19,18 - 1";
            levelAnswers = answersSequence(20, -1, 20);
            levelPossibleAnswers = answersSequence(1, 1, 20);
        }

        // Per level, this sets how many path walls are opened, how many opening numbers are
        // highlighted, the grid size, and the timeout. A timeout of 0 turns block timers off. Tile
        // index 0 gets its own removal count on most levels.
        switch (level)
        {
        // Wood
        case LevelEnum.WoodLevel:
            levelRemovalCount = tileIndex == 0 ? 0 : 2;
            levelShowCount = 2;
            dimensionInCellsX = 6;
            dimensionInCellsY = 6;
            levelTimeoutDuration = 0f;
            break;
        // Copper
        case LevelEnum.CopperLevel:
            levelRemovalCount = tileIndex == 0 ? 5 : 2;
            levelShowCount = tileIndex == 0 ? 1 : 2;
            dimensionInCellsX = 7;
            dimensionInCellsY = 7;
            levelTimeoutDuration = 0f;
            break;
        // Silver
        case LevelEnum.SilverLevel:
            levelRemovalCount = tileIndex == 0 ? 4 : 2;
            levelShowCount = 1;
            dimensionInCellsX = 7;
            dimensionInCellsY = 7;
            levelTimeoutDuration = 10f;
            break;
        // Platinum
        case LevelEnum.PlatinumLevel:
            levelRemovalCount = tileIndex == 0 ? 7 : 5;
            levelShowCount = 1;
            dimensionInCellsX = 8;
            dimensionInCellsY = 8;
            levelTimeoutDuration = 5f;
            break;
        // Gold
        case LevelEnum.GoldLevel:
            levelRemovalCount = 99;
            levelShowCount = 1;
            dimensionInCellsX = 8;
            dimensionInCellsY = 8;
            levelTimeoutDuration = 3f;
            break;
        }
    }

    /// <summary>
    /// Returns count numbers with a null at each end, so the result has count+2 entries. For
    /// example, (10, -1, 3) gives [null, "10", "9", "8", null]. The nulls mark the start and exit
    /// cells of the path.
    /// </summary>
    protected string[] answersSequence(int start, int increment, int count)
    {
        string[] array = new string[count + 2];

        int value = start;
        int index = 0;

        array[index++] = null;
        for (int i = 0; i < count; i++)
        {
            array[index++] = value.ToString();
            value += increment;
        }
        array[index++] = null;

        return array;
    }
}
