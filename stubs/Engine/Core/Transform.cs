// Stand-in for Unity's Transform and RectTransform (UnityEngine): local/world TRS hierarchy maths and parenting.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos = Vector3.zero;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;
        internal Transform parentTf;
        internal List<Transform> children = new List<Transform>();

        internal Transform() { }

        // ---- local ----
        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = norm(value); } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        static Quaternion norm(Quaternion q)
        {
            float m = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (m < 1e-12f) return Quaternion.identity;
            if (System.Math.Abs(m - 1f) < 1e-6f) return q;
            float s = 1f / (float)System.Math.Sqrt(m);
            return new Quaternion(q.x * s, q.y * s, q.z * s, q.w * s);
        }

        static Vector3 div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        // ---- world ----
        public Vector3 position
        {
            get { return parentTf == null ? localPos : parentTf.TransformPoint(localPos); }
            set { localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTf == null ? localRot : parentTf.rotation * localRot; }
            set { localRot = norm(parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value); }
        }

        public Vector3 lossyScale { get { return parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get { return matrix(TransformVector(Vector3.right), TransformVector(Vector3.up), TransformVector(Vector3.forward), position); }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return matrix(InverseTransformVector(Vector3.right), InverseTransformVector(Vector3.up), InverseTransformVector(Vector3.forward), InverseTransformPoint(Vector3.zero)); }
        }

        static Matrix4x4 matrix(Vector3 c0, Vector3 c1, Vector3 c2, Vector3 t)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = c0.x; m.m10 = c0.y; m.m20 = c0.z;
            m.m01 = c1.x; m.m11 = c1.y; m.m21 = c1.z;
            m.m02 = c2.x; m.m12 = c2.y; m.m22 = c2.z;
            m.m03 = t.x; m.m13 = t.y; m.m23 = t.z; m.m33 = 1f;
            return m;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 r = localRot * Vector3.Scale(localScl, position) + localPos;
            return parentTf == null ? r : parentTf.TransformPoint(r);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 l = parentTf == null ? position : parentTf.InverseTransformPoint(position);
            return div(Quaternion.Inverse(localRot) * (l - localPos), localScl);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 r = localRot * Vector3.Scale(localScl, vector);
            return parentTf == null ? r : parentTf.TransformVector(r);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 l = parentTf == null ? vector : parentTf.InverseTransformVector(vector);
            return div(Quaternion.Inverse(localRot) * l, localScl);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        // ---- motion ----
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // deprecated: angle in radians, around a local axis
        public void RotateAroundLocal(Vector3 axis, float angle)
        {
            localRotation = localRot * Quaternion.AngleAxis(angle * 57.29578f, axis);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position = position + translation;
            else position = position + TransformDirection(translation);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo != null) position = position + relativeTo.TransformDirection(translation);
            else position = position + translation;
        }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get { return parentTf; } set { SetParent(value, true); } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTf != null) t = t.parentTf;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An out-of-range index throws the List's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Transform p = (object)parent == null || parent.destroyed ? null : parent;
            if ((object)p == parentTf) return;
            for (Transform x = p; x != null; x = x.parentTf)
                if ((object)x == this) { EngineHost.write("Error: Can't parent a transform to its own child"); return; }
            var before = EngineHost.activeSnapshot(go);
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (parentTf != null) parentTf.children.Remove(this);
            parentTf = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScl = p == null ? ws : div(ws, p.lossyScale);
            }
            EngineHost.applyActivation(before);
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform ch in cur.children)
                    if (ch.go.objName == part) { next = ch; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetAsLastSibling()
        {
            if (parentTf == null) return;
            parentTf.children.Remove(this);
            parentTf.children.Add(this);
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // AddComponent<RectTransform>: the object's Transform becomes a RectTransform in place
        internal static RectTransform toRect(GameObject g)
        {
            RectTransform rt = g.tf as RectTransform;
            if (rt != null) return rt;
            Transform old = g.tf;
            rt = new RectTransform();
            rt.go = g;
            rt.localPos = old.localPos; rt.localRot = old.localRot; rt.localScl = old.localScl;
            rt.parentTf = old.parentTf;
            if (old.parentTf != null) old.parentTf.children[old.parentTf.children.IndexOf(old)] = rt;
            rt.children = old.children;
            foreach (Transform ch in rt.children) ch.parentTf = rt;
            g.components[g.components.IndexOf(old)] = rt;
            g.tf = rt;
            old.destroyed = true;
            return rt;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f);
        Vector2 oMin = new Vector2(-50f, -50f), oMax = new Vector2(50f, 50f);

        public RectTransform() { }

        public Vector2 anchorMin { get { return aMin; } set { aMin = value; } }
        public Vector2 anchorMax { get { return aMax; } set { aMax = value; } }
        public Vector2 offsetMin { get { return oMin; } set { oMin = value; } }
        public Vector2 offsetMax { get { return oMax; } set { oMax = value; } }

        public Rect rect
        {
            get
            {
                RectTransform p = parentTf as RectTransform;
                float pw = p != null ? p.rect.width : Screen.width;
                float ph = p != null ? p.rect.height : Screen.height;
                float w = (aMax.x - aMin.x) * pw + oMax.x - oMin.x;
                float h = (aMax.y - aMin.y) * ph + oMax.y - oMin.y;
                // This stub has no pivot, so the rect is always centred on the transform's origin;
                // Unity's is placed this way only for its default pivot of (0.5, 0.5).
                return new Rect(-w / 2f, -h / 2f, w, h);
            }
        }
    }
}
