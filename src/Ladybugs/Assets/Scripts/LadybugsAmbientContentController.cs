using System;

/// <summary>
/// Ladybugs wandering in green environments.
/// </summary>
public class LadybugsAmbientContentController : AmbientContentController {

	private static readonly string[] kEnvironments = { "GardenMaze", "ForestMaze" };

	/// <summary>
	/// Whether the content suits the environment (the tile's maze prefab name).
	/// </summary>
	public static bool CanUseInEnvironment(string environmentName) {
		return Array.IndexOf(kEnvironments, environmentName) >= 0;
	}
}
