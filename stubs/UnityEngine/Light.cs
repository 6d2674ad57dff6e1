// Stand-in for the engine's Light (plain state, nothing is lit).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public bool attenuate = true;
        public Color color = Color.white;
    }
}
