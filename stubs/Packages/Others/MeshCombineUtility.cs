// Stand-in for the legacy Standard Assets MeshCombineUtility: concatenates meshes, each moved by its matrix, into one new mesh.
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    // Strips are not made: the result is a plain triangle list.
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        List<Vector3> verts = new List<Vector3>();
        List<Vector3> norms = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();
        bool allNormals = true, allUvs = true;
        foreach (MeshInstance c in combines ?? new MeshInstance[0])
        {
            if (c.mesh == null) continue;
            Vector3[] v = c.mesh.vertices;
            if (v.Length == 0) continue;
            Vector3[] n = c.mesh.normals;
            Vector2[] uv = c.mesh.uv;
            Matrix4x4 normalMatrix = c.transform.inverse.transpose;
            int baseIndex = verts.Count;
            for (int i = 0; i < v.Length; i++) verts.Add(c.transform.MultiplyPoint(v[i]));
            if (n.Length == v.Length) for (int i = 0; i < n.Length; i++) norms.Add(normalMatrix.MultiplyVector(n[i]).normalized);
            else allNormals = false;
            if (uv.Length == v.Length) uvs.AddRange(uv);
            else allUvs = false;
            // Triangles are added only when subMeshIndex is 0 or below, and then those of the
            // whole mesh. The Standard Assets version takes GetTriangles(subMeshIndex) for each
            // instance.
            if (c.subMeshIndex <= 0)
                foreach (int t in c.mesh.triangles) tris.Add(t + baseIndex);
        }
        Mesh m = new Mesh();
        m.name = "Combined Mesh";
        m.vertices = verts.ToArray();
        if (allNormals && norms.Count == verts.Count) m.normals = norms.ToArray();
        if (allUvs && uvs.Count == verts.Count) m.uv = uvs.ToArray();
        m.triangles = tris.ToArray();
        return m;
    }
}
