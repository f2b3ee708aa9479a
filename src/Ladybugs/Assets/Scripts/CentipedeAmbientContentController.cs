using System;

/// <summary>
/// A centipede crawling over the ground of forest and desert.
/// </summary>
public class CentipedeAmbientContentController : AmbientContentController {

	private static readonly string[] kEnvironments = { "ForestMaze", "DesertMaze" };

	/// <summary>
	/// Whether the content suits the environment (the tile's maze prefab name).
	/// </summary>
	public static bool CanUseInEnvironment(string environmentName) {
		return Array.IndexOf(kEnvironments, environmentName) >= 0;
	}
}
