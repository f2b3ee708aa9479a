using System;

/// <summary>
/// Butterflies flying over flowering environments.
/// </summary>
public class ButterfliesAmbientContentController : AmbientContentController {

	private static readonly string[] kEnvironments = { "GardenMaze", "PraireMaze" };

	/// <summary>
	/// Whether the content suits the environment (the tile's maze prefab name).
	/// </summary>
	public static bool CanUseInEnvironment(string environmentName) {
		return Array.IndexOf(kEnvironments, environmentName) >= 0;
	}
}
