using System.Linq;

// The colour maze. The game builds a tile for the player's level whose path of blocks repeats the level's
// colour pattern; the right next block moves the bug on, a wrong or timed-out block brings the jester, the last
// tile's end wins the coin.
public class ColorMazeTests : System.IDisposable
{
	private ColorMazeGameController game;

	// the planned adventure is the app's own state: none is left behind
	public void Dispose() { BugMazing.Adventure = null; }

	// the ColorMaze scene, and "ColorMazeTile" with its blocks: planks painted in the block's colour and a wooden
	// fence (bar and two posts) along each side
	private void scene(LevelEnum level)
	{
		Host.Reset();
		BugMazing.Adventure = AdventureFactory.CreateAdventure(ActivityEnum.ColorMaze, level);
		var tile = MazeGamesScene.Tile<ColorMazeTileController>("ColorMazeTile");
		var maze = tile.AddComponent<ColorMazeMazeController>();
		maze.Water = MazeGamesScene.Pool("Water", tile);
		maze.ArrowPrefab = MazeGamesScene.Arrow();
		maze.CoinPrefab = MazeGamesScene.Coin();
		maze.JewelPrefab = MazeGamesScene.Jewel();
		maze.BlockPrefab = Host.Prefab("ColorMazeBlock");
		var block = maze.BlockPrefab.AddComponent<ColorMazeBlockController>();
		block.BlockTimer = MazeGamesScene.Block(maze.BlockPrefab, 440f);
		block.DustParticles = new[] { UiScene.Inactive("Dust", maze.BlockPrefab.transform) };
		block.WaterParticles = new[] { UiScene.Inactive("Splash", maze.BlockPrefab.transform) };
		var planks = UiScene.Child("Planks", maze.BlockPrefab.transform, Vector3.zero);
		for (int i = 0; i < 3; i++) UiScene.Sprite("Plank" + i, planks.transform, Vector3.zero);
		block.BorderLeft = MazeGamesScene.Border("BorderLeft", maze.BlockPrefab, "Bar", "Post1", "Post2");
		block.BorderRight = MazeGamesScene.Border("BorderRight", maze.BlockPrefab, "Bar", "Post1", "Post2");
		block.BorderTop = MazeGamesScene.Border("BorderTop", maze.BlockPrefab, "Bar", "Post1", "Post2");
		block.BorderBottom = MazeGamesScene.Border("BorderBottom", maze.BlockPrefab, "Bar", "Post1", "Post2");

		game = MazeGamesScene.Activity<ColorMazeGameController>();
		game.IntroductionDialog = MazeGamesScene.ColorIntroduction();
	}

	// the blocks of the tile being played, once its pattern has been shown and it takes taps
	private ColorMazeBlockController[] path(int tileIndex)
	{
		// Waits for this index's tile to be current and its maze to be enabled; the assert fails
		// the test if that never happens within the limit.
		Assert.True(Host.RunUntil(() => game.CurrentTile != null && game.CurrentTile.TileIndex == tileIndex && game.CurrentTile.GetComponent<ColorMazeMazeController>().IsEnabled, 3000));
		// Only answer blocks, sorted by AnswerIndex, so block 0 is the entry the bug stands on and
		// the last block is the tile's end.
		return game.CurrentTile.GetComponentsInChildren<ColorMazeBlockController>().Where(b => b.IsAnswer).OrderBy(b => b.AnswerIndex).ToArray();
	}

	[Fact]
	public void AWoodLevelIsWalkedAlongItsColourPatternToTheCoin()
	{
		scene(LevelEnum.WoodLevel);

		// A wood level is two tiles, and the coin comes only after the second tile's end.
		for (int tile = 0; tile < 2; tile++)
		{
			var blocks = path(tile);
			Assert.Equal("plain", blocks[0].Color);
			Assert.Equal("plain", blocks[blocks.Length - 1].Color);
			// Between the two plain ends, each block differs from the one before and matches the
			// one two back, so the colours alternate, as in plain, A, B, A, B, plain.
			for (int i = 1; i < blocks.Length - 1; i++)
			{
				if (i > 2) Assert.Equal(blocks[i - 2].Color, blocks[i].Color);
				if (i > 1) Assert.NotEqual(blocks[i - 1].Color, blocks[i].Color);
			}
			// This starts at 1 because the bug already stands on block 0.
			for (int i = 1; i < blocks.Length; i++)
			{
				MazeGamesScene.Step(blocks[i]);
				// Only x is checked, to one decimal place, so the bug must have reached the block
				// it was sent to.
				Assert.Equal(blocks[i].transform.position.x, game.Bug.transform.position.x, 1);
			}
		}

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		// Reaching the coin records the level that was played.
		Assert.Equal(LevelEnum.WoodLevel, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AWrongBlockBringsTheJesterAndATimedOutBlockEndsTheGameWithoutAward()
	{
		scene(LevelEnum.SilverLevel);
		var blocks = path(0);
		var maze = game.CurrentTile.GetComponent<ColorMazeMazeController>().Maze;
		Vector2 wrongCell;
		// The bug is walked up to the block at index turn, and wrongCell is a block off the path
		// from there; turn must be past the entry for the jester to have a way back.
		int turn = MazeGamesScene.WrongTurn(maze, blocks.Select(b => new Vector2(b.X, b.Y)).ToArray(), out wrongCell);
		Assert.True(turn > 0);
		for (int i = 1; i <= turn; i++) MazeGamesScene.Step(blocks[i]);
		var bar = HistoryBarController.Bar;
		// This is read before the wrong step, so it is the pattern length the history must shrink
		// back to.
		int pattern = bar.SpacerInterval;

		// the wrong block drops; the jester carries the bug back to the entry and the history keeps only the pattern
		MazeGamesScene.Step(game.CurrentTile.GetComponentsInChildren<ColorMazeBlockController>().Single(b => b.X == wrongCell.x && b.Y == wrongCell.y));
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		Assert.True(Host.RunUntil(() => game.IsEnabled, 1200));
		Assert.Equal(blocks[0].transform.position.x, game.Bug.transform.position.x, 1);
		Assert.Equal(blocks[0].transform.position.y, game.Bug.transform.position.y, 1);
		// The bar gets a second to settle before its entries are counted.
		Host.RunFor(1f);
		Assert.Equal(pattern, bar.GetComponentsInChildren<HistoryBarValueController>().Length);

		// back on the path, the bug waits on a block it stood on before until the block gives way: one rescue, no coin
		MazeGamesScene.Step(blocks[1]);
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		// Shortly after the block gives way there must still be exactly one jester, so a timeout
		// doesn't start a second rescue.
		Host.RunFor(0.1f);
		Assert.Single(Object.FindObjectsOfType<AdventureHelperMoveController>());
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		// The game ends without a coin, so no level is recorded.
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
		Assert.Empty(Host.Errors);
	}
}
