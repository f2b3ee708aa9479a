public enum TileSideEnum
{
	UnknownSide = 0,
	NorthSide = 1,
	SouthSide = 2,
	EastSide = 3,
	WestSide = 4
}
