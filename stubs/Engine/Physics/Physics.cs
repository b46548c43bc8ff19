// Stand-in for Unity's Physics (UnityEngine): scene queries with layer masks, and the fixed step (bodies, wheels, contacts, trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Answers ray and sphere queries by scanning every live collider found in the scene, and
    /// advances physics in one fixed step. In that step, wheels simulate first, then every active
    /// body integrates under gravity. Next, colliders are sorted by their x bounds and swept so
    /// that a pair is tested only when at least one side moves with a body, and pairs with an awake
    /// dynamic body are pushed apart and given impulses. The step's contacts are compared with the
    /// previous step's to send Enter, Stay and Exit messages after every body has checked sleep.
    /// </summary>
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const float Friction = 0.6f;

        static Vector3 g = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get { return g; } set { g = value; } }

        internal static bool dirty = true;
        internal static int steps;
        static List<Collider> cache = new List<Collider>();

        static readonly HashSet<Pair> ignored = new HashSet<Pair>();
        static Dictionary<Pair, Contact> prevTriggers = new Dictionary<Pair, Contact>();
        static Dictionary<Pair, Contact> prevCollisions = new Dictionary<Pair, Contact>();

        // An unordered collider pair by reference.
        struct Pair : IEquatable<Pair>
        {
            internal readonly Collider a, b;
            internal Pair(Collider x, Collider y) { a = x; b = y; }
            public bool Equals(Pair o)
            {
                return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            }
            public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
            public override int GetHashCode()
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b);
            }
        }

        class Contact
        {
            internal Collider a, b;
            internal Rigidbody ra, rb;
            internal Vector3 n, relVel;   // n points from b to a
            internal Vector3[] pts;
        }

        class Entry
        {
            internal Collider c;
            internal Rigidbody rb;
            internal Shape s;
        }

        // Live colliders (active loaded objects); refreshed after a component is added or removed, and each step.
        internal static List<Collider> colliders()
        {
            if (dirty)
            {
                cache = new List<Collider>(Object.FindObjectsOfType<Collider>());
                dirty = false;
            }
            return cache;
        }

        static bool wants(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (!c.live() || (layerMask & (1 << c.gameObject.layer)) == 0) return false;
            // Only Ignore leaves triggers out, so UseGlobal acts as Collide here, since this stub
            // has no queriesHitTriggers setting; in Unity, UseGlobal follows
            // Physics.queriesHitTriggers.
            if (c.isTrigger && q == QueryTriggerInteraction.Ignore) return false;
            return true;
        }

        static bool cast(Vector3 o, Vector3 d, float max, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (d.sqrMagnitude < 1e-12f || max < 0) return false;
            d = d.normalized;
            bool any = false;
            float best = max;
            foreach (Collider c in colliders())
            {
                if (!wants(c, layerMask, q)) continue;
                RaycastHit h = new RaycastHit();
                if (c.rayHit(o, d, best, ref h) && h.d <= best) { best = h.d; hit = h; any = true; }
            }
            return any;
        }

        // Ground ray of a wheel: solid colliders that do not move with its own body.
        internal static bool castFor(Vector3 o, Vector3 d, float max, Rigidbody own, out RaycastHit hit)
        {
            hit = new RaycastHit();
            bool any = false;
            float best = max;
            foreach (Collider c in colliders())
            {
                if (!c.live() || c.isTrigger || c is WheelCollider) continue;
                if (own != null && ReferenceEquals(c.body(), own)) continue;
                RaycastHit h = new RaycastHit();
                if (c.rayHit(o, d, best, ref h) && h.d <= best) { best = h.d; hit = h; any = true; }
            }
            return any;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return cast(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return cast(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return cast(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return cast(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return cast(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, -1, QueryTriggerInteraction.UseGlobal);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> r = new List<Collider>();
            foreach (Collider c in colliders())
            {
                if (!wants(c, layerMask, queryTriggerInteraction) || c is WheelCollider) continue;
                Shape s = c.shape();
                if (s.kind == Shape.None) continue;
                if (position.x + radius < s.min.x || position.x - radius > s.max.x || position.y + radius < s.min.y || position.y - radius > s.max.y
                    || position.z + radius < s.min.z || position.z - radius > s.max.z) continue;
                if (Geom.overlapsSphere(ref s, c, position, radius)) r.Add(c);
            }
            return r.ToArray();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            if ((object)collider1 == null || (object)collider2 == null) return;
            // The pair stays ignored until one of its colliders is destroyed and pruned. Unity
            // drops the ignore state when either collider is deactivated, and also offers a third
            // argument to turn ignoring back off, which this stub lacks.
            ignored.Add(new Pair(collider1, collider2));
        }

        // ---------------------------------------------------------------- the fixed step

        static bool hasBody(Entry e) { return e.rb != null || e.c is CharacterController; }
        static bool awakeDynamic(Rigidbody rb) { return rb != null && rb.dynamic() && !rb.sleeping; }

        internal static void step(float dt)
        {
            if (dt <= 0) return;
            steps++;
            dirty = true;
            if (steps % 600 == 0 && ignored.Count > 0) ignored.RemoveWhere(x => x.a == null || x.b == null);
            List<Entry> entries = new List<Entry>();
            Dictionary<Rigidbody, int> wheelCount = new Dictionary<Rigidbody, int>(ReferenceEqualityComparer.Instance);
            foreach (Collider c in colliders())
            {
                if (!c.live()) continue;
                Rigidbody rb = c.body();
                if (rb != null && !rb.gameObject.activeInHierarchy) rb = null;
                entries.Add(new Entry { c = c, rb = rb });
                if (c is WheelCollider && rb != null)
                {
                    int k; wheelCount.TryGetValue(rb, out k); wheelCount[rb] = k + 1;
                }
            }

            // Wheels, then free motion of every body.
            foreach (Entry e in entries)
            {
                WheelCollider w = e.c as WheelCollider;
                if (w == null) continue;
                int k = 1;
                if (e.rb != null) wheelCount.TryGetValue(e.rb, out k);
                w.simulate(dt, e.rb, k);
            }
            Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (Rigidbody rb in bodies)
                if (rb != null && rb.gameObject.activeInHierarchy) rb.integrate(dt, g);

            // Contacts between colliders of which at least one moves with a body.
            List<Entry> solids = new List<Entry>();
            foreach (Entry e in entries)
            {
                if (e.c is WheelCollider) continue;
                if (e.rb != null && !e.rb.detectCollisions) continue;
                e.s = e.c.shape();
                if (e.s.kind != Shape.None) solids.Add(e);
            }
            solids.Sort((x, y) => x.s.min.x.CompareTo(y.s.min.x));

            var triggers = new Dictionary<Pair, Contact>();
            var collisions = new Dictionary<Pair, Contact>();
            var moving = new List<Entry>();
            var still = new List<Entry>();
            foreach (Entry e in solids)
            {
                moving.RemoveAll(o => o.s.max.x < e.s.min.x);
                still.RemoveAll(o => o.s.max.x < e.s.min.x);
                bool m = hasBody(e);
                foreach (Entry o in moving) pairUp(e, o, dt, triggers, collisions);
                if (m) foreach (Entry o in still) pairUp(e, o, dt, triggers, collisions);
                (m ? moving : still).Add(e);
            }

            foreach (Rigidbody rb in bodies)
                if (rb != null && rb.gameObject.activeInHierarchy) rb.checkSleep(dt);

            var oldT = prevTriggers; var oldC = prevCollisions;
            prevTriggers = triggers; prevCollisions = collisions;
            send(oldT, triggers, true);
            send(oldC, collisions, false);
        }

        static void pairUp(Entry e, Entry o, float dt, Dictionary<Pair, Contact> triggers, Dictionary<Pair, Contact> collisions)
        {
            if (e.s.max.y < o.s.min.y || e.s.min.y > o.s.max.y || e.s.max.z < o.s.min.z || e.s.min.z > o.s.max.z) return;
            if (e.rb != null && ReferenceEquals(e.rb, o.rb)) return;
            Pair key = new Pair(e.c, o.c);
            if (ignored.Count > 0 && ignored.Contains(key)) return;
            test(e, o, key, dt, triggers, collisions);
        }

        static void test(Entry e, Entry o, Pair key, float dt, Dictionary<Pair, Contact> triggers, Dictionary<Pair, Contact> collisions)
        {
            bool trigger = e.c.isTrigger || o.c.isTrigger;
            bool eMoves = awakeDynamic(e.rb), oMoves = awakeDynamic(o.rb);
            // Pairs whose bodies are all asleep keep their state without a test (no Stay, no Exit).
            bool idle = !eMoves && !oMoves && !(e.rb != null && e.rb.isKinematic) && !(o.rb != null && o.rb.isKinematic) && !(e.c is CharacterController) && !(o.c is CharacterController);
            if (idle)
            {
                Contact kept;
                if (trigger ? prevTriggers.TryGetValue(key, out kept) : prevCollisions.TryGetValue(key, out kept))
                    (trigger ? triggers : collisions)[key] = kept;
                return;
            }
            if (!trigger && !(e.rb != null && e.rb.dynamic()) && !(o.rb != null && o.rb.dynamic())) return;

            // Bodies may have moved out of an earlier contact this step.
            if (e.rb != null && e.rb.dynamic()) e.s = e.c.shape();
            if (o.rb != null && o.rb.dynamic()) o.s = o.c.shape();
            Vector3 n; float depth;
            if (!Geom.contact(ref e.s, e.c, ref o.s, o.c, out n, out depth, scratch)) return;
            Contact ct = new Contact { a = e.c, b = o.c, ra = e.rb, rb = o.rb, n = n, pts = scratch.ToArray() };
            if (trigger) { triggers[key] = ct; return; }

            Vector3 p = ct.pts[0];
            Vector3 va = e.rb != null ? e.rb.GetPointVelocity(p) : Vector3.zero;
            Vector3 vb = o.rb != null ? o.rb.GetPointVelocity(p) : Vector3.zero;
            ct.relVel = va - vb;
            collisions[key] = ct;
            if (e.rb != null && e.rb.dynamic() && e.rb.sleeping && oMoves) e.rb.wake();
            if (o.rb != null && o.rb.dynamic() && o.rb.sleeping && eMoves) o.rb.wake();
            resolve(e.rb, o.rb, n, depth, ct.pts, friction(e.c.sharedMaterial, o.c.sharedMaterial));
        }

        static readonly List<Vector3> scratch = new List<Vector3>();

        // Pushes the bodies apart along n (from b to a), then removes their approach speed at each
        // contact point with friction (a few sequential-impulse passes, no bounce).
        static void resolve(Rigidbody a, Rigidbody b, Vector3 n, float depth, Vector3[] pts, float mu)
        {
            bool da = a != null && a.dynamic() && !a.sleeping, db = b != null && b.dynamic() && !b.sleeping;
            if (!da && !db) return;
            float ia = da ? a.invMass() : 0f, ib = db ? b.invMass() : 0f;
            float corr = Math.Max(0f, depth - 0.002f) / (ia + ib);
            if (da) a.moveBy(n * (corr * ia));
            if (db) b.moveBy(-n * (corr * ib));

            float[] accN = new float[pts.Length];
            Vector3[] accT = new Vector3[pts.Length];
            for (int it = 0; it < 4; it++)
                for (int i = 0; i < pts.Length; i++)
                {
                    Vector3 p = pts[i];
                    Vector3 rel = relative(a, b, p);
                    float vn = Vector3.Dot(rel, n);
                    float nn = Math.Max(0f, accN[i] - vn / effMass(a, da, b, db, p, n));
                    float dn = nn - accN[i];
                    accN[i] = nn;
                    if (dn != 0) apply(a, da, b, db, n * dn, p);

                    rel = relative(a, b, p);
                    Vector3 vt = rel - n * Vector3.Dot(rel, n);
                    float vtm = vt.magnitude;
                    if (vtm < 1e-6f) continue;
                    Vector3 nt = accT[i] - vt / effMass(a, da, b, db, p, vt / vtm);
                    float lim = mu * accN[i], ntm = nt.magnitude;
                    if (ntm > lim) nt *= lim / ntm;
                    Vector3 dt = nt - accT[i];
                    accT[i] = nt;
                    apply(a, da, b, db, dt, p);
                }
        }

        // The pair's friction as Unity combines the colliders' materials (none: 0.6, Average); of two combine modes
        // Maximum wins over Multiply, Multiply over Minimum, Minimum over Average.
        static float friction(PhysicMaterial x, PhysicMaterial y)
        {
            // Only dynamicFriction is read here, while Unity also uses the materials'
            // staticFriction for contacts at rest.
            float fx = x != null ? x.dynamicFriction : Friction, fy = y != null ? y.dynamicFriction : Friction;
            int[] rank = { 0, 2, 1, 3 };
            PhysicMaterialCombine cx = x != null ? x.frictionCombine : PhysicMaterialCombine.Average, cy = y != null ? y.frictionCombine : PhysicMaterialCombine.Average;
            switch (rank[(int)cx] >= rank[(int)cy] ? cx : cy)
            {
                case PhysicMaterialCombine.Multiply: return fx * fy;
                case PhysicMaterialCombine.Minimum: return Math.Min(fx, fy);
                case PhysicMaterialCombine.Maximum: return Math.Max(fx, fy);
                default: return (fx + fy) / 2;
            }
        }

        static Vector3 relative(Rigidbody a, Rigidbody b, Vector3 p)
        {
            return (a != null ? a.GetPointVelocity(p) : Vector3.zero) - (b != null ? b.GetPointVelocity(p) : Vector3.zero);
        }

        static float effMass(Rigidbody a, bool da, Rigidbody b, bool db, Vector3 p, Vector3 d)
        {
            float k = 0;
            if (da) { Vector3 r = p - a.worldCom(); k += a.invMass() + Vector3.Dot(d, Vector3.Cross(a.invInertia(Vector3.Cross(r, d)), r)); }
            if (db) { Vector3 r = p - b.worldCom(); k += b.invMass() + Vector3.Dot(d, Vector3.Cross(b.invInertia(Vector3.Cross(r, d)), r)); }
            return Math.Max(k, 1e-9f);
        }

        static void apply(Rigidbody a, bool da, Rigidbody b, bool db, Vector3 j, Vector3 p)
        {
            if (da) a.impulseAt(j, p);
            if (db) b.impulseAt(-j, p);
        }

        // Enter for new pairs, Stay for kept ones, Exit for gone ones whose colliders still live.
        static void send(Dictionary<Pair, Contact> old, Dictionary<Pair, Contact> now, bool trigger)
        {
            string enter = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
            string stay = trigger ? "OnTriggerStay" : "OnCollisionStay";
            string exit = trigger ? "OnTriggerExit" : "OnCollisionExit";
            foreach (var kv in now)
                notify(old.ContainsKey(kv.Key) ? stay : enter, kv.Value, trigger, false);
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key) && kv.Value.a.live() && kv.Value.b.live())
                    notify(exit, kv.Value, trigger, true);
        }

        static void notify(string msg, Contact ct, bool trigger, bool exit)
        {
            if (trigger)
            {
                deliver(ct.a, ct.ra, msg, ct.b);
                deliver(ct.b, ct.rb, msg, ct.a);
                return;
            }
            int np = exit ? 0 : ct.pts.Length;
            ContactPoint[] forA = new ContactPoint[np], forB = new ContactPoint[np];
            for (int i = 0; i < np; i++)
            {
                forA[i] = new ContactPoint { p = ct.pts[i], n = ct.n };
                forB[i] = new ContactPoint { p = ct.pts[i], n = -ct.n };
            }
            deliver(ct.a, ct.ra, msg, new Collision { other = ct.b, otherBody = ct.rb, points = forA, relVel = -ct.relVel });
            deliver(ct.b, ct.rb, msg, new Collision { other = ct.a, otherBody = ct.ra, points = forB, relVel = ct.relVel });
        }

        // To the collider's object and, when different, to its body's object.
        static void deliver(Collider c, Rigidbody rb, string msg, object arg)
        {
            if (c == null || c.gameObject == null) return;
            GameObject go = c.gameObject;
            go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != null && !ReferenceEquals(rb.gameObject, go))
                rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
