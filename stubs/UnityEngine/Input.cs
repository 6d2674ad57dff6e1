// Stand-in for the engine's Input and KeyCode (plain): keys the host presses or holds, by the engine's key names, and the host's mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static HashSet<string> queued = new HashSet<string>(), down = new HashSet<string>();
        static readonly HashSet<string> held = new HashSet<string>();
        static Vector2 queuedMouseDelta, mouseDelta;

        /// <summary>True in a frame in which the host pressed a key (the GUI part makes Event.current a KeyDown then).</summary>
        public static bool AnyKeyDownThisFrame { get { return down.Count > 0; } }

        /// <summary>"c", "return", "left ctrl", ...; "ctrl+c" is left ctrl and c together.</summary>
        internal static void Press(string key)
        {
            foreach (string part in key.ToLowerInvariant().Split('+')) queued.Add(part == "ctrl" ? "left ctrl" : part);
        }
        internal static void Hold(string key, bool isHeld)
        {
            if (isHeld) held.Add(key.ToLowerInvariant()); else held.Remove(key.ToLowerInvariant());
        }
        /// <summary>The mouse moves by delta (GUI pixels, y down) in the next frame.</summary>
        internal static void MoveMouse(Vector2 delta) { queuedMouseDelta = new Vector2(queuedMouseDelta.x + delta.x, queuedMouseDelta.y + delta.y); }
        internal static void BeginFrame() { down = queued; queued = new HashSet<string>(); mouseDelta = queuedMouseDelta; queuedMouseDelta = Vector2.zero; }
        internal static void EndFrame() { down.Clear(); mouseDelta = Vector2.zero; }
        internal static void Reset() { queued.Clear(); down.Clear(); held.Clear(); queuedMouseDelta = mouseDelta = Vector2.zero; }

        public static bool GetKeyDown(string name) { return down.Contains(name.ToLowerInvariant()); }
        public static bool GetKey(string name) { return GetKeyDown(name) || held.Contains(name.ToLowerInvariant()); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
        public static bool GetMouseButton(int button) { return GetKey("mouse " + button); }

        /// <summary>-1, 0 or 1 from the keys held or pressed for the axis; mouse axes: the frame's mouse movement at the engine's default sensitivity (0.1 a pixel, Mouse Y up).</summary>
        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal") return (GetKey("right") || GetKey("d") ? 1f : 0f) - (GetKey("left") || GetKey("a") ? 1f : 0f);
            if (axisName == "Vertical") return (GetKey("up") || GetKey("w") ? 1f : 0f) - (GetKey("down") || GetKey("s") ? 1f : 0f);
            if (axisName == "Mouse X") return mouseDelta.x * 0.1f;
            if (axisName == "Mouse Y") return -mouseDelta.y * 0.1f;
            return 0f;
        }

        internal static string Name(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Return: return "return";
                case KeyCode.Space: return "space";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.RightArrow: return "right";
                case KeyCode.LeftArrow: return "left";
                default: return ((char)(int)key).ToString();
            }
        }
    }

    /// <summary>Key codes with the engine's values; ASCII ones name the key by their character.</summary>
    public enum KeyCode
    {
        Return = 13, Space = 32,
        A = 97, B, C, D, M = 109, V = 118, X = 120, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
    }
}
