/*
 * Builds a maze tile in which the player traces a route with a finger and the bug then walks it.
 * OnTileBuild keeps the best of 20 random mazes, opens its entry and exit walls and hands it to
 * TraceMazeMazeController. It then places switches and traps by level; when there are switches, a
 * gate keeps the transition disabled until all of them are pressed. TouchManager events grow
 * traceList and a Vectrosity line while each new point passes canTraceTo, and a release sends the
 * points to walk. The touch handlers, walk, the trap launch and FinishedMaze share isEnabled,
 * isWalking, isDizzy and walkingIndex, and raising walkingIndex stops a running walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

using static MazeGenerator;

public class TraceMazeTileController : AdventureTileController
{
    /// <summary>
    /// MazeType is compared with these values, and only kSwitchMaze keeps switches in the maze.
    /// </summary>
    public const string kSolveMaze = "icon-tile-TraceMaze";
    public const string kSwitchMaze = "icon-tile-TraceMaze2";

    // data members
    //
    [HideInInspector]
    public string MazeType;
    public Material LineMaterial;
    public GameObject SwitchPrefab;
    public GameObject TrapPrefab;
    public GameObject GatePrefab;

    // state members
    //
    private bool isEnabled = true;
    /// <summary>
    /// -1 means no touch owns the trace; otherwise this holds the id of the touch that started it.
    /// </summary>
    private int traceTouchId = -1;
    private List<Vector3> traceList = new List<Vector3>();
    private bool traceIsActive = false;
    private VectorLine traceLine;
    private bool isWalking = false;
    private bool isDizzy = false;
    /// <summary>
    /// Works as a generation counter: each walk captures the value at its start and stops once the
    /// counter changes, whether from a newer walk or from FinishedMaze.
    /// </summary>
    private int walkingIndex = 0;

    // cached
    //
    private int barrierLayerMask;

    // objects
    //
    private AdventureGateController gate;
    private AdventureSwitchFloorController[] switches;

    // constants
    //
    private const float kSpringDuration = 1f;
    /// <summary>
    /// Given in world units per second, so a 512-unit segment takes 512 / 1024 = 0.5 s.
    /// </summary>
    private const float kWalkSpeed = 1024f;
    private const float kBugZ = -50f;
    private const float kLineZ = -150f;
    private const int kMaxTracePoints = 1000;
    /// <summary>
    /// A touch point closer than this to the previous point is dropped rather than added.
    /// </summary>
    private const float kMinTraceDistance = 50f;
    private const int kMazeCandidateCount = 20;
    private const float kCellWidth = 450f;
    private const float kCellHeight = 450f;
    /// <summary>
    /// The bug becomes dizzy when its recent segments add up to more than kDizzyDetectAngle degrees
    /// of turning within kDizzyDetectDuration seconds of walking.
    /// </summary>
    private const float kDizzyDetectDuration = 1.5f;
    private const float kDizzyDetectAngle = 720f;

    // base class overrides
    //
    public override void Awake()
    {
        base.Awake();
        
        // The mask selects layer 10 only.
        barrierLayerMask = 1 << 10;
    
        dimensionInCellsX = 5;
        dimensionInCellsY = 4;
        sizeWidth = 4096f;
        // Height follows the camera aspect; for example, 4096 / (4 / 3) = 3072.
        sizeHeight = sizeWidth / cameraController.AspectRatio;
    }

    protected override void OnTileBuild()
    {
        if (MusicManager.Manager != null)
        {
            MusicManager.Manager.ChangeTrack(MusicManager.StyleEnum.SneakyStyle);
        }

        Maze mazeSolution = null;
        // Each pass builds a maze to a random exit cell. A candidate with more possible mistakes
        // always replaces the kept maze, and while the kept solution is shorter than 10 cells, a
        // longer one also replaces it. For example, a kept 8-cell solution gives way to a 12-cell
        // one that has equal mistakes.
        for (int i = 0; i < kMazeCandidateCount; i++)
        {
            TileSideEnum theExitSide = this.ExitSide;
            // When no exit side is set, the maze exits on the side opposite the entry.
            if (theExitSide == TileSideEnum.Unknown)
            {
                theExitSide = EntrySide.OppositeSide();
            }
            TilePositionStruct theExitPosition = RandomExitPosition(theExitSide, EntrySide, EntryPosition);
            int exitX = theExitPosition.X;
            int exitY = theExitPosition.Y;
            Maze maze = new Maze(dimensionInCellsX, dimensionInCellsY, 
                                 EntryPosition.X, EntryPosition.Y,
                                 exitX, exitY);
            if (mazeSolution == null)
            {
                mazeSolution = maze;
            }
            if (maze.Solution.PossibleMistakeCount > mazeSolution.Solution.PossibleMistakeCount)
            {
                mazeSolution = maze;
            }
            if (mazeSolution.Solution.CellPositionCount < 10 &&
                maze.Solution.CellPositionCount > mazeSolution.Solution.CellPositionCount)
            {
                mazeSolution = maze;
            }
        }

        // The exit cell is taken from the chosen maze's solution, so the exit wall and the
        // placement avoid list use the same cell.
        exitPosition = new TilePositionStruct(mazeSolution.Solution.EndCellPosition.x,
                                              mazeSolution.Solution.EndCellPosition.y);

        // Opening the wall on the entry side joins the maze to the edge the bug comes in from.
        if (EntrySide == TileSideEnum.EastSide)
        {
            mazeSolution.KnockDownWall(EntryPosition.X, EntryPosition.Y, kEastWall);
        }
        if (EntrySide == TileSideEnum.WestSide)
        {
            mazeSolution.KnockDownWall(EntryPosition.X, EntryPosition.Y, kWestWall);
        }
        if (EntrySide == TileSideEnum.SouthSide)
        {
            mazeSolution.KnockDownWall(EntryPosition.X, EntryPosition.Y, kSouthWall);
        }
        if (EntrySide == TileSideEnum.NorthSide)
        {
            mazeSolution.KnockDownWall(EntryPosition.X, EntryPosition.Y, kNorthWall);
        }

        // These compare the ExitSide property itself, so an exit wall is opened only when ExitSide
        // names one of the four sides.
        if (ExitSide == TileSideEnum.EastSide)
        {
            mazeSolution.KnockDownWall(exitPosition.X, exitPosition.Y, kEastWall);
        }
        if (ExitSide == TileSideEnum.WestSide)
        {
            mazeSolution.KnockDownWall(exitPosition.X, exitPosition.Y, kWestWall);
        }
        if (ExitSide == TileSideEnum.SouthSide)
        {
            mazeSolution.KnockDownWall(exitPosition.X, exitPosition.Y, kSouthWall);
        }
        if (ExitSide == TileSideEnum.NorthSide)
        {
            mazeSolution.KnockDownWall(exitPosition.X, exitPosition.Y, kNorthWall);
        }

        TraceMazeMazeController mazeController = GetComponent<TraceMazeMazeController>();
        mazeController.TileController = this;
        mazeController.Build(this.Size, mazeSolution);
        
        // Input stays off while the tile is built; OnTileStart turns it back on.
        gameController.IsEnabled = false;
        
        base.OnTileBuild();

        // These defaults, 2 switches and 0 traps, apply when the level matches no case below.
        int switchCount = 2;
        int trapCount = 0;
        switch (gameController.Adventure.Level)
        {
        case LevelEnum.WoodLevel:
            {
                switchCount = 0;
                trapCount = 0;
            }
            break;
        case LevelEnum.CopperLevel:
            {
                switchCount = 1;
                trapCount = 1;
            }
            break;
        case LevelEnum.SilverLevel:
            {
                switchCount = 1;
                trapCount = 2;
            }
            break;
        case LevelEnum.PlatinumLevel:
            {
                switchCount = 2;
                trapCount = 2;
            }
            break;
        case LevelEnum.GoldLevel:
            {
                switchCount = 3;
                trapCount = 2;
            }
            break;
        }

        // Only switch mazes keep switches; traps are placed in both maze types.
        if (MazeType != kSwitchMaze)
        {
            switchCount = 0;
        }

        int requestCount = switchCount + trapCount;
        // One list of spread-out cells serves both kinds: switches take the first switchCount
        // entries and traps take the rest.
        MazeGenerator.CellPosition[] randomSwitchPositions = randomPositions(requestCount);

        switches = new AdventureSwitchFloorController[switchCount];
        for (int i = 0; i < switchCount; i++)
        {
            GameObject switchObject = Instantiate(SwitchPrefab) as GameObject;
            switchObject.transform.parent = this.transform;
            switchObject.SetActive(true);

            MazeGenerator.CellPosition randomCellPosition = randomSwitchPositions[i];
            Vector3 switchPosition = CellPosition(randomCellPosition.x,
                                                  randomCellPosition.y);
            // Switches and traps sit at z -25, the trace line at -27 and the bug at -50.
            switchPosition.z = -25f;
            switchObject.transform.position = switchPosition;

            switches[i] = switchObject.GetComponent<AdventureSwitchFloorController>();
            switches[i].OnSwitched += OnSwitched;
        }

        for (int i = 0; i < trapCount; i++)
        {
            GameObject trapObject = Instantiate(TrapPrefab) as GameObject;
            trapObject.transform.parent = this.transform;
            trapObject.SetActive(true);

            MazeGenerator.CellPosition randomCellPosition = randomSwitchPositions[i + switchCount];
            Vector3 trapPosition = CellPosition(randomCellPosition.x,
                                                randomCellPosition.y);
            trapPosition.z = -25f;
            // Each trap moves off its cell centre by a quarter of a cell in both x and y, in one
            // of the four diagonal directions chosen at random.
            switch (UnityEngine.Random.Range(0, 4))
            {
            case 0:
                trapPosition.x += CellWidth * 0.25f;
                trapPosition.y += CellHeight * 0.25f;
                break;
            case 1:
                trapPosition.x -= CellWidth * 0.25f;
                trapPosition.y += CellHeight * 0.25f;
                break;
            case 2:
                trapPosition.x += CellWidth * 0.25f;
                trapPosition.y -= CellHeight * 0.25f;
                break;
            case 3:
                trapPosition.x -= CellWidth * 0.25f;
                trapPosition.y -= CellHeight * 0.25f;
                break;
            }
            trapObject.transform.position = trapPosition;

            AdventureTrapFloorController trapController = trapObject.GetComponent<AdventureTrapFloorController>();
            trapController.OnSprung += OnSprung;
        }

        // A gate is made only when there are switches; it is attached to the transition, and
        // OnTileStart disables the transition while the gate exists.
        if (switchCount > 0)
        {
            GameObject gateObject = Instantiate(GatePrefab) as GameObject;
            Transform gateTransform = gateObject.transform;
            this.addGateToTransition(gateTransform);
            gate = gateObject.GetComponent<AdventureGateController>();
            gate.SignRemove();
        }
    }

    /// <summary>
    /// Picks count cells one at a time. Each pick favours cells far from the nearest avoided cell,
    /// which starts as the entry and exit and grows with every earlier pick. The threshold starts
    /// at 5 and drops by 0.05 until at least two cells qualify. In the 5 by 4 grid no two cells are
    /// more than about 5 apart, and once the threshold falls to 0 every cell qualifies, so the loop
    /// always ends.
    /// </summary>
    private MazeGenerator.CellPosition[] randomPositions(int count)
    {
        List<MazeGenerator.CellPosition> avoidPositions = new List<MazeGenerator.CellPosition>();
        // avoid the tile entry and exit cells
        //
        avoidPositions.Add(new MazeGenerator.CellPosition(EntryPosition.X, EntryPosition.Y));
        avoidPositions.Add(new MazeGenerator.CellPosition(ExitPosition.X, ExitPosition.Y));

        List<MazeGenerator.CellPosition> randomPositions = new List<MazeGenerator.CellPosition>();
        for (int i = 0; i < count; i++)
        {
            float[,] distanceMatrix = new float[dimensionInCellsX, dimensionInCellsY];
            for (int x = 0; x < dimensionInCellsX; x++)
            {
                for (int y = 0; y < dimensionInCellsY; y++)
                {
                    // poulate the distance matrix with the distance to the closest
                    // avoid cell
                    //
                    distanceMatrix[x, y] = 9999f;
                    foreach (MazeGenerator.CellPosition avoidPosition in avoidPositions)
                    {
                        float dx = x - avoidPosition.x;
                        float dy = y - avoidPosition.y;
                        float distance = Mathf.Sqrt(dx * dx + dy * dy);
                        if (distance < distanceMatrix[x, y])
                        {
                            distanceMatrix[x, y] = distance;
                        }
                    }
                }
            }

            // loop until we get at least two cells
            //
            float distanceCriterion = 5.0f;
            List<MazeGenerator.CellPosition> possiblePositions = new List<MazeGenerator.CellPosition>();
            while (possiblePositions.Count < 2)
            {
                for (int x = 0; x < dimensionInCellsX; x++)
                {
                    for (int y = 0; y < dimensionInCellsY; y++)
                    {
                        if (distanceMatrix[x, y] >= distanceCriterion)
                        {
                            possiblePositions.Add(new MazeGenerator.CellPosition(x, y));
                        }
                    }
                }
                distanceCriterion -= 0.05f;
            }

            // use Unity's built in random positioner
            //
            MazeGenerator.CellPosition randomCellPosition = possiblePositions[UnityEngine.Random.Range(0, possiblePositions.Count)];
            // Adding the pick to the avoid list pushes the next pick away from it.
            avoidPositions.Add(randomCellPosition);
            randomPositions.Add(randomCellPosition);
        }

        return randomPositions.ToArray();
    }

    protected override IEnumerator OnTileStart()
    {
        if (gate != null)
        {
            // While a gate exists, the transition stays off until switchesCompleted turns it back
            // on, so FinishedMaze ignores the exit.
            transitionController.IsEnabled = false;
        }

        gameController.IsEnabled = true;
        yield break;
    }

    // events
    //
    void OnEnable()
    {
        // The handlers are subscribed only while this component is enabled and are removed in
        // OnDisable, so a disabled tile gets no touches.
        TouchManager.OnTouchStarted += OnTouchStarted;
        TouchManager.OnTouchMoved += OnTouchMoved;
        TouchManager.OnTouchEnded += OnTouchEnded;
    }

    void OnDisable()
    {
        TouchManager.OnTouchStarted -= OnTouchStarted;
        TouchManager.OnTouchMoved -= OnTouchMoved;
        TouchManager.OnTouchEnded -= OnTouchEnded;
    }
    
    void OnTouchStarted(TouchManagerTouch touch)
    {
        // A new trace is refused while one is active, while a trap launch has input off, or when
        // the touch hits UI.
        if (traceIsActive == true)
        {
            return;
        }
        if (isEnabled == false)
        {
            return;
        }
        if (gameController.HitsUI(touch) == true)
        {
            return;
        }

        // lineStart seeds the trace with the bug's position, so the first touch point must be at
        // least 50 units from the bug with no barrier in between. Otherwise the trace never
        // becomes active. Clearing isWalking also halts any walk in progress.
        lineStart();
        isWalking = false;

        Vector3 currentPosition = touch.lastPosition;
        currentPosition.z = kBugZ;
        if (canTraceTo(currentPosition) == true)
        {
            traceIsActive = true;
            traceTouchId = touch.id;
            lineAdd(currentPosition);
        }
    }

    void OnTouchMoved(TouchManagerTouch touch)
    {
        if (traceIsActive == false)
        {
            return;
        }
        // Only the finger that started the trace can extend it.
        if (traceTouchId != touch.id)
        {
            return;
        }
        if (isEnabled == false)
        {
            return;
        }

        Vector3 currentPosition = touch.lastPosition;
        currentPosition.z = kBugZ;
        if (canTraceTo(currentPosition) == true)
        {
            lineAdd(currentPosition);
        }
    }
    
    void OnTouchEnded(TouchManagerTouch touch)
    {
        if (traceIsActive == false)
        {
            return;
        }
        if (traceTouchId != touch.id)
        {
            return;
        }

        traceIsActive = false;
        traceTouchId = -1;

        if (isEnabled == true)
        {
            // ToArray copies the points before lineDestroy clears traceList. No walk starts while
            // a trap launch has input off, but the line is still removed.
            StartCoroutine(walk(traceList.ToArray()));
        }
        lineDestroy();
    }

    private void lineStart()
    {
        lineDestroy();
        
        Vector3 currentPosition = gameController.Bug.transform.position;
        lineAdd(currentPosition);
    }

    private void lineAdd(Vector3 position)
    {
        // Stored points are forced to z -27 for drawing; walk resets each one to kBugZ.
        position.z = -27f;
        traceList.Add(position);
        // A line needs at least two points, so the VectorLine is created on the second point and
        // then resized and redrawn on each later add.
        if (traceList.Count >= 2 && traceLine == null)
        {
            traceLine = new VectorLine("Trace", 
                                       traceList.ToArray(), 
                                       LineMaterial, 
                                       10.0f, 
                                       LineType.Continuous, 
                                       Joins.Weld);
            traceLine.textureScale = 1.0f;
        }
        if (traceLine != null)
        {
            traceLine.Resize(traceList.ToArray());
            traceLine.Draw3D();
        }
    }

    private void lineDestroy()
    {
        traceList.Clear();
        if (traceLine != null)
        {
            VectorLine.Destroy(ref traceLine);
            traceLine = null;
        }
    }

    /// <summary>
    /// A point is accepted only when the game is enabled, the list already holds a previous point,
    /// the step is at least kMinTraceDistance long and a ray from the previous point along the step
    /// hits no barrier. An empty list always returns false, so lineStart must run first.
    /// </summary>
    private bool canTraceTo(Vector3 position)
    {
        if (gameController.IsEnabled == false)
        {
            return false;
        }        

        if (traceList.Count > 0)
        {
            Vector3 prevPosition = traceList[traceList.Count - 1];
            Vector3 delta = position - prevPosition;
            float deltaDistance = delta.magnitude;
            if (deltaDistance < kMinTraceDistance)
            {
                return false;
            }
            if (Physics.Raycast(prevPosition, delta, deltaDistance, barrierLayerMask) == true)
            {
                return false;
            }
            return true;
        }

        return false;
    }

    IEnumerator walk (Vector3[] path)
    {
        if (gameController.IsEnabled == false)
        {
            yield break;
        }
        // A second walk is refused while one runs or during the dizzy pause.
        if (isWalking == true || isDizzy == true)
        {
            yield break;
        }

        isWalking = true;
        walkingIndex += 1;
        int currentIndex = walkingIndex;

        while (isDizzy == true)
        {
            yield return null;
        }

        gameController.Bug.Actor.WalkingBugController.AutoWalk();
        
        Transform bugTransform = gameController.Bug.transform;
        // Both this angle and each angleNext are offset by 90, so DeltaAngle compares them on the
        // same basis.
        float angleCurrent = bugTransform.eulerAngles.z - 90;
        
        int segmentCount = 0;
        float[] segmentDuration = new float[path.Length];
        float[] segmentTurn = new float[path.Length];

        int i = 1;
        while (i < path.Length && isWalking == true && currentIndex == walkingIndex)
        {
            Vector3 fromPoint = path[i - 1];
            fromPoint.z = kBugZ;
            Vector3 toPoint = path[i];
            toPoint.z = kBugZ;
            float distance = (fromPoint - toPoint).magnitude;
            float angleNext = PathController.AngleBetween(fromPoint, toPoint) - 90;
            // For example, a 512-unit segment lasts 0.5 s; a 90 degree turn would take 0.25 s, but
            // it is capped at 0.2 s and never exceeds the segment's own duration.
            float duration = distance / kWalkSpeed;
            float turnAmount = Mathf.Abs(Mathf.DeltaAngle(angleCurrent, angleNext));
            float turnDuration = turnAmount / 360f;
            if (turnDuration > 0.2f)
            {
                turnDuration = 0.2f;
            }
            if (turnDuration > duration)
            {
                turnDuration = duration;
            }

            bool becameDizzy = false;
            // From the second segment on, each segment's duration and turn are recorded. The loop
            // then sums backwards over the latest segments until 1.5 s is covered. With four
            // segments of 0.2 s and 200 degrees each, the total reaches 800 degrees in 0.8 s,
            // which marks dizziness and resets the history.
            if (i > 1)
            {
                segmentDuration[segmentCount] = duration;
                segmentTurn[segmentCount] = turnAmount;
                segmentCount++;

                float durationTotal = 0;
                float turnTotal = 0;
                for (int j = segmentCount - 1; j >= 0 && durationTotal < kDizzyDetectDuration; j--)
                {
                    durationTotal += segmentDuration[j];
                    turnTotal += segmentTurn[j];

                    if (turnTotal > kDizzyDetectAngle &&
                        durationTotal < kDizzyDetectDuration)
                    {
                        becameDizzy = true;
                        segmentCount = 0;
                        break;
                    }
                }
            }

            StartCoroutine(bugTransform.RotateTo(angleNext, turnDuration, null));
            angleCurrent = angleNext;

            float t = 0;
            // The segment ends early when a new touch or a trap clears isWalking, or when
            // walkingIndex changes.
            while (t < 1f && isWalking == true && currentIndex == walkingIndex)
            {
                t = Mathf.Clamp01(t + Time.deltaTime / duration);
                bugTransform.position = Vector3.Lerp(fromPoint, toPoint, t);
                yield return null;
            }

            // Dizziness takes effect only after a segment shorter than 0.5 s, which is under 512
            // units. The 2 s pause with stars keeps isDizzy set, and during that time new walks
            // are refused.
            if (becameDizzy == true && 
                isWalking == true && 
                currentIndex == walkingIndex &&
                duration < 0.5f)
            {
                isDizzy = true;
                gameController.Bug.Actor.HitController.ShowStars();
                StartCoroutine(gameController.Bug.Actor.RespondDizzy());
                yield return new WaitForSeconds(2f);
                gameController.Bug.Actor.HitController.HideStars();
                isDizzy = false;
            }

            i += 1;
        }

        isWalking = false;
        gameController.Bug.Actor.StopMoving();
    }

    public void FinishedMaze()
    {
        // The exit is ignored while the transition is disabled, which is the case while a gate is
        // closed.
        if (transitionController.IsEnabled == false)
        {
            return;
        }

        gameController.IsEnabled = false;
        if (NarrationController.Manager != null)
        {
            StartCoroutine(NarrationController.Manager.GoodJob(0));
        }
        // Raising walkingIndex stops the running walk before the game advances.
        walkingIndex += 1;
        StartCoroutine(gameController.Advance());
    }

    void OnSwitched(AdventureSwitchController switchController)
    {
        gameController.AudioManager.Play("Right");
        
        AdventureSwitchFloorController floorController = (AdventureSwitchFloorController)switchController;
        floorController.ShowCheck();

        // Each switch press rechecks them all, and the gate opens only once every switch reports
        // IsSwitched.
        bool completed = true;
        foreach (AdventureSwitchFloorController controller in switches)
        {
            if (controller.IsSwitched == false)
            {
                completed = false;
            }
        }

        if (completed == true)
        {
            StartCoroutine(switchesCompleted());
        }
    }

    void OnSprung(AdventureTrapFloorController trapController)
    {
       StartCoroutine(onSprung(trapController));
    }

    /// <summary>
    /// The trap stops the walk and blocks new traces. It then picks a random cell that is neither
    /// the exit nor the bug's current cell, lifts the bug above the trap, and flies it to that cell
    /// while it spins and pulses in scale. Finally it restores the bug's z and turns input back on.
    /// </summary>
    IEnumerator onSprung(AdventureTrapFloorController trapController)
    {
        isWalking = false;
        isEnabled = false;

        Vector2 cell = CellForWorldPosition(gameController.Bug.transform.position);
        MazeGenerator.CellPosition currentCellPosition = 
            new MazeGenerator.CellPosition((int)cell.x, (int)cell.y);
        
        MazeGenerator.CellPosition randomCellPosition = currentCellPosition;
        do
        {
            randomCellPosition = 
                new MazeGenerator.CellPosition(UnityEngine.Random.Range(0, dimensionInCellsX),
                                               UnityEngine.Random.Range(0, dimensionInCellsY));
            if (randomCellPosition.x == ExitPosition.X && randomCellPosition.y == ExitPosition.Y)
            {
                // Setting x to -1 marks the pick as rejected, so the do-while draws again.
                randomCellPosition.x = -1;
                continue;
            }
            if (randomCellPosition.x == currentCellPosition.x && randomCellPosition.y == currentCellPosition.y)
            {
                randomCellPosition.x = -1;
            }
        }
        while (randomCellPosition.x == -1);

        gameController.Bug.Actor.StartMoving();
        gameController.Bug.Actor.RespondExcitement();

        // The launch point is 150 units above the trap and pulled to z -500 for the flight.
        Vector3 launchPosition = trapController.transform.position + new Vector3(0, 150, -500);
        yield return StartCoroutine(Vector3Easing.MoveTo(gameController.Bug.transform, launchPosition,
           0.1f, Vector3Easing.EaseTypeEnum.Linear));

        Vector3 newPosition = CellPositionLocal(randomCellPosition.x, randomCellPosition.y);
        newPosition = transform.TransformPoint(newPosition);
        newPosition.z = launchPosition.z;
        Coroutine moveCoroutine = StartCoroutine(Vector3Easing.MoveTo(gameController.Bug.transform, newPosition,
            1.0f, Vector3Easing.EaseTypeEnum.EaseOutQuad));

        // The spin is between 180 and 900 degrees, in a random direction.
        float spinFactor = kDizzyDetectAngle * UnityEngine.Random.value + 180;
        if (UnityEngine.Random.value < 0.5f)
        {
            spinFactor *= -1f;
        }
        StartCoroutine(Vector3Easing.RotateBy(gameController.Bug.transform, new Vector3(0, 0, spinFactor), 
            1f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        var startScale = gameController.Bug.transform.localScale;
        var middleScale = startScale * 2.0f;
        // The bug doubles in scale over 0.5 s and shrinks back over 0.5 s, which together match
        // the 1 s flight; yielding moveCoroutine then waits for the flight to finish.
        yield return StartCoroutine(Vector3Easing.ScaleTo(gameController.Bug.transform, middleScale,
            0.5f, Vector3Easing.EaseTypeEnum.EaseOutQuad));
        yield return StartCoroutine(Vector3Easing.ScaleTo(gameController.Bug.transform, startScale,
            0.5f, Vector3Easing.EaseTypeEnum.EaseInOutQuad));

        yield return moveCoroutine;
        
        gameController.Bug.Actor.StopMoving();

        // This returns the bug to its walking plane at kBugZ, the z that the walk and touch points
        // use.
        newPosition.z = kBugZ;
        gameController.Bug.transform.position = newPosition;
        isEnabled = true;
    }

    IEnumerator switchesCompleted()
    {
        // Enabling the transition lets FinishedMaze act on the exit, and the gate then opens.
        transitionController.IsEnabled = true;
        yield return StartCoroutine(gate.Open(false));
    }
}
