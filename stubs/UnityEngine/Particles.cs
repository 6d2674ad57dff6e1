// Stand-in for the engine's legacy particles (plain state, nothing is simulated or drawn; an autodestruct animator's object goes when its particles' energy has run out).
namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minEmission = 10f, maxEmission = 10f, minEnergy = 3f, maxEnergy = 3f;
        public Vector3 rndVelocity;
    }

    /// <summary>With autodestruct its GameObject is destroyed once the emitted particles are gone (the emitter's maxEnergy after it became live).</summary>
    public sealed class ParticleAnimator : Component
    {
        public bool doesAnimateColor = true, autodestruct;
        [System.NonSerialized] internal double dueTime;
        public Vector3 force;
        public float sizeGrow;
    }
}
