// Stand-in for Unity's Mesh and MeshFilter (UnityEngine): geometry buffers with real bounds and normals.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps one UV channel, colours, normals, tangents and one index list, whereas Unity's Mesh
    /// also stores further UV channels, bone weights and blend shapes.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        internal Bounds meshBounds;

        public Mesh() { }

        static T[] copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return copy(verts); } set { verts = copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return copy(norms); } set { norms = copy(value); } }
        public Vector4[] tangents { get { return copy(tans); } set { tans = copy(value); } }
        public Vector2[] uv { get { return copy(uvs); } set { uvs = copy(value); } }
        public Color[] colors { get { return copy(cols); } set { cols = copy(value); } }

        public Color32[] colors32
        {
            get { Color32[] r = new Color32[cols.Length]; for (int i = 0; i < r.Length; i++) r[i] = cols[i]; return r; }
            set { Color32[] v = value ?? new Color32[0]; cols = new Color[v.Length]; for (int i = 0; i < v.Length; i++) cols[i] = v[i]; }
        }

        public int[] triangles
        {
            get { return copy(tris); }
            set
            {
                int[] t = copy(value);
                if (t.Length % 3 != 0) throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                foreach (int i in t)
                    if (i < 0 || i >= verts.Length) throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                tris = t;
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return verts.Length; } }
        /// <summary>
        /// Derived here: one once triangles exist, else zero, whereas Unity's subMeshCount is
        /// settable and SetTriangles can fill several submeshes.
        /// </summary>
        public int subMeshCount { get { return tris.Length > 0 ? 1 : 0; } }
        public Bounds bounds { get { return meshBounds; } }

        public void SetColors(List<Color> inColors) { cols = inColors == null ? new Color[0] : inColors.ToArray(); }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0];
            uvs = new Vector2[0]; cols = new Color[0]; tris = new int[0];
            meshBounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            for (int i = 1; i < verts.Length; i++) { min = Vector3.Min(min, verts[i]); max = Vector3.Max(max, verts[i]); }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        int ownedBy = -1;

        public Mesh sharedMesh { get { return shared; } set { shared = value; ownedBy = -1; } }

        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); ownedBy = id; }
                else if (ownedBy != id) { shared = clone(shared); ownedBy = id; }
                return shared;
            }
            set { shared = value; ownedBy = value == null ? -1 : id; }
        }

        static Mesh clone(Mesh m)
        {
            Mesh c = new Mesh();
            c.name = m.name + " Instance";
            c.vertices = m.vertices;
            c.normals = m.normals;
            c.tangents = m.tangents;
            c.uv = m.uv;
            c.colors = m.colors;
            c.triangles = m.triangles;
            return c;
        }
    }
}
