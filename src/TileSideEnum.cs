/// <summary>
/// Tile sides numbered one to four; Unknown and its aliases equal zero.
/// </summary>
public enum TileSideEnum
{
	UnknownSide = 0,
	None = UnknownSide,
	Unknown = UnknownSide,
	NorthSide = 1,
	SouthSide = 2,
	EastSide = 3,
	WestSide = 4
}
