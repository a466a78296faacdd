// Stand-in for the Unity engine (UnityEngine.Time): a simulated clock moved by UnityRuntime.Step; realtimeSinceStartup is the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch wallClock = Stopwatch.StartNew();
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)wallClock.Elapsed.TotalSeconds;
        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            // Unlike Unity, deltaTime is never capped by a maximum step, so any step size passes
            // through, scaled.
            deltaTime = dt * scale;
            time += deltaTime;
        }

        internal static void ResetAll()
        {
            time = deltaTime = unscaledTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
