// Stand-in for Unity's Rigidbody (UnityEngine): plain rigid-body integration of forces, gravity, drag and constraints.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Forces and impulses build up between steps, and integrate consumes and clears them in one
    /// fixed step, turning the body about its centre of mass and then moving it. The centre of mass
    /// and inertia come from the body's colliders. impulseAt and forceAt let contacts and wheels
    /// push the body without waking it.
    /// </summary>
    public class Rigidbody : Component
    {
        Vector3 vel, angVel;
        float m = 1f, linDrag, angDrag = 0.05f, maxAng = 7f;
        bool gravity = true, kinematic, detect = true;
        RigidbodyConstraints cons;
        CollisionDetectionMode cdm;
        Vector3 com; bool comSet;

        // Accumulated until the next physics step.
        Vector3 force, accel, dv, torque, angAccel, dw;

        internal bool sleeping;
        int still;
        Vector3 sleepPos;
        internal Vector3 unitInertia = new Vector3(1f / 6f, 1f / 6f, 1f / 6f);   // per unit mass, body axes
        Vector3 autoCom;
        int massPropsStep = -1000;

        public Vector3 velocity { get { return vel; } set { vel = value; if (value != Vector3.zero) wake(); } }
        public Vector3 angularVelocity { get { return angVel; } set { angVel = value; if (value != Vector3.zero) wake(); } }
        public float mass { get { return m; } set { m = Math.Max(1e-7f, value); } }
        public float drag { get { return linDrag; } set { linDrag = Math.Max(0f, value); } }
        public float maxAngularVelocity { get { return maxAng; } set { maxAng = Math.Max(0f, value); } }
        public bool useGravity { get { return gravity; } set { gravity = value; } }
        public bool isKinematic { get { return kinematic; } set { if (kinematic && !value) wake(); kinematic = value; } }
        public bool detectCollisions { get { return detect; } set { detect = value; } }
        public RigidbodyConstraints constraints { get { return cons; } set { cons = value; } }
        public CollisionDetectionMode collisionDetectionMode { get { return cdm; } set { cdm = value; } }

        public Vector3 centerOfMass
        {
            get { if (!comSet) refreshMassProps(Physics.steps); return comSet ? com : autoCom; }
            set { com = value; comSet = true; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            // Unity's position setter moves the body and updates the transform only after the next
            // physics step; here the transform moves at once and the body wakes.
            set { transform.position = value; wake(); }
        }

        internal override void onAdded() { Physics.dirty = true; }
        internal override void onRemoved() { Physics.dirty = true; }
        internal override void resetForClone() { vel = angVel = Vector3.zero; clearForces(); sleeping = false; still = 0; massPropsStep = -1000; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }

        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (f == Vector3.zero) return;
            wake();
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: dv += f / m; break;
                default: dv += f; break;
            }
        }

        public void AddRelativeForce(float x, float y, float z) { AddForce(transform.TransformDirection(new Vector3(x, y, z)), ForceMode.Force); }

        public void AddTorque(Vector3 t) { addTorque(t, ForceMode.Force); }
        public void AddRelativeTorque(float x, float y, float z) { addTorque(transform.TransformDirection(new Vector3(x, y, z)), ForceMode.Force); }

        void addTorque(Vector3 t, ForceMode mode)
        {
            if (t == Vector3.zero) return;
            wake();
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: angAccel += t; break;
                case ForceMode.Impulse: dw += invInertia(t); break;
                default: dw += t; break;
            }
        }

        public void AddForceAtPosition(Vector3 f, Vector3 position) { AddForceAtPosition(f, position, ForceMode.Force); }

        public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode)
        {
            if (f == Vector3.zero) return;
            AddForce(f, mode);
            addTorque(Vector3.Cross(position - worldCom(), f), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Vector3 c = worldCom();
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            float dist = (c - explosionPosition).magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float k = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = c - from;
            dir = dir.sqrMagnitude > 1e-12f ? dir.normalized : Vector3.up;
            AddForce(dir * (explosionForce * k), ForceMode.Force);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) { return vel + Vector3.Cross(angVel, worldPoint - worldCom()); }

        public bool IsSleeping() { return sleeping; }

        public void Sleep()
        {
            sleeping = true;
            vel = angVel = Vector3.zero;
            clearForces();
            sleepPos = transform.position;
        }

        internal void wake() { sleeping = false; still = 0; }

        internal Vector3 worldCom() { return transform.TransformPoint(comSet ? com : autoCom); }

        internal bool frozen() { return (cons & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition; }

        // Moves with the simulation: a non-kinematic body with free position.
        internal bool dynamic() { return !kinematic && !frozen(); }

        internal float invMass() { return dynamic() ? 1f / m : 0f; }

        // World inverse inertia applied to a vector (zero on frozen rotation axes).
        internal Vector3 invInertia(Vector3 w)
        {
            if (!dynamic()) return Vector3.zero;
            Transform t = transform;
            Vector3 l = t.InverseTransformDirection(w);
            l = new Vector3(l.x / (unitInertia.x * m), l.y / (unitInertia.y * m), l.z / (unitInertia.z * m));
            if ((cons & RigidbodyConstraints.FreezeRotationX) != 0 || (cons & RigidbodyConstraints.FreezeRotationY) != 0 || (cons & RigidbodyConstraints.FreezeRotationZ) != 0)
            {
                Vector3 r = t.TransformDirection(l);
                if ((cons & RigidbodyConstraints.FreezeRotationX) != 0) r.x = 0;
                if ((cons & RigidbodyConstraints.FreezeRotationY) != 0) r.y = 0;
                if ((cons & RigidbodyConstraints.FreezeRotationZ) != 0) r.z = 0;
                return r;
            }
            return t.TransformDirection(l);
        }

        internal void clearForces() { force = accel = dv = torque = angAccel = dw = Vector3.zero; }

        // Centre of mass and inertia from the colliders moving with this body (as Unity derives them).
        internal void refreshMassProps(int step)
        {
            if (step - massPropsStep < 30 && step >= massPropsStep) return;
            massPropsStep = step;
            Transform t = transform;
            Vector3 o = t.position;
            bool any = false;
            Vector3 lo = Vector3.zero, hi = Vector3.zero;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c == null || !c.enabled || c.isTrigger || c is WheelCollider || c.body() != this) continue;
                Shape s = c.shape();
                if (s.kind == Shape.None || s.kind == Shape.Surface) continue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 w = new Vector3((i & 1) != 0 ? s.max.x : s.min.x, (i & 2) != 0 ? s.max.y : s.min.y, (i & 4) != 0 ? s.max.z : s.min.z);
                    if (s.kind == Shape.Box) w = Geom.corner(ref s, i);
                    Vector3 l = t.InverseTransformDirection(w - o);
                    if (!any) { lo = hi = l; any = true; }
                    else { lo = Vector3.Min(lo, l); hi = Vector3.Max(hi, l); }
                }
            }
            if (!any) { unitInertia = new Vector3(1f / 6f, 1f / 6f, 1f / 6f); autoCom = Vector3.zero; return; }
            Vector3 d = Vector3.Max(hi - lo, new Vector3(0.1f, 0.1f, 0.1f));
            // Unity derives inertia and centre of mass from each collider's real shape. Here the
            // body is treated as one solid box spanning the local bounds of its colliders, with
            // each side at least 0.1. A 2×1×1 span gives unitInertia (2/12, 5/12, 5/12) per unit
            // mass. The result is refreshed at most once every 30 steps.
            unitInertia = new Vector3(d.y * d.y + d.z * d.z, d.x * d.x + d.z * d.z, d.x * d.x + d.y * d.y) / 12f;
            autoCom = t.InverseTransformPoint(o + t.TransformDirection((lo + hi) * 0.5f));
        }

        // One fixed step of free motion.
        internal void integrate(float dt, Vector3 g)
        {
            Transform t = transform;
            if (sleeping && (t.position - sleepPos).sqrMagnitude > 1e-6f) wake();
            if (kinematic || sleeping) { clearForces(); return; }
            // In Unity, freezing all three position axes still lets the body rotate. Here such a
            // body neither moves nor turns, and contacts treat it as immovable because its inverse
            // mass and inertia are zero.
            if (frozen()) { clearForces(); vel = angVel = Vector3.zero; return; }
            refreshMassProps(Physics.steps);
            vel += dv + (force / m + accel) * dt;
            if (gravity) vel += g * dt;
            angVel += dw + angAccel * dt + invInertia(torque) * dt;
            clearForces();
            vel *= 1f / (1f + linDrag * dt);
            angVel *= 1f / (1f + angDrag * dt);
            float w = angVel.magnitude;
            if (w > maxAng && w > 0) angVel *= maxAng / w;
            applyConstraints();
            if (frozen()) return;
            Vector3 c0 = worldCom();
            w = angVel.magnitude;
            if (w > 1e-9f)
                t.rotation = Quaternion.Normalize(Quaternion.AngleAxis(w * dt * 57.29578f, angVel / w) * t.rotation);
            Vector3 c1 = worldCom();
            t.position += (c0 + vel * dt) - c1;
        }

        internal void applyConstraints()
        {
            if ((cons & RigidbodyConstraints.FreezePositionX) != 0) vel.x = 0;
            if ((cons & RigidbodyConstraints.FreezePositionY) != 0) vel.y = 0;
            if ((cons & RigidbodyConstraints.FreezePositionZ) != 0) vel.z = 0;
            if ((cons & RigidbodyConstraints.FreezeRotationX) != 0) angVel.x = 0;
            if ((cons & RigidbodyConstraints.FreezeRotationY) != 0) angVel.y = 0;
            if ((cons & RigidbodyConstraints.FreezeRotationZ) != 0) angVel.z = 0;
        }

        // Impulse at a world point (contacts and wheels); does not wake the body.
        internal void impulseAt(Vector3 j, Vector3 point)
        {
            if (!dynamic()) return;
            vel += j / m;
            angVel += invInertia(Vector3.Cross(point - worldCom(), j));
            applyConstraints();
        }

        // Force at a world point for this step (wheels); does not wake the body.
        internal void forceAt(Vector3 f, Vector3 point)
        {
            force += f;
            torque += Vector3.Cross(point - worldCom(), f);
        }

        internal void moveBy(Vector3 d)
        {
            if (!dynamic()) return;
            if ((cons & RigidbodyConstraints.FreezePositionX) != 0) d.x = 0;
            if ((cons & RigidbodyConstraints.FreezePositionY) != 0) d.y = 0;
            if ((cons & RigidbodyConstraints.FreezePositionZ) != 0) d.z = 0;
            transform.position += d;
        }

        // Sleeps after 0.4 s nearly at rest, as PhysX does below its sleep threshold.
        internal void checkSleep(float dt)
        {
            if (sleeping || !dynamic()) return;
            if (0.5f * (vel.sqrMagnitude + angVel.sqrMagnitude) < 0.005f) still++;
            else still = 0;
            if (still * dt >= 0.4f) Sleep();
        }
    }
}
