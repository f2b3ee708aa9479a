/*
 * Builds one colour-maze tile: it picks a colour pattern and per-level settings, generates a maze
 * whose solution path has exactly one cell per answer, opens some extra walls off the path, and
 * hands everything to ColorMazeMazeController. ConfigureAnswers must run before OnTileBuild,
 * because the build reads the answers and grid size that generateAnswers sets. OnTileStart shows
 * the pattern in an introduction dialog and only then enables taps. Rescue carries the bug back to
 * the entry cell after a wrong step or a timeout.
 */
using UnityEngine;
using System.Collections;

public class ColorMazeTileController : AdventureTileController {
    /// <summary>
    /// MazeType values that select a 2-, 3- or 4-colour pattern in generateAnswers.
    /// </summary>
    public const string k2ColorMaze = "icon-tile-ColorMaze";
    public const string k3ColorMaze = "icon-tile-ColorMaze2";
    public const string k4ColorMaze = "icon-tile-ColorMaze3";
    
    /// <summary>
    /// Cell size in world units; the maze size passed to Build is the cell count times this.
    /// </summary>
    private const float kCellWidth = 390.0f;
    private const float kCellHeight = 390.0f;
    
    public TutorialArrowController Arrow;
    public int Level;
    
    [HideInInspector] public string MazeType;
    [HideInInspector] public ColorIntroductionDialogController IntroductionDialog;
    
    /// <summary>
    /// Walls still to knock down beside the solution path; OnTileBuild decrements it.
    /// </summary>
    private float levelRemovalCount;
    private string[] levelPattern;
    private string[] levelAnswers;
    private string[] levelPossibleAnswers;
    /// <summary>
    /// Number of path cells after the start that Highlight marks at build time.
    /// </summary>
    private int levelShowCount;
    private float levelTimeoutDuration;
    
    /// <summary>
    /// True if (x, y) is on the solution path, found by linear search.
    /// </summary>
    private bool isAnswerCell (MazeGenerator.Maze maze, int x, int y) {
        for (int i = 0; i < maze.Solution.CellPositionCount; i++) {
            if (maze.Solution.CellPositionArray [i].x == x && maze.Solution.CellPositionArray [i].y == y) {
                return true;
            }
        }
        return false;
    }
    
    public void ConfigureAnswers () {
        generateAnswers (gameController.Adventure.Level, TileIndex);
    }
    
    protected override void OnTileBuild () {
        if (MusicManager.Manager != null) {
            MusicManager.Manager.ChangeTrack (MusicManager.StyleEnum.WhimsicalStyle);
        }
        
        mazeController = GetComponent <MazeController> ();
        
        // Target path length in cells. The answers hold one plain entry for the start and one for
        // the end, so a path of l cells gives one answer per cell.
        int l = levelAnswers.Length;
        int startX = EntryPosition.X;
        int startY = EntryPosition.Y;
        
        int endX = 0;
        int endY = 0;
        
        MazeGenerator.Maze maze = null;
        // Up to 1000 random mazes are tried. For each one, cells along the exit edge are scanned
        // in order, and the first whose path from the entry has exactly l cells is accepted.
        for (int i = 0; i < 1000 && maze == null; i++) {
            // Generate
            MazeGenerator.Maze generatingMaze = new MazeGenerator.Maze (dimensionInCellsX, dimensionInCellsY);
            // If exiting EAST or WEST
            if (ExitSide == TileSideEnum.EastSide || ExitSide == TileSideEnum.WestSide) {
                // A west exit uses column 0 and an east exit the last column.
                int x = (ExitSide == TileSideEnum.WestSide) ? 0 : dimensionInCellsX - 1;
                for (int y = 0; y < dimensionInCellsY && maze == null; y++) {
                    Vector2[] path = generatingMaze.FindPath (new Vector2 (startX, startY), new Vector2 (x, y));
                    if (path.Length == l) {
                        maze = generatingMaze;
                        endX = x;
                        endY = y;
                    }
                }
            } else {
                // Exiting SOUTH or NORTH
                int y = (ExitSide == TileSideEnum.SouthSide) ? 0 : dimensionInCellsY - 1;
                for (int x = 0; x < dimensionInCellsX && maze == null; x++) {
                    Vector2[] path = generatingMaze.FindPath (new Vector2 (startX, startY), new Vector2 (x, y));
                    if (path.Length == l) {
                        maze = generatingMaze;
                        endX = x;
                        endY = y;
                    }
                }
            }
        }
        // If no maze fits, the positions are printed and the Main scene is loaded; the tile is not
        // built.
        if (maze == null) {
            print ("no maze solution resolved");
            print ("entry cell " + startX + "," + startY);
            print ("exit cell " + endX + "," + endY);
            Application.LoadLevel ("Main");
            return;
        }
        
        maze.Solution.StartCellPosition = new MazeGenerator.CellPosition (startX, startY);
        maze.Solution.EndCellPosition = new MazeGenerator.CellPosition (endX, endY);
        
        // OK, now we have a solution
        // Resolve the maze to yield actual shortest path
        maze.Resolve ();
        // Remove wrong paths that would introduce misleading complications
        maze.RemovePossibleMistakes ();
        // Make external walls opened
        maze.KnockDownOuterWalls ();
        
        // How much walls can be removed
        int availableWallRemovals = 0;
        for (int i = 1; i < maze.Solution.CellPositionCount - 1; i++) {
            MazeGenerator.Cell cell = maze.CellAt (maze.Solution.CellPositionArray [i].x, maze.Solution.CellPositionArray [i].y);
            if (cell.HasWall (0)) {
                availableWallRemovals++;
            }
            if (cell.HasWall (1)) {
                availableWallRemovals++;
            }
            if (cell.HasWall (2)) {
                availableWallRemovals++;
            }
            if (cell.HasWall (3)) {
                availableWallRemovals++;
            }
        }
        
        // Simplify solution
        MazeGenerator.CellPosition[] simplifiedSolution = new MazeGenerator.CellPosition[maze.Solution.CellPositionCount - 2];
        // Drops the first and last path cells, keeping only the inner ones; a 12-cell path gives
        // 10.
        for (int i = 0; i < simplifiedSolution.Length; i++) {
            simplifiedSolution [i] = maze.Solution.CellPositionArray [i + 1];
        }
        
        // Shuffle simplified solution
        for (int i = 0; i < simplifiedSolution.Length; i++) {
            // Each position swaps with a random one anywhere in the array, which varies the order
            // in which cells lose walls.
            int j = Random.Range (0, simplifiedSolution.Length);
            if (j != i) {
                MazeGenerator.CellPosition tempPosition = simplifiedSolution [i];
                simplifiedSolution [i] = simplifiedSolution [j];
                simplifiedSolution [j] = tempPosition;
            }
        }
        
        int[] wallsAvailable = new int[4];
        int wallsAvailableCount = 0;
        // Makes up to four passes over the shuffled cells, each knocking down at most one wall per
        // cell, until levelRemovalCount reaches zero. With a count of 2, the first two cells that
        // have an eligible wall lose one each.
        for (int j = 0; j < 4 && levelRemovalCount > 0.0f; j++) {
            for (int i = 0; i < simplifiedSolution.Length && levelRemovalCount > 0.0f; i++) {
                MazeGenerator.Cell cell = maze.CellAt (simplifiedSolution [i].x, simplifiedSolution [i].y);
                wallsAvailableCount = 0;
                
                // A wall is eligible only if its neighbour is inside the grid and off the solution
                // path, so every new opening leads to an off-path block, which drops the bug when
                // stepped on. Walls 3, 2, 0 and 1 face -X, +X, +Y and -Y.
                if (cell.HasWall (3) && simplifiedSolution [i].x > 0 && !isAnswerCell (maze, simplifiedSolution [i].x - 1, simplifiedSolution [i].y)) {
                    wallsAvailable [wallsAvailableCount++] = 3;
                }
                if (cell.HasWall (2) && simplifiedSolution [i].x < maze.Width - 1 && !isAnswerCell (maze, simplifiedSolution [i].x + 1, simplifiedSolution [i].y)) {
                    wallsAvailable [wallsAvailableCount++] = 2;
                }
                if (cell.HasWall (0) && simplifiedSolution [i].y < maze.Height - 1 && !isAnswerCell (maze, simplifiedSolution [i].x, simplifiedSolution [i].y + 1)) {
                    wallsAvailable [wallsAvailableCount++] = 0;
                }
                if (cell.HasWall (1) && simplifiedSolution [i].y > 0 && !isAnswerCell (maze, simplifiedSolution [i].x, simplifiedSolution [i].y - 1)) {
                    wallsAvailable [wallsAvailableCount++] = 1;
                }

                if (wallsAvailableCount > 0) {
                    int wall = wallsAvailable [Random.Range (0, wallsAvailableCount)];
                    maze.KnockDownWall (cell.ColumnIndex, cell.RowIndex, wall);
                    levelRemovalCount--;
                }
            }
        }
        
        float mazeWidth = dimensionInCellsX * kCellWidth;
        float mazeHeight = dimensionInCellsY * kCellHeight;

        // These fields are assigned before Build because Build and AddColors read Answers and
        // TileController.
        ColorMazeMazeController controller = (ColorMazeMazeController) mazeController;
        controller.Answers = levelAnswers;
        controller.PossibleAnswers = levelPossibleAnswers;
        controller.TimeoutDuration = levelTimeoutDuration;
        controller.AudioManager = gameController.AudioManager;
        controller.TileController = this;
        controller.Build (new Vector2 (mazeWidth, mazeHeight), maze);
        // Don't enable the maze yet
        controller.IsEnabled = false;
        
        HistoryBarController.Bar.SpacerInterval = levelPattern.Length;
        // Highlight and AddColors both need the blocks that Build created.
        controller.Highlight (levelShowCount);
        
        sizeWidth = mazeWidth;
        sizeHeight = mazeHeight;
        
       controller.AddColors ();
        
        controller.GameController = gameController;
        // The walking bug is attached after building; it is only used once OnTileStart enables
        // taps.
        controller.Bug = gameController.Bug.GetComponent <WalkingBugController> ();
    
        gameController.Bug.IsEnabled = false;
        
        exitPosition = new TilePositionStruct (maze.Solution.EndCellPosition.x, maze.Solution.EndCellPosition.y);
        
        base.OnTileBuild ();
    }
    
    /// <summary>
    /// Taps stay disabled until the base start and the introduction dialog showing the pattern have
    /// both finished.
    /// </summary>
    protected override IEnumerator OnTileStart () {
        yield return StartCoroutine (base.OnTileStart ());
        
        HistoryBarController historyBar = HistoryBarController.Bar;
        
        historyBar.SpacerInterval = levelPattern.Length;
        
        IntroductionDialog.AudioManager = gameController.AudioManager;
        yield return StartCoroutine (IntroductionDialog.Show (levelPattern, historyBar));
        
        ((ColorMazeMazeController)mazeController).IsEnabled = true;
    }

    /// <summary>
    /// Used by the maze controller for wrong steps and timeouts. It plays the caught feedback,
    /// waits half a second, carries the bug to the entry cell at the environment bug depth, then
    /// re-enables the game controller.
    /// </summary>
    public IEnumerator Rescue () {
        StartCoroutine (NarrationController.Manager.JesterSaved ());
        
        gameController.IsEnabled = false;
        gameController.AudioManager.Play ("Caught");
        gameController.Bug.Actor.EmitExclamation (0.35f, cameraController.transform.position, 150.0f);
        yield return new WaitForSeconds (0.5f);
        
        Vector3 homePosition = CellPosition (EntryPosition.X, EntryPosition.Y);
        homePosition.z = kEnvironmentBugZ;
        yield return StartCoroutine (HelperPickupAndMove (homePosition));
        gameController.IsEnabled = true;
    }
    
    /// <summary>
    /// Sets the pattern, answers, possible colours and level settings. A level missing from the
    /// first switch keeps 10 rows and 1 extra colour, and the second switch leaves its fields
    /// unchanged for such a level.
    /// </summary>
    protected void generateAnswers (LevelEnum level, int tileIndex) {
        int patternRows = 10;
        // 1 or 2
        int possibleExtraItemsCount = 1;
        
        switch (level) {
            case LevelEnum.WoodLevel: {
                patternRows = 10;
                possibleExtraItemsCount = 1;
                break;
            }
            case LevelEnum.CopperLevel: {
                patternRows = 12;
                possibleExtraItemsCount = 1;
                break;
            }
            case LevelEnum.SilverLevel: {
                patternRows = 20;
                possibleExtraItemsCount = 2;
                break;
            }
            case LevelEnum.PlatinumLevel: {
                patternRows = 20;
                possibleExtraItemsCount = 2;
                break;
            }
            case LevelEnum.GoldLevel: {
                patternRows = 20;
                possibleExtraItemsCount = 2;
                break;
            }
        }
        
        int pathCount = 10;
        
        // Now initializing answers pool

        if (MazeType == k2ColorMaze) {
            levelPattern = answerPattern (2);
            // Rounds the row count down to whole pattern repeats: 10 rows give 9 with 3 colours
            // and 8 with 4, and 12 rows with 3 colours give 12.
            pathCount = (patternRows / levelPattern.Length) * levelPattern.Length;
            // actual answers contain the pattern cycled
        }
        if (MazeType == k3ColorMaze) {
            levelPattern = answerPattern (3);
            pathCount = (patternRows / levelPattern.Length) * levelPattern.Length;
            // actual answers contain the pattern cycled
        }
        if (MazeType == k4ColorMaze) {
            levelPattern = answerPattern (4);
            pathCount = (patternRows / levelPattern.Length) * levelPattern.Length;
            // actual answers contain the pattern cycled
        }
        
        if (MazeType == k2ColorMaze) {
            // For example, 9 steps of a 3-colour pattern give 11 answers, with plain at both ends.
            levelAnswers = answerSequence (levelPattern, pathCount);
            // possible answers contain the pattern with additional options
            levelPossibleAnswers = possibleSequence (levelPattern, levelPattern.Length + possibleExtraItemsCount);
        }
        if (MazeType == k3ColorMaze) {
            levelAnswers = answerSequence (levelPattern, pathCount);
            // possible answers contain the pattern with additional options
            levelPossibleAnswers = possibleSequence (levelPattern, levelPattern.Length + possibleExtraItemsCount);
        }
        if (MazeType == k4ColorMaze) {
            levelAnswers = answerSequence (levelPattern, pathCount);
            // possible answers contain the pattern with additional options
            levelPossibleAnswers = possibleSequence (levelPattern, levelPattern.Length + possibleExtraItemsCount);
        }
        
        switch (level) {
            case LevelEnum.WoodLevel : {
                // The first tile of a level removes fewer walls than later tiles.
                levelRemovalCount = (tileIndex == 0) ? 0 : 2;
                levelShowCount = 2;
                dimensionInCellsX = 7;
                dimensionInCellsY = 7;
                levelTimeoutDuration = 0.0f;
                break;
            }
            case LevelEnum.CopperLevel: {
                levelRemovalCount = (tileIndex == 0) ? 2 : 4;
                levelShowCount = 1;
                dimensionInCellsX = 7;
                dimensionInCellsY = 7;
                levelTimeoutDuration = 0.0f;
                break;
            }
            case LevelEnum.SilverLevel: {
                levelRemovalCount = (tileIndex == 0) ? 4 : 6;
                levelShowCount = 0;
                dimensionInCellsX = 8;
                dimensionInCellsY = 8;
                // A non-zero timeout turns on the maze controller's per-block countdown.
                levelTimeoutDuration = 10.0f;
                break;
            }
            case LevelEnum.PlatinumLevel: {
                levelRemovalCount = (tileIndex == 0) ? 6 : 6;
                levelShowCount = 0;
                dimensionInCellsX = 8;
                dimensionInCellsY = 8;
                levelTimeoutDuration = 5.0f;
                break;
            }
            case LevelEnum.GoldLevel: {
                // At most four walls per inner path cell can go, for example 80 for 20 inner
                // cells, so 99 acts as no limit.
                levelRemovalCount = 99;
                levelShowCount = 0;
                dimensionInCellsX = 8;
                dimensionInCellsY = 8;
                levelTimeoutDuration = 5.0f;
                break;
            }
        }
    }
    
    // returns potentially extended array with blocks colors
    public static string[] Colors {
        get {
            // Eight colours, or seven without white when not English, shuffled anew on every read,
            // so each caller gets a fresh random order.
            string[] result = new string[] {"red", "green", "blue", "yellow", "orange", "purple", "black", "white"};
            if (!Localization.IsEnglish) {
                result = new string[] {"red", "green", "blue", "yellow", "orange", "purple", "black"};
            }
            for (int i = 0; i < result.Length; i++) {
                int j = Random.Range (0, result.Length);
                if (j != i) {
                    string t = result [i];
                    result [i] = result [j];
                    result [j] = t;
                }
            }
            return result;
        }
    }
    
    private string[] answerPattern (int count) {
        string[] colors = Colors;
        string[] result = new string[count];
        for (int i = 0; i < count; i++) {
            // Takes the first count entries of one shuffled list, so the pattern colours are
            // distinct.
            result [i] = colors [i];
        }
        return result;
    }
    
    private string[] answerSequence (string[] answerPattern, int length) {
        // Two extra slots hold plain for the start and end cells, with the pattern repeated
        // between them; pattern [a, b] with length 4 gives plain, a, b, a, b, plain.
        string[] result = new string[length + 2];
        for (int i = 0; i < length; i++) {
            int j = i % answerPattern.Length;
            result [i + 1] = answerPattern [j];
        }
        result [0] = "plain";
        result [result.Length - 1] = "plain";
        return result;
    }
    
    /// <summary>
    /// Copies the pattern, then fills each remaining slot with a colour not yet in the result,
    /// taking the last such colour from a fresh shuffle. With at most 4 pattern colours and 2
    /// extras, at least one of the 7 or 8 colours is always free.
    /// </summary>
    private string[] possibleSequence (string[] answerPattern, int count) {
        string[] result = new string[count];
        for (int i = 0; i < answerPattern.Length; i++) {
            result [i] = answerPattern [i];
        }
        
        string[] colors = Colors;
        for (int i = answerPattern.Length; i < count; i++) {
            string freeColor = null;
            for (int j = 0; j < colors.Length; j++) {
                string newColor = colors [j];
                for (int k = 0; k < result.Length; k++) {
                    if (result [k] == newColor) {
                        newColor = null;
                    }
                }
                if (newColor != null) {
                    freeColor = newColor;
                }
            }
            result [i] = freeColor;
        }
        return result;
    }
}
