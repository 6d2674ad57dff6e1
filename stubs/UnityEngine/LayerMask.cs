// Stand-in for the engine's LayerMask (plain: layer names from a table the scene builder sets).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };
        static string[] names = (string[])builtIn.Clone();

        /// <summary>Host: sets the layer names by index (up to 32); null restores the built-in table.</summary>
        public static void SetLayerNames(string[] namesByIndex)
        {
            names = (string[])(namesByIndex ?? builtIn).Clone();
        }

        /// <summary>The layer's index, -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(names, layerName);
        }

        /// <summary>The layer's name, "" for an unnamed layer.</summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Length && names[layer] != null ? names[layer] : "";
        }
    }
}
