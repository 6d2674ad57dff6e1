// Stands in for the engine's HostData: one entry of the master server's host list.
namespace UnityEngine
{
    public class HostData
    {
        public bool useNat;
        public string gameType = "";
        public string gameName = "";
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip = new string[0];
        public int port;
        public string comment = "";
    }
}
