// Stand-in for the engine's GUI (plain: records each control of the frame, answers the runner's input, no rendering).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin currentSkin, defaultSkin;
        static readonly Stack<string> open = new Stack<string>();
        static int sliderIndex;

        public static int depth;
        public static bool enabled = true;
        public static bool changed;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;

        /// <summary>The skin in use; null gives the default skin.</summary>
        public static GUISkin skin {
            get { return currentSkin != null ? currentSkin : (defaultSkin ?? (defaultSkin = new GUISkin())); }
            set { currentSkin = value; }
        }

        /// <summary>Called by the frame loop before the first OnGUI of a frame.</summary>
        public static void BeginFrame()
        {
            GUIHost.BeginFrame();
            open.Clear();
            sliderIndex = 0;
            depth = 0; enabled = true; changed = false; currentSkin = null;
            matrix = Matrix4x4.identity; color = Color.white; backgroundColor = Color.white;
        }

        /// <summary>Called by the frame loop after the last OnGUI of a frame.</summary>
        public static void EndFrame()
        {
            if (open.Count > 0) Debug.LogError("GUI: " + open.Peek() + " not closed in this frame");
            open.Clear();
            GUIHost.EndFrame();
        }

        /// <summary>
        /// Position and style are ignored in this stub, while Unity draws the control in that rect
        /// with that style.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style = null) { Record("label", content); }
        public static void Box(Rect position, GUIContent content, GUIStyle style = null) { Record("box", content); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style = null) { return DoButton(content); }

        /// <summary>
        /// The value always comes back unchanged in this stub, unlike Unity, where the user can
        /// drag the scrollbar to change it.
        /// </summary>
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
        {
            return DoScrollbar(value, size, leftValue, rightValue);
        }

        /// <summary>Records the window's title and place and draws its contents at once.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Record("window", text);
            GUIHost.frame[GUIHost.frame.Count - 1].Place = clientRect;
            GUIHost.windowOffset = new Vector2(clientRect.x, clientRect.y);   // the window sees the mouse from its own corner
            func(id);
            GUIHost.windowOffset = Vector2.zero;
            return clientRect;
        }

        /// <summary>
        /// The rect is ignored in this stub; in Unity a group clips its contents to the rect and
        /// measures their positions from its corner.
        /// </summary>
        public static void BeginGroup(Rect position) { Begin("Group"); }
        public static void EndGroup() { End("Group"); }

        // ---- shared by GUI and GUILayout ----
        internal static void Record(string kind, GUIContent content, float value = 0)
        {
            GUIHost.Record(kind, content == null ? "" : content.text, value);
        }

        internal static bool DoButton(GUIContent content)
        {
            bool clicked = TakeClick(content);
            Record("button", content);
            return clicked;
        }

        internal static bool DoToggle(bool value, GUIContent content)
        {
            if (TakeClick(content)) value = !value;
            Record("toggle", content, value ? 1 : 0);
            return value;
        }

        static bool TakeClick(GUIContent content)
        {
            string text = content == null ? "" : content.text;
            string asked = enabled ? GUIHost.clicks.Find(c => GUIHost.Names(c, text, "button", "toggle")) : null;
            if (asked == null) return false;
            GUIHost.clicks.Remove(asked);
            changed = true;
            return true;
        }

        internal static string DoTextField(string text, int maxLength)
        {
            if (enabled) {
                string[] typed = GUIHost.types.Find(t => GUIHost.Names(t[0], text ?? "", "textfield"));
                if (typed != null) {
                    GUIHost.types.Remove(typed);
                    string now = (maxLength >= 0 && typed[1].Length > maxLength) ? typed[1].Substring(0, maxLength) : typed[1];
                    if (now != text) changed = true;
                    text = now;
                }
            }
            GUIHost.Record("textfield", text, 0);
            return text;
        }

        internal static float DoSlider(float value, float start, float end)
        {
            float set;
            if (GUIHost.slides.TryGetValue(sliderIndex++, out set) && enabled) {
                set = Mathf.Clamp(set, Mathf.Min(start, end), Mathf.Max(start, end));
                if (set != value) changed = true;
                value = set;
            }
            GUIHost.Record("slider", "", value);
            return value;
        }

        internal static float DoScrollbar(float value, float size, float leftValue, float rightValue)
        {
            GUIHost.Record("scrollbar", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "size {0:0.###} of {1:0.###}..{2:0.###}", size, leftValue, rightValue), value);
            return value;
        }

        internal static void Begin(string kind) { open.Push(kind); }

        internal static void End(string kind)
        {
            if (open.Count == 0 || open.Peek() != kind) {
                Debug.LogError("GUI: End" + kind + " without Begin" + kind);
                return;
            }
            open.Pop();
        }
    }
}
