// Stand-in for the engine's Collider (plain: world axis-aligned bounds from the transform, no physics engine).
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        /// <summary>World axis-aligned bounds; false for a collider shrunk to a point (it touches nothing).</summary>
        internal abstract bool GetBounds(out Vector3 min, out Vector3 max);

        /// <summary>The rigidbody on this object or the nearest parent, else null.</summary>
        internal Rigidbody AttachedRigidbody()
        {
            for (Transform t = transform; t != null; t = t.parent) {
                Rigidbody body = (Rigidbody)t.GetComponent(typeof(Rigidbody));
                if (body != null) return body;
            }
            return null;
        }
    }
}
