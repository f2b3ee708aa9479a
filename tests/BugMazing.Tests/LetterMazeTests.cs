using System.Linq;
using com.galbevex.toolkit.profiles;

// The letter maze. The game builds a tile for the player's level whose path of blocks spells the alphabet;
// the right next letter moves the bug on, a wrong or timed-out block brings the jester, the last tile's end wins
// the coin, or a jewel once the level's coin is won.
public class LetterMazeTests : System.IDisposable
{
	private LetterMazeGameController game;

	// the planned adventure is the app's own state: none is left behind
	public void Dispose() { BugMazing.Adventure = null; }

	// the LetterMaze scene, and "LetterMazeTile" with its mud blocks: the letter and its shadow on the surface,
	// the underlayment, a weedy border along each side
	private void scene(LevelEnum level)
	{
		Host.Reset();
		BugMazing.Adventure = AdventureFactory.CreateAdventure(ActivityEnum.LetterMaze, level);
		var tile = MazeGamesScene.Tile<LetterMazeTileController>("LetterMazeTile");
		var maze = tile.AddComponent<LetterMazeMazeController>();
		maze.Water = MazeGamesScene.Pool("Water", tile);
		maze.ArrowPrefab = MazeGamesScene.Arrow();
		maze.CoinPrefab = MazeGamesScene.Coin();
		maze.JewelPrefab = MazeGamesScene.Jewel();
		maze.BlockPrefab = Host.Prefab("LetterMazeBlock");
		var block = maze.BlockPrefab.AddComponent<LetterMazeBlockController>();
		block.BlockTimer = MazeGamesScene.Block(maze.BlockPrefab, 400f);
		block.DustParticles = new[] { UiScene.Inactive("Dust", maze.BlockPrefab.transform) };
		block.WaterParticles = new[] { UiScene.Inactive("Splash", maze.BlockPrefab.transform) };
		var surface = UiScene.Sprite("Surface", maze.BlockPrefab.transform, Vector3.zero);
		UiScene.Text("Text", surface.transform, Vector3.zero).gameObject.AddComponent<Renderer>();
		UiScene.Text("Shadow", surface.transform, Vector3.zero);
		UiScene.Sprite("Underlayment", maze.BlockPrefab.transform, Vector3.zero);
		block.BorderLeft = MazeGamesScene.Border("BorderLeft", maze.BlockPrefab);
		block.BorderRight = MazeGamesScene.Border("BorderRight", maze.BlockPrefab);
		block.BorderTop = MazeGamesScene.Border("BorderTop", maze.BlockPrefab);
		block.BorderBottom = MazeGamesScene.Border("BorderBottom", maze.BlockPrefab);
		block.WeedPrefabs = new[] { Host.Prefab("Weed1"), Host.Prefab("Weed2") };

		game = MazeGamesScene.Activity<LetterMazeGameController>();
		game.IntroductionDialog = MazeGamesScene.Introduction();
	}

	// the path's blocks of the tile being played, once its rule has been shown and it takes taps
	private LetterMazeBlockController[] path(int tileIndex)
	{
		// Waits for this index's tile to be current and its maze to be enabled, so blocks are read
		// only when they take taps.
		Assert.True(Host.RunUntil(() => game.CurrentTile != null && game.CurrentTile.TileIndex == tileIndex && game.CurrentTile.GetComponent<LetterMazeMazeController>().IsEnabled, 3000));
		// Only the path's blocks, ordered by AnswerIndex: index 0 is the entry and the last is the
		// end.
		return game.CurrentTile.GetComponentsInChildren<LetterMazeBlockController>().Where(b => b.IsAnswer).OrderBy(b => b.AnswerIndex).ToArray();
	}

	// a player who has won the wood coin plays the level again for a jewel
	[Fact]
	public void AWoodLevelIsWalkedThroughTheAlphabetToAJewelOnceItsCoinIsWon()
	{
		scene(LevelEnum.WoodLevel);
		// The wood coin is recorded before play, so this level's end gives a jewel and not a
		// second coin.
		BugMazing.RecordActivityLevel(ActivityEnum.LetterMaze, LevelEnum.WoodLevel);

		// A wood level is two tiles, and each spells the whole alphabet again.
		for (int tile = 0; tile < 2; tile++)
		{
			var blocks = path(tile);
			Assert.Equal("A,B,C - Z", game.IntroductionDialog.Text.text);
			// Every tile's path is exactly the 26 letters, in order.
			Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZ", string.Concat(blocks.Select(b => b.Letter)));
			// Block 0 is skipped because the bug starts on it.
			for (int i = 1; i < blocks.Length; i++)
			{
				MazeGamesScene.Step(blocks[i]);
				Assert.Equal(blocks[i].transform.position.x, game.Bug.transform.position.x, 1);
			}
		}

		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		// Exactly one jewel is awarded, so the end of the second tile awards once.
		Assert.Single(ProfileManagerExtensions.ProfileJewelsAwarded());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void AWrongBlockBringsTheJesterAndATimedOutBlockEndsTheGameWithoutAward()
	{
		scene(LevelEnum.SilverLevel);
		var blocks = path(0);
		var maze = game.CurrentTile.GetComponent<LetterMazeMazeController>().Maze;
		Vector2 wrongCell;
		// The bug is walked up to the block at index turn, where wrongCell lies off the path.
		int turn = MazeGamesScene.WrongTurn(maze, blocks.Select(b => new Vector2(b.X, b.Y)).ToArray(), out wrongCell);
		Assert.True(turn > 0);
		for (int i = 1; i <= turn; i++) MazeGamesScene.Step(blocks[i]);

		// the wrong block drops; the jester carries the bug back to the entry and the history is cleared
		MazeGamesScene.Step(game.CurrentTile.GetComponentsInChildren<LetterMazeBlockController>().Single(b => b.X == wrongCell.x && b.Y == wrongCell.y));
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		Assert.True(Host.RunUntil(() => game.IsEnabled, 1200));
		Assert.Equal(blocks[0].transform.position.x, game.Bug.transform.position.x, 1);
		Assert.Equal(blocks[0].transform.position.y, game.Bug.transform.position.y, 1);
		Host.RunFor(1f);
		// Unlike the colour maze, nothing of the history stays after the jester.
		Assert.Empty(HistoryBarController.Bar.GetComponentsInChildren<HistoryBarValueController>());

		// back on the path, the bug waits on a block it stood on before until the block gives way: one rescue, no coin
		MazeGamesScene.Step(blocks[1]);
		Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<AdventureHelperMoveController>().Length > 0, 600));
		Host.RunFor(0.1f);
		// Still only one jester, so the block that gives way brings a single rescue.
		Assert.Single(Object.FindObjectsOfType<AdventureHelperMoveController>());
		Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Main", 2400));
		// The timeout ends the game with no level recorded.
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.LetterMaze));
		Assert.Empty(Host.Errors);
	}
}
