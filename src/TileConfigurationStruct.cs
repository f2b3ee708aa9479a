/// <summary>
/// Grid position, entry and exit sides, and metadata for one tile placement.
/// </summary>
public struct TileConfigurationStruct
{
	public int X;
	public int Y;
	public TileSideEnum EntrySide;
	public TileSideEnum ExitSide;
	public TileMetaDataStruct MetaData;
}
