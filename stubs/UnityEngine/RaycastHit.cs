// Stand-in for the engine's RaycastHit (plain: what Physics.Raycast found).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public float distance;
        public Vector3 normal;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
