/*
 * Serializable adventure layout: activity and level kinds, grid dimensions, a start tile and
 * per-tile configurations.
 */
using System;

[Serializable]
public class Adventure {
    public ActivityEnum     Activity        = ActivityEnum.Adventure;
    public int              DimensionX;
    public int              DimensionY;
    public LevelEnum        Level           = LevelEnum.WoodLevel;
    public TilePositionStruct StartPosition;
    public TileConfigurationStruct[] Tiles;
}
