// Stand-in for the engine's Renderer, Material, Shader and textures (plain state, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [System.NonSerialized] bool ownCopy;

        /// <summary>This renderer's own copy of its material, made on first use (copies made by Instantiate too), as in the engine.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material((Shader)null) };
                else if (!ownCopy && sharedMaterials[0] != null) sharedMaterials[0] = (Material)Object.Instantiate(sharedMaterials[0]);
                ownCopy = true;
                return sharedMaterials[0];
            }
            set { sharedMaterials = new[] { value }; ownCopy = true; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Shader.Find returns a new shader carrying the name for any name in this stub, unlike
        /// Unity, which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { objectName = name }; }
    }

    public sealed class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        /// <summary>
        /// The shader argument is ignored in this stub; in Unity the new material uses that shader.
        /// </summary>
        public Material(Shader shader) { }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
        public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
        Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }

        void Copy(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }
        internal override Object Duplicate() { Material m = (Material)base.Duplicate(); m.Copy(this); return m; }
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class RenderTexture : Texture
    {
        public bool isPowerOfTwo, isCubemap;
        public RenderTexture(int width, int height, int depth) { }
    }

    public enum CubemapFace { PositiveY = 2 }
}

namespace UnityEngine
{
    /// <summary>A font asset (plain; text is measured by the GUI part's fixed character box).</summary>
    public sealed class Font : Object { }
}
