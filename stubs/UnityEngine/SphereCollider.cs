// Stand-in for the engine's SphereCollider (plain: kept as the world axis-aligned box around the sphere).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool GetBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center);
            // The largest axis scale sets the world radius, as in the engine.
            float r = Mathf.Max((transform.TransformPoint(center + new Vector3(radius, 0, 0)) - c).magnitude,
                Mathf.Max((transform.TransformPoint(center + new Vector3(0, radius, 0)) - c).magnitude,
                          (transform.TransformPoint(center + new Vector3(0, 0, radius)) - c).magnitude));
            min = c - new Vector3(r, r, r);
            max = c + new Vector3(r, r, r);
            return radius != 0;
        }
    }
}
