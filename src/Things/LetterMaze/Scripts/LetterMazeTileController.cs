/*
 * Sets up one letter-maze tile: generateAnswers picks an alphabet and the difficulty for the
 * adventure level and tile index, and OnTileBuild builds a random maze around them. Its solution
 * path, from the entry cell to a cell on the exit edge, has as many cells as the answer array.
 * Walls leading from path cells into off-path cells are then knocked down, and everything is
 * handed to the maze controller. ConfigureAnswers has to run before OnTileBuild, which reads
 * levelAnswers and the grid size that only generateAnswers sets. OnTileStart shows the
 * introduction and then enables taps, and Rescue carries the bug back to the entry cell.
 */
using System.Collections;
using UnityEngine;

public class LetterMazeTileController : AdventureTileController
{
	/// <summary>
	/// MazeType is compared with these values to pick uppercase or lowercase letters; any other
	/// value gives mixed case.
	/// </summary>
	public const string kUppercaseMaze = "icon-tile-LetterMaze";
    public const string kLowercaseMaze = "icon-tile-LetterMaze2";
    public const string kMixedCaseMaze = "icon-tile-LetterMaze3";

    private const float kCellWidth = 390;
    private const float kCellHeight = 390;

	public int Level;
    [HideInInspector]
    public string MazeType;
    [HideInInspector]
    public IntroductionDialogController IntroductionDialog;

    /// <summary>
    /// Decremented once per wall knocked down in OnTileBuild.
    /// </summary>
    private float levelRemoveCount;
    private string[] levelAnswers;
    private string[] levelPossibleAnswers;
    private int levelShowCount;
    private float levelTimeoutDuration;
    private string descriptionText;

    /// <summary>
    /// Out-of-grid coordinates count as off the path; otherwise the solution path is searched cell
    /// by cell.
    /// </summary>
    private bool isAnswerCell(MazeGenerator.Maze maze, int x, int y)
    {
        if (x < 0 || x >= maze.Width)
        {
            return false;
        }

        if (y < 0 || y >= maze.Height)
        {
            return false;
        }

        for (int i = 0; i < maze.Solution.CellPositionCount; i++)
        {
            if (maze.Solution.CellPositionArray[i].x == x && maze.Solution.CellPositionArray[i].y == y)
                return true;
        }

        return false;
    }

    public void ConfigureAnswers()
    {
        generateAnswers(gameController.Adventure.Level, TileIndex);
    }

    protected override void OnTileBuild()
    {
        if (MusicManager.Manager != null)
        {
            MusicManager.Manager.ChangeTrack(MusicManager.StyleEnum.WhimsicalStyle);
        }

        mazeController = GetComponent<MazeController>();

        // Includes the null slots at both ends: with 26 letters the answer array has 28 entries,
        // so the path must be 28 cells, namely the start, one cell per letter, and the end.
        int letterCount = levelAnswers.Length;

        int startX = EntryPosition.X;
        int startY = EntryPosition.Y;

        int endX = 0;
        int endY = 0;

        MazeGenerator.Maze maze = null;

        // Each try builds a new maze and tests every cell on the exit edge as the target,
        // accepting the first one whose path length matches. West uses column 0, east the last
        // column, south row 0, and any other side the top row.
        for (int tries = 0; tries < 1000 && maze == null; tries++)   // loop prevents malformed maze
        {
            MazeGenerator.Maze resultMaze = new MazeGenerator.Maze(dimensionInCellsX, dimensionInCellsY);

            if (ExitSide == TileSideEnum.EastSide || ExitSide == TileSideEnum.WestSide)
            {
                int possibleX = (ExitSide == TileSideEnum.WestSide) ? 0 : dimensionInCellsX - 1;

                for (int possibleY = 0; possibleY < dimensionInCellsY && maze == null; possibleY++)
                {
                    Vector2[] path = resultMaze.FindPath(new Vector2(startX, startY), new Vector2(possibleX, possibleY));
                    if (path.Length == letterCount)
                    {
                        maze = resultMaze;
                        endX = possibleX;
                        endY = possibleY;
                    }
                }
            }
            else
            {
                int possibleY = (ExitSide == TileSideEnum.SouthSide) ? 0 : dimensionInCellsY - 1;

                for (int possibleX = 0; possibleX < dimensionInCellsX && maze == null; possibleX++)
                {
                    Vector2[] path = resultMaze.FindPath(new Vector2(startX, startY), new Vector2(possibleX, possibleY));
                    if (path.Length == letterCount)
                    {
                        maze = resultMaze;
                        endX = possibleX;
                        endY = possibleY;
                    }
                }
            }
        }
        // When 1000 mazes all fail, the cells are logged and the Main scene is loaded without
        // building the tile.
        if (maze == null)
        {
            print("no maze solution resolved");
            print("entry cell " + startX + "," + startY);
            print("exit cell " + endX + "," + endY);
            UnityEngine.Application.LoadLevel("Main");
            return;
        }
        maze.Solution.StartCellPosition = new MazeGenerator.CellPosition(startX, startY);
        maze.Solution.EndCellPosition = new MazeGenerator.CellPosition(endX, endY);
        maze.Resolve();

        maze.RemovePossibleMistakes();
        maze.KnockDownOuterWalls();

        // count the walls in the path
        int walls = 0;
        for (int i = 1; i < maze.Solution.CellPositionCount - 1; i++)
        {
            MazeGenerator.Cell cell = maze.CellAt(maze.Solution.CellPositionArray[i].x, maze.Solution.CellPositionArray[i].y);

            if (cell.HasWall(MazeGenerator.kNorthWall))
                walls++;
            if (cell.HasWall(MazeGenerator.kSouthWall))
                walls++;
            if (cell.HasWall(MazeGenerator.kEastWall))
                walls++;
            if (cell.HasWall(MazeGenerator.kWestWall))
                walls++;
        }

        MazeGenerator.CellPosition[] cellPositions = new MazeGenerator.CellPosition[maze.Solution.CellPositionCount - 2];

        // go though all the path cells except the start and end cell to shuffle their order
        for (int index = 0; index < cellPositions.Length; index++)
        {
            cellPositions[index] = maze.Solution.CellPositionArray[index + 1];
        }

        // Each swap partner is drawn from the whole array, not only from the positions not yet
        // visited.
        for (int index = 0; index < cellPositions.Length; index++)
        {
            int swap = Random.Range(0, cellPositions.Length);
            if (swap != index)
            {
                MazeGenerator.CellPosition temporary = cellPositions[index];
                cellPositions[index] = cellPositions[swap];
                cellPositions[swap] = temporary;
            }
        }

        // Up to 4 passes over the shuffled interior cells, each knocking one random wall per cell.
        // A wall is only removed when it leads to an in-grid cell that is not on the path, so
        // openings lead off into dead ends and never join two path cells; that caps removals at 4
        // per interior cell even when levelRemoveCount is 99.
        int[] remaining = new int[4];
        int remainings = 0;

        for (int tries = 0; tries < 4 && levelRemoveCount > 0; tries++)
        {
            for (int cellPositionIndex = 0; cellPositionIndex < cellPositions.Length && levelRemoveCount > 0; cellPositionIndex++)
            {
                MazeGenerator.Cell cell = maze.CellAt(cellPositions[cellPositionIndex].x, cellPositions[cellPositionIndex].y);
                int columnIndex = cell.ColumnIndex;
                int rowIndex = cell.RowIndex;
                remainings = 0;

                if (cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallLeft) && columnIndex > 0 && ! isAnswerCell(maze, columnIndex - 1, rowIndex))
                    remaining[remainings++] = (int)MazeGenerator.Cell.WallsEnum.wallLeft;
                if (cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallRight) && columnIndex < maze.Width - 1 && ! isAnswerCell(maze, columnIndex + 1, rowIndex))
                    remaining[remainings++] = (int)MazeGenerator.Cell.WallsEnum.wallRight;
                if (cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallTop) && rowIndex < maze.Height - 1 && ! isAnswerCell(maze, columnIndex, rowIndex + 1))
                    remaining[remainings++] = (int)MazeGenerator.Cell.WallsEnum.wallTop;
                if (cell.HasWall((int)MazeGenerator.Cell.WallsEnum.wallBottom) && rowIndex > 0  && ! isAnswerCell(maze, columnIndex, rowIndex - 1))
                    remaining[remainings++] = (int)MazeGenerator.Cell.WallsEnum.wallBottom;

                if (remainings > 0)
                {
                    int wallIndex = remaining[Random.Range(0, remainings)];
                    maze.KnockDownWall(cell.ColumnIndex, cell.RowIndex, wallIndex);
                    levelRemoveCount--;
                }
            }
        }

        // An 8 by 8 grid of 390-unit cells gives a 3120 by 3120 maze.
        float width = dimensionInCellsX * kCellWidth;
        float height = dimensionInCellsY * kCellHeight;

        // The data has to be set before Build, Highlight needs the blocks that Build creates, and
        // AddLetters then fills in every block's letter and index.
        LetterMazeMazeController letterMazeController = (LetterMazeMazeController)mazeController;
        letterMazeController.Answers = levelAnswers;
        letterMazeController.PossibleAnswers = levelPossibleAnswers;
        letterMazeController.TimeoutDuration = levelTimeoutDuration;
	letterMazeController.AudioManager = gameController.AudioManager;
        letterMazeController.TileController = this;
        letterMazeController.Build(new Vector2(width, height), maze);
        letterMazeController.Highlight(levelShowCount);

        sizeWidth = width;
        sizeHeight = height;

        letterMazeController.AddLetters();

        letterMazeController.GameController = gameController;
        letterMazeController.Bug = gameController.Bug.GetComponent<WalkingBugController>();
        // The game's own bug control is turned off, so the maze controller moves the bug.
        gameController.Bug.IsEnabled = false;

        exitPosition = new TilePositionStruct(maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y);

        base.OnTileBuild();
    }

    /// <summary>
    /// Maze taps stay disabled until the introduction dialog has finished.
    /// </summary>
    protected override IEnumerator OnTileStart()
    {
        yield return StartCoroutine(base.OnTileStart());
        yield return StartCoroutine(IntroductionDialog.Show(descriptionText));
        ((LetterMazeMazeController)mazeController).IsEnabled = true;
    }

    /// <summary>
    /// The narration runs alongside; the game is disabled, the bug is lifted back to the entry cell
    /// at z -50 after half a second, and the game is enabled again. The maze controller's own
    /// IsEnabled is left as it is.
    /// </summary>
    public IEnumerator Rescue()
    {
        StartCoroutine(NarrationController.Manager.JesterSaved(2.5f));
        gameController.IsEnabled = false;
        gameController.AudioManager.Play("Caught");
        gameController.Bug.Actor.EmitExclamation(0.35f, cameraController.transform.position, 150);

        yield return new WaitForSeconds(0.5f);

        Vector3 homePosition = CellPosition(EntryPosition.X, EntryPosition.Y);
        homePosition.z = -50;

        yield return StartCoroutine(HelperPickupAndMove(homePosition));

        gameController.IsEnabled = true;
    }

    /// <summary>
    /// PossibleAnswers is the same array as Answers, so decoys come from the same alphabet. On wood
    /// and copper the first tile removes no walls and highlights three letters. A timeout of 0
    /// turns block countdowns off. A level outside these cases keeps the earlier values.
    /// </summary>
    protected void generateAnswers(LevelEnum level, int tileIndex)
    {
       if (MazeType == kUppercaseMaze)
        {
            levelAnswers = alphabetAnswersUppercase;
        }
        else if (MazeType == kLowercaseMaze)
        {
            levelAnswers = alphabetAnswersLowercase;
        }
        else
        {
            levelAnswers = alphabetAnswersMixedcase;
        }

        levelPossibleAnswers = levelAnswers;

        switch (level)
        {
        case LevelEnum.WoodLevel:
            levelRemoveCount = (tileIndex == 0) ? 0 : 2;
            levelShowCount = (tileIndex == 0) ? 3 : 0;
            dimensionInCellsX = dimensionInCellsY = 8;
            levelTimeoutDuration = 0;
            break;
        case LevelEnum.CopperLevel:
            levelRemoveCount = (tileIndex == 0) ? 0 : 2;
            levelShowCount = (tileIndex == 0) ? 3 : 0;
            dimensionInCellsX = dimensionInCellsY = 7;
            levelTimeoutDuration = 0;
            break;
        case LevelEnum.SilverLevel:
            levelRemoveCount = 3;
            levelShowCount = 0;
            dimensionInCellsX = dimensionInCellsY = 7;
            levelTimeoutDuration = 10;
            break;
        case LevelEnum.PlatinumLevel:
            levelRemoveCount = 5;
            levelShowCount = 0;
            dimensionInCellsX = dimensionInCellsY = 7;
            levelTimeoutDuration = 5;
            break;
        case LevelEnum.GoldLevel:
            levelRemoveCount = 99;
            levelShowCount = 0;
            dimensionInCellsX = dimensionInCellsY = 7;
            levelTimeoutDuration = 3;
            break;
        }
        // Shows the first three letters and the last letter of the chosen alphabet.
        descriptionText = string.Format("{0},{1},{2} - {3}", levelAnswers[1], levelAnswers[2], levelAnswers[3], levelAnswers[levelAnswers.Length - 2]);
    }

    /// <summary>
    /// The null at each end lines the letters up with path indices 1 to n, leaving the start and
    /// end cells of the path without a letter.
    /// </summary>
    private string[] alphabetAnswersUppercase
    {
        get {
            string localizedLetters = Localization.LocalizedString("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            string[] answers = new string[localizedLetters.Length + 2];
            for (int index = 0; index < localizedLetters.Length; index++)
            {
                answers[index + 1] = localizedLetters[index].ToString();
            }

            answers[0] = null;
            answers[answers.Length - 1] = null;
            return answers;
        }
    }
    
    private string[] alphabetAnswersLowercase
    {
        get {
            string localizedLetters = Localization.LocalizedString("abcdefghijklmnopqrstuvwxyz");
            string[] answers = new string[localizedLetters.Length + 2];
            for (int index = 0; index < localizedLetters.Length; index++)
            {
                answers[index + 1] = localizedLetters[index].ToString();
            }
            
            answers[0] = null;
            answers[answers.Length - 1] = null;
            return answers;
        }
    }
    
    /// <summary>
    /// Each letter gets a random case, but never more than two in a row: after upper, upper, a
    /// third upper pick pushes the count to 3, so that letter is flipped to lower and the count
    /// restarts at 1.
    /// </summary>
    private string[] alphabetAnswersMixedcase
    {
        get {
            string localizedUppercaseLetters = Localization.LocalizedString("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            string localizedLowercaseLetters = Localization.LocalizedString("abcdefghijklmnopqrstuvwxyz");
            bool lastPickWasUpper = false;
            int countOfLastPick = 0;
            string[] answers = new string[localizedUppercaseLetters.Length + 2];
            for (int index = 0; index < localizedUppercaseLetters.Length; index++)
            {
                bool thisPickIsUpper = UnityEngine.Random.value < 0.5;
                if (lastPickWasUpper == thisPickIsUpper)
                {
                    countOfLastPick++;
                }
                else
                {
                    countOfLastPick = 1;
                }
                if (countOfLastPick > 2)    // force alternating case
                {
                    thisPickIsUpper = ! thisPickIsUpper;
                    lastPickWasUpper = thisPickIsUpper;
                    countOfLastPick = 1;
                }
                lastPickWasUpper = thisPickIsUpper;
                if (thisPickIsUpper)
                    answers[index + 1] = localizedUppercaseLetters[index].ToString();
                else
                    answers[index + 1] = localizedLowercaseLetters[index].ToString();
            }
            
            answers[0] = null;
            answers[answers.Length - 1] = null;
            return answers;
        }
    }
}
