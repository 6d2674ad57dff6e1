// Stand-in for the engine's Time (plain): a simulated clock that the frame loop advances.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Game time: each frame adds 0.02 s times timeScale.</summary>
        public static float time { get { return (float)Engine.time; } }
        public static float deltaTime { get; internal set; }
        /// <summary>Real time: each frame adds 0.02 s.</summary>
        public static float realtimeSinceStartup { get { return (float)Engine.realTime; } }
        public static float timeScale { get; set; }
        public static int frameCount { get; internal set; }

        static Time() { Reset(); }
        internal static void Reset() { timeScale = 1f; deltaTime = 0.02f; frameCount = 0; }
    }
}
