using System.Linq;

// The number maze. The game builds a tile for the player's level whose path of blocks counts by the tile's
// step; the right next number moves the bug on, a wrong or timed-out block brings the jester, the last tile's end
// wins the coin.
public class NumberMazeTests : System.IDisposable
{
	private NumberMazeGameController game;

	// the planned adventure is the app's own state: none is left behind
	public void Dispose() { BugMazing.Adventure = null; }

	// the NumberMaze scene, and "NumberMazeTile" with its lava blocks: the number and its shadow on the surface,
	// the underlayment, the steam, a rocky border along each side
	private void scene(LevelEnum level)
	{
		Host.Reset();
		BugMazing.Adventure = AdventureFactory.CreateAdventure(ActivityEnum.NumberMaze, level);
		var tile = MazeGamesScene.Tile<NumberMazeTileController>("NumberMazeTile");
		var maze = tile.AddComponent<NumberMazeMazeController>();
		maze.Lava = MazeGamesScene.Pool("Lava", tile);
		maze.ArrowPrefab = MazeGamesScene.Arrow();
		maze.CoinPrefab = MazeGamesScene.Coin();
		maze.JewelPrefab = MazeGamesScene.Jewel();
		maze.BlockPrefab = Host.Prefab("NumberMazeBlock");
		var block = maze.BlockPrefab.AddComponent<NumberMazeBlockController>();
		// a short timer on every block, so a bug waiting on one is rescued within the test's
		// frames
		block.BlockTimer = MazeGamesScene.Block(maze.BlockPrefab, 400f);
		block.DustParticles = new[] { UiScene.Inactive("Dust", maze.BlockPrefab.transform) };
		block.WaterParticles = new[] { UiScene.Inactive("Splash", maze.BlockPrefab.transform) };
		block.Steam = UiScene.Child("Steam", maze.BlockPrefab.transform, Vector3.zero).AddComponent<ParticleEmitter>();
		var surface = UiScene.Sprite("Surface", maze.BlockPrefab.transform, Vector3.zero);
		var text = UiScene.Text("Text", surface.transform, Vector3.zero);
		text.gameObject.AddComponent<Renderer>();
		UiScene.Text("Shadow", text.transform, Vector3.zero);
		UiScene.Sprite("Underlayment", maze.BlockPrefab.transform, Vector3.zero);
		block.BorderLeft = MazeGamesScene.Border("BorderLeft", maze.BlockPrefab);
		block.BorderRight = MazeGamesScene.Border("BorderRight", maze.BlockPrefab);
		block.BorderTop = MazeGamesScene.Border("BorderTop", maze.BlockPrefab);
		block.BorderBottom = MazeGamesScene.Border("BorderBottom", maze.BlockPrefab);
		block.RockPrefabs = new[] { Host.Prefab("Rock1"), Host.Prefab("Rock2") };

		game = MazeGamesScene.Activity<NumberMazeGameController>();
		game.IntroductionDialog = MazeGamesScene.Introduction();
	}

	// the path's blocks of the tile being played, once its rule has been shown and it takes taps
	private NumberMazeBlockController[] path(int tileIndex)
	{
		// waits for the tile asked for and for its maze to be enabled, since taps on the path are
		// only taken once the rule has been shown
		Assert.True(Host.RunUntil(() => game.CurrentTile != null && game.CurrentTile.TileIndex == tileIndex && game.CurrentTile.GetComponent<NumberMazeMazeController>().IsEnabled, 3000));
		// only the answer blocks, in path order, so blocks[0] is the entry and the last block is
		// the exit
		return game.CurrentTile.GetComponentsInChildren<NumberMazeBlockController>().Where(b => b.IsAnswer).OrderBy(b => b.AnswerIndex).ToArray();
	}

	// the copper level counts to 20 on its first tile and by twos to 20 on its second
	[Fact]
	public void ACopperLevelIsWalkedCountingUpByEachTilesStepToTheCoin()
	{
		scene(LevelEnum.CopperLevel);
		string[] rules = { "1,2,3 - 20", "2,4,6 - 20" };

		for (int tile = 0; tile < 2; tile++)
		{
			var blocks = path(tile);
			Assert.Equal(rules[tile], game.IntroductionDialog.Text.text);
			// the entry and the exit carry no number; each block between shows its index times the
			// tile's step, e.g. block 3 of the second tile shows "6"
			Assert.Null(blocks[0].Number);
			Assert.Null(blocks[blocks.Length - 1].Number);
			for (int i = 1; i < blocks.Length - 1; i++) Assert.Equal((i * (tile + 1)).ToString(), blocks[i].Number);
			for (int i = 1; i < blocks.Length; i++)
			{
				MazeGamesScene.Step(blocks[i]);
				// the bug moves onto each block it is sent to; x is compared to one decimal place
				Assert.Equal(blocks[i].transform.position.x, game.Bug.transform.position.x, 1);
			}
		}

		// the end of the last tile goes back to Main and the level is recorded
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		Assert.Equal(LevelEnum.CopperLevel, BugMazing.ActivityLevel(ActivityEnum.NumberMaze));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AWrongBlockBringsTheJesterAndATimedOutBlockEndsTheGameWithoutAward()
	{
		scene(LevelEnum.SilverLevel);
		var blocks = path(0);
		var maze = game.CurrentTile.GetComponent<NumberMazeMazeController>().Maze;
		Vector2 wrongCell;
		// turn is how many path blocks the bug walks before wrongCell lies beside it; past the
		// entry, so there is a path to lose
		int turn = MazeGamesScene.WrongTurn(maze, blocks.Select(b => new Vector2(b.X, b.Y)).ToArray(), out wrongCell);
		Assert.True(turn > 0);
		for (int i = 1; i <= turn; i++) MazeGamesScene.Step(blocks[i]);

		// the wrong block sinks; the jester carries the bug back to the entry and the history is cleared
		MazeGamesScene.Step(game.CurrentTile.GetComponentsInChildren<NumberMazeBlockController>().Single(b => b.X == wrongCell.x && b.Y == wrongCell.y));
		// the jester is the one AdventureHelperMoveController, and it comes for a wrong block
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		Assert.True(Host.RunUntil(() => game.IsEnabled, 1200));
		Assert.Equal(blocks[0].transform.position.x, game.Bug.transform.position.x, 1);
		Assert.Equal(blocks[0].transform.position.y, game.Bug.transform.position.y, 1);
		// the history bar is emptied a moment after the bug is back
		Host.RunFor(1f);
		Assert.Empty(HistoryBarController.Bar.GetComponentsInChildren<HistoryBarValueController>());

		// back on the path, the bug waits on a block it stood on before until the block gives way: one rescue, no coin
		MazeGamesScene.Step(blocks[1]);
		// the block stood on before gives way and the jester comes again
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		Host.RunFor(0.1f);
		// just one rescue, not one for each block the bug stood on
		Assert.Single(Object.FindObjectsOfType<AdventureHelperMoveController>());
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		// NONE: a game ended this way records no level
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.NumberMaze));
		Assert.Empty(Host.Errors);
	}
}
