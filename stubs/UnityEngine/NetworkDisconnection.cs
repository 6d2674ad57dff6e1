// Stands in for the engine's NetworkDisconnection (argument of OnDisconnectedFromServer).
namespace UnityEngine
{
    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19
    }
}
