// Stand-in for UnityEngine.Random: pseudo-random numbers backed by System.Random.
namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random rng = new System.Random();
		public static void InitState(int seed) { rng = new System.Random(seed); }
		/// <summary>
		/// Below 1 here; Unity's value can also be 1.
		/// </summary>
		public static float value => (float)rng.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}
}
