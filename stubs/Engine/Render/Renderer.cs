// Stand-in for Unity's Renderer family (UnityEngine) and ShadowCastingMode (UnityEngine.Rendering): materials, enabled flag, world bounds.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        int ownedBy = -1;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        void instance()
        {
            if (ownedBy == id) return;
            Material[] m = new Material[mats.Length];
            for (int i = 0; i < m.Length; i++) m[i] = mats[i] == null ? null : mats[i].copy();
            mats = m;
            ownedBy = id;
        }

        public Material material
        {
            get { instance(); return mats.Length > 0 ? mats[0] : null; }
            set { setFirst(value); ownedBy = id; }
        }

        public Material[] materials
        {
            get { instance(); return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); ownedBy = id; }
        }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { setFirst(value); ownedBy = -1; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); ownedBy = -1; }
        }

        void setFirst(Material m)
        {
            if (mats.Length == 0) mats = new Material[1];
            else mats = (Material[])mats.Clone();
            mats[0] = m;
        }

        internal virtual Mesh boundsMesh()
        {
            MeshFilter f = gameObject.GetComponent<MeshFilter>();
            return f == null ? null : f.sharedMesh;
        }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Mesh m = boundsMesh();
                if (m == null) return new Bounds(t.position, Vector3.zero);
                Vector3 mn = m.meshBounds.min, mx = m.meshBounds.max;
                Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
        /// <summary>
        /// Bounds come from the shared mesh's rest-pose box placed by this transform, whereas
        /// Unity's skinned bounds follow the root bone and localBounds.
        /// </summary>
        internal override Mesh boundsMesh() { return sharedMesh != null ? sharedMesh : base.boundsMesh(); }
    }

    public sealed class TrailRenderer : Renderer
    {
        public Gradient colorGradient { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        internal int clears;
        /// <summary>
        /// No trail points are kept, so Clear only counts its calls, unlike Unity, which erases the
        /// trail's points.
        /// </summary>
        public void Clear() { clears++; }
    }
}
