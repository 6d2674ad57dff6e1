// Stand-in for the engine's GUISkin (plain: the built-in styles plus named custom styles the scene's skin defines).
namespace UnityEngine
{
    public class GUISkin : Object
    {
        public GUIStyle label = Style("label");
        public GUIStyle button = Style("button");
        public GUIStyle toggle = Style("toggle");
        public GUIStyle textField = Style("textfield");
        public GUIStyle horizontalScrollbar = Style("horizontalscrollbar");
        /// <summary>Named styles (GUIStyle.name) that FindStyle/GetStyle look up.</summary>
        public GUIStyle[] customStyles = new GUIStyle[0];

        static GUIStyle Style(string name)
        {
            return new GUIStyle { name = name, margin = new RectOffset(4, 4, 4, 4) };
        }

        /// <summary>A built-in or custom style by name (case ignored), null when missing.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new GUIStyle[] { label, button, toggle, textField, horizontalScrollbar })
                if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        /// <summary>Like FindStyle, but a missing style gives a warning and a blank style.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = FindStyle(styleName);
            if (s != null) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle { name = styleName };
        }
    }
}
