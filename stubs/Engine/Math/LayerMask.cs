// Stand-in for Unity's LayerMask (UnityEngine): layer bit mask; built-in layers plus the project's named layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers (0-7) and the project's user layers (8+), fixed indices.
        static readonly string[] names = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Ground", "Projectile", "TrackWall", "Debri", "Invisible", "UniShape", "Collider_Road",
            "ForceField-on", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>
        /// Looks only in the fixed table above, whereas Unity reads the project's layer settings,
        /// so a layer added or renamed in the project gives -1 here.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < names.Length; i++) if (names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Length ? names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
