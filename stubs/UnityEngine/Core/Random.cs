// Stand-in for the Unity engine (UnityEngine.Random): a seeded pseudo-random source.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int seedValue = Environment.TickCount;
        static System.Random rng = new System.Random(seedValue);

        [Obsolete] public static int seed { get => seedValue; set { seedValue = value; rng = new System.Random(value); } }

        public static float value => (float)rng.NextDouble();
        // Unity: the float range includes both ends, the int range excludes max.
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }
}
