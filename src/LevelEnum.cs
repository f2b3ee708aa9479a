/// <summary>
/// Level tiers from Wood (1) to Gold (5); None and its aliases all equal zero.
/// </summary>
public enum LevelEnum
{
	NONE = 0,
	None = NONE,
	NoLevel = NONE,
	SentinelLevel = NONE,
	WoodLevel = 1,
	CopperLevel = 2,
	SilverLevel = 3,
	PlatinumLevel = 4,
	GoldLevel = 5
};
