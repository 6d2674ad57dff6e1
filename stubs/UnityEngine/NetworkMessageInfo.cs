// Stands in for the engine's NetworkMessageInfo: filled into a trailing RPC parameter (sender, timestamp).
namespace UnityEngine
{
    public struct NetworkMessageInfo
    {
        private double time;
        private NetworkPlayer from;

        internal NetworkMessageInfo(double timestamp, NetworkPlayer sender)
        {
            time = timestamp;
            from = sender;
        }

        public double timestamp { get { return time; } }
        public NetworkPlayer sender { get { return from; } }
    }
}
