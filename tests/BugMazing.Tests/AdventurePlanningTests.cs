/*
 * Checks AdventureFactory.CreateAdventure by calling it many times for every activity and level
 * and asserting on the tiles it returns. assertConnected checks the geometry of the path, and the
 * rule test checks the main adventure's choice of tiles, with and without the tutorial help
 * played.
 */
using System;
using System.Linq;

// AdventureFactory.CreateAdventure for every activity and level.
public class AdventurePlanningTests
{
	/// <summary>
	/// The five levels in the order the rule test expects; its tile counts are indexed by
	/// (int)level - 1, so WoodLevel must be 1.
	/// </summary>
	private static readonly LevelEnum[] levels =
		{ LevelEnum.WoodLevel, LevelEnum.CopperLevel, LevelEnum.SilverLevel, LevelEnum.PlatinumLevel, LevelEnum.GoldLevel };

	// each tile is entered from the previous tile's exit side, next to it, and the last tile has no exit
	private static void assertConnected(Adventure adventure)
	{
		TileConfigurationStruct[] tiles = adventure.Tiles;
		Assert.Equal(TileSideEnum.WestSide, tiles[0].EntrySide);
		Assert.Equal(TileSideEnum.UnknownSide, tiles[tiles.Length - 1].ExitSide);
		for (int i = 0; i < tiles.Length; i++)
		{
			// Every tile lies inside the adventure's grid.
			Assert.InRange(tiles[i].X, 0, adventure.DimensionX - 1);
			Assert.InRange(tiles[i].Y, 0, adventure.DimensionY - 1);
			if (i == 0) continue;
			Assert.Equal(tiles[i - 1].ExitSide.OppositeSide(), tiles[i].EntrySide);
			// For example, a tile at (2,3) exiting east must be followed by one at (3,3) entered
			// from the west: dx 1, dy 0. North counts as +y.
			int dx = tiles[i].X - tiles[i - 1].X, dy = tiles[i].Y - tiles[i - 1].Y;
			TileSideEnum exit = tiles[i - 1].ExitSide;
			Assert.Equal(exit == TileSideEnum.EastSide ? 1 : exit == TileSideEnum.WestSide ? -1 : 0, dx);
			Assert.Equal(exit == TileSideEnum.NorthSide ? 1 : exit == TileSideEnum.SouthSide ? -1 : 0, dy);
		}
		// X*100+Y packs a position into one int, distinct while Y stays below 100, so the distinct
		// count equals the tile count only when no cell is used twice.
		Assert.Equal(tiles.Length, tiles.Select(t => t.X * 100 + t.Y).Distinct().Count());
	}

	[Fact]
	public void EveryActivityAndLevelGetsAConnectedAdventureOfItsTiles()
	{
		Host.Reset();
		// Steps through every enum value from Adventure up to, but not including, MAX.
		for (ActivityEnum activity = ActivityEnum.Adventure; activity < ActivityEnum.MAX; activity++)
		{
			foreach (LevelEnum level in levels)
			{
				// Repeated so that varied plans are checked, not just one.
				for (int round = 0; round < 10; round++)
				{
					Adventure adventure = AdventureFactory.CreateAdventure(activity, level);
					Assert.Equal(activity, adventure.Activity);
					Assert.Equal(level, adventure.Level);
					assertConnected(adventure);
					if (activity == ActivityEnum.Adventure) continue;

					// Each activity's tiles must use the TileIdEnum member named after it; for
					// example, ColorMaze gives ColorMazeTileId.
					TileIdEnum tileId = (TileIdEnum)Enum.Parse(typeof(TileIdEnum), activity + "TileId");
					Assert.All(adventure.Tiles, t => Assert.Equal(tileId, t.MetaData.Id));
					Assert.All(adventure.Tiles, t => Assert.StartsWith("icon-tile-" + activity, t.MetaData.Tag));
				}
			}
		}
	}

	// the rules of define(): the tutorial starts until its help has played, the finish castle ends, no tile above its
	// level or over its classification's allowance, turns only in tiles that allow them
	[Fact]
	public void AdventureTilesFollowThePlanningRules()
	{
		Host.Reset();
		foreach (bool tutorialPlayed in new[] { false, true })
		{
			// The flag decides whether the tutorial tile opens the plan, so both values are run.
			BugMazing.HasPlayedTutorialHelp = tutorialPlayed;
			foreach (LevelEnum level in levels)
			{
				for (int round = 0; round < 20; round++)
				{
					TileConfigurationStruct[] tiles = AdventureFactory.CreateAdventure(ActivityEnum.Adventure, level).Tiles;
					// Tile counts by level: wood 4, copper 5, silver 6, platinum 8, gold 9.
					Assert.Equal(new[] { 4, 5, 6, 8, 9 }[(int)level - 1], tiles.Length);

					TileMetaDataStruct first = tiles[0].MetaData;
					Assert.Equal(!tutorialPlayed, first.Id == TileIdEnum.MazeTutorialTileId);
					Assert.True(first.AllowStart);
					Assert.Equal(TileIdEnum.FinishCastleTileId, tiles[tiles.Length - 1].MetaData.Id);

					for (int i = 1; i < tiles.Length - 1; i++)
					{
						TileMetaDataStruct middle = tiles[i].MetaData;
						Assert.NotEqual(TileIdEnum.None, middle.Id);
						Assert.False(middle.IsFinish);
						if (tiles[i].EntrySide != tiles[i].ExitSide.OppositeSide()) Assert.True(middle.AllowTurn, middle.Name);
					}
					Assert.All(tiles, t => Assert.True(t.MetaData.MinLevel <= level, t.MetaData.Name));
					// When the tutorial opens the plan, it is left out of the allowance count.
					foreach (var kind in tiles.Skip(tutorialPlayed ? 0 : 1).GroupBy(t => t.MetaData.ClassificationId))
					{
						Assert.True(kind.Count() <= kind.First().MetaData.AllowableCount, kind.Key.ToString());
						// the tutorial counts as the adventure's maze
						Assert.False(!tutorialPlayed && kind.Key == TileIdEnum.MazeTileId);
					}
				}
			}
		}
	}
}
