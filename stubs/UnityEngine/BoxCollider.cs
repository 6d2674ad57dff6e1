// Stand-in for the engine's BoxCollider (plain: a box turned with its transform, kept as world axis-aligned bounds).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool GetBounds(out Vector3 min, out Vector3 max)
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(center);
            // Half the box's three edges in world space; their absolute sum spans the bounds.
            Vector3 ex = t.TransformPoint(center + new Vector3(size.x * 0.5f, 0, 0)) - c;
            Vector3 ey = t.TransformPoint(center + new Vector3(0, size.y * 0.5f, 0)) - c;
            Vector3 ez = t.TransformPoint(center + new Vector3(0, 0, size.z * 0.5f)) - c;
            Vector3 e = new Vector3(Mathf.Abs(ex.x) + Mathf.Abs(ey.x) + Mathf.Abs(ez.x),
                Mathf.Abs(ex.y) + Mathf.Abs(ey.y) + Mathf.Abs(ez.y), Mathf.Abs(ex.z) + Mathf.Abs(ey.z) + Mathf.Abs(ez.z));
            min = c - e;
            max = c + e;
            return size.x != 0 || size.y != 0 || size.z != 0;
        }
    }
}
