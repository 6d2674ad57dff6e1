// Stands in for the engine's NetworkView: view id, group, RPC by name and Find, in process.
namespace UnityEngine
{
    public class NetworkView : Behaviour
    {
        public int group;

        private NetworkViewID id;
        private bool hasID;
        // name#n this view's scene id was taken for (null for allocated or set ids)
        internal string sceneKey;

        public NetworkViewID viewID
        {
            get
            {
                if (!hasID) OnStandInCreated();
                return id;
            }
            set
            {
                id = value;
                hasID = true;
                sceneKey = null;
            }
        }

        // scene and instantiated views get an id from their object's name (stable across scene loads)
        public override void OnStandInCreated()
        {
            sceneKey = NetworkHost.NewSceneKey(this);
            id = NetworkHost.SceneViewIDOfKey(sceneKey);
            hasID = true;
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            NetworkHost.SendFromClient(this, name, mode, args ?? new object[0]);
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(NetworkView)))
            {
                NetworkView view = (NetworkView)o;
                if (view.viewID == viewID) return view;
            }
            return null;
        }
    }
}
