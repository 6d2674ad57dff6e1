// Stands in for the engine's NetworkMessageInfo: filled into a trailing RPC parameter (sender, timestamp, view).
namespace UnityEngine
{
    public struct NetworkMessageInfo
    {
        private double time;
        private NetworkPlayer from;
        private NetworkView view;

        internal NetworkMessageInfo(double timestamp, NetworkPlayer sender, NetworkView networkView)
        {
            time = timestamp;
            from = sender;
            view = networkView;
        }

        public double timestamp { get { return time; } }
        public NetworkPlayer sender { get { return from; } }
        public NetworkView networkView { get { return view; } }
    }
}
