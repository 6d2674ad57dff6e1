// Stand-in for the engine's Application (plain): levels from the scenes the host registers, quit, screenshots as blank PNGs.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, LinuxPlayer = 13 }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static bool runInBackground;
        /// <summary>$GAME_DATA_PATH when set, else "Data" next to the program.</summary>
        public static string dataPath { get { return (Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Data")).Replace('\\', '/'); } }
        public static RuntimePlatform platform
        {
            get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
        }

        static Application() { Reset(); }
        internal static void Reset() { loadedLevelName = ""; runInBackground = false; }

        /// <summary>Loads a registered scene at the end of the frame.</summary>
        public static void LoadLevel(string name)
        {
            if (Engine.SceneIndex(name) < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            else Engine.pendingLevel = name;
        }
        public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.SceneIndex(levelName) >= 0; }
        public static float GetStreamProgressForLevel(string levelName) { return CanStreamedLevelBeLoaded(levelName) ? 1f : 0f; }

        /// <summary>Sets Engine.QuitRequested and sends OnApplicationQuit; the host ends the run.</summary>
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null);
        }

        /// <summary>Writes a blank (black) PNG of the screen size.</summary>
        public static void CaptureScreenshot(string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            // The file exists as soon as this returns, holding a blank image. Unity instead saves
            // the rendered frame, and only after the frame has ended.
            File.WriteAllBytes(filename, BlankPng(Screen.width, Screen.height));
        }

        static byte[] BlankPng(int width, int height)
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            Put(header, 0, width);
            Put(header, 4, height);
            header[8] = 8; // 8 bits per sample, RGB, no interlace
            header[9] = 2;
            Chunk(png, "IHDR", header);
            MemoryStream data = new MemoryStream();
            using (ZLibStream z = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 3]; // filter byte 0, then black pixels
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buf = new byte[12 + data.Length];
            Put(buf, 0, data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buf, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Put(buf, 8 + data.Length, (int)~crc);
            s.Write(buf, 0, buf.Length);
        }

        static void Put(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
