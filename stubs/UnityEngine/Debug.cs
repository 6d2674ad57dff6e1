// Stand-in for the engine's Debug (plain): log lines go to Console.Out with a prefix and to the host's hook.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Host hook: called with the kind ("Log", "Warning", "Error") and the message of each log line.</summary>
        public static Action<string, string> Logged;

        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine("[" + kind + "] " + text);
            Action<string, string> hook = Logged;
            if (hook != null) hook(kind, text);
        }
    }
}
