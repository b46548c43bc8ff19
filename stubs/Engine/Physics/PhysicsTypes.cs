// Stand-in for Unity's physics value types and enums (RaycastHit, Collision, ContactPoint, joints, PhysicMaterial).
namespace UnityEngine
{
    /// <summary>
    /// Physics value types whose hit and contact data sit in internal fields behind read-only
    /// properties; the joints and the wheel friction curve carry only a few members.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    public struct RaycastHit
    {
        internal Vector3 p, n;
        internal float d;
        internal Collider c;
        internal Vector2 uv;

        public Vector3 point { get { return p; } }
        public Vector3 normal { get { return n; } }
        public float distance { get { return d; } }
        public Collider collider { get { return c; } }
        public Vector2 textureCoord { get { return uv; } }
        public Rigidbody rigidbody { get { return c == null ? null : c.body(); } }
        public Transform transform
        {
            get
            {
                if (c == null) return null;
                Rigidbody rb = c.body();
                return rb != null ? rb.transform : c.transform;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 p, n;
        public Vector3 point { get { return p; } }
        public Vector3 normal { get { return n; } }
    }

    public class Collision
    {
        internal Collider other;
        internal Rigidbody otherBody;
        internal ContactPoint[] points = new ContactPoint[0];
        internal Vector3 relVel;

        public Collider collider { get { return other; } }
        public GameObject gameObject { get { return other == null ? null : other.gameObject; } }
        public Transform transform { get { return otherBody != null ? otherBody.transform : (other == null ? null : other.transform); } }
        public Rigidbody rigidbody { get { return otherBody; } }
        public ContactPoint[] contacts { get { return points; } }
        public Vector3 relativeVelocity { get { return relVel; } }
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public PhysicMaterialCombine frictionCombine;
    }

    public enum PhysicMaterialCombine { Average, Multiply, Minimum, Maximum }

    public class Joint : Component { }

    public class HingeJoint : Joint
    {
        // Degrees per second of the body the hinge sits on.
        public float velocity
        {
            get
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                // Unity gives the signed speed about the hinge axis; this is the body's whole
                // angular speed in degrees per second, never negative, and 0 without a Rigidbody.
                return rb == null ? 0f : rb.angularVelocity.magnitude * 57.29578f;
            }
        }
    }

    public struct JointSpring { }

    public struct WheelFrictionCurve
    {
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        internal Collider c;
        internal Vector3 p, n;
        internal float f, fs, ss;
        public Collider collider { get { return c; } }
        public Vector3 point { get { return p; } }
        public Vector3 normal { get { return n; } }
        public float force { get { return f; } }
        public float forwardSlip { get { return fs; } }
        public float sidewaysSlip { get { return ss; } }
    }
}
