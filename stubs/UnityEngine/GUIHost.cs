// Stand-in for the engine's input to and output of the immediate-mode GUI (host side: clicks, typing, sliders, the drawn screen).
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class GUIHost
    {
        public class Entry
        {
            public string Kind;     // label, box, button, toggle, textfield, slider, scrollbar, window
            public string Text;
            public float Value;     // toggle: 1 on, 0 off; slider/scrollbar: its value
            public bool Enabled;
            public Rect Place;      // window: its place and size
        }

        // Asked by the runner, answered by the controls of the next frame.
        internal static List<string> pendingClicks = new List<string>(), clicks = new List<string>();
        internal static List<string[]> pendingTypes = new List<string[]>(), types = new List<string[]>();
        internal static Dictionary<int, float> pendingSlides = new Dictionary<int, float>(), slides = new Dictionary<int, float>();
        internal class Mouse { internal EventType type; internal Vector2 position, delta; }
        internal static Mouse pendingMouse, mouse;
        internal static Vector2 windowOffset;
        internal static List<Entry> frame = new List<Entry>();
        static List<Entry> lastFrame = new List<Entry>();

        /// <summary>Clicks the first enabled button or toggle with this text in the next frame; "TEXT#N" clicks the Nth (from 1) with TEXT.</summary>
        public static void Click(string text) { pendingClicks.Add(text); }

        /// <summary>The first enabled text field showing oldText returns newText in the next frame; "OLD#N": the Nth (from 1) showing OLD.</summary>
        public static void Type(string oldText, string newText) { pendingTypes.Add(new string[] { oldText, newText }); }

        /// <summary>The index-th slider (0-based, horizontal and vertical in drawing order) of the next frame returns value.</summary>
        public static void Slide(int index, float value) { pendingSlides[index] = value; }

        /// <summary>Makes Event.current this mouse event (MouseDown, MouseDrag, MouseUp) in the next frame; the
        /// left button is held from MouseDown to MouseUp and a MouseDrag moves the mouse axes, for Input alike.</summary>
        public static void MouseEvent(EventType type, Vector2 position, Vector2 delta)
        {
            pendingMouse = new Mouse { type = type, position = position, delta = delta };
            Input.Hold("mouse 0", type != EventType.MouseUp);
            if (type == EventType.MouseDrag) Input.MoveMouse(delta);
        }

        public static IList<Entry> LastFrame { get { return lastFrame.AsReadOnly(); } }

        /// <summary>The last frame's entries, one line each (empty labels and boxes left out).</summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Entry e in lastFrame) {
                if ((e.Kind == "label" || e.Kind == "box") && e.Text == "") continue;
                if (!e.Enabled) sb.Append("(disabled) ");
                sb.Append(e.Kind);
                if (e.Kind == "toggle") sb.Append(e.Value != 0 ? " [x]" : " [ ]");
                if (e.Kind == "slider" || e.Kind == "scrollbar") sb.Append(' ').Append(e.Value.ToString("0.###", CultureInfo.InvariantCulture));
                if (e.Kind == "scrollbar") sb.Append(' ').Append(e.Text);
                else if (e.Kind != "slider") sb.Append(" \"").Append((e.Text ?? "").Replace("\n", "\\n")).Append('"');
                if (e.Kind == "window") sb.Append(' ').Append(e.Place);
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>Forgets queued input and the drawn frames.</summary>
        public static void Reset()
        {
            pendingClicks.Clear(); clicks.Clear(); pendingTypes.Clear(); types.Clear();
            pendingSlides.Clear(); slides.Clear(); frame.Clear(); lastFrame = new List<Entry>();
            pendingMouse = mouse = null;
        }

        internal static void BeginFrame()
        {
            clicks = pendingClicks; pendingClicks = new List<string>();
            types = pendingTypes; pendingTypes = new List<string[]>();
            slides = pendingSlides; pendingSlides = new Dictionary<int, float>();
            mouse = pendingMouse; pendingMouse = null;
            frame = new List<Entry>();
        }

        internal static void EndFrame()
        {
            clicks.Clear(); types.Clear(); slides.Clear(); mouse = null;
            lastFrame = frame;
        }

        /// <summary>Whether the runner's asked text names this control: its text, or its text with "#N" when it is the Nth of these kinds with that text in the frame.</summary>
        internal static bool Names(string asked, string text, params string[] kinds)
        {
            return asked == text || asked == text + "#" + (1 + frame.FindAll(e => e.Text == text && System.Array.IndexOf(kinds, e.Kind) >= 0).Count);
        }

        internal static void Record(string kind, string text, float value)
        {
            frame.Add(new Entry { Kind = kind, Text = text ?? "", Value = value, Enabled = GUI.enabled });
        }
    }
}
