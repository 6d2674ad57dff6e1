// Stand-in for the engine's legacy particles (plain state, nothing is simulated or drawn).
namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minEmission = 10f, maxEmission = 10f, minEnergy = 3f, maxEnergy = 3f;
        public Vector3 rndVelocity;
    }

    public sealed class ParticleAnimator : Component
    {
        public bool doesAnimateColor = true;
        public Vector3 force;
        public float sizeGrow;
    }
}
