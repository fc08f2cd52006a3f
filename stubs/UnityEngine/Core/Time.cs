// Stand-in for the Unity engine: frame time, advanced by EngineLoop.RunFrame (all clocks are simulated so runs are repeatable).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static int frameCount { get; private set; }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance(float delta)
        {
            if (delta < 0f)
            {
                delta = 0f;
            }
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            realtimeSinceStartup += delta;
            // There is no timeScale here, so deltaTime is just the frame delta capped at
            // maximumDeltaTime; Unity scales it by timeScale first.
            deltaTime = (delta > maximumDeltaTime ? maximumDeltaTime : delta);
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }
}
