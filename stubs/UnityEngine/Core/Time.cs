// Stand-in for UnityEngine.Time: game time that follows the stand-in frame loop.
namespace UnityEngine
{
    /// <summary>
    /// Frame timing. Every value follows the frame loop (EngineLoop), not the wall clock.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            unscaledTime = 0f;
            realtimeSinceStartup = 0f;
            timeScale = 1f;
        }
    }
}
