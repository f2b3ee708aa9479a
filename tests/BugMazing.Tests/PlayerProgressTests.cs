/*
 * Checks BugMazing's records across ProfileManager sign-ins. What one profile records reads back
 * after a save and a restart only under that profile. An activity level only rises. The tile
 * history weighs the latest tiles most and forgets old ones. TileHistoryController.Unload is
 * called before recording and after the restart, so that the history is read for whichever profile
 * is signed in.
 */
using com.galbevex.toolkit.profiles;

// BugMazing's records, tile history and help flags, per profile.
public class PlayerProgressTests
{
	[Fact]
	public void RecordsSurviveASaveAndReloadAndStayApartPerProfile()
	{
		Host.Reset();
		TileHistoryController.Unload();
		// Two profiles; each sign-in below switches the records that are being read and written.
		int kid = ProfileManager.New();
		int sister = ProfileManager.New();

		ProfileManager.SignIn(kid);
		BugMazing.RecordAwardedCoin(true, LevelEnum.CopperLevel);
		BugMazing.RecordActivityLevel(ActivityEnum.Adventure, LevelEnum.CopperLevel);
		BugMazing.RecordAwardedJewel('J');
		BugMazing.HasPlayedTutorialHelp = true;
		// Recorded under kid, so the sister's history must not show this tile.
		TileHistoryController.RecordTilePlayed(TileIdEnum.BeesEyeTileId);

		ProfileManager.SignIn(sister);
		BugMazing.HasPlayedBeesEyeHelp = true;
		BugMazing.RecordActivityLevel(ActivityEnum.TraceMaze, LevelEnum.GoldLevel);
		TileHistoryController.RecordTilePlayed(TileIdEnum.MineCartId);

		PlayerPrefs.Save();
		Host.Restart();
		TileHistoryController.Unload();		// a new launch starts without the loaded history

		ProfileManager.SignIn(kid);
		Assert.Equal(LevelEnum.CopperLevel, BugMazing.ActivityLevel(ActivityEnum.Adventure));
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.TraceMaze));
		// The stored coins are compared with the string form of CoinController.HashEncode for the
		// same level and flag.
		Assert.Equal(CoinController.HashEncode(LevelEnum.CopperLevel, true).ToString(), ProfileManagerExtensions.ProfileCoinsAwarded(kid));
		// Read for the signed-in profile: "J" for kid, null for the sister, who won no jewel.
		Assert.Equal("J", ProfileManagerExtensions.ProfileJewelsAwarded());
		Assert.True(BugMazing.HasPlayedTutorialHelp);
		Assert.False(BugMazing.HasPlayedBeesEyeHelp);
		Assert.True(TileHistoryController.TileHistoryWeight(TileIdEnum.BeesEyeTileId) > 0f);
		Assert.Equal(0f, TileHistoryController.TileHistoryWeight(TileIdEnum.MineCartId));

		ProfileManager.SignIn(sister);
		Assert.Equal(LevelEnum.GoldLevel, BugMazing.ActivityLevel(ActivityEnum.TraceMaze));
		Assert.Equal(LevelEnum.NONE, BugMazing.ActivityLevel(ActivityEnum.Adventure));
		Assert.Null(ProfileManagerExtensions.ProfileJewelsAwarded());
		Assert.False(BugMazing.HasPlayedTutorialHelp);
		Assert.True(BugMazing.HasPlayedBeesEyeHelp);
		Assert.Equal(0f, TileHistoryController.TileHistoryWeight(TileIdEnum.BeesEyeTileId));
		Assert.True(TileHistoryController.TileHistoryWeight(TileIdEnum.MineCartId) > 0f);
	}

	[Fact]
	public void AnActivityLevelOnlyRises()
	{
		Host.Reset();
		BugMazing.RecordActivityLevel(ActivityEnum.ColorMaze, LevelEnum.SilverLevel);
		// Recording a lower level after Silver leaves Silver in place.
		BugMazing.RecordActivityLevel(ActivityEnum.ColorMaze, LevelEnum.WoodLevel);
		Assert.Equal(LevelEnum.SilverLevel, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
		BugMazing.RecordActivityLevel(ActivityEnum.ColorMaze, LevelEnum.GoldLevel);
		Assert.Equal(LevelEnum.GoldLevel, BugMazing.ActivityLevel(ActivityEnum.ColorMaze));
	}

	// the planner puts tiles played lately later: the latest weighs most, tiles long past drop out of the history
	[Fact]
	public void TheTileHistoryWeighsTheLatestTilesMost()
	{
		Host.Reset();
		TileHistoryController.Unload();
		TileHistoryController.RecordTilePlayed(TileIdEnum.BeesEyeTileId);
		TileHistoryController.RecordTilePlayed(TileIdEnum.MineCartId);
		float older = TileHistoryController.TileHistoryWeight(TileIdEnum.BeesEyeTileId);
		Assert.True(older > 0f && older < TileHistoryController.TileHistoryWeight(TileIdEnum.MineCartId));
		Assert.Equal(0f, TileHistoryController.TileHistoryWeight(TileIdEnum.RiverRideTileId));

		// 16 plays of one tile push the older BeesEye entry out, and a tile recorded that often
		// weighs more than 1.
		for (int i = 0; i < 16; i++) TileHistoryController.RecordTilePlayed(TileIdEnum.RiverRideTileId);
		Assert.Equal(0f, TileHistoryController.TileHistoryWeight(TileIdEnum.BeesEyeTileId));
		Assert.True(TileHistoryController.TileHistoryWeight(TileIdEnum.RiverRideTileId) > 1f);
	}
}
