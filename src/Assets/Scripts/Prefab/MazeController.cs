/*
 * Builds a maze's walls as barrier objects under this transform and converts between cell
 * coordinates and local or world positions. Build(size, maze) stores the maze and size, destroys
 * the previous Boundary and Barrier parents, and records the start and end positions. It then
 * scans the cell walls row by row and column by column, merging runs of adjacent walls into
 * segments. boundaryBuild scales each segment by the cell size, and AddBoundary instantiates
 * BarrierPrefab for it. The overload taking a width and height generates several mazes and builds
 * the highest-scoring one. The cell helpers divide size by the maze dimensions, so they need a
 * maze set first.
 */
using UnityEngine;
using System.Collections.Generic;
using static MazeGenerator;

public class MazeController : MonoBehaviour
{
    public ParallaxManager DefaultParallaxManager;
    
    public GameObject BarrierPrefab;
    
    /// <summary>
    /// Guards initialize so that Awake and Build share a single run, whichever comes first.
    /// </summary>
    protected bool isInitialized = false;
    
    /// <summary>
    /// Set by Build; every cell-size calculation divides size by this maze's Width and Height.
    /// </summary>
    protected Maze maze = null;
    protected Vector2 size = Vector2.zero;
    
    /// <summary>
    /// Both parents are recreated by each Build and destroyed, with their children, by Clear.
    /// </summary>
    protected Transform boundaryTransform;
    protected Transform barrierTransform;
    
    protected ShadowLayerController shadowLayer;
    
    /// <summary>
    /// Stored in local space, because MazePositionCentered applies no transform.
    /// </summary>
    protected Vector3 startPosition = Vector3.zero;
    protected Vector3 endPosition = Vector3.zero;
    
    public float CellWidth
    {
        // For example, a size of (10, 6) over a 5 by 3 maze gives cells 2 wide and 2 high.
        get { return size.x / maze.Width; }
    }
    public float CellHeight
    {
        get { return size.y / maze.Height; }
    }
    
    /*
    ===============================================================================================
    Building
    ===============================================================================================
    */
    
    public Vector3 PositionOfCell(Vector2 cell)
    {
        // Converts the local cell centre into world space through this object's transform.
        return transform.TransformPoint(
            PositionOfCellLocal(cell.x, cell.y)
        );
    }
    
    public Vector3 PositionOfCell(float x, float y)
    {
        return transform.TransformPoint(
            PositionOfCellLocal(x, y)
        );
    }
    
    /// <summary>
    /// Returns the centre of the cell in local space; the coordinates may be fractional. For
    /// example, cell (1, 2) with 2 by 2 cells gives (2 * 1.5, 2 * 2.5, 0) = (3, 5, 0).
    /// </summary>
    public Vector3 PositionOfCellLocal(float x, float y)
    {
        float worldCellWidth = size.x / maze.Width;
        float worldCellHeight = size.y / maze.Height;
        
        Vector3 cellPosition = new Vector3(
            worldCellWidth * (x + 0.5f),
            worldCellHeight * (y + 0.5f),
            0
        );
        
        return cellPosition;
    }
    
    /// <summary>
    /// Same local-centre calculation as PositionOfCellLocal, but taking a CellPosition.
    /// </summary>
    public Vector3 MazePositionCentered(CellPosition cellPosition)
    {
        float worldCellWidth = size.x / maze.Width;
        float worldCellHeight = size.y / maze.Height;
        
        return new Vector3(
            worldCellWidth * (cellPosition.x + 0.5f),
            worldCellHeight * (cellPosition.y + 0.5f),
            0
        );
    }
    
    public Vector3 StartPosition { get { return startPosition; } }
    public Vector3 EndPosition { get { return endPosition; } }
    
    /// <summary>
    /// Floors local coordinates divided by the cell size, then clamps them to the grid, so outside
    /// points map to the nearest border cell. For example, a local x of -0.5 with cells 2 wide
    /// floors to -1 and clamps to 0.
    /// </summary>
    public virtual Vector2 CellForWorldPosition(Vector3 worldPosition)
    {
        Vector3 localPosition = transform.InverseTransformPoint(worldPosition);
        
        return new Vector2(
            Mathf.Clamp(Mathf.FloorToInt(localPosition.x / CellWidth),
                        0, maze.Width - 1),
            Mathf.Clamp(Mathf.FloorToInt(localPosition.y / CellHeight),
                        0, maze.Height - 1)
        );
    }
    
    /// <summary>
    /// True when the local x and y lie inside the rectangle from the origin to the full maze size,
    /// with both edges inclusive; z is ignored.
    /// </summary>
    public virtual bool IsInCell(Vector3 worldPosition)
    {
        Vector3 localPos = transform.InverseTransformPoint(worldPosition);
        if (localPos.x < 0.0f || localPos.y < 0.0f)
            return false;
        
        if (localPos.x > maze.Width * CellWidth ||
            localPos.y > maze.Height * CellHeight)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The endpoints are cell-corner indices, not positions; boundaryBuild scales them by the cell
    /// size.
    /// </summary>
    protected struct SegmentStruct
    {
        public Vector2 From;
        public Vector2 To;
    }

    /// <summary>
    /// Object.Destroy is deferred to the end of the frame, so the old objects linger until then,
    /// while the fields are cleared at once.
    /// </summary>
    public virtual void Clear()
    {
        if (barrierTransform != null)
        {
            Object.Destroy(barrierTransform.gameObject);
            barrierTransform = null;
        }
        
        if (boundaryTransform != null)
        {
            Object.Destroy(boundaryTransform.gameObject);
            boundaryTransform = null;
        }
    }

    public virtual void Build(Vector2 size, Maze maze)
    {
        // Build may run before Awake, so initialization is forced here.
        initialize();
        
        this.maze = maze;
        
        Clear();

        this.size = size;

        boundaryTransform = new GameObject("Boundary").transform;
        boundaryTransform.parent = transform;
        boundaryTransform.localPosition = Vector3.zero;
        
        barrierTransform = new GameObject("Barrier").transform;
        barrierTransform.parent = transform;
        barrierTransform.localPosition = Vector3.zero;
        
        startPosition = MazePositionCentered(maze.Solution.StartCellPosition);
        endPosition = MazePositionCentered(maze.Solution.EndCellPosition);
        
        List<SegmentStruct> boundaryList = new List<SegmentStruct>();

        // Horizontal boundaries
        for (int y = -1; y < maze.Height; y++)
        {
            // The pass with y = -1 reads row 0's direction-1 walls and places them at y = 0. Every
            // other pass reads row y's direction-0 walls and places them on that row's upper line,
            // y + 1.
            int actualY = y;
            int offsetY = 1;
            int direction = 0;
            if (y < 0)
            {
                actualY = 0;
                offsetY = 0;
                direction = 1;   // Bottom edge
            }

            bool previousHasWall = false;
            int startX = 0;
            for (int x = 0; x < maze.Width; x++)
            {
                bool isLastInRow = (x == maze.Width - 1);
                var cell = maze.CellAt(x, actualY);
                
                bool hasWall         = cell.HasWall(direction);
                // A run opens at the first walled cell after a gap. It closes on the first gap
                // after it or at the row's last cell, so neighbouring walls become one segment.
                bool isNewSegment    = (hasWall && !previousHasWall);
                bool isLeavingSegment = ((previousHasWall || hasWall) && 
                                        (!hasWall || isLastInRow));

                if (isNewSegment)
                    startX = x;

                previousHasWall = hasWall;
                
                if (isLeavingSegment)
                {
                    // For example, walls at x = 1 and 2 in a width-4 row close at x = 3 with no
                    // wall, so finishX drops from 4 to 3, giving a segment from 1 to 3. A run
                    // reaching the last cell ends at x + 1, which is the row's far edge.
                    int finishX = x + 1;
                    if (!hasWall)
                        finishX--;

                    boundaryAdd(
                        boundaryList,
                        new Vector2(startX, actualY + offsetY),
                        new Vector2(finishX, actualY + offsetY)
                    );
                }
            }
        }
        
        // Vertical boundaries
        for (int x = -1; x < maze.Width; x++)
        {
            // This mirrors the horizontal scan. Column 0's direction-3 walls go at x = 0, and each
            // column's direction-2 walls go at x + 1.
            int actualX = x;
            int offsetX = 1;
            int direction = 2;
            if (x < 0)
            {
                actualX = 0;
                offsetX = 0;
                direction = 3;   // Left edge
            }

            bool previousHasWall = false;
            int startY = 0;
            for (int y = 0; y < maze.Height; y++)
            {
                bool isLastRow = (y == maze.Height - 1);
                var cell = maze.CellAt(actualX, y);
                
                bool hasWall         = cell.HasWall(direction);
                bool isNewSegment    = (hasWall && !previousHasWall);
                bool isLeavingSegment = ((previousHasWall || hasWall) && 
                                        (!hasWall || isLastRow));

                if (isNewSegment)
                    startY = y;

                previousHasWall = hasWall;
                
                if (isLeavingSegment)
                {
                    int finishY = y + 1;
                    if (!hasWall)
                        finishY--;

                    boundaryAdd(
                        boundaryList,
                        new Vector2(actualX + offsetX, startY),
                        new Vector2(actualX + offsetX, finishY)
                    );
                }
            }
        }
        
        // Barriers are instantiated only after both scans have finished collecting segments.
        foreach (var boundary in boundaryList)
            boundaryBuild(boundary);
        
        // The shadow layer is looked up after every build and given the default parallax manager
        // if one is found.
        shadowLayer = 
            GetComponentInChildren<ShadowLayerController>();

        if (shadowLayer != null)
            shadowLayer.ParallaxManager = DefaultParallaxManager;
    }

    /// <summary>
    /// Each maze is scored as its solution length plus five per possible mistake. For example, 40
    /// cells and 3 mistakes score 55. The first maze is kept on its first comparison because it is
    /// compared with itself, and ties keep the earlier maze, since only a strictly greater score
    /// replaces it.
    /// </summary>
    public void Build(Vector2 size, int w, int h, int bestOfCount)
    {
        maze = null;
        for (int i = 0; i < bestOfCount; i++)
        {
            Maze newMaze = new Maze(w, h);

            if (maze == null)
                maze = newMaze;

            var len = newMaze.Solution.CellPositionCount +
                      newMaze.Solution.PossibleMistakeCount * 5;

            var bestLen = maze.Solution.CellPositionCount +
                          maze.Solution.PossibleMistakeCount * 5;

            if (len > bestLen)
                maze = newMaze;
        }

        Build(size, maze);
    }
    
    private void boundaryAdd(List<SegmentStruct> boundaryList,
                             Vector2 from, Vector2 to)
    {
        SegmentStruct boundary;
        boundary = new SegmentStruct();
        boundary.From = from;
        boundary.To = to;
        
        boundaryList.Add(boundary);
    }
    
    /// <summary>
    /// Receives local positions from boundaryBuild. The instance is parented under
    /// barrierTransform, so Clear removes it. The prefab must carry a MazeBarrierController, whose
    /// Connect joins the two points.
    /// </summary>
    public virtual void AddBoundary(Vector3 fromPosition, Vector3 toPosition)
    {
        GameObject newBarrier = (GameObject)Object.Instantiate(
                                BarrierPrefab);
        newBarrier.name = "Barrier";
        newBarrier.transform.parent = barrierTransform;

        MazeBarrierController mazeBarrier =
            newBarrier.GetComponent<MazeBarrierController>();

        mazeBarrier.Connect(fromPosition, toPosition, 50f);
    }
    
    /// <summary>
    /// For example, corner (5, 3) with 2 by 2 cells becomes (10, 6, 0), the far corner of a 10 by 6
    /// maze.
    /// </summary>
    protected void boundaryBuild(SegmentStruct boundary)
    {
        // Transform to real-world coordinates
        float worldCellWidth = size.x / maze.Width;
        float worldCellHeight = size.y / maze.Height;
        
        Vector3 fromPosition = new Vector3(worldCellWidth * boundary.From.x,
                                           worldCellHeight * boundary.From.y,
                                           0.0f);
        Vector3 toPosition = new Vector3(worldCellWidth * boundary.To.x,
                                         worldCellHeight * boundary.To.y,
                                         0.0f);
                                         
        AddBoundary(fromPosition, toPosition);
    }
    
    /// <summary>
    /// Compares squared xy distances from point to the local positions of boundaryTransform
    /// children whose name matches obstacleName. The square root is taken once at the end. With no
    /// match, it returns the square root of the initial value.
    /// </summary>
    private float closestDistanceToObstacleNameFromPoint(string obstacleName,
                                                         Vector3 point)
    {
        float closestDistance = 4194304f;
        foreach (Transform obstacle in boundaryTransform)
        {
            if (obstacle.name != obstacleName)
                continue;
            
            Vector3 distVector = point - obstacle.localPosition;
            distVector.z = 0.0f;
            float distance = distVector.sqrMagnitude;
            
            if (distance < closestDistance)
                closestDistance = distance;
        }

        return Mathf.Sqrt(closestDistance);
    }

    public Maze Maze
    {
        get { return maze; }
        // Replacing the maze here does not rebuild the barriers. The cell helpers use the new
        // dimensions while the existing walls stay in place.
        set { maze = value; }
    }
    
    public Vector2 Dimensions
    {
        get { return new Vector2(maze.Width, maze.Height); }
    }
    
    public Vector2 Size
    {
        get { return size; }
    }

    public void ShadowLayerRemove()
    {
        // Requires a shadow layer found by the last Build; the destroy is deferred but the
        // reference is cleared at once.
        Object.Destroy(shadowLayer.gameObject);
        shadowLayer = null;
    }
    
    public ShadowLayerController ShadowLayer { get { return shadowLayer; } }

    /*
    ===============================================================================================
    Setup
    ===============================================================================================
    */

    protected virtual void initialize()
    {
        // Returns at once on later calls, so subclass overrides still run their setup only once.
        if (isInitialized)
            return;
        isInitialized = true;
    }

    protected virtual void Awake()
    {
        initialize();
    }
    
    public void StaticBatch(GameObject objectRoot)
    {
    }
}
