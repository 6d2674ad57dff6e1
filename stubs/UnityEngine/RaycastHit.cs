// Stand-in for the engine's RaycastHit (plain: what Physics.Raycast found).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }
}
