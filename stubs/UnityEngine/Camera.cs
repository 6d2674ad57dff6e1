// Stand-in for the engine's Camera (plain state, nothing is drawn).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        /// <summary>The face mask of the last RenderToCubemap call (the host can read what was asked).</summary>
        public int lastCubemapFaceMask;

        /// <summary>The first enabled camera of the live, active objects.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject g in Engine.live)
                    if (!g.destroyed && g.isActive)
                        foreach (Component c in g.components)
                            if (c is Camera && !c.destroyed && ((Camera)c).isEnabled) return (Camera)c;
                return null;
            }
        }

        public void CopyFrom(Camera other)
        {
            farClipPlane = other.farClipPlane;
            backgroundColor = other.backgroundColor;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public bool RenderToCubemap(RenderTexture rt, int faceMask) { lastCubemapFaceMask = faceMask; return rt != null && rt.isCubemap; }
    }
}
