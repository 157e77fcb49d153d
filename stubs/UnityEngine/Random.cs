// Stand-in for UnityEngine.Random (Unity engine, not available here): seeded random numbers; int Range excludes max, float Range includes it.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		internal static void Seed(int seed) { rng = new System.Random(seed); }

		public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + rng.NextInt64((long)max - min));
			if (min > max)
				return (int)(min - rng.NextInt64((long)min - max));
			return min;
		}
	}
}
