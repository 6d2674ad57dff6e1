// Stands in for the engine's RPCMode (legacy networking): who receives an RPC.
namespace UnityEngine
{
    public enum RPCMode
    {
        Server = 0,
        Others = 1,
        All = 2
    }
}
