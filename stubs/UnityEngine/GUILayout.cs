// Stand-in for the engine's GUILayout (plain: records each control like GUI does, keeps the layout stack, no rendering).
namespace UnityEngine
{
    public class GUILayout
    {
        /// <summary>
        /// Layout options and styles are ignored throughout this stub, since nothing is laid out;
        /// Unity sizes and places controls by them.
        /// </summary>
        public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.Record("label", content); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Record("label", content); }

        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.DoButton(content); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(content); }

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUI.DoToggle(value, content); }
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoToggle(value, content); }

        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DoTextField(text, -1); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.DoTextField(text, maxLength); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoTextField(text, -1); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.DoSlider(value, leftValue, rightValue);
        }

        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options)
        {
            return GUI.DoSlider(value, topValue, bottomValue);
        }

        public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return GUI.DoScrollbar(value, size, leftValue, rightValue);
        }

        public static void BeginArea(Rect screenRect) { GUI.Begin("Area"); }
        public static void EndArea() { GUI.End("Area"); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { GUI.Begin("Horizontal"); }
        public static void EndHorizontal() { GUI.End("Horizontal"); }
        public static void BeginVertical(params GUILayoutOption[] options) { GUI.Begin("Vertical"); }
        public static void EndVertical() { GUI.End("Vertical"); }
        /// <summary>
        /// The scroll position always comes back unchanged here, unlike Unity, where scrolling
        /// changes it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUI.Begin("ScrollView"); return scrollPosition; }
        public static void EndScrollView() { GUI.End("ScrollView"); }
        /// <summary>
        /// Both do nothing here, where Unity adds fixed or stretching space to the layout.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }
}
