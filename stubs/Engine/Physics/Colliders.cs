// Stand-in for Unity's Collider family (UnityEngine): boxes, spheres, capsules, meshes (bounds box or ground surface) and terrain heights.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // World shape of a collider for the plain narrow phase.
    internal struct Shape
    {
        internal const int None = 0, Box = 1, Capsule = 2, Surface = 3;
        internal int kind;
        internal Vector3 c, ax, ay, az, h;   // oriented box: centre, unit axes, half extents
        internal Vector3 p0, p1;             // capsule segment (sphere when equal)
        internal float r;
        internal Vector3 min, max;           // world AABB

        internal static Shape box(Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 h)
        {
            Shape s = new Shape { kind = Box, c = c, ax = ax, ay = ay, az = az, h = h };
            Vector3 e = new Vector3(
                Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
            s.min = c - e; s.max = c + e;
            return s;
        }

        internal static Shape capsule(Vector3 p0, Vector3 p1, float r)
        {
            Shape s = new Shape { kind = Capsule, p0 = p0, p1 = p1, r = r };
            Vector3 e = new Vector3(r, r, r);
            s.min = Vector3.Min(p0, p1) - e; s.max = Vector3.Max(p0, p1) + e;
            s.c = (p0 + p1) * 0.5f;
            return s;
        }
    }

    public class Collider : Component
    {
        bool on = true;
        bool trig;
        PhysicMaterial mat;

        public bool enabled { get { return on; } set { on = value; } }
        public bool isTrigger { get { return trig; } set { trig = value; } }
        public PhysicMaterial sharedMaterial { get { return mat; } set { mat = value; } }

        public Bounds bounds
        {
            get
            {
                Shape s = shape();
                if (s.kind == Shape.None) return new Bounds(transform.position, Vector3.zero);
                if (this is TerrainCollider) s.min.y += 100f;
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!live()) return false;
            return rayHit(ray.origin, ray.direction, maxDistance, ref hitInfo);
        }

        internal override void onAdded() { Physics.dirty = true; }
        internal override void onRemoved() { Physics.dirty = true; }

        internal bool live()
        {
            return this != null && on && gameObject != null && gameObject.activeInHierarchy;
        }

        // The rigidbody this collider moves with: on its object or the nearest parent.
        internal Rigidbody body()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody rb = t.GetComponent<Rigidbody>();
                if (rb != null) return rb;
            }
            return null;
        }

        internal virtual Shape shape() { return new Shape(); }

        internal static Vector3 absScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }

        internal Shape boxOf(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 sc = absScale(t);
            Vector3 h = new Vector3(Math.Abs(size.x) * sc.x, Math.Abs(size.y) * sc.y, Math.Abs(size.z) * sc.z) * 0.5f;
            return Shape.box(t.TransformPoint(center), t.right, t.up, t.forward, h);
        }

        // Ray against this collider's shape; direction is a unit vector.
        internal virtual bool rayHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            Shape s = shape();
            float t; Vector3 n;
            if (!Geom.rayShape(ref s, o, d, max, out t, out n)) return false;
            hit.c = this; hit.d = t; hit.p = o + d * t; hit.n = n; hit.uv = Vector2.zero;
            return true;
        }

        // Ground surface under (x, z) searched downward from yTop to yBottom (terrain and mesh surfaces).
        internal virtual bool surfaceAt(float x, float z, float yTop, float yBottom, out Vector3 point, out Vector3 normal)
        {
            point = Vector3.zero; normal = Vector3.up;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 c = Vector3.zero, s = Vector3.one;
        public Vector3 center { get { return c; } set { c = value; } }
        public Vector3 size { get { return s; } set { s = value; } }
        internal override Shape shape() { return boxOf(c, s); }
    }

    public class SphereCollider : Collider
    {
        Vector3 c = Vector3.zero;
        float rad = 0.5f;
        public Vector3 center { get { return c; } set { c = value; } }
        public float radius { get { return rad; } set { rad = value; } }
        internal override Shape shape()
        {
            Vector3 sc = absScale(transform);
            Vector3 p = transform.TransformPoint(c);
            return Shape.capsule(p, p, rad * Math.Max(sc.x, Math.Max(sc.y, sc.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 c = Vector3.zero;
        float rad = 0.5f, hgt = 2f;
        int dir = 1;
        public Vector3 center { get { return c; } set { c = value; } }
        public float radius { get { return rad; } set { rad = value; } }
        public float height { get { return hgt; } set { hgt = value; } }
        public int direction { get { return dir; } set { dir = value; } }
        internal override Shape shape() { return capsuleOf(transform, c, rad, hgt, dir); }

        internal static Shape capsuleOf(Transform t, Vector3 c, float rad, float hgt, int dir)
        {
            Vector3 sc = absScale(t);
            Vector3 axis; float along, across;
            if (dir == 0) { axis = t.right; along = sc.x; across = Math.Max(sc.y, sc.z); }
            else if (dir == 2) { axis = t.forward; along = sc.z; across = Math.Max(sc.x, sc.y); }
            else { axis = t.up; along = sc.y; across = Math.Max(sc.x, sc.z); }
            float r = rad * across;
            float half = Math.Max(0f, hgt * 0.5f * along - r);
            Vector3 p = t.TransformPoint(c);
            return Shape.capsule(p - axis * half, p + axis * half, r);
        }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// These are internal fields here, whereas Unity's CharacterController exposes center,
        /// radius and height as public properties.
        /// </summary>
        internal Vector3 center = Vector3.zero;
        internal float radius = 0.5f, height = 2f;
        internal override Shape shape() { return CapsuleCollider.capsuleOf(transform, center, radius, height, 1); }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        bool cvx;
        MeshData data;

        public Mesh sharedMesh { get { return mesh; } set { mesh = value; data = null; } }
        public bool convex { get { return cvx; } set { cvx = value; } }

        internal MeshData meshData()
        {
            Mesh m = mesh;
            // When sharedMesh is null, this stub uses the MeshFilter's mesh again on every call.
            // In Unity, a MeshCollider whose sharedMesh is null has no shape to collide with.
            if (m == null)
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf != null) m = mf.sharedMesh;
            }
            if (m == null) { data = null; return null; }
            if (data == null || !ReferenceEquals(data.mesh, m)) data = MeshData.build(m);
            return data;
        }

        // A non-convex static mesh acts as a ground surface; otherwise as its bounds box.
        internal bool isSurface() { return !cvx && !isTrigger && body() == null; }

        internal override Shape shape()
        {
            MeshData md = meshData();
            if (md == null || md.tris.Length == 0) return new Shape();
            // A convex mesh, a trigger, or a mesh under a Rigidbody collides here as the oriented
            // box of its local bounds, not as the convex hull Unity builds. Only static non-convex
            // meshes use their triangles, through surfaceAt.
            Shape s = boxOf((md.min + md.max) * 0.5f, md.max - md.min);
            if (isSurface()) s.kind = Shape.Surface;
            return s;
        }

        internal override bool rayHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            MeshData md = meshData();
            if (md == null || md.tris.Length == 0) return false;
            Transform t = transform;
            Vector3 lo = t.InverseTransformPoint(o);
            Vector3 ld = t.InverseTransformPoint(o + d) - lo;
            float dist; int tri; float bu, bv;
            if (!md.ray(lo, ld, max, out dist, out tri, out bu, out bv)) return false;
            Vector3 a = t.TransformPoint(md.verts[md.tris[tri]]);
            Vector3 b = t.TransformPoint(md.verts[md.tris[tri + 1]]);
            Vector3 c = t.TransformPoint(md.verts[md.tris[tri + 2]]);
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            // Both faces of a triangle can be hit here, and the normal is turned to face back
            // along the ray. In Unity, raycasts skip the back faces of mesh colliders by default
            // (Physics.queriesHitBackfaces is off), and the normal follows the triangle's winding.
            if (Vector3.Dot(n, d) > 0) n = -n;
            hit.c = this; hit.d = dist; hit.p = o + d * dist; hit.n = n;
            hit.uv = Vector2.zero;
            if (md.uv != null && md.uv.Length == md.verts.Length)
            {
                Vector2 ua = md.uv[md.tris[tri]], ub = md.uv[md.tris[tri + 1]], uc = md.uv[md.tris[tri + 2]];
                float w = 1f - bu - bv;
                hit.uv = new Vector2(ua.x * w + ub.x * bu + uc.x * bv, ua.y * w + ub.y * bu + uc.y * bv);
            }
            return true;
        }

        internal override bool surfaceAt(float x, float z, float yTop, float yBottom, out Vector3 point, out Vector3 normal)
        {
            point = Vector3.zero; normal = Vector3.up;
            RaycastHit h = new RaycastHit();
            if (yTop <= yBottom || !rayHit(new Vector3(x, yTop, z), Vector3.down, yTop - yBottom, ref h)) return false;
            point = h.p; normal = h.n;
            return true;
        }
    }

    public class TerrainCollider : Collider
    {
        bool data(out TerrainData td, out Vector3 pos, out Vector3 size, out int res)
        {
            td = null; pos = size = Vector3.zero; res = 0;
            Terrain terrain = GetComponent<Terrain>();
            if (terrain == null) return false;
            td = terrain.terrainData;
            if (td == null) return false;
            size = td.size;
            res = td.heightmapResolution;
            pos = transform.position;
            return res >= 2 && size.x > 0 && size.z > 0;
        }

        internal override Shape shape()
        {
            TerrainData td; Vector3 pos, size; int res;
            if (!data(out td, out pos, out size, out res)) return new Shape();
            Shape s = new Shape { kind = Shape.Surface };
            s.min = new Vector3(pos.x, pos.y - 100f, pos.z);
            s.max = pos + size;
            s.c = (s.min + s.max) * 0.5f;
            return s;
        }

        // Height and normal at (x, z), bilinear between the heightmap samples.
        bool heightAt(TerrainData td, Vector3 pos, Vector3 size, int res, float x, float z, out float y, out Vector3 n)
        {
            y = 0; n = Vector3.up;
            // Heights are blended bilinearly between the four samples of a cell. Unity's terrain
            // collider is a PhysX height field split into two triangles per cell, so heights and
            // normals inside a cell can differ slightly from Unity's.
            float fx = (x - pos.x) / size.x * (res - 1), fz = (z - pos.z) / size.z * (res - 1);
            if (fx < 0 || fz < 0 || fx > res - 1 || fz > res - 1) return false;
            int ix = Math.Min((int)fx, res - 2), iz = Math.Min((int)fz, res - 2);
            float tx = fx - ix, tz = fz - iz;
            float[,] hs = td.GetHeights(ix, iz, 2, 2);
            float h00 = hs[0, 0] * size.y, h10 = hs[0, 1] * size.y, h01 = hs[1, 0] * size.y, h11 = hs[1, 1] * size.y;
            y = pos.y + (h00 * (1 - tx) + h10 * tx) * (1 - tz) + (h01 * (1 - tx) + h11 * tx) * tz;
            float cx = size.x / (res - 1), cz = size.z / (res - 1);
            float dx = ((h10 - h00) * (1 - tz) + (h11 - h01) * tz) / cx;
            float dz = ((h01 - h00) * (1 - tx) + (h11 - h10) * tx) / cz;
            n = new Vector3(-dx, 1f, -dz).normalized;
            return true;
        }

        internal override bool surfaceAt(float x, float z, float yTop, float yBottom, out Vector3 point, out Vector3 normal)
        {
            point = Vector3.zero; normal = Vector3.up;
            TerrainData td; Vector3 pos, size; int res; float y;
            if (!data(out td, out pos, out size, out res) || !heightAt(td, pos, size, res, x, z, out y, out normal)) return false;
            point = new Vector3(x, y, z);
            return true;
        }

        internal override bool rayHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            TerrainData td; Vector3 pos, size; int res;
            if (!data(out td, out pos, out size, out res)) return false;
            float t0, t1;
            if (!Geom.rayAabb(o, d, pos, pos + size, max, out t0, out t1)) return false;
            // The ray is marched in steps of half a heightmap cell, never below 0.05, and then
            // narrowed by bisection. A ray that only grazes a peak between two steps can therefore
            // miss it, where Unity's height field test does not.
            float step = Math.Max(0.05f, Math.Min(size.x, size.z) / (res - 1) * 0.5f);
            float y; Vector3 n;
            float prevT = t0, prevF = float.NaN;
            for (float t = t0; ; t += step)
            {
                if (t > t1) t = t1;
                Vector3 p = o + d * t;
                if (heightAt(td, pos, size, res, p.x, p.z, out y, out n))
                {
                    float f = p.y - y;
                    bool first = float.IsNaN(prevF);
                    if (f <= 0 && (!first ? prevF > 0 : (t > 0 && o.y > pos.y + size.y)))
                    {
                        float a = first ? t : prevT, b = t;
                        for (int i = 0; i < 12 && !first; i++)
                        {
                            float m = (a + b) * 0.5f;
                            Vector3 q = o + d * m;
                            float yy; Vector3 nn;
                            heightAt(td, pos, size, res, q.x, q.z, out yy, out nn);
                            if (q.y - yy > 0) a = m; else b = m;
                        }
                        Vector3 hp = o + d * b;
                        heightAt(td, pos, size, res, hp.x, hp.z, out y, out n);
                        hit.c = this; hit.d = b; hit.p = new Vector3(hp.x, y, hp.z); hit.n = n;
                        hit.uv = new Vector2((hp.x - pos.x) / size.x, (hp.z - pos.z) / size.z);
                        return true;
                    }
                    prevF = f; prevT = t;
                }
                if (t >= t1) break;
            }
            return false;
        }
    }

    // Local-space triangles of a mesh with a grid over x/z for ray queries.
    internal class MeshData
    {
        internal Mesh mesh;
        internal Vector3[] verts;
        internal int[] tris;
        internal Vector2[] uv;
        internal Vector3 min, max;
        int gx, gz;
        float cw, cd;
        List<int>[] cells;

        internal static MeshData build(Mesh m)
        {
            MeshData d = new MeshData { mesh = m, verts = m.vertices ?? new Vector3[0], tris = m.triangles ?? new int[0], uv = m.uv };
            if (d.tris.Length % 3 != 0) d.tris = new int[0];
            foreach (int i in d.tris) if (i < 0 || i >= d.verts.Length) { d.tris = new int[0]; break; }
            if (d.verts.Length > 0)
            {
                d.min = d.max = d.verts[0];
                foreach (Vector3 v in d.verts) { d.min = Vector3.Min(d.min, v); d.max = Vector3.Max(d.max, v); }
            }
            int nt = d.tris.Length / 3;
            int n = Math.Max(1, Math.Min(128, (int)Math.Sqrt(nt / 2.0)));
            d.gx = d.gz = n;
            d.cw = Math.Max((d.max.x - d.min.x) / n, 1e-4f);
            d.cd = Math.Max((d.max.z - d.min.z) / n, 1e-4f);
            d.cells = new List<int>[n * n];
            for (int t = 0; t < d.tris.Length; t += 3)
            {
                Vector3 a = d.verts[d.tris[t]], b = d.verts[d.tris[t + 1]], c = d.verts[d.tris[t + 2]];
                int x0 = d.cx(Math.Min(a.x, Math.Min(b.x, c.x))), x1 = d.cx(Math.Max(a.x, Math.Max(b.x, c.x)));
                int z0 = d.cz(Math.Min(a.z, Math.Min(b.z, c.z))), z1 = d.cz(Math.Max(a.z, Math.Max(b.z, c.z)));
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                    {
                        int k = z * n + x;
                        if (d.cells[k] == null) d.cells[k] = new List<int>();
                        d.cells[k].Add(t);
                    }
            }
            return d;
        }

        int cx(float x) { return Math.Max(0, Math.Min(gx - 1, (int)((x - min.x) / cw))); }
        int cz(float z) { return Math.Max(0, Math.Min(gz - 1, (int)((z - min.z) / cd))); }

        // Local ray o + d*t (t in world units); nearest triangle hit, both faces.
        internal bool ray(Vector3 o, Vector3 d, float maxT, out float best, out int bestTri, out float bu, out float bv)
        {
            best = maxT; bestTri = -1; bu = bv = 0;
            Vector3 pad = new Vector3(1e-3f, 1e-3f, 1e-3f);
            float t0, t1;
            if (!Geom.rayAabb(o, d, min - pad, max + pad, maxT, out t0, out t1)) return false;
            Vector3 a = o + d * t0, b = o + d * t1;
            int x = cx(a.x), z = cz(a.z), xe = cx(b.x), ze = cz(b.z);
            int sx = d.x > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            float tdx = Math.Abs(d.x) > 1e-9f ? cw / Math.Abs(d.x) : float.PositiveInfinity;
            float tdz = Math.Abs(d.z) > 1e-9f ? cd / Math.Abs(d.z) : float.PositiveInfinity;
            float nbx = min.x + (x + (sx > 0 ? 1 : 0)) * cw, nbz = min.z + (z + (sz > 0 ? 1 : 0)) * cd;
            float tmx = Math.Abs(d.x) > 1e-9f ? t0 + (nbx - a.x) / d.x : float.PositiveInfinity;
            float tmz = Math.Abs(d.z) > 1e-9f ? t0 + (nbz - a.z) / d.z : float.PositiveInfinity;
            for (int guard = 0; guard < 4 * (gx + gz) + 4; guard++)
            {
                List<int> cell = cells[z * gx + x];
                if (cell != null)
                    foreach (int t in cell)
                    {
                        float tt, u, v;
                        if (Geom.rayTri(o, d, verts[tris[t]], verts[tris[t + 1]], verts[tris[t + 2]], out tt, out u, out v) && tt >= 0 && tt < best)
                        { best = tt; bestTri = t; bu = u; bv = v; }
                    }
                float next = Math.Min(tmx, tmz);
                if ((x == xe && z == ze) || next > t1 || next > best) break;
                if (tmx < tmz) { x += sx; tmx += tdx; if (x < 0 || x >= gx) break; }
                else { z += sz; tmz += tdz; if (z < 0 || z >= gz) break; }
            }
            return bestTri >= 0;
        }
    }
}
