// Stand-in for Unity's WheelCollider (UnityEngine): a ray down to the ground, a spring, tyre grip and motor push on its body.
using System;

namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        Vector3 c = Vector3.zero;
        float rad = 0.5f, susp = 0.3f, motor, steer, damping = 0.25f;
        WheelFrictionCurve fwd = new WheelFrictionCurve { stiffness = 1f };
        bool grounded;
        WheelHit last;

        public Vector3 center { get { return c; } set { c = value; } }
        public float radius { get { return rad; } set { rad = value; } }
        public float suspensionDistance { get { return susp; } set { susp = value; } }
        public float motorTorque { get { return motor; } set { motor = value; } }
        public float steerAngle { get { return steer; } set { steer = value; } }
        public float wheelDampingRate { get { return damping; } set { damping = value; } }
        public WheelFrictionCurve forwardFriction { get { return fwd; } set { fwd = value; } }
        public bool isGrounded { get { return grounded; } }

        internal override void resetForClone() { grounded = false; last = new WheelHit(); }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = grounded ? last : new WheelHit();
            return grounded;
        }

        internal override Shape shape()
        {
            Vector3 p = transform.TransformPoint(c);
            return Shape.capsule(p, p, rad);
        }

        // Not hit by scene queries: the wheel is only its ground ray.
        internal override bool rayHit(Vector3 o, Vector3 d, float max, ref RaycastHit hit) { return false; }

        // One fixed step: find the ground, push the body up by the spring, hold it sideways, drive it forward.
        internal void simulate(float dt, Rigidbody rb, int wheelsOnBody)
        {
            Transform t = transform;
            Vector3 up = t.up, pos = t.TransformPoint(c);
            float len = Math.Max(0f, susp) + rad;
            RaycastHit h;
            grounded = Physics.castFor(pos, -up, len, rb, out h);
            if (!grounded) { last = new WheelHit(); return; }
            last = new WheelHit { c = h.c, p = h.p, n = h.n };
            if (rb == null || !rb.dynamic() || rb.sleeping && motor == 0) return;
            rb.wake();

            float mw = rb.mass / Math.Max(1, wheelsOnBody);
            float g = Math.Max(Physics.gravity.magnitude, 9.81f);
            float travel = Math.Max(susp, 0.05f);
            float k = mw * g / (0.5f * travel);
            float cdamp = 2f * 0.8f * (float)Math.Sqrt(k * mw);
            float compression = len - h.d;
            float compVel = -Vector3.Dot(rb.GetPointVelocity(pos), up);
            // the damper (force = damper * compression speed, as Unity's) takes the body's own approach speed in full; of the
            // part that comes from its turning at most this wheel's share in one step (stable however light the body is
            // about the axis the wheel turns it on)
            float vBody = -Vector3.Dot(rb.velocity, up), vTurn = compVel - vBody;
            Vector3 r = pos - rb.worldCom();
            float meff = 1f / Math.Max(rb.invMass() + Vector3.Dot(up, Vector3.Cross(rb.invInertia(Vector3.Cross(r, up)), r)), 1e-9f);
            float fd = cdamp * vBody + Clamp(cdamp * vTurn, Math.Abs(vTurn) * meff / Math.Max(1, wheelsOnBody) / dt);
            float fs = Math.Max(0f, k * compression + fd);
            rb.forceAt(up * fs, pos);

            Vector3 n = h.n;
            Vector3 f = Quaternion.AngleAxis(steer, up) * t.forward;
            f = (f - n * Vector3.Dot(f, n));
            if (f.sqrMagnitude < 1e-8f) { last.f = fs; return; }
            f = f.normalized;
            Vector3 side = Vector3.Cross(n, f).normalized;
            Vector3 v = rb.GetPointVelocity(pos);
            float vLong = Vector3.Dot(v, f), vLat = Vector3.Dot(v, side);

            float grip = fs;
            float lat = Clamp(-vLat * mw / dt * 0.5f, grip);
            float limit = grip * Math.Max(0f, fwd.stiffness);
            float demand = rad > 1e-4f ? motor / rad : 0f;
            float drive = Clamp(demand, limit);
            float roll = Clamp(-vLong * mw / dt * 0.5f, 0.015f * fs);
            rb.forceAt(f * (drive + roll) + side * lat, pos);

            last.f = fs;
            last.ss = (float)Math.Atan2(vLat, Math.Max(Math.Abs(vLong), 1f));
            last.fs = Math.Abs(demand) > limit ? Math.Sign(demand) * (Math.Abs(demand) - limit) / Math.Max(limit, 1f) : 0f;
        }

        static float Clamp(float v, float lim) { return Math.Max(-lim, Math.Min(lim, v)); }
    }
}
