// Stand-in for the engine's GUIContent (plain: the text of a control).
namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";

        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; }

        // Stand-in shortcut: lets the string and GUIContent overloads of GUI/GUILayout share one method.
        public static implicit operator GUIContent(string text) { return new GUIContent(text); }
    }
}
