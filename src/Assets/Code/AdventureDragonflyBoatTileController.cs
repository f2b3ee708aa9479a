/*
 * This builds the pond tile. Maze difficulty comes from the adventure level, and a pond maze is
 * generated between a random column on the first row and one on the last row. The dock start, the
 * boat and the dock end are then slid along x to line up with the solution's end cells. The
 * content is rotated for the entry side, the base tile is built, and the base maze's background
 * plus any grass patches that overlap the water are removed. ShowHelp picks its hint from the
 * boat's state: the route to the dock before boarding, the route through the maze until exit, then
 * the route to the tile exit.
 */
using System;
using System.Collections;
using UnityEngine;

public class AdventureDragonflyBoatTileController : AdventureTileEmptyController {
  private const int kPondMazeWidth = 6;
  private const int kPondMazeHeight = 5;

  public AdventureDragonflyBoatController Boat;

  public MazeController PondMaze;

  /// <summary>
  /// The 999 is only the starting value. OnTileBuild replaces it before any maze is made.
  /// </summary>
  private int levelingMaxSolutionCount = 999;

  public static TileMetaDataStruct MetaData {
    get { return new TileMetaDataStruct(TileIdEnum.DragonflyBoatTileId,
                                        TileIdEnum.DragonflyBoatTileId,
                                        1,
                                        LevelEnum.NONE,
                                        false,
                                        true,
                                        true,
                                        null); }
  }
  
  protected override void OnTileBuild() {
    // f is the level divided by 5, clamped to 0..1, giving a count of 5 + 22f truncated. Level 0
    // gives 5, level 2 gives 13 (13.8), and level 5 or higher gives 27.
    float f = Mathf.Clamp01((float)gameController.Adventure.Level / 5.0f);
    levelingMaxSolutionCount = (int)(5.0f  + 22.0f * f);

    // make an acutal maze
    MazeGenerator.CellPosition StartPosition = new MazeGenerator.CellPosition(UnityEngine.Random.Range(1, kPondMazeWidth - 1), 0);
    // Random.Range with integers excludes its upper bound, so both columns fall in 1..4 and avoid
    // the edge columns of the 6-wide maze. The start lies on row 0 and the end on row 4.
    MazeGenerator.CellPosition EndPosition = new MazeGenerator.CellPosition(UnityEngine.Random.Range(1, kPondMazeWidth - 1), kPondMazeHeight - 1);
    
    MazeGenerator.Maze Maze = MazeFactory.CreateLongest(StartPosition, EndPosition, levelingMaxSolutionCount, 20);
    
    Maze.KnockDownOuterWalls();
    
    PondMaze.Build(new Vector2(5000, 3500), Maze);
    
    Transform ContentTransform = transform.FindChild("Content");

    // align to solution start
    Vector3 Local = ContentTransform.InverseTransformPoint(PondMaze.PositionOfCell(Maze.Solution.StartCellPosition.x,
                                                                                   Maze.Solution.StartCellPosition.y));
    
    Transform DockStartTransform = transform.FindChild("Content/DockStart");

    // Only x is replaced, so the dock keeps its authored y and depth while sitting over the start
    // cell's column.
    Vector3 DockStartLocation = DockStartTransform.localPosition;
    DockStartLocation.x = Local.x;
    DockStartTransform.localPosition = DockStartLocation;
    
    Transform BoatTransform = transform.FindChild("Content/Boat");

    // The boat gets the same x as the dock start, so it waits at the maze entrance.
    Vector3 BoatLocation = BoatTransform.localPosition;
    BoatLocation.x = Local.x;
    BoatTransform.localPosition = BoatLocation;
    
    // align to solution end
    Vector3 End = ContentTransform.InverseTransformPoint(PondMaze.PositionOfCell(Maze.Solution.EndCellPosition.x,
                                                                                 Maze.Solution.EndCellPosition.y));
    
    Transform DockEndTransform = transform.FindChild("Content/DockEnd");

    Vector3 DockEndLocation = DockEndTransform.localPosition;
    DockEndLocation.x = End.x;
    DockEndTransform.localPosition = DockEndLocation;
    
    // Turning every maze collider into a non-trigger makes them give physical collisions instead
    // of trigger events.
    Collider[] colliders = PondMaze.GetComponentsInChildren<Collider>();
    foreach (Collider c in colliders) {
      c.isTrigger = false;
    }

    // The docks and boat were aligned in Content-local coordinates, so this rotation about z
    // carries them along. The south side is the unrotated layout.
    switch (EntrySide) {
    case TileSideEnum.NorthSide:
      ContentTransform.Rotate(0, 0, 180);
      break;
    case TileSideEnum.SouthSide:
      ContentTransform.Rotate(0, 0, 0);
      break;
    case TileSideEnum.EastSide:
      ContentTransform.Rotate(0, 0, 90);
      break;
    case TileSideEnum.WestSide:
      ContentTransform.Rotate(0, 0, -90);
      break;
    }

    // The exit position is set before base.OnTileBuild runs.
    exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

    base.OnTileBuild();

    // destroy the background... since it only goes half way we would otherwise be able to see
    // the underlying tile.
    Transform backgroundTransform = mazeController.transform.FindChild("Background");

    if (backgroundTransform != null) {
      Destroy(backgroundTransform.gameObject);
    }

    // destroy all patches that would intersect the water
    Bounds WaterBounds = ContentTransform.FindChild("Water/Surfacewater").renderer.bounds;
    Vector3 WaterBoundsCenter = WaterBounds.center;

    tk2dSprite[] Sprites = mazeController.GetComponentsInChildren<tk2dSprite>();
    for (int i = 0; i < Sprites.Length; i++) {
      if (Sprites[i].name == "Patch") {
        Bounds PatchBounds = Sprites[i].renderer.bounds;
        Vector3 PatchBoundsCenter = PatchBounds.center;
        // Moving the patch centre to the water's z makes the depth ranges always overlap, so
        // Intersects effectively tests only the x/y overlap.
        PatchBoundsCenter.z = WaterBoundsCenter.z;
        PatchBounds.center = PatchBoundsCenter;
        
        if (PatchBounds.Intersects(WaterBounds)) {
          Destroy(Sprites[i].gameObject);
        }
      }
    }

    ShadowLayerRemove();
  }

  public override IEnumerator ShowHelp() {
    // The first branch, before the boat is boarded, runs a curved hint from the bug to the dock
    // start.
    if (Boat.HasEntered == false) {
      Vector3[] path = new Vector3[3];

      Transform dockStart = transform.FindChild("Content/DockStart");

      path[0] = gameController.Bug.transform.position;      
      // The middle point, 350 units down the dock's local y, bends the hint curve so it approaches
      // the dock from in front.
      path[1] = dockStart.TransformPoint(new Vector3(0, -350, 0));      
      path[2] = dockStart.transform.position;

      path = PathController.EqualizeBezierPath(path, 100);
      
      yield return StartCoroutine(HelperPathShow(path, -30));
    } else if (Boat.HasExited == false) {
      Vector2 endCell = new Vector2(PondMaze.Maze.Solution.EndCellPosition.x, PondMaze.Maze.Solution.EndCellPosition.y);
      // This call is not yielded, so ShowHelp returns at once while the maze hint toward the
      // solution's end cell plays on.
      StartCoroutine(HelperPathShowTo(PondMaze, endCell, -30, false));
    } else {
      // This local hides the exitPosition field and holds the world position of the tile's exit
      // cell for the final straight hint.
      Vector3 exitPosition = CellPosition(ExitPosition.X, ExitPosition.Y);

      Vector3[] path = new Vector3[2];
      
      path[0] = gameController.Bug.transform.position;      
      path[1] = exitPosition;

      path = PathController.EqualizeBezierPath(path, 100);
      
      yield return StartCoroutine(HelperPathShow(path, -30));
    }
  }
}
