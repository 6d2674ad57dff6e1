// Stands in for the engine's NetworkConnectionError (argument of OnFailedToConnect / OnFailedToConnectToMasterServer).
namespace UnityEngine
{
    public enum NetworkConnectionError
    {
        NoError = 0,
        ConnectionFailed = 15,
        AlreadyConnectedToServer = 16,
        EmptyConnectTarget = -4
    }
}
