// Stand-in for the Unity engine's Random (not the engine itself): seedable pseudo-random numbers (InitState), Range int
// max-exclusive / float max-inclusive as in Unity. The default seed is fixed so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(12345);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>Float in [0, 1], both ends included.</summary>
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? rng.Next(max + 1, min + 1) : min;
    }
}
