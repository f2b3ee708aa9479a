public static class TileSideEnumExtensions
{
	// degrees about z, as the tile turns its exit transition: east 0, north 90, west 180, south -90
	public static float Angle(this TileSideEnum side)
	{
		switch (side)
		{
		case TileSideEnum.NorthSide:
			return 90f;
		case TileSideEnum.SouthSide:
			return -90f;
		case TileSideEnum.WestSide:
			return 180f;
		}
		return 0f;
	}

	public static TileSideEnum OppositeSide(this TileSideEnum side)
	{
		switch (side)
		{
		case TileSideEnum.NorthSide:
			return TileSideEnum.SouthSide;
		case TileSideEnum.SouthSide:
			return TileSideEnum.NorthSide;
		case TileSideEnum.EastSide:
			return TileSideEnum.WestSide;
		case TileSideEnum.WestSide:
			return TileSideEnum.EastSide;
		}
		return TileSideEnum.UnknownSide;
	}
}
