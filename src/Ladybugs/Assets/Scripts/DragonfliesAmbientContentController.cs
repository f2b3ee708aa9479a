using System;

/// <summary>
/// Dragonflies darting over the tile, in every environment but the desert.
/// </summary>
public class DragonfliesAmbientContentController : AmbientContentController {

	private static readonly string[] kEnvironments = { "PraireMaze", "GardenMaze", "ForestMaze" };

	/// <summary>
	/// Whether the content suits the environment (the tile's maze prefab name).
	/// </summary>
	public static bool CanUseInEnvironment(string environmentName) {
		return Array.IndexOf(kEnvironments, environmentName) >= 0;
	}
}
