// Stand-in for the engine's GUIStyle, GUIStyleState and RectOffset (plain: style values; sizes from a fixed 8x16 px character box).
using System;

namespace UnityEngine
{
    public class GUIStyle
    {
        public const float CharWidth = 8, CharHeight = 16;

        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public Font font;
        public TextAnchor alignment;
        public RectOffset margin = new RectOffset();
        public bool wordWrap;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = new GUIStyleState { textColor = other.normal.textColor };
            font = other.font;
            alignment = other.alignment;
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            wordWrap = other.wordWrap;
        }

        /// <summary>Width of the longest line and height of all lines, one character box each.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Lines(content);
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth, lines.Length * CharHeight);
        }

        /// <summary>Height at the given width; wrapped lines count when wordWrap is on.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / CharWidth));
            int count = 0;
            foreach (string line in Lines(content))
                count += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            return count * CharHeight;
        }

        static string[] Lines(GUIContent content)
        {
            return (content == null || content.text == null ? "" : content.text).Split('\n');
        }

        // The engine looks a style up in the current skin by its name.
        public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }
}
