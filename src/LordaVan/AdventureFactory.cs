/*
 * Builds Adventure objects: a path of tiles on a small grid, where each tile has an entry side, an
 * exit side and metadata. CreateAdventure sends the four maze activities to their own builders.
 * Each of those picks a list of icon tags for the level, lays one tile per tag along a random
 * short path from windShort, and sizes the grid from that path with configurationSize. Every other
 * activity gets a path from windShort or from the spiral in wind, chosen by the numeric level, and
 * then define fills each tile from a pool of metadata. That pool comes from TileMetaData, which
 * LoadTileMetaData fills once by reflection; candidates are weighted by repeat count,
 * TileHistoryController history and random jitter, and lower weights are placed first.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Has no instance state; the only shared state is TileMetaData, which define and MetaDataForTileId
/// read.
/// </summary>
public static class AdventureFactory {
    
    #region private static constants
    
    /// <summary>
    /// Added to a pooled copy's weight once for each earlier copy of the same metadata in define,
    /// so the second copy starts 2 higher than the first and the third 4 higher.
    /// </summary>
    private const float kRepeatWeightFactor = 2f;
    /// <summary>
    /// Multiplies the value from TileHistoryController.TileHistoryWeight for the tile id before
    /// define adds it to each pooled copy's weight.
    /// </summary>
    private const float kHistoryWeightFactor = 2f;
    
    #endregion
    
    #region class static public methods
    
    /// <summary>
    /// Null until LoadTileMetaData runs, then one entry per AdventureTileController subclass with a
    /// MetaData property. MetaDataForTileId iterates it without a null check, so it must be loaded
    /// first.
    /// </summary>
    public static List<TileMetaDataStruct> TileMetaData   = null;
    
    /// <summary>
    /// Has to be called once, before using the tile meta data properties in FactoryTileClasses.
    /// </summary>
    public static void LoadTileMetaData()
    {
        // The null check makes the reflection scan run at most once; later calls, including the
        // one in define, return at once.
        if (TileMetaData != null) return;
        
        TileMetaData = new List<TileMetaDataStruct>();
        
        Type subclassType = typeof(AdventureTileController);
        
        // Only types in the assembly that contains this class are scanned; IsSubclassOf also
        // matches indirect subclasses but not AdventureTileController itself.
        foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
        {
            if (type.IsSubclassOf(subclassType))
            {
                // GetProperty by name alone finds only public properties; a subclass without one
                // is skipped instead of raising an error.
                PropertyInfo metadataProperty = type.GetProperty("MetaData");
                
                if (metadataProperty != null)
                {
                    // Passing null as the target reads the property statically, so each subclass's
                    // MetaData has to be static for this read to succeed.
                    TileMetaDataStruct temp = (TileMetaDataStruct)metadataProperty.GetValue(null, null);
                    // The subclass name overwrites whatever Name the property returned, before the
                    // copy is added.
                    temp.Name = type.Name;
                    TileMetaData.Add(temp);
                }
            }
        }
    }
    
    /// <summary>
    /// Gets the meta data for the tile by matching on the tile ID.
    /// </summary>
    /// <returns>
    /// The meta data for tile id.
    /// </returns>
    /// <param name='tileId'>
    /// Tile id.
    /// </param>    
    public static TileMetaDataStruct MetaDataForTileId(TileIdEnum tileId)
    {
        // Linear search in load order; if two subclasses report the same Id, the first one found
        // wins.
        foreach (TileMetaDataStruct mdata in TileMetaData)
        {
            if (mdata.Id == tileId)
                return mdata;
        }
        
        // An id with no match returns a default-constructed struct, so callers get empty metadata
        // instead of an exception.
        return new TileMetaDataStruct();
    }

    /// <summary>
    /// Level is used both as a LevelEnum and, in the switch below, as its integer value 1 to 5.
    /// </summary>
    public static Adventure CreateAdventure(ActivityEnum activity, LevelEnum level)
    {
        // The four maze activities return early from their own builders and never reach define, so
        // their tiles carry only the fixed maze metadata and tag.
        if      (activity == ActivityEnum.ColorMaze)     return createColorMazeAdventure(level);
        else if (activity == ActivityEnum.LetterMaze)    return createLetterMazeAdventure(level);
        else if (activity == ActivityEnum.NumberMaze)    return createNumberMazeAdventure(level);
        else if (activity == ActivityEnum.TraceMaze)     return createTraceMazeAdventure(level);
        
        // The 3 by 2 dimensions set here are a default that the level cases below overwrite.
        Adventure adventure   = new Adventure();
        adventure.Activity    = activity;
        adventure.Level       = level;
        adventure.DimensionX  = 3;
        adventure.DimensionY  = 2;
        		
		// Levels 1 and 2 use a random short path of 4 or 5 tiles and take the grid size from its
		// bounding box. Levels 3 to 5 use the spiral on a fixed 3x2, 4x2 or 3x3 grid.
		switch((int)level)
		{
		// windShort(4) picks one of seven four-tile layouts, so the grid comes out 4x1, 3x2 or 2x2
		// depending on the draw.
		case 1: adventure.Tiles = windShort(4);
				TilePositionStruct size = configurationSize(adventure.Tiles);
				adventure.DimensionX  = size.X;
				adventure.DimensionY  = size.Y;
				break;
			
		// windShort(5) has a single fixed layout, from (0,0) to (3,1), so this level always ends
		// up 4x2.
		case 2: adventure.Tiles = windShort(5);
				size = configurationSize(adventure.Tiles);
				adventure.DimensionX  = size.X;
				adventure.DimensionY  = size.Y;
				break;
			
		// For the spiral the dimensions are set first, because wind needs them to size the path
		// and bound it.
		case 3: adventure.DimensionX = 3;
				adventure.DimensionY = 2;
				adventure.Tiles = wind(adventure.DimensionX, adventure.DimensionY);
				break;
			
		case 4: adventure.DimensionX = 4;
				adventure.DimensionY = 2;
				adventure.Tiles = wind(adventure.DimensionX, adventure.DimensionY);
				break;
			
		case 5: adventure.DimensionX = 3;
				adventure.DimensionY = 3;
				adventure.Tiles = wind(adventure.DimensionX, adventure.DimensionY);
				break;
		}
		
		adventure.StartPosition = new TilePositionStruct(0, 0);		
		
        // define runs last because it reads each tile's entry and exit sides to choose metadata,
        // so the path must already be wound.
        define(level, ref adventure.Tiles);
        
        return adventure;
    }
    
    #endregion

    #region class private static methods
        
    /// <summary>
    /// Walks an inward spiral: right along Y=0, up the right column, back along the top row, down
    /// the left column, then repeats inside shrinking edges. Example 3x2:
    /// (0,0),(1,0),(2,0),(2,1),(1,1),(0,1). A second pass then derives the sides from neighbouring
    /// cells.
    /// </summary>
    private static TileConfigurationStruct[] wind(int dimensionX, int dimensionY)
    {
        int count   = dimensionX * dimensionY;
        int index   = 0;
        
        TileConfigurationStruct[] winding   = new TileConfigurationStruct[count];
        
        TileConfigurationStruct position    = new TileConfigurationStruct();
        position.X                          = 0;
        position.Y                          = 0;
        
        // The four edges bound the unvisited ring; each one moves inward right after the leg that
        // ran along it, so the next lap stays inside.
        int ledge   = 0;
        int redge   = dimensionX - 1;
        int tedge   = 0;
        int bedge   = dimensionY - 1;
        
        // The origin is stored before the loop, so each leg starts one step past the current
        // position.
        winding[index++] = position;
        
        // A 3x3 grid needs two laps; the counter stops the loop after ten laps, and any cells not
        // reached by then keep default values.
        int runaway = 0;
        
        while (index < count && runaway++ < 10)
        {
            //go right
            for (int x = position.X + 1; x <= redge; x++)
            {
                position.X = x;
                // The legs keep moving position after the array is full; this guard only stops the
                // writes, so the last lap can walk on without overflowing the array.
                if (index < count)
                    winding[index++] = position;
            }
            tedge++;
            
            //go up
            for (int y = position.Y + 1; y <= bedge; y++)
            {
                position.Y = y;
                if (index < count)
                    winding[index++] = position;
            } 
            redge--;

            //go left
            for (int x = position.X - 1; x >= ledge; x--)
            {
                position.X = x;
                if (index < count)
                    winding[index++] = position;
            }
            bedge--;
            
            //go down
            for (int y = position.Y - 1; y >= tedge; y--)
            {
                position.Y = y;
                if (index < count)
                    winding[index++] = position;
            } 
            ledge++;
        }
        
        // Entry is the side facing the previous cell and exit the side facing the next one. In
        // 3x2, tile (2,0) has previous (1,0), so its entry is West; its next cell is (2,1), so its
        // exit is North.
        for (int i = 0; i < count; i++)
        {
            TileSideEnum entry  = TileSideEnum.UnknownSide;
            TileSideEnum exit   = TileSideEnum.UnknownSide;
            
            if (i > 0)
            {
                // Neighbouring spiral cells differ in exactly one coordinate, so a changed X means
                // a horizontal step and otherwise the step is vertical.
                if (winding[i-1].X != winding[i].X)
                {
                    if (winding[i-1].X < winding[i].X)
                        entry = TileSideEnum.WestSide;
                    else
                        entry = TileSideEnum.EastSide;
                }
                else
                {
                    // Y grows northward here, matching sideToNextTile: a previous cell with a
                    // smaller Y means the tile was entered from the south.
                    if (winding[i-1].Y < winding[i].Y)
                        entry = TileSideEnum.SouthSide;
                    else
                        entry = TileSideEnum.NorthSide;
                }
            }
            
            // The last tile has no next cell and keeps UnknownSide as its exit.
            if (i < winding.Length-1)
            {
                if (winding[i+1].X != winding[i].X)
                {
                    if (winding[i+1].X < winding[i].X)
                        exit = TileSideEnum.WestSide;
                    else
                        exit = TileSideEnum.EastSide;
                }
                else
                {
                    if (winding[i+1].Y < winding[i].Y)
                        exit = TileSideEnum.SouthSide;
                    else
                        exit = TileSideEnum.NorthSide;
                }
            }
            
            // The first tile has no previous cell, so its entry is fixed to West.
            if (i == 0)
                entry = TileSideEnum.WestSide;

            // The element is read, given its two sides and stored back into the array.
            TileConfigurationStruct updating    = winding[i];

            updating.EntrySide                  = entry;
            updating.ExitSide                   = exit;
            
            winding[i]      = updating;
        }
        
        return winding;
    }

    /// <summary>
    /// Copies the list into an array, then swaps each index in turn with an index drawn from 0 to
    /// Count-1 (Unity's int Range excludes the upper bound). An empty list gives an empty array.
    /// </summary>
    private static AdventureTileController[] randomizeArray(List<AdventureTileController> list)
    {
        AdventureTileController[] array = new AdventureTileController[list.Count];
        
        for (int i = 0; i < array.Length; i++)
            array[i] = list[i];
        
        for (int i = 0; i < array.Length; i++)
        {
            int rando = UnityEngine.Random.Range(0, array.Length);
            
            if (rando != i)
            {
                var temp = array[i];
                array[i] = array[rando];
                array[rando] = temp;
            }
        }
        
        return array;
    }

    /// <summary>
    /// Same swap pass as randomizeArray, applied to the sequence 0..count-1, so the result is a
    /// permutation of those indices; count 0 yields an empty array.
    /// </summary>
    private static int[] randomIndexArray(int count)
    {
        int[] array = new int[count];
        
        for (int i = 0; i < count; i++)
            array[i] = i;
        
        for (int i = 0; i < count; i++)
        {
            int rando = UnityEngine.Random.Range(0, count);
            
            if (rando != i)
            {
                var temp = array[i];
                array[i] = array[rando];
                array[rando] = temp;
            }
        }
        
        return array;
    }

    /// <summary>
    /// The tile count equals the number of tags for the level, two at every level here, and each
    /// tile takes the tag at its path index.
    /// </summary>
    private static Adventure createColorMazeAdventure(LevelEnum level)
    {
        string[] tags   = null;
        
        // Only the five named levels assign tags; each array gives, in path order, the icon tag
        // for one tile.
        switch(level)
        {
            case LevelEnum.WoodLevel:    tags = new string[] { "icon-tile-ColorMaze"  , "icon-tile-ColorMaze" }; break;
            case LevelEnum.CopperLevel:  tags = new string[] { "icon-tile-ColorMaze"  , "icon-tile-ColorMaze2" }; break;
            case LevelEnum.SilverLevel:  tags = new string[] { "icon-tile-ColorMaze2" , "icon-tile-ColorMaze2" }; break;
            case LevelEnum.PlatinumLevel:tags = new string[] { "icon-tile-ColorMaze2" , "icon-tile-ColorMaze3" }; break;
            case LevelEnum.GoldLevel:    tags = new string[] { "icon-tile-ColorMaze3" , "icon-tile-ColorMaze3" }; break;
        }
        
        Adventure adventure                              = new Adventure();
        adventure.Activity                               = ActivityEnum.ColorMaze;
        adventure.Level                                  = level;

        // Each of the four maze builders sets the start to (0,1), whichever layout windShort drew.
        adventure.StartPosition                          = new TilePositionStruct(0, 1);

        // windShort returns positions and sides; configurationSize then turns the largest X and Y
        // into the grid dimensions.
        adventure.Tiles                                  = windShort(tags.Length);
        TilePositionStruct size                          = configurationSize(adventure.Tiles);
        adventure.DimensionX                             = size.X;
        adventure.DimensionY                             = size.Y;
        
        for (int i = 0; i < adventure.Tiles.Length; i++)
        {
            TileConfigurationStruct item    = adventure.Tiles[i];
            // Both id arguments are the maze tile id; the rest are zero, LevelEnum.NONE, three
            // false flags and null. The tag is set separately on the next line.
            item.MetaData                   = new TileMetaDataStruct(TileIdEnum.ColorMazeTileId, TileIdEnum.ColorMazeTileId, 0, LevelEnum.NONE, false, false, false, null);
            item.MetaData.Tag               = tags[i];
            // The changed copy is written back so the array element keeps the metadata and tag.
            adventure.Tiles[i] = item;
        }
        
        return adventure;
    }

    private static Adventure createLetterMazeAdventure(LevelEnum level)
    {
        string[] tags   = null;
        
        switch(level)
        {
            case LevelEnum.WoodLevel:    tags = new string[] { "icon-tile-LetterMaze"  , "icon-tile-LetterMaze" }; break;
            case LevelEnum.CopperLevel:  tags = new string[] { "icon-tile-LetterMaze2" , "icon-tile-LetterMaze2" }; break;
            case LevelEnum.SilverLevel:  tags = new string[] { "icon-tile-LetterMaze"  , "icon-tile-LetterMaze2" }; break;
            case LevelEnum.PlatinumLevel:tags = new string[] { "icon-tile-LetterMaze"  , "icon-tile-LetterMaze3" }; break;
            // Gold is the only letter level with three tags, so its path has three tiles and uses
            // one of the five three-tile layouts.
            case LevelEnum.GoldLevel:    tags = new string[] { "icon-tile-LetterMaze"  , "icon-tile-LetterMaze2" , "icon-tile-LetterMaze3" }; break;
        }
        
        Adventure adventure                              = new Adventure();
        adventure.Activity                               = ActivityEnum.LetterMaze;
        adventure.Level                                  = level;
        
        adventure.StartPosition                          = new TilePositionStruct(0, 1);
        
        adventure.Tiles                                  = windShort(tags.Length); 		 
        TilePositionStruct size                          = configurationSize(adventure.Tiles);
        adventure.DimensionX                             = size.X;
        adventure.DimensionY                             = size.Y;
        
        for (int i = 0; i < adventure.Tiles.Length; i++)
        {
            TileConfigurationStruct item    = adventure.Tiles[i];
            item.MetaData                   = new TileMetaDataStruct(TileIdEnum.LetterMazeTileId, TileIdEnum.LetterMazeTileId, 0, LevelEnum.NONE, false, false, false, null);
            item.MetaData.Tag               = tags[i];
            adventure.Tiles[i] = item;
        }
        
        return adventure;
    }        

    /// <summary>
    /// Same construction as the color and letter mazes, with NumberMazeTileId; every level here has
    /// two tags, so two tiles.
    /// </summary>
    private static Adventure createNumberMazeAdventure(LevelEnum level)
    {
        string[] tags   = null;
        
        switch(level)
        {
            case LevelEnum.WoodLevel:    tags = new string[] { "icon-tile-NumberMaze"  , "icon-tile-NumberMaze2" }; break;
            case LevelEnum.CopperLevel:  tags = new string[] { "icon-tile-NumberMaze3" , "icon-tile-NumberMaze4" }; break;
            case LevelEnum.SilverLevel:  tags = new string[] { "icon-tile-NumberMaze"  , "icon-tile-NumberMaze5" }; break;
            case LevelEnum.PlatinumLevel:tags = new string[] { "icon-tile-NumberMaze3" , "icon-tile-NumberMaze6" }; break;
            case LevelEnum.GoldLevel:    tags = new string[] { "icon-tile-NumberMaze3" , "icon-tile-NumberMaze6" }; break;
        }
        
        Adventure adventure                              = new Adventure();
        adventure.Activity                               = ActivityEnum.NumberMaze;
        adventure.Level                                  = level;
        
        adventure.StartPosition                          = new TilePositionStruct(0, 1);
        
        adventure.Tiles                                  = windShort(tags.Length);		 
		TilePositionStruct size                          = configurationSize(adventure.Tiles);
        adventure.DimensionX                             = size.X;
        adventure.DimensionY                             = size.Y;
		
        for (int i = 0; i < adventure.Tiles.Length; i++)
        {
            TileConfigurationStruct item    = adventure.Tiles[i];
            item.MetaData                   = new TileMetaDataStruct(TileIdEnum.NumberMazeTileId, TileIdEnum.NumberMazeTileId, 0, LevelEnum.NONE, false, false, false, null);
            item.MetaData.Tag               = tags[i];
            adventure.Tiles[i] = item;
        }
        
        return adventure;
    }
    
    /// <summary>
    /// Same construction with TraceMazeTileId; wood and copper get three tiles and the other levels
    /// four, so the path grows with the level.
    /// </summary>
    private static Adventure createTraceMazeAdventure(LevelEnum level)
    {
        string[] tags   = null;
        
        switch(level)
        {
            case LevelEnum.WoodLevel:    tags = new string[] { "icon-tile-TraceMaze"  , "icon-tile-TraceMaze" , "icon-tile-TraceMaze" }; break;
            case LevelEnum.CopperLevel:  tags = new string[] { "icon-tile-TraceMaze"  , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze" }; break;
            case LevelEnum.SilverLevel:  tags = new string[] { "icon-tile-TraceMaze"  , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze" }; break;
            case LevelEnum.PlatinumLevel:tags = new string[] { "icon-tile-TraceMaze"  , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze" }; break;
            case LevelEnum.GoldLevel:    tags = new string[] { "icon-tile-TraceMaze"  , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze2" , "icon-tile-TraceMaze" }; break;
        }
        
        Adventure adventure                              = new Adventure();
        adventure.Activity                               = ActivityEnum.TraceMaze;
        adventure.Level                                  = level;
        
        adventure.StartPosition                          = new TilePositionStruct(0, 1);
        
        adventure.Tiles                                  = windShort(tags.Length); 		 
		TilePositionStruct size                          = configurationSize(adventure.Tiles);
        adventure.DimensionX                             = size.X;
        adventure.DimensionY                             = size.Y;
		
        for (int i = 0; i < adventure.Tiles.Length; i++)
        {
            TileConfigurationStruct item    = adventure.Tiles[i];
            item.MetaData                   = new TileMetaDataStruct(TileIdEnum.TraceMazeTileId, TileIdEnum.TraceMazeTileId, 0, LevelEnum.NONE, false, false, false, null);
            item.MetaData.Tag               = tags[i];
            adventure.Tiles[i] = item;
        }
        
        return adventure;
    }
    
    /// <summary>
    /// Returns max X + 1 and max Y + 1 as the grid size. Example: (0,1),(1,1),(1,0) gives (2,2). An
    /// empty array gives (1,1), because both maxima start at 0.
    /// </summary>
    private static TilePositionStruct configurationSize(TileConfigurationStruct[] configurations)
    {
        int maxX    = 0;
        int maxY    = 0;
        
        for (int i = 0; i < configurations.Length; i++)
        {
            if (configurations[i].X > maxX)
                maxX = configurations[i].X;
            
            if (configurations[i].Y > maxY)
                maxY = configurations[i].Y;            
        }
        
        return new TilePositionStruct(maxX + 1, maxY + 1);
    }
    
    /// <summary>
    /// Hard-coded paths for 1 to 6 tiles; each starts at X=0, and each step moves one cell
    /// horizontally or vertically. Counts 2, 3 and 4 pick one of 3, 5 or 7 layouts at random,
    /// counts 5 and 6 have one layout each, and any other count returns null.
    /// </summary>
    private static TilePositionStruct[] randomWindingOrder(int count)
    {
        if (count == 1)
        {
            return new TilePositionStruct[]
            { 
                new TilePositionStruct(0, 0),
            };            
        }
        
        if (count == 2)
        {
            // Range(0, 3) returns 0, 1 or 2, so one of the cases always returns.
            switch(UnityEngine.Random.Range(0, 3))
            {
                case 0: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),                               
                        };
                    
                case 1: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(0, 1)                               
                        };
                case 2: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(0, 0),                               
                        };
            }
        }
        
        if (count == 3)
        {
            // Three tiles: a straight row or one of four L-shapes, each with equal chance for a
            // draw from 0 to 4.
            switch(UnityEngine.Random.Range(0, 5))
            {
                case 0: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(2, 0)
                        };
                    
                case 1: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(1, 1),
                            new TilePositionStruct(1, 0)                              
                        };
                    
                case 2: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(1, 1)
                        };

                case 3: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0)
                        };
                    
                case 4: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(1, 1)
                        };
            }
        }
        
        if (count == 4)
        {
            // Four tiles: a straight row, four bent shapes reaching X=2, or two U-shapes on a 2x2
            // grid.
            switch(UnityEngine.Random.Range(0, 7))
            {
                case 0: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(2, 0),
                            new TilePositionStruct(3, 0)
                        };
                    
                case 1: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(1, 1),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(2, 0)
                        };
                    
                case 2: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(1, 1),
                            new TilePositionStruct(2, 1)
                        };

                case 3: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(2, 0)
                        };

                case 4: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(1, 1),
                            new TilePositionStruct(2, 1)
                        };
                
                case 5: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(1, 1),
                            new TilePositionStruct(1, 0)
                        };
                    
                case 6: return new TilePositionStruct[]
                        { 
                            new TilePositionStruct(0, 1),
                            new TilePositionStruct(0, 0),
                            new TilePositionStruct(1, 0),
                            new TilePositionStruct(1, 1)
                        };
            }
        }
        
        if (count == 5)        
            return new TilePositionStruct[]
            { 
                new TilePositionStruct(0, 0),
                new TilePositionStruct(1, 0),
                new TilePositionStruct(1, 1),
                new TilePositionStruct(2, 1),
                new TilePositionStruct(3, 1)
            };
        
        if (count == 6)        
            return new TilePositionStruct[]
            { 
                new TilePositionStruct(0, 0),
                new TilePositionStruct(1, 0),
                new TilePositionStruct(1, 1),
                new TilePositionStruct(2, 1),
                new TilePositionStruct(3, 1),                
                new TilePositionStruct(3, 0)
            };
        
        return null;
    }
    
    /// <summary>
    /// X is tested before Y; for adjacent cells only one coordinate differs, and a larger Y counts
    /// as north. Equal positions give UnknownSide.
    /// </summary>
    private static TileSideEnum sideToNextTile(TilePositionStruct fromPosition, TilePositionStruct toPosition)
    {
        if (toPosition.X > fromPosition.X)
            return TileSideEnum.EastSide;

        if (toPosition.Y > fromPosition.Y)
            return TileSideEnum.NorthSide;

        if (toPosition.X < fromPosition.X)
            return TileSideEnum.WestSide;

        if (toPosition.Y < fromPosition.Y)
            return TileSideEnum.SouthSide;

        return TileSideEnum.UnknownSide;
    }
    
    /// <summary>
    /// Builds a short path from randomWindingOrder and chains the sides so that each tile's entry
    /// is OppositeSide of the previous tile's exit. Example: for (0,0),(1,0), tile 0 exits East and
    /// tile 1 enters East.OppositeSide().
    /// </summary>
    private static TileConfigurationStruct[] windShort(int count)
    {
        TileConfigurationStruct[] winding   = new TileConfigurationStruct[count];
        // For counts 1 to 6, order has exactly count entries; count 0 returns an empty array
        // because the loop never reads order.
        TilePositionStruct[] order          = randomWindingOrder(count);
        
        // Seeded with East, so the first tile's entry is East.OppositeSide().
        TileSideEnum entrySide = TileSideEnum.EastSide;
        
        for (int i = 0; i < count; i++)
        {
            TileConfigurationStruct item    = new TileConfigurationStruct();
            item.X                          = order[i].X;
            item.Y                          = order[i].Y;
             
            item.EntrySide                  = entrySide.OppositeSide();
            item.ExitSide                   = TileSideEnum.UnknownSide;
            
            // The last tile keeps UnknownSide as its exit; entrySide is not read again after it.
            if (i < count - 1)
                item.ExitSide = sideToNextTile(order[i], order[i + 1]);
            
            winding[i]      = item;
            entrySide       = item.ExitSide;
        }
        
        return winding;
    }
    
    /// <summary>
    /// Fills each tile's metadata in path order: build a weighted pool, add jitter, sort ascending,
    /// cap each classification, then pick for the start, middle and final tiles. Lower weights are
    /// picked first.
    /// </summary>
    private static void define(LevelEnum level, ref TileConfigurationStruct[] tiles)
    {
        List<TileMetaDataStruct> available  = new List<TileMetaDataStruct>();
        
        // Makes sure TileMetaData is filled, since CreateAdventure can reach this without any
        // earlier call.
        LoadTileMetaData();
        
        foreach (TileMetaDataStruct mData in TileMetaData)
        {
            // Only metadata whose MinLevel is at or below the requested level enters the pool,
            // compared by enum order.
            if (level >= mData.MinLevel)
            {
                // Each metadata adds AllowableCount copies to the pool; a count of zero adds none.
                for (int i = 0; i < mData.AllowableCount; i++)
                {
                    TileMetaDataStruct a    = mData;
                    a.Weight                = 0f;                
                    // Example: AllowableCount 3 and a history weight of 0.5 give copies weighted
                    // 1, 3 and 5 before jitter, so later copies of the same tile sort later.
                    a.Weight                += i * kRepeatWeightFactor;                 
                    a.Weight                += TileHistoryController.TileHistoryWeight(mData.Id) * kHistoryWeightFactor; 
                    
                    available.Add(a);
                }
            }
        }
        
        // When the tutorial is required, the first tile gets the tutorial tile and one MazeTileId
        // slot is reserved in the cap below.
        bool requireTutorial    = BugMazing.HasPlayedTutorialHelp == false;
        
        TileMetaDataStruct tutorialTileMetaData = new TileMetaDataStruct();
                
        // The loop has no break, so if several entries carry MazeTutorialTileId the last one wins;
        // if none does, the default struct stays.
        if (requireTutorial)        
            foreach (TileMetaDataStruct mData in TileMetaData)
                if (mData.Id == TileIdEnum.MazeTutorialTileId)
                    tutorialTileMetaData    = mData;
                
        for (int i = 0; i < available.Count; i++)
        {
            TileMetaDataStruct t = available[i];
			// Jitter: add Random.value in [0,1], then scale by a factor in [0.9,1.1]. Example: 3 +
			// 0.5 = 3.5, and a second draw of 1 makes it 3.85. Close weights can swap places;
			// distant ones rarely do.
			t.Weight += UnityEngine.Random.value;
			t.Weight *= UnityEngine.Random.value * 0.2f + 0.9f;
            available[i] = t;
        }
        
        // Bubble sort into ascending weight; each pass moves the largest remaining weight to index
        // k, so the cheapest candidates come first for the cap and the picks below.
        for (int k = available.Count-1; k >= 0; k--)
        {
            for (int i = 0; i < k; i++)
            {
                if (available[i].Weight > available[i+1].Weight)
                {
                    TileMetaDataStruct swap = available[i];
                    available[i] = available[i+1];
                    available[i+1] = swap;
                }
            }
        }
        
        // For the item at k, counts every pool entry with the same ClassificationId from the front
        // and removes those beyond that item's AllowableCount. Since the pool is sorted, the
        // lowest weights survive. Example: allowed 2 with matches at 0, 3 and 5 removes the one at
        // 5.
        for (int k = 0; k < available.Count; k++)
        {
            if (k < available.Count)
            {
                TileMetaDataStruct item     = available[k];
                
                TileIdEnum classification   = item.ClassificationId;
                int allowed                 = item.AllowableCount;
                int found                   = 0;
                
                // Starting the count at 1 for MazeTileId when the tutorial is required keeps one
                // fewer of them; with allowed 2, only the first match stays.
                if (requireTutorial && classification == TileIdEnum.MazeTileId)
                    found = 1;
                
                for (int j = 0; j < available.Count; j++)
                {
                    if (j < available.Count)
                    {
                        if (available[j].ClassificationId == classification)
                        {
                            found++;
                            if (found > allowed)
                            {
                                available.RemoveAt(j);
                                // Stepping j back after RemoveAt rechecks the element that slid
                                // into position j.
                                j--;
                            }
                        }
                    }
                }
            }
        }        
        
        // Each tile takes one pool entry, which is removed when picked so no entry is used twice.
        // A tile with no matching entry keeps the metadata it already had.
        for (int i = 0; i < tiles.Length; i++)
        {
            TileConfigurationStruct item        = tiles[i];
            bool start                          = i == 0;
            // diagonal is true when the entry side is not OppositeSide of the exit side, meaning
            // the path bends here; such middle tiles accept only entries with AllowTurn.
            bool diagonal                       = tiles[i].EntrySide != tiles[i].ExitSide.OppositeSide();
            bool final                          = i == (tiles.Length-1);

            // A one-tile path is both start and final; the start branch wins, so that tile never
            // gets a finish entry.
            if (start)
            {
                // The tutorial metadata is placed without taking anything from the pool.
                if (requireTutorial)
                {
                    item.MetaData       = tutorialTileMetaData;
                }
                else
                {
                    // Takes the first AllowStart entry in weight order; IsFinish is not checked
                    // here.
                    for (int j = 0; j < available.Count; j++)
                    {
                        if (available[j].AllowStart)
                        {
                            item.MetaData = available[j];
                            available.RemoveAt(j);
                            break;
                        }
                    }                    
                }
            }
            
            else if (final)
            {
                // The last tile takes the lowest-weight entry marked IsFinish.
                for (int j = 0; j < available.Count; j++)
                {
                    if (available[j].IsFinish)
                    {
                        item.MetaData = available[j];
                        available.RemoveAt(j);
                        break;
                    }
                }                
            }
            
            else
            {
                // Middle tiles skip finish entries: a straight tile takes any other entry, a bend
                // only one with AllowTurn.
                for (int j = 0; j < available.Count; j++)
                {
                    if (!available[j].IsFinish)
                    {
                        if (available[j].AllowTurn || !diagonal)
                        {
                            item.MetaData = available[j];
                            available.RemoveAt(j);
                            break;
                        }
                    }
                }                
            }
            
            // Stores the updated copy back into the array so the caller's tiles carry the chosen
            // metadata.
            tiles[i] = item;
        }  
    }
    
    #endregion
}
