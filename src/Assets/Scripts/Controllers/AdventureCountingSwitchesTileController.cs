/*
 * Builds a maze tile with two gates, each locked behind a counting or addition question, and runs
 * the play that follows. OnTileBuild reads the adventure level to set the number ranges and guard
 * counts. It then lays out the maze, places both gate/question pairs, configures the questions,
 * builds the maze and places the sleeping guards. Questions call back into SwitchCorrect and
 * WrongAnswer. The shared answeredCount field picks which gate opens next and where ShowHelp
 * points, so the pairs must be solved in index order. A woken guard or a wrong answer sends the
 * bug back to the entry cell.
 */
using System;
using System.Collections;

using UnityEngine;

public class AdventureCountingSwitchesTileController : AdventureTileController
{
    /// <summary>
    /// Rotated in OnTileBuild by the entry side, before gates and questions are placed.
    /// </summary>
    public Transform ContentTransform;
    /// <summary>
    /// Points from this path become the start positions of the guards around questions[0].
    /// GuardPositions2 does the same for questions[1].
    /// </summary>
    public PathController GuardPositions1;
    public PathController GuardPositions2;
    public GameObject QuestionPrefab;
    public GameObject GatePrefab;
    /// <summary>
    /// Each guard is made from one of these prefabs, picked at random, so the array must not be
    /// empty.
    /// </summary>
    public GameObject[] GuardPrefabs;

    /// <summary>
    /// Gate i belongs to questions[i]. SwitchCorrect opens gates[answeredCount], so gate 0 opens
    /// first.
    /// </summary>
    private AdventureGateController[] gates = new AdventureGateController[2];
    private CountingSwitchesQuestionController[] questions = new CountingSwitchesQuestionController[2];
    /// <summary>
    /// Counts solved questions from 0 to 2. It is incremented only at the end of SwitchCorrect, so
    /// during that coroutine it still indexes the gate being opened.
    /// </summary>
    private int answeredCount = 0;
    
    public static TileMetaDataStruct MetaData
    {
        get
        {
            return new TileMetaDataStruct(TileIdEnum.CountingSwitchesTileId,
                                          TileIdEnum.CountingSwitchesTileId, 1,
                                          LevelEnum.CopperLevel, false, true, true);
        }
    }

    protected override void OnTileBuild()
    {
        // These defaults apply when the level matches no case: addition questions with addends 1–4
        // and sums 2–10, and one guard per question.
        bool canAdd = false;
        int numberCountSmallMin = 2,
            numberCountSmallMax = 5;
        int numberAddMin = 1,
            numberAddMax = 4,
            answerAddMin = 2,
            answerAddMax = 10;
        int guardCount = 1;
        int guard2Count = 1;
        // Wood, Copper and Silver levels use counting questions with rising answer ranges.
        // Platinum and Gold use addition, and their sum limits fall inside the reachable totals:
        // Gold addends 4–9 give 8–18, kept to 10–16.
        switch (GameController.Adventure.Level)
        {
            case LevelEnum.WoodLevel:
                canAdd = true;
                // 2-5
                numberCountSmallMin = 2;
                numberCountSmallMax = 5;
                guardCount = 1;
                guard2Count = 1;
                break;
            case LevelEnum.CopperLevel:
                canAdd = true;
                // 5-10
                numberCountSmallMin = 5;
                numberCountSmallMax = 10;
                guardCount = 1;
                guard2Count = 2;
                break;
            case LevelEnum.SilverLevel:
                canAdd = true;
                // 8-15
                numberCountSmallMin = 8;
                numberCountSmallMax = 15;
                guardCount = 1;
                guard2Count = 3;
                break;
            case LevelEnum.PlatinumLevel:
                canAdd = false;
                numberAddMin = 4;
                numberAddMax = 8;
                answerAddMin = 8;
                answerAddMax = 12;
                guardCount = 2;
                guard2Count = 3;
                break;
            case LevelEnum.GoldLevel:
                canAdd = false;
                numberAddMin = 4;
                numberAddMax = 9;
                answerAddMin = 10;
                answerAddMax = 16;
                guardCount = 2;
                guard2Count = 4;
                break;
            default:
                break;
        }

        // The exit is chosen before the maze is generated, because the random maze is built
        // between the entry and this cell.
        exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);
        MazeGenerator.Maze maze = MazeFactory.CreateRandom(EntryPosition, exitPosition);
        // With the inner walls cleared, the only walls left are the hand-placed ones added below
        // around the gates.
        maze.KnockDownInnerWalls();
        
        // Rotates the decorative content so its layout faces the side the player enters from.
        switch (EntrySide)
        {
            case TileSideEnum.EastSide:
                ContentTransform.Rotate(0, 0, 0);
                break;
            case TileSideEnum.WestSide:
                ContentTransform.Rotate(0, 0, 180);
                break;
            case TileSideEnum.SouthSide:
                ContentTransform.Rotate(0, 0, -90);
                break;
            case TileSideEnum.NorthSide:
                ContentTransform.Rotate(0, 0, 90);
                break;
        }
        
        // Each entry side has its own cells for the two gates, the matching question spots and the
        // extra walls around them. Gate i and question i always come from the same case.
        switch (EntrySide)
        {
            case TileSideEnum.EastSide:
                // Moves the gate half a cell along x, onto a cell edge, and pulls it 40 units
                // toward negative z.
                this.gates[0] = this.addGate(this.CellPositionLocal(2, 2) + new Vector3(CellWidth * 0.5f, 0.0f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 180.0f));
                // The question sits 300 units along x from a nearby cell. Its position is local to
                // this tile, since addQuestion assigns localPosition.
                this.questions[0] = this.addQuestion(this.CellPositionLocal(3, 2) + new Vector3(300.0f, 0, 0));

                maze.AddWall(3, 0, MazeGenerator.kEastWall);                
                maze.AddWall(3, 0, MazeGenerator.kNorthWall);
                maze.AddWall(2, 1, MazeGenerator.kEastWall);
                maze.AddWall(2, 0, MazeGenerator.kNorthWall);

                maze.AddWall(3, 4, MazeGenerator.kEastWall);                
                maze.AddWall(3, 4, MazeGenerator.kSouthWall);
                maze.AddWall(2, 3, MazeGenerator.kEastWall);
                maze.AddWall(2, 4, MazeGenerator.kSouthWall);
                
                this.gates[1] = this.addGate(this.CellPositionLocal(0, 2) + new Vector3(CellWidth * 0.5f, 0.0f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 180.0f));
                this.questions[1] = this.addQuestion(this.CellPositionLocal(1, 2) + new Vector3(300.0f, 0, 0));
                
                maze.AddWall(1, 0, MazeGenerator.kWestWall);
                maze.AddWall(1, 0, MazeGenerator.kNorthWall);
                maze.AddWall(1, 1, MazeGenerator.kWestWall);
                
                maze.AddWall(1, 4, MazeGenerator.kWestWall);
                maze.AddWall(1, 4, MazeGenerator.kSouthWall);
                maze.AddWall(1, 3, MazeGenerator.kWestWall);
                break;
            case TileSideEnum.WestSide:
                this.gates[0] = this.addGate(this.CellPositionLocal(1, 2) + new Vector3(CellWidth * 0.5f, 0.0f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 0.0f));
                this.questions[0] = this.addQuestion(this.CellPositionLocal(1, 2) + new Vector3(-300.0f, 0, 0));

                maze.AddWall(1, 0, MazeGenerator.kWestWall);
                maze.AddWall(1, 0, MazeGenerator.kNorthWall);
                maze.AddWall(1, 1, MazeGenerator.kEastWall);
                maze.AddWall(2, 0, MazeGenerator.kNorthWall);
                maze.AddWall(3, 0, MazeGenerator.kNorthWall);
                maze.AddWall(3, 0, MazeGenerator.kEastWall);
                maze.AddWall(3, 1, MazeGenerator.kEastWall);
                
                this.gates[1] = this.addGate(this.CellPositionLocal(3, 2) + new Vector3(CellWidth * 0.5f, 0.0f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 0.0f));
                this.questions[1] = this.addQuestion(this.CellPositionLocal(3, 2) + new Vector3(-300.0f, 0, 0));

                maze.AddWall(1, 4, MazeGenerator.kWestWall);
                maze.AddWall(1, 4, MazeGenerator.kSouthWall);
                maze.AddWall(1, 3, MazeGenerator.kEastWall);
                
                maze.AddWall(2, 4, MazeGenerator.kSouthWall);
                maze.AddWall(3, 4, MazeGenerator.kSouthWall);
                maze.AddWall(3, 4, MazeGenerator.kEastWall);
                maze.AddWall(3, 3, MazeGenerator.kEastWall);
                break;
            case TileSideEnum.SouthSide:
                this.gates[0] = this.addGate(this.CellPositionLocal(2, 1) + new Vector3(0.0f, CellHeight * 0.5f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 90.0f));
                this.questions[0] = this.addQuestion(this.CellPositionLocal(2, 1) + new Vector3(0, -300.0f, 0));
                
                maze.AddWall(0, 1, MazeGenerator.kEastWall);
                maze.AddWall(0, 1, MazeGenerator.kSouthWall);
                maze.AddWall(1, 1, MazeGenerator.kNorthWall);
                maze.AddWall(3, 1, MazeGenerator.kNorthWall);
                
                // maze.Width - 1 refers to the last column, so these walls stay on the far edge
                // whatever the maze width is.
                maze.AddWall(maze.Width - 1, 1, MazeGenerator.kWestWall);                
                maze.AddWall(maze.Width - 1, 1, MazeGenerator.kSouthWall);
                maze.AddWall(0, 2, MazeGenerator.kEastWall);                
                maze.AddWall(maze.Width - 1, 2, MazeGenerator.kWestWall);

                this.gates[1] = this.addGate(this.CellPositionLocal(2, 3) + new Vector3(0.0f, CellHeight * 0.5f, -40.0f),
                                             new Vector3(0.0f, 0.0f, 90.0f));
                this.questions[1] = this.addQuestion(this.CellPositionLocal(2, 3) + new Vector3(0, -300.0f, 0));
                
                maze.AddWall(0, 3, MazeGenerator.kEastWall);
                maze.AddWall(0, 3, MazeGenerator.kNorthWall);
                maze.AddWall(1, 3, MazeGenerator.kNorthWall);
                maze.AddWall(3, 3, MazeGenerator.kNorthWall);

                maze.AddWall(maze.Width - 1, 3, MazeGenerator.kWestWall);                
                maze.AddWall(maze.Width - 1, 3, MazeGenerator.kNorthWall);
                break;
            case TileSideEnum.NorthSide:
                this.gates[0] = this.addGate(this.CellPositionLocal(2, 2) + new Vector3(0.0f, CellHeight * 0.5f, -40.0f),
                                             new Vector3(0.0f, 0.0f, -90.0f));
                this.questions[0] = this.addQuestion(this.CellPositionLocal(2, 3) + new Vector3(0, 300.0f, 0));
                
                maze.AddWall(0, 3, MazeGenerator.kEastWall);
                maze.AddWall(0, 4, MazeGenerator.kSouthWall);
                maze.AddWall(1, 2, MazeGenerator.kNorthWall);
                maze.AddWall(3, 2, MazeGenerator.kNorthWall);
                
                maze.AddWall(maze.Width - 1, 3, MazeGenerator.kWestWall);                
                maze.AddWall(maze.Width - 1, 4, MazeGenerator.kSouthWall);
                maze.AddWall(0, 2, MazeGenerator.kEastWall);                
                maze.AddWall(maze.Width - 1, 2, MazeGenerator.kWestWall);

                this.gates[1] = this.addGate(this.CellPositionLocal(2, 0) + new Vector3(0.0f, CellHeight * 0.5f, -40.0f),
                                             new Vector3(0.0f, 0.0f, -90.0f));
                this.questions[1] = this.addQuestion(this.CellPositionLocal(2, 1) + new Vector3(0, 300.0f, 0));

                maze.AddWall(0, 1, MazeGenerator.kEastWall);
                maze.AddWall(0, 0, MazeGenerator.kNorthWall);
                maze.AddWall(1, 0, MazeGenerator.kNorthWall);
                maze.AddWall(3, 0, MazeGenerator.kNorthWall);

                maze.AddWall(maze.Width - 1, 1, MazeGenerator.kWestWall);
                maze.AddWall(maze.Width - 1, 0, MazeGenerator.kNorthWall);
                break;
            default:
                break;
        }


        // Each question is passed the answer of the one before it as a value to avoid. The first
        // call passes 0, which neither Configure method can produce, because counting minimums are
        // 2 or more and each addend is at least 1.
        int randomLastAnswer = 0;
        if (canAdd)
        {
            this.questions[0].ConfigureCount(numberCountSmallMin, numberCountSmallMax, randomLastAnswer);
            // fleeBug later uses GatePosition to steer the question's bug toward its gate.
            this.questions[0].GatePosition = this.gates[0].transform.position;
            randomLastAnswer = this.questions[0].Answer;

            this.questions[1].ConfigureCount(numberCountSmallMin, numberCountSmallMax, randomLastAnswer);
            this.questions[1].GatePosition = this.gates[1].transform.position;
            randomLastAnswer = this.questions[0].Answer;
        }
        else
        {
            this.questions[0].ConfigureAdd(numberAddMin, numberAddMax, answerAddMin, answerAddMax, randomLastAnswer);
            this.questions[0].GatePosition = this.gates[0].transform.position;
            randomLastAnswer = this.questions[0].Answer;

            this.questions[1].ConfigureAdd(numberAddMin, numberAddMax, answerAddMin, answerAddMax, randomLastAnswer);
            this.questions[1].GatePosition = this.gates[1].transform.position;
            randomLastAnswer = this.questions[0].Answer;
        }


        // Opens the outer wall of the entry cell and of the exit cell on their tile sides. This
        // runs after every AddWall, so the hand-placed walls cannot close these openings again.
        switch (EntrySide)
        {
            case TileSideEnum.NorthSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
                break;
            case TileSideEnum.SouthSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
                break;
            case TileSideEnum.EastSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
                break;
            case TileSideEnum.WestSide:
                maze.CellAt(EntryPosition.X, EntryPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
                break;
            default:
                break;
        }
        switch (ExitSide)
        {
            case TileSideEnum.NorthSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kNorthWall);
                break;
            case TileSideEnum.SouthSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kSouthWall);
                break;
            case TileSideEnum.EastSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kEastWall);
                break;
            case TileSideEnum.WestSide:
                maze.CellAt(ExitPosition.X, ExitPosition.Y).KnockDownWall(MazeGenerator.kWestWall);
                break;
            default:
                break;
        }

        // The maze is turned into geometry only here, after all walls are added and removed.
        // Changes made to maze after this call would not be built.
        mazeController.Build(new Vector2(kTileWidth, kTileHeight), maze);
        
        // The guards turn to face their own question, so they are placed after the questions
        // exist.
        this.addGuards(guardCount, this.GuardPositions1, this.questions[0].transform.position);
        this.addGuards(guard2Count, this.GuardPositions2, this.questions[1].transform.position);

        // Removes the sign from every gate, whichever question type is used.
        foreach (AdventureGateController g in gates)
        {
            g.SignRemove();
        }


        base.OnTileBuild();
        
        // Loads number voice clips 1–20 under the keys "1" to "20". handleTapCount and OnSwitched
        // play them by number, so they cover the largest answer of 16 (Gold). If the format string
        // is missing, nothing is loaded.
        string voiceOverNumberFormat = Localization.LocalizedString("VoiceOverNumberFormat");
        if (voiceOverNumberFormat != null)
        {
            for (int x = 1; x <= 20; x++)
            {
                string resource = Localization.LocalizedResource(string.Format(voiceOverNumberFormat, x));
                this.AudioManager.LoadResource(x.ToString(), resource);
            }
        }

    }

    /// <summary>
    /// Shuffles the path points and puts guard i on shuffled point i. count must not exceed the
    /// number of points returned, or randomPath[i] goes out of range.
    /// </summary>
    private void addGuards(int count, PathController positions, Vector3 questionPosition)
    {
        Vector3[] randomPath = PathController.RandomizePositions(positions.Points(-50f));

        for (int i = 0; i < count; i++) {
            GameObject guard = Instantiate(this.GuardPrefabs[UnityEngine.Random.Range(0, this.GuardPrefabs.Length)]) as GameObject;
            guard.transform.parent = transform;
            guard.transform.position = randomPath[i];
            // Faces the guard toward the question. The angle is taken between the two positions,
            // with 90 degrees subtracted to match the sprite's facing.
            guard.transform.eulerAngles = new Vector3(0, 0, PathController.AngleBetween(randomPath[i], questionPosition) - 90f);
            ActorController guardActor = guard.GetComponent<ActorController>();
            // Each guard starts asleep and can be disturbed and woken. Waking raises OnAwakened,
            // which leads to onCaught.
            guardActor.SleepController.Sleep();
            guardActor.SleepController.CanDisturb = true;
            guardActor.SleepController.CanWake = true;
            guardActor.SleepController.OnAwakened += this.OnGuardAwakened;
        }
    }

    private void OnGuardAwakened(BugSleepController sleepController)
    {
        ActorController guardActor = sleepController.gameObject.GetComponent<ActorController>();
        // Runs the catch sequence as a coroutine, because it waits for the bug to be carried back.
        base.StartCoroutine(this.onCaught(guardActor));
    }

    private IEnumerator onCaught(ActorController guardActor)
    {
		// A random pitch between 0.9 and 1.1 makes the catch sound vary from one catch to the
		// next.
		float pitch = UnityEngine.Random.Range(0.9f, 1.1f);
		this.gameController.AudioManager.Play("Caught", pitch);
        guardActor.EmitExclamation(0.5f, this.GameController.Bug.transform.position, 120f);
        // The narration runs on its own coroutine while the return to start goes ahead.
        base.StartCoroutine(NarrationController.Manager.CaughtWake(1.25f));
        yield return StartCoroutine(this.returnToStart());
        // Puts the guard back to sleep only after the bug is home, so the same guard can catch it
        // again.
        guardActor.SleepController.Sleep();
    }
    
    private IEnumerator returnToStart()
    {
        // The entry cell's position, with z set to the bug's environment depth, is where the
        // helper carries the bug.
        Vector3 homePosition = this.CellPosition(this.EntryPosition.X, this.EntryPosition.Y);
        homePosition.z = kEnvironmentBugZ;
        yield return StartCoroutine(this.HelperPickupAndMove(homePosition));
    }
    
    /// <summary>
    /// Spawns a question under this tile and links it back through TileController. The question
    /// needs that link for audio, the bug and the SwitchCorrect and WrongAnswer calls.
    /// </summary>
    private CountingSwitchesQuestionController addQuestion(Vector3 position)
    {
        GameObject question = Instantiate(this.QuestionPrefab) as GameObject;
        question.transform.parent = transform;
        question.transform.localPosition = position;
        // Sets world rotation to zero, so the question stays upright whatever rotation was given
        // to ContentTransform.
        question.transform.eulerAngles = Vector3.zero;

        CountingSwitchesQuestionController controller = question.GetComponent<CountingSwitchesQuestionController>();
        controller.TileController = this;
        
        return controller;
    }
    
    /// <summary>
    /// Spawns a gate under this tile at a local position with the given world rotation.
    /// </summary>
    private AdventureGateController addGate(Vector3 position, Vector3 eulerAngles)
    {
        GameObject gate = Instantiate(this.GatePrefab) as GameObject;
        gate.transform.parent = transform;
        gate.transform.localPosition = position;
        gate.transform.eulerAngles = eulerAngles;

        return gate.GetComponent<AdventureGateController>();
    }

    /// <summary>
    /// Called by a question when its correct switch is pressed. It turns off input and camera
    /// tracking, pans to the current gate and opens it, pans back to the bug, then turns input back
    /// on and moves to the next gate.
    /// </summary>
    public IEnumerator SwitchCorrect(AdventureSwitchController switchController)
    {
        this.GameController.IsEnabled = false;
        this.GameController.IsTracking = false;
        this.GameController.AudioManager.Play("Right");
        base.StartCoroutine(NarrationController.Manager.GoodJob(1.25f));

        Vector3 gatePosition = this.gates[this.answeredCount].transform.position;
        yield return this.StartCoroutine(this.cameraController.MoveTo(gatePosition, 1.2f,
                                             Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        yield return this.StartCoroutine(this.gates[this.answeredCount].Open(false));
        
        Vector3 bugPosition = this.GameController.Bug.transform.position;
        yield return this.StartCoroutine(this.cameraController.MoveTo(bugPosition, 1.2f,
                                             Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        this.GameController.IsTracking = true;
        this.GameController.IsEnabled = true;
        this.answeredCount++;
    }

    /// <summary>
    /// Turns input off, shows an exclamation over the bug, plays the wrong sound and pauses 0.4
    /// seconds. It then carries the bug back to the entry cell.
    /// </summary>
    public IEnumerator WrongAnswer(ActorController bugActor)
    {
        this.GameController.IsEnabled = false;
        
        bugActor.EmitExclamation(0.5f, this.gameController.Bug.transform.position, 120f);
        this.gameController.AudioManager.Play("Wrong");
        yield return new WaitForSeconds(0.4f);

        yield return this.StartCoroutine(this.returnToStart());
    }

    /// <summary>
    /// With questions left, shows the path to the cell 200 local units below the current question,
    /// where the player answers it. Once both are answered, shows the path to the exit.
    /// </summary>
    public override IEnumerator ShowHelp()
    {
        if (this.answeredCount < 2) {
            Vector3 questionPosition = this.questions[this.answeredCount].transform.TransformPoint(new Vector3(0.0f, -200.0f, 0));
            yield return this.StartCoroutine(this.HelperPathShowTo(this.CellForWorldPosition(questionPosition)));
        } else {
            yield return this.StartCoroutine(this.HelperPathShowTo(this.ExitPosition));
        }
    }
}
