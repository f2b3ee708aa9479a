/// <summary>
/// A cell position in a tile's maze grid, by column and row.
/// </summary>
public struct TilePositionStruct
{
	public int X;
	public int Y;

	public TilePositionStruct(int x, int y)
	{
		X = x;
		Y = y;
	}
}
