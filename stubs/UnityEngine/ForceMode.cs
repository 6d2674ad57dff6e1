// Stand-in for the engine's ForceMode (plain enum: the one mode the game uses).
namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange = 2
    }
}
