// Stand-in for the engine's Collision (plain: what OnCollisionEnter gets when a falling body lands).
namespace UnityEngine
{
    public class Collision
    {
        public Vector3 relativeVelocity;

        internal Collision(Vector3 relativeVelocity) { this.relativeVelocity = relativeVelocity; }
    }
}
