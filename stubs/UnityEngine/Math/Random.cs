// Stand-in for Unity's Random: not the engine; only what the game calls.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // The same seed gives the same sequence of draws.
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Max exclusive; an empty range gives min.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        public static float value => (float)rng.NextDouble();
    }
}
