// Stands in for the engine's NetworkPlayer: one peer of the in-process network (0 = the server).
namespace UnityEngine
{
    /// <summary>
    /// Identifies a peer by index alone: equality, hashing and ToString ignore address and port.
    /// </summary>
    public struct NetworkPlayer
    {
        private int index;
        private string address;
        private int portNumber;

        internal NetworkPlayer(int index, string ip, int port)
        {
            this.index = index;
            address = ip;
            portNumber = port;
        }

        public string ipAddress { get { return address ?? "0.0.0.0"; } }
        public int port { get { return portNumber; } }

        public override bool Equals(object other)
        {
            return other is NetworkPlayer && ((NetworkPlayer)other).index == index;
        }

        public override int GetHashCode() { return index; }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }

        public override string ToString() { return index.ToString(); }
    }
}
