// Stand-in plumbing for Unity's physics (UnityEngine): ray and contact tests of the plain shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Geom
    {
        // Slab test of a ray against an axis-aligned box; gives the entry/exit parameters within [0, max].
        internal static bool rayAabb(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float max, out float t0, out float t1)
        {
            t0 = 0; t1 = max;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo[i] || oi > hi[i]) return false;
                    continue;
                }
                float a = (lo[i] - oi) / di, b = (hi[i] - oi) / di;
                if (a > b) { float x = a; a = b; b = x; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            return true;
        }

        // Moller-Trumbore, both faces.
        internal static bool rayTri(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
        {
            t = u = v = 0;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(d, q) * inv;
            if (v < 0 || u + v > 1) return false;
            t = Vector3.Dot(e2, q) * inv;
            return true;
        }

        static Vector3 toLocal(ref Shape s, Vector3 p)
        {
            Vector3 r = p - s.c;
            return new Vector3(Vector3.Dot(r, s.ax), Vector3.Dot(r, s.ay), Vector3.Dot(r, s.az));
        }

        static Vector3 toWorld(ref Shape s, Vector3 l) { return s.c + s.ax * l.x + s.ay * l.y + s.az * l.z; }

        static Vector3 axis(ref Shape s, int i) { return i == 0 ? s.ax : (i == 1 ? s.ay : s.az); }

        // Ray against a box or capsule; a ray starting inside reports nothing, as in Unity.
        internal static bool rayShape(ref Shape s, Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.up;
            if (s.kind == Shape.Box)
            {
                Vector3 lo = toLocal(ref s, o);
                Vector3 ld = new Vector3(Vector3.Dot(d, s.ax), Vector3.Dot(d, s.ay), Vector3.Dot(d, s.az));
                float t0, t1;
                if (!rayAabb(lo, ld, -s.h, s.h, max, out t0, out t1) || t0 <= 0) return false;
                Vector3 p = lo + ld * t0;
                int best = 0; float bd = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float e = Math.Abs(Math.Abs(p[i]) - s.h[i]);
                    if (e < bd) { bd = e; best = i; }
                }
                n = axis(ref s, best) * (p[best] >= 0 ? 1f : -1f);
                t = t0;
                return true;
            }
            if (s.kind == Shape.Capsule) return rayCapsule(s.p0, s.p1, s.r, o, d, max, out t, out n);
            return false;
        }

        static bool raySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t)
        {
            t = 0;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0) return false;
            if (b > 0) return false;
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0;
        }

        static bool rayCapsule(Vector3 p0, Vector3 p1, float r, Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.up;
            Vector3 q = closestOnSegment(p0, p1, o);
            if ((o - q).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity; float tt;
            if (raySphere(p0, r, o, d, out tt) && tt < best) best = tt;
            if (raySphere(p1, r, o, d, out tt) && tt < best) best = tt;
            Vector3 ab = p1 - p0;
            float len2 = ab.sqrMagnitude;
            if (len2 > 1e-12f)
            {
                Vector3 ax = ab / (float)Math.Sqrt(len2);
                Vector3 m = o - p0;
                Vector3 dp = d - ax * Vector3.Dot(d, ax), mp = m - ax * Vector3.Dot(m, ax);
                float a = Vector3.Dot(dp, dp), b = Vector3.Dot(mp, dp), c = Vector3.Dot(mp, mp) - r * r;
                if (a > 1e-12f)
                {
                    float disc = b * b - a * c;
                    if (disc >= 0)
                    {
                        float tc = (-b - (float)Math.Sqrt(disc)) / a;
                        float along = Vector3.Dot(m + d * tc, ax);
                        if (tc >= 0 && along >= 0 && along * along <= len2 && tc < best) best = tc;
                    }
                }
            }
            if (float.IsPositiveInfinity(best) || best > max) return false;
            t = best;
            Vector3 hp = o + d * t;
            n = (hp - closestOnSegment(p0, p1, hp)).normalized;
            return true;
        }

        internal static Vector3 closestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-12f) return a;
            float t = Math.Max(0f, Math.Min(1f, Vector3.Dot(p - a, ab) / l2));
            return a + ab * t;
        }

        static Vector3 clampToBox(ref Shape s, Vector3 p)
        {
            Vector3 l = toLocal(ref s, p);
            l = new Vector3(Math.Max(-s.h.x, Math.Min(s.h.x, l.x)), Math.Max(-s.h.y, Math.Min(s.h.y, l.y)), Math.Max(-s.h.z, Math.Min(s.h.z, l.z)));
            return toWorld(ref s, l);
        }

        // Closest points of two segments (Ericson).
        static void segSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { s = t = 0; }
            else if (a <= 1e-12f) { s = 0; t = Math.Max(0f, Math.Min(1f, f / e)); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0; s = Math.Max(0f, Math.Min(1f, -c / a)); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Math.Max(0f, Math.Min(1f, (b * f - c * e) / den)) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Math.Max(0f, Math.Min(1f, -c / a)); }
                    else if (t > 1) { t = 1; s = Math.Max(0f, Math.Min(1f, (b - c) / a)); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        // Contact of A against B: n pushes A out of B by depth; pts gets the contact points.
        internal static bool contact(ref Shape a, Collider ca, ref Shape b, Collider cb, out Vector3 n, out float depth, List<Vector3> pts)
        {
            n = Vector3.up; depth = 0;
            pts.Clear();
            if (a.kind == Shape.None || b.kind == Shape.None) return false;
            if (a.kind == Shape.Surface && b.kind == Shape.Surface) return false;
            if (b.kind == Shape.Surface) return surface(ref a, cb, out n, out depth, pts);
            if (a.kind == Shape.Surface)
            {
                bool hit = surface(ref b, ca, out n, out depth, pts);
                n = -n;
                return hit;
            }
            if (a.kind == Shape.Box && b.kind == Shape.Box) return boxBox(ref a, ref b, out n, out depth, pts);
            if (a.kind == Shape.Capsule && b.kind == Shape.Capsule)
            {
                Vector3 c1, c2;
                segSeg(a.p0, a.p1, b.p0, b.p1, out c1, out c2);
                Vector3 dv = c1 - c2;
                float dist = dv.magnitude, rr = a.r + b.r;
                if (dist >= rr) return false;
                n = dist > 1e-6f ? dv / dist : Vector3.up;
                depth = rr - dist;
                pts.Add(c2 + n * (b.r - depth * 0.5f));
                return true;
            }
            if (a.kind == Shape.Capsule) return capsuleBox(ref a, ref b, out n, out depth, pts);
            bool h = capsuleBox(ref b, ref a, out n, out depth, pts);
            n = -n;
            return h;
        }

        static bool capsuleBox(ref Shape cap, ref Shape box, out Vector3 n, out float depth, List<Vector3> pts)
        {
            n = Vector3.up; depth = 0;
            Vector3 s = closestOnSegment(cap.p0, cap.p1, box.c), bp = s;
            for (int i = 0; i < 6; i++) { bp = clampToBox(ref box, s); s = closestOnSegment(cap.p0, cap.p1, bp); }
            bp = clampToBox(ref box, s);
            Vector3 dv = s - bp;
            float dist = dv.magnitude;
            if (dist >= cap.r) return false;
            if (dist > 1e-5f)
            {
                n = dv / dist; depth = cap.r - dist; pts.Add(bp);
                // A capsule lying on the box also rests on its two ends.
                if ((cap.p1 - cap.p0).sqrMagnitude > 1e-8f)
                    foreach (Vector3 e in new[] { cap.p0, cap.p1 })
                    {
                        Vector3 q = clampToBox(ref box, e);
                        if ((e - q).sqrMagnitude < cap.r * cap.r) pts.Add(q);
                    }
                return true;
            }
            // Segment point inside the box: push out through the nearest face.
            Vector3 l = toLocal(ref box, s);
            int best = 0; float pen = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float e = box.h[i] - Math.Abs(l[i]);
                if (e < pen) { pen = e; best = i; }
            }
            n = axis(ref box, best) * (l[best] >= 0 ? 1f : -1f);
            depth = pen + cap.r;
            pts.Add(s);
            return true;
        }

        static bool boxBox(ref Shape a, ref Shape b, out Vector3 n, out float depth, List<Vector3> pts)
        {
            n = Vector3.up; depth = float.MaxValue;
            Vector3 dc = a.c - b.c;
            float bestScore = float.MaxValue;
            for (int i = 0; i < 15; i++)
            {
                Vector3 L; bool edge = i >= 6;
                if (i < 3) L = axis(ref a, i);
                else if (i < 6) L = axis(ref b, i - 3);
                else
                {
                    L = Vector3.Cross(axis(ref a, (i - 6) / 3), axis(ref b, (i - 6) % 3));
                    float m = L.magnitude;
                    if (m < 1e-4f) continue;
                    L = L / m;
                }
                float ra = a.h.x * Math.Abs(Vector3.Dot(a.ax, L)) + a.h.y * Math.Abs(Vector3.Dot(a.ay, L)) + a.h.z * Math.Abs(Vector3.Dot(a.az, L));
                float rb = b.h.x * Math.Abs(Vector3.Dot(b.ax, L)) + b.h.y * Math.Abs(Vector3.Dot(b.ay, L)) + b.h.z * Math.Abs(Vector3.Dot(b.az, L));
                float dist = Vector3.Dot(dc, L);
                float ov = ra + rb - Math.Abs(dist);
                if (ov < 0) return false;
                float score = edge ? ov * 1.05f + 1e-3f : ov;
                if (score < bestScore) { bestScore = score; depth = ov; n = dist >= 0 ? L : -L; }
            }
            // Contact points: the corners of each box inside the other.
            corners(ref a, ref b, pts);
            corners(ref b, ref a, pts);
            if (pts.Count == 0) pts.Add((clampToBox(ref b, a.c) + clampToBox(ref a, b.c)) * 0.5f);
            return true;
        }

        static void corners(ref Shape of, ref Shape inside, List<Vector3> pts)
        {
            for (int i = 0; i < 8; i++)
            {
                Vector3 v = corner(ref of, i);
                Vector3 l = toLocal(ref inside, v);
                if (Math.Abs(l.x) <= inside.h.x + 1e-3f && Math.Abs(l.y) <= inside.h.y + 1e-3f && Math.Abs(l.z) <= inside.h.z + 1e-3f)
                    pts.Add(v);
            }
        }

        internal static Vector3 corner(ref Shape s, int i)
        {
            return s.c + s.ax * ((i & 1) != 0 ? s.h.x : -s.h.x) + s.ay * ((i & 2) != 0 ? s.h.y : -s.h.y) + s.az * ((i & 4) != 0 ? s.h.z : -s.h.z);
        }

        // Box corners or capsule end spheres against a ground surface (terrain or mesh).
        static bool surface(ref Shape a, Collider surf, out Vector3 n, out float depth, List<Vector3> pts)
        {
            n = Vector3.zero; depth = 0;
            Vector3 sumN = Vector3.zero;
            if (a.kind == Shape.Box)
            {
                // Only the eight corners are probed against the ground. A bump of terrain or a
                // mesh ridge pressing into a box face between its corners gives no contact, unlike
                // Unity's full box-against-ground collision.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 q = corner(ref a, i);
                    probe(surf, q, 0f, Math.Max(q.y, a.c.y) + 0.05f, ref depth, pts, ref sumN);
                }
            }
            else
            {
                // Only the two end spheres are probed. A long capsule lying across a ridge that
                // touches it between its ends gets no contact here, whereas Unity would report
                // one.
                probe(surf, a.p0, a.r, a.p0.y + 0.05f, ref depth, pts, ref sumN);
                if ((a.p1 - a.p0).sqrMagnitude > 1e-8f) probe(surf, a.p1, a.r, a.p1.y + 0.05f, ref depth, pts, ref sumN);
            }
            if (pts.Count == 0) return false;
            n = sumN.sqrMagnitude > 1e-12f ? sumN.normalized : Vector3.up;
            return true;
        }

        // yTop: highest surface taken as ground here (mesh surfaces; terrain is a height field).
        static void probe(Collider surf, Vector3 q, float r, float yTop, ref float depth, List<Vector3> pts, ref Vector3 sumN)
        {
            Vector3 sp, sn;
            if (!surf.surfaceAt(q.x, q.z, yTop, q.y - r - 0.5f, out sp, out sn)) return;
            float pen = r - Vector3.Dot(q - sp, sn);
            if (pen <= 0) return;
            if (pen > depth) depth = pen;
            pts.Add(q - sn * (r - pen));
            sumN += sn * pen;
        }

        // True when the shape and the sphere overlap.
        internal static bool overlapsSphere(ref Shape s, Collider c, Vector3 center, float radius)
        {
            Shape sph = Shape.capsule(center, center, radius);
            if (s.kind == Shape.Surface)
            {
                Collider mc = c as MeshCollider;
                if (mc != null)
                {
                    // A static mesh surface is tested here by its oriented bounds box. Unity's
                    // sphere overlap against a non-convex mesh collider tests the triangles
                    // themselves, so this stub can report overlaps in empty space inside the
                    // bounds.
                    Shape box = s; box.kind = Shape.Box;
                    return contactBool(ref sph, ref box);
                }
                Vector3 n; float d;
                return surface(ref sph, c, out n, out d, scratch);
            }
            return contactBool(ref sph, ref s);
        }

        static readonly List<Vector3> scratch = new List<Vector3>();

        static bool contactBool(ref Shape a, ref Shape b)
        {
            Vector3 n; float d;
            return contact(ref a, null, ref b, null, out n, out d, scratch);
        }
    }
}
