// Stand-in for the Unity engine (UnityEngine.LayerMask): layer names to numbers. The built-in layers are fixed; the project's own
// layer names (its tag manager is not part of the sources) get the user layers 8..31 in the order they are first named.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> layerNames = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null
        };

        int mask;

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = layerNames.IndexOf(layerName);
            if (i >= 0) return i;
            if (layerNames.Count >= 32) return -1;
            layerNames.Add(layerName);
            return layerNames.Count - 1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) m |= 1 << layer;
            }
            return m;
        }
    }
}
