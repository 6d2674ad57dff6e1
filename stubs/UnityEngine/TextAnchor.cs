// Stand-in for the engine's TextAnchor (plain enum).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperRight = 2, MiddleCenter = 4, MiddleRight, LowerRight = 8
    }
}
