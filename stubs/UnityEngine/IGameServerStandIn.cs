// Stand-in hook (no engine counterpart): what NetworkHost needs from an in-process game-server stand-in.
namespace UnityEngine
{
    public interface IGameServerStandIn
    {
        // what the master server lists (gameType, gameName, comment, connectedPlayers, playerLimit, useNat); ip/port are filled in
        HostData HostInfo { get; }

        void OnPlayerConnected(NetworkPlayer player);

        void OnPlayerDisconnected(NetworkPlayer player);

        // an RPC a client sent with mode Server, Others or All (the last two: the server runs and relays it)
        void OnRPC(NetworkPlayer sender, NetworkViewID viewID, string name, RPCMode mode, object[] args);
    }
}
