/*
 * Builds the rotary bridge tile: two bridge passes, each worked by a rotary switch whose required
 * turn and direction come from the adventure level. The exit is set to the position furthest from
 * the entry, the content is turned to face the entry side, and maze walls are added so the
 * walkable cells form bands linked at single gaps. Ground pieces get a random spin and depth, and
 * flowers and switch audio are wired up. Help guides the player to the first unfinished bridge,
 * then to the exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureRotaryBridgeTileController : AdventureTileEmptyController
{
    public static TileMetaDataStruct MetaData
    {
        get { return new TileMetaDataStruct(TileIdEnum.RotaryBridgeTileId, TileIdEnum.RotaryBridgeTileId, 1, LevelEnum.CopperLevel, false, true, true, null); }
    }

    public GameObject Sign;

    private RotaryBridgePassController pass1;
    private RotaryBridgePassController pass2;

    protected override void OnTileBuild()
    {
        // The level is used by its enum value: a value of 2 gives a factor of 0.4 and a minimum of
        // 360 + 720 × 0.4 = 648 degrees, so each step adds 144 degrees of required turning.
        float levelFactor = ((int)gameController.Adventure.Level) / 5.0f;
        float minimumDegrees = 360.0f + 720.0f * levelFactor;

        bool p1Clockwise = false;
        bool p2Clockwise = false;
        // Only the listed levels set directions; any other level leaves both flags false.
        switch (gameController.Adventure.Level)
        {
            case LevelEnum.WoodLevel: 
            case LevelEnum.CopperLevel:
                p1Clockwise = true;
                p2Clockwise = true;
                break;
            case LevelEnum.SilverLevel:
                p1Clockwise = true;
                p2Clockwise = false;
                break;
            case LevelEnum.PlatinumLevel:
                p1Clockwise = false;
                p2Clockwise = false;
                break;
            case LevelEnum.GoldLevel:
                p1Clockwise = false;
                p2Clockwise = true;
                break;
        }

        exitPosition = FurthestExitPosition(ExitSide, EntrySide, EntryPosition);

        base.OnTileBuild();

        Transform content = transform.FindChild("Content");
        // The content is laid out for a south entry, which needs no turn; each other side rotates
        // it about z so the layout meets the entry side.
        switch (EntrySide)
        {
            case TileSideEnum.NorthSide:
                content.Rotate(0, 0, 180);
                break;
            case TileSideEnum.SouthSide:
                content.Rotate(0, 0, 0);
                break;
            case TileSideEnum.EastSide:
                content.Rotate(0, 0, 90);
                break;
            case TileSideEnum.WestSide:
                content.Rotate(0, 0, -90);
                break;
        }

        pass1 = content.FindChild("Pass1").GetComponent<RotaryBridgePassController>();
        pass1.GameController = gameController;
        pass1.RequiredAngle = minimumDegrees;
        pass1.IsClockwise = p1Clockwise;

        pass2 = content.FindChild("Pass2").GetComponent<RotaryBridgePassController>();
        pass2.GameController = gameController;
        pass2.RequiredAngle = minimumDegrees;
        pass2.IsClockwise = p2Clockwise;

        //---
        // remove Ground near connecting exits
        //---
        MazeGenerator.Maze maze = mazeController.Maze;
        switch (EntrySide)
        {
            case TileSideEnum.SouthSide:
                // For each column, rows 1 and 3 get an east wall and a north wall, except the
                // north wall at x = 3 on row 1 and at x = 1 on row 3, so each band is reached only
                // through that one gap and the two gaps sit at different columns.
                for (int x = 0; x < maze.Width; x++)
                {
                    maze.AddWall(x, 1, MazeGenerator.EAST);
                    if (x != 3) maze.AddWall(x, 1, MazeGenerator.NORTH);
                    maze.AddWall(x, 3, MazeGenerator.EAST);
                    if (x != 1) maze.AddWall(x, 3, MazeGenerator.NORTH);
                }
                break;
            case TileSideEnum.NorthSide:
                // Mirror of the south case using south walls, with the same gap columns.
                for (int x = 0; x < maze.Width; x++)
                {
                    maze.AddWall(x, 1, MazeGenerator.EAST);
                    if (x != 3) maze.AddWall(x, 1, MazeGenerator.SOUTH);
                    maze.AddWall(x, 3, MazeGenerator.EAST);
                    if (x != 1) maze.AddWall(x, 3, MazeGenerator.SOUTH);
                }
                break;
            case TileSideEnum.WestSide:
                // The same pattern turned sideways: columns 1 and 3 get walls on every row, with
                // gaps at y = 1 and y = 3.
                for (int y = 0; y < maze.Height; y++)
                {
                    maze.AddWall(1, y, MazeGenerator.NORTH);
                    if (y != 1) maze.AddWall(1, y, MazeGenerator.EAST);
                    maze.AddWall(3, y, MazeGenerator.NORTH);
                    if (y != 3) maze.AddWall(3, y, MazeGenerator.EAST);
                }
                break;
            case TileSideEnum.EastSide:
                for (int y = 0; y < maze.Height; y++)
                {
                    maze.AddWall(1, y, MazeGenerator.NORTH);
                    if (y != 1) maze.AddWall(1, y, MazeGenerator.WEST);
                    maze.AddWall(3, y, MazeGenerator.NORTH);
                    if (y != 3) maze.AddWall(3, y, MazeGenerator.WEST);
                }
                break;
        }

        //---
        // rotate ground objects
        //---
        Transform ground = content.FindChild("Ground");
        foreach (Transform groundObject in ground)
        {
            // Random.Range with ints excludes the top value, so the spin is 0 to 359 degrees;
            // Translate moves along the object's own z by 0 to 1 unit, varying depth.
            groundObject.Rotate(0, 0, UnityEngine.Random.Range(0, 360));
            groundObject.Translate(0, 0, UnityEngine.Random.value);
        }

        EnvironmentFlowerController[] flowers = content.GetComponentsInChildren<EnvironmentFlowerController>();
        foreach (var flower in flowers)
        {
            flower.ParallaxManager = mazeController.DefaultParallaxManager;
        }
        pass1.GetComponentInChildren<AdventureSwitchRotaryController>().AudioManager = gameController.AudioManager;
        pass2.GetComponentInChildren<AdventureSwitchRotaryController>().AudioManager = gameController.AudioManager;
        ShadowLayerRemove();
    }

    public override IEnumerator ShowHelp()
    {
        // Guidance follows the passes in order: the first pass's bridge until it is switched, then
        // the second, then the exit.
        if (!pass1.IsCompleted)
        {
            Vector2 switchPosition = CellForWorldPosition(pass1.transform.FindChild("Bridge").position);
            yield return StartCoroutine(HelperPathShowTo(switchPosition));
        }
        else if (!pass2.IsCompleted)
        {
            Vector2 switchPosition = CellForWorldPosition(pass2.transform.FindChild("Bridge").position);
            yield return StartCoroutine(HelperPathShowTo(switchPosition));
        }
        else
        {
            yield return StartCoroutine(HelperPathShowTo(ExitPosition));
        }
    }
}
