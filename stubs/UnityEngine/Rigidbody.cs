// Stand-in for the engine's Rigidbody (plain: an awake non-kinematic body falls under gravity until it meets a solid collider).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity = Vector3.zero;
        bool sleeping;

        public void Sleep() { sleeping = true; velocity = Vector3.zero; }
        public void WakeUp() { sleeping = false; }
        public bool IsSleeping() { return sleeping; }

        public void AddForce(float x, float y, float z, ForceMode mode)
        {
            // Only VelocityChange is used: the force is added to the velocity as it is.
            velocity += new Vector3(x, y, z);
            sleeping = false;
        }
    }
}
