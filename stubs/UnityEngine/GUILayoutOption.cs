// Stand-in for the engine's GUILayoutOption (plain: holds a fixed width or height, nothing lays out by it).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { Width, Height }
        internal readonly Type type;
        internal readonly float value;

        internal GUILayoutOption(Type type, float value) { this.type = type; this.value = value; }
    }
}
