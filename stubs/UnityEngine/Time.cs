// Stands in for the Unity engine: Time (advanced by EngineLoop.RunFrame, a fixed step a frame).
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float deltaTime { get; internal set; }
        public static float time { get; private set; }
        static float unscaledTime;
        // Time of the simulated frames (nothing waits on a clock here).
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledTime += step;
            deltaTime = step * scale;
            time += deltaTime;
        }
    }
}
