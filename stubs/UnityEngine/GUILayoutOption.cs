// Stand-in for the engine's GUILayoutOption (plain: nothing lays out by it).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }
}
