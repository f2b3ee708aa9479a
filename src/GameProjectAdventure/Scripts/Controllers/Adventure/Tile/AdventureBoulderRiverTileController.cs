/*
 * Builds a river tile by turning the Content child to face the entry side and placing boulders and
 * holes under it. It picks well-spread spots along two paths, then adds south walls to the top
 * maze row and places the entry sign. randomSpacedPoints spreads the spots: it takes one random
 * point, then keeps adding whichever remaining point lies farthest from its nearest chosen one.
 * While the river is not blocked, ShowHelp draws a route from the bug past the nearest free
 * boulder, steering clear of other boulders and holes. Once it is blocked, ShowHelp shows a maze
 * path to the exit instead. BoulderApproached plays its narration only once per tile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdventureBoulderRiverTileController : AdventureTileEmptyController {

    public static TileMetaDataStruct MetaData {
        get { return new TileMetaDataStruct(TileIdEnum.BoulderRiverTileId, TileIdEnum.BoulderRiverTileId, 1, LevelEnum.PlatinumLevel, false, true, true); }
    }

    public AdventureBoulderRiverRiverController River;
    public GameObject BoulderPrefab;
    public GameObject HolePrefab;

    public AdventureSignController Sign;

    protected Transform contentTransform;

    protected AdventureBoulderRiverBoulderController[] boulders;
    protected AdventureBoulderRiverHoleController[] holes;
    
    private bool hasNarrated = false;

    protected override void OnTileBuild() {
        // exitPosition is assigned before base.OnTileBuild is called.
        exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

        base.OnTileBuild();

        // Holes grow with the adventure level and there is always one more boulder than holes; a
        // Level value of 3 gives 5 holes and 6 boulders.
        int holesCount = 2 + (int)gameController.Adventure.Level;
        int boulderCount = holesCount + 1;

        // Content is rotated before the BoulderPoints and HolePoints paths beneath it are read,
        // and every spawned boulder and hole is parented to it. A south entry leaves the layout
        // unrotated, north turns it 180 degrees, east 90 and west -90.
        contentTransform = transform.FindChild("Content");
        switch (EntrySide) {
            case TileSideEnum.NorthSide:
                contentTransform.Rotate(0, 0, 180);
                break;
            case TileSideEnum.SouthSide:
                contentTransform.Rotate(0, 0, 0);
                break;
            case TileSideEnum.EastSide:
                contentTransform.Rotate(0, 0, 90);
                break;
            case TileSideEnum.WestSide:
                contentTransform.Rotate(0, 0, -90);
                break;
        }

        PathController boulderPointsPath = transform.FindChild("Content/BoulderPoints").GetComponent<PathController>();
        Vector3[] boulderPoints = boulderPointsPath.Points(-200);
        // The points array must not be empty, because the first pick indexes it directly.
        boulderPoints = randomSpacedPoints(boulderPoints, boulderCount);
        boulders = new AdventureBoulderRiverBoulderController[boulderCount];
        for (int boulderIndex = 0; boulderIndex < boulderPoints.Length; boulderIndex++) {
			Vector3 point = boulderPoints[boulderIndex];
	        GameObject boulder = Instantiate(BoulderPrefab) as GameObject;
	        boulder.transform.parent = contentTransform;
	        boulder.transform.position = point;
	        boulders[boulderIndex] = boulder.GetComponent<AdventureBoulderRiverBoulderController>();
			// Only boulders get this back-reference to the tile; holes do not.
			boulders[boulderIndex].TileController = this;
		}

        PathController holePointsPath = transform.FindChild("Content/HolePoints").GetComponent<PathController>();
        Vector3[] holePoints = holePointsPath.Points(-20);
        holePoints = randomSpacedPoints(holePoints, holesCount);
        holes = new AdventureBoulderRiverHoleController[holesCount];
        for (int holeIndex = 0; holeIndex < holePoints.Length; holeIndex++) {
			Vector3 point = holePoints[holeIndex];
	        GameObject hole = Instantiate(HolePrefab) as GameObject;
	        hole.transform.parent = contentTransform;
	        hole.transform.position = point;
	        holes[holeIndex] = hole.GetComponent<AdventureBoulderRiverHoleController>();
		}

        // Puts a south wall on every top-row cell except column 0; with a width of 5 that is
        // columns 1 to 4.
        for (int xIndex = 1; xIndex < mazeController.Maze.Width; xIndex++) {
            mazeController.Maze.AddWall(xIndex, mazeController.Maze.Height - 1, MazeGenerator.kSouthWall);
        }

        PlaceEntrySign(Sign, CellPosition(EntryPosition), CellAt(EntryPosition), EntrySide);

        ShadowLayerRemove();
    }

    /// <summary>
    /// Greedy farthest-point choice in the XY plane. Example: points at x = 0, 100, 200, 300, 400
    /// with count 3 and a random first pick of 100. The next pick is 400, whose nearest chosen
    /// point is 300 away. Then 0, 200 and 300 all tie at 100, and the first in array order, 0,
    /// wins, giving [100, 400, 0]. If every point is already chosen, Vector3.zero is appended
    /// instead.
    /// </summary>
    private Vector3[] randomSpacedPoints(Vector3[] points, int count) {
        List<Vector3> randomSpacedPoints = new List<Vector3>();
        randomSpacedPoints.Add(points[Random.Range(0, points.Length)]);
        for (int randomSpacedPointsIndex = 1; randomSpacedPointsIndex < count; randomSpacedPointsIndex++) {
            // -1 means no candidate has been scored yet in this round.
            float greatestRandomSpacedDistance = -1;
            Vector3 greatestRandomSpacedPoint = Vector3.zero;
            for (int pointIndex = 0; pointIndex < points.Length; pointIndex++) {
                Vector3 point = points[pointIndex];
                float closestRandomSpacedDistance = -1;
                bool isInRandomSpacedPoints = false;
                // Exact Equals comparison, so only identical vectors count as already chosen.
                foreach (var randomSpacedPoint in randomSpacedPoints) {
                    if (randomSpacedPoint.Equals(point)) {
                        isInRandomSpacedPoints = true;
                        break;
                    }
                }
                if (!isInRandomSpacedPoints) {
                    foreach (var randomSpacedPoint in randomSpacedPoints) {
                        if (!randomSpacedPoint.Equals(point)) {
                            Vector3 offset = randomSpacedPoint - point;
                            // Z is dropped so spacing is measured on the tile plane only.
                            offset.z = 0;
                            float distance = offset.magnitude;
                            if (closestRandomSpacedDistance == -1 || distance < closestRandomSpacedDistance) {
                                closestRandomSpacedDistance = distance;
                            }
                        } else {
                            isInRandomSpacedPoints = true;
                        }
                    }
                    // Strict greater-than keeps the earliest point in array order when distances
                    // tie.
                    if (greatestRandomSpacedDistance == -1 || closestRandomSpacedDistance > greatestRandomSpacedDistance) {
                        greatestRandomSpacedDistance = closestRandomSpacedDistance;
                        greatestRandomSpacedPoint = point;
                    }
                }
            }
            randomSpacedPoints.Add(greatestRandomSpacedPoint);
        }

        return randomSpacedPoints.ToArray();
    }
    
    /// <summary>
    /// Both branches end by running a helper coroutine that displays a path, and the caller waits
    /// for it to finish.
    /// </summary>
    public override IEnumerator ShowHelp() {
        if (!River.IsBlocked) {
            float closestDistance = 0;
            AdventureBoulderController boulder = null;
            foreach (AdventureBoulderController testBoulder in boulders) {
                // Kinematic boulders are left out, both as the target and, below, as obstacles.
                if (testBoulder.rigidbody.isKinematic) {
                    continue;
                }
                Vector3 offset = testBoulder.transform.position - GameController.Bug.transform.position;
                offset.z = 0;
                float distance = offset.magnitude;
                // A closestDistance of 0 doubles as "nothing picked yet", so the first free
                // boulder is always taken.
                if (distance < closestDistance || closestDistance == 0) {
                    boulder = testBoulder;
                    closestDistance = distance;
                }
            }
            
            Vector3 gridLowerLeftLocalPosition = new Vector3(-2100, -2100, 0);
            Vector2 gridSize = new Vector2(4200, 3400);
            Vector2 gridSpacing = new Vector2(100, 100);
            Vector3[] navigationGrid = PathController.NavigationGridCreate(gridLowerLeftLocalPosition, gridSize, gridSpacing);
            List<Vector3> avoidLocalPositions = new List<Vector3>();
            foreach (AdventureBoulderController testBoulder in boulders) {
                // The chosen boulder is not an obstacle, so the search can start from its own
                // position.
                if (!testBoulder.Equals(boulder) && !testBoulder.rigidbody.isKinematic) {
                    avoidLocalPositions.Add(new Vector3(testBoulder.transform.localPosition.x, testBoulder.transform.localPosition.y, 0));
                }
            }
            // Grid points within 150 of other free boulders are removed; holes below get the wider
            // radius of 400.
            navigationGrid = PathController.NavigationGridRemoveNear(navigationGrid, avoidLocalPositions.ToArray(), 150);
            avoidLocalPositions = new List<Vector3>();
            foreach (AdventureBoulderRiverHoleController testHole in holes) {
                avoidLocalPositions.Add(new Vector3(testHole.transform.localPosition.x, testHole.transform.localPosition.y, 0));
            }
            navigationGrid = PathController.NavigationGridRemoveNear(navigationGrid, avoidLocalPositions.ToArray(), 400);

            // The bug is converted into Content's local space so it matches the boulder
            // localPositions and the grid.
            Vector3 bugPosition = contentTransform.InverseTransformPoint(gameController.Bug.transform.position);
            Vector3 boulderPosition = new Vector3(boulder.transform.localPosition.x, boulder.transform.localPosition.y, 0);
            // The goal shares the boulder's x and sits at y 1300 in Content space, so Content's
            // rotation carries it with the entry side.
            Vector3 distantPosition = new Vector3(boulderPosition.x, 1300, 0);
            Vector3[] path = PathController.NavigationGridFindPath(navigationGrid, boulderPosition, distantPosition, 0);
            // Prepending the bug makes the route run bug, then boulder, then onward to the goal.
            path = PathController.AddPositionToStartOfPath(path, bugPosition);
            path = PathController.EqualizeBezierPath(path, 100);
            path = PathController.ModifyPath(path, 0, path.Length - 1);
            // The path is converted back to world space for display.
            for (int pathIndex = 0; pathIndex < path.Length; pathIndex++) {
                path[pathIndex] = contentTransform.TransformPoint(path[pathIndex]);
            }

            yield return StartCoroutine(HelperPathShow(path));
        } else {
            // Only a south entry changes the maze, by adding south walls to columns 1 to 4 of row
            // 4 before the exit path is shown; the other sides add nothing.
            switch (EntrySide) {
                case TileSideEnum.NorthSide:
                break;
                case TileSideEnum.SouthSide:
                    mazeController.Maze.AddWall(4, 4, MazeGenerator.kSouthWall);
                    mazeController.Maze.AddWall(3, 4, MazeGenerator.kSouthWall);
                    mazeController.Maze.AddWall(2, 4, MazeGenerator.kSouthWall);
                    mazeController.Maze.AddWall(1, 4, MazeGenerator.kSouthWall);
                break;
                case TileSideEnum.EastSide:
                break;
                case TileSideEnum.WestSide:
                break;
            }

            Vector2 endCell = new Vector2(ExitPosition.X, ExitPosition.Y);
            yield return StartCoroutine(HelperPathShowTo(endCell));
        }
    }

    public void BoulderApproached() {
        if (!hasNarrated) {
            StartCoroutine(NarrationController.Manager.BoulderPush(0.25f));
            hasNarrated = true;
        }
    }

}
