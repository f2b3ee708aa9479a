// Stand-in for Unity's Time: a fixed frame step (Host.FrameTime) scaled by timeScale; realtimeSinceStartup advances regardless.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		internal static int frameCount { get; private set; }

		internal static void Reset()
		{
			timeScale = 1f;
			deltaTime = 0f;
			time = 0f;
			timeSinceLevelLoad = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
		}

		internal static void Advance()
		{
			deltaTime = Host.FrameTime * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			// Grows by the fixed frame step, where Unity's realtimeSinceStartup reads the wall
			// clock.
			realtimeSinceStartup += Host.FrameTime;
			frameCount++;
		}

		internal static void LevelLoaded() { timeSinceLevelLoad = 0f; }
	}
}
