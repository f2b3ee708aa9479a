/*
 * Builds the opening tile of an adventure as a 5 by 5 maze with every wall knocked down and its
 * exit on the east side at position (4, 0). It then removes the maze's Background child and the
 * shadow layer. Awake builds the tile at once and disables its transition controller.
 */
using System;
using static MazeGenerator;

public class AdventureEntryTileController : AdventureTileController 
{
    public void Awake()
    {
        base.Awake();
        Build();
        transitionController.IsEnabled = false;
    }

    protected override void OnTileBuild()
    {
        Maze maze = new Maze(5, 5);
        maze.KnockDownAllWalls();
        mazeController.Build(new UnityEngine.Vector2(5120f, 5120f), maze);
        
        ExitSide = TileSideEnum.EastSide;
        exitPosition = new TilePositionStruct(4, 0);

        base.OnTileBuild();
        
        // A maze without a Background child is left as it is.
        UnityEngine.Transform background = mazeController.transform.FindChild("Background");
        if (background != null)
        {
            UnityEngine.Object.Destroy(background.gameObject);
        }
        ShadowLayerRemove();
    }
}
