// Stand-in for Unity's Random: seedable random numbers (int Range excludes max, float Range includes it).
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random rng = new System.Random(0);

		internal static void Seed(int seed) { rng = new System.Random(seed); }

		public static float value { get { return (float)rng.NextDouble(); } }

		public static float Range(float min, float max) { return min + (max - min) * (float)rng.NextDouble(); }

		public static int Range(int min, int max)
		{
			if (min < max) return min + rng.Next(max - min);
			if (min > max) return max + 1 + rng.Next(min - max);
			return min;
		}
	}
}
