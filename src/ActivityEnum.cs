/// <summary>
/// Maze activities, each tied by value to a LevelEnum tier; MAX is one past TraceMaze.
/// </summary>
public enum ActivityEnum
{
	NONE = (int)LevelEnum.NONE,
	Adventure = (int)LevelEnum.WoodLevel, 
	ColorMaze = (int)LevelEnum.CopperLevel,
	LetterMaze = (int)LevelEnum.SilverLevel,
	NumberMaze = (int)LevelEnum.PlatinumLevel,
	TraceMaze = (int)LevelEnum.GoldLevel,
	MAX
};
