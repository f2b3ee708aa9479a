/// <summary>
/// Tile environment kinds numbered from zero, with Unknown as the last value.
/// </summary>
public enum TileEnvironmentEnum
{
	DesertEnvironment = 0,
	ForestEnvironment = 1,
	GardenEnvironment = 2,
	PraireEnvironment = 3,
	UnknownEnvironment = 4
}
