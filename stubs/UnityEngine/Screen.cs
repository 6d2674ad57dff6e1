// Stand-in for the engine's Screen and Resolution (plain state; 1024 x 768 windowed at start).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height;
        internal Resolution(int width, int height) { this.width = width; this.height = height; }
    }

    public static class Screen
    {
        static readonly Resolution[] modes = { new Resolution(640, 480), new Resolution(800, 600), new Resolution(1024, 768),
            new Resolution(1280, 800), new Resolution(1280, 1024), new Resolution(1920, 1080) };

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen;
        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }
        /// <summary>The screen's mode when full screen, else the desktop's (the largest mode).</summary>
        public static Resolution currentResolution { get { return fullScreen ? new Resolution(width, height) : modes[modes.Length - 1]; } }

        static Screen() { Reset(); }
        internal static void Reset() { width = 1024; height = 768; fullScreen = false; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
