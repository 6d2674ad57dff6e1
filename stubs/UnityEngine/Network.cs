// Stands in for the engine's Network class (legacy networking), in process: connections go to
// game-server stand-ins registered with NetworkHost; no socket is opened.
namespace UnityEngine
{
    public sealed class Network
    {
        public static bool useNat;

        public static bool isClient { get { return NetworkHost.IsConnected; } }

        // this process never runs as the game's server
        public static bool isServer { get { return false; } }

        public static double time { get { return Time.realtimeSinceStartup; } }

        public static NetworkPlayer player { get { return NetworkHost.Self; } }

        public static NetworkConnectionError Connect(string[] IPs, int remotePort)
        {
            return NetworkHost.Connect(IPs, remotePort);
        }

        public static void Disconnect()
        {
            NetworkHost.Disconnect();
        }

        // in process, view IDs need no level prefix to keep levels apart
        public static void SetLevelPrefix(int prefix)
        {
        }

        public static NetworkViewID AllocateViewID()
        {
            return NetworkHost.AllocateViewID();
        }

        // the engine asks a connection tester on the internet; there is none here
        public static ConnectionTesterStatus TestConnection()
        {
            return ConnectionTesterStatus.Error;
        }
    }
}
