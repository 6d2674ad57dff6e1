// Stand-in helper (no engine counterpart): delivers the in-process network's queued messages once a frame.
namespace UnityEngine
{
    public class NetworkHostPump : MonoBehaviour
    {
        void Update()
        {
            NetworkHost.Pump();
        }
    }
}
