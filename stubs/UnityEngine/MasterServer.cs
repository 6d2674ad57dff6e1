// Stands in for the engine's MasterServer: the host list comes from the master server NetworkHost names (this machine).
namespace UnityEngine
{
    public sealed class MasterServer
    {
        // set by the game's code; the stand-in never contacts it (NetworkHost.MasterServerAddress says where it is)
        public static string ipAddress = "";
        public static int port;

        private static HostData[] hostList = new HostData[0];

        public static void RequestHostList(string gameTypeName)
        {
            hostList = NetworkHost.RequestHostList(gameTypeName);
        }

        public static HostData[] PollHostList()
        {
            return (HostData[])hostList.Clone();
        }

        public static void ClearHostList()
        {
            hostList = new HostData[0];
        }

        internal static void Reset()
        {
            ipAddress = "";
            port = 0;
            hostList = new HostData[0];
        }
    }
}
