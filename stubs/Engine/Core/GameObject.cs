// Stand-in for Unity's GameObject (UnityEngine): active state, tag, layer, components, Find, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Sphere and Cube are defined in this stub, with the same values as in Unity, whose
    /// PrimitiveType also has Capsule, Cylinder, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cube = 3 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public enum Space { World = 0, Self = 1 }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform tf;
        internal bool activeFlag = true;
        internal bool isAsset;
        internal bool dontDestroy;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            objName = name;
            isAsset = EngineHost.prefabDepth > 0;
            tf = new Transform();
            tf.go = this;
            components.Add(tf);
            if (!isAsset) EngineHost.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        // bare copy for Instantiate (no transform yet, registered by the cloner)
        internal GameObject(GameObject src, bool clone)
        {
            objName = src.objName;
            tagValue = src.tagValue;
            layer = src.layer;
            isStatic = src.isStatic;
            activeFlag = src.activeFlag;
            isAsset = EngineHost.prefabDepth > 0;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tf; } }
        /// <summary>
        /// Any string is accepted here and null becomes "Untagged", unlike Unity, which rejects a
        /// tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return tagValue; } set { tagValue = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers in the range 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; g != null; g = g.tf.parentTf == null ? null : g.tf.parentTf.go)
                    if (!g.activeFlag) return false;
                return true;
            }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            var before = EngineHost.activeSnapshot(this);
            activeFlag = value;
            EngineHost.applyActivation(before);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                EngineHost.write("Error: AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return tf;
            if (componentType == typeof(RectTransform)) return Transform.toRect(this);
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in rc.types)
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            EngineHost.componentAdded(c);
            return c;
        }

        internal Component first(Type t)
        {
            foreach (Component c in components) if (t.IsInstanceOfType(c)) return c;
            return null;
        }

        internal void all(Type t, List<Component> into)
        {
            foreach (Component c in components) if (t.IsInstanceOfType(c)) into.Add(c);
        }

        internal void inChildren(Type t, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !activeInHierarchy) return;
            all(t, into);
            foreach (Transform ch in tf.children) ch.go.inChildren(t, includeInactive, into);
        }

        internal Component firstInChildren(Type t)
        {
            if (!activeInHierarchy) return null;
            Component c = first(t);
            if (c != null) return c;
            foreach (Transform ch in tf.children)
            {
                c = ch.go.firstInChildren(t);
                if (c != null) return c;
            }
            return null;
        }

        internal Component firstInParent(Type t)
        {
            for (Transform x = tf; x != null; x = x.parentTf)
            {
                if (!x.go.activeInHierarchy) continue;
                Component c = x.go.first(t);
                if (c != null) return c;
            }
            return null;
        }

        internal Component byName(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        internal static T[] cast<T>(List<Component> l)
        {
            T[] r = new T[l.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i];
            return r;
        }

        public T GetComponent<T>() { return (T)(object)first(typeof(T)); }
        public Component GetComponent(Type type) { return first(type); }
        public T GetComponentInChildren<T>() { return (T)(object)firstInChildren(typeof(T)); }
        public T GetComponentInParent<T>() { return (T)(object)firstInParent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            var l = new List<Component>();
            all(typeof(T), l);
            return cast<T>(l);
        }

        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            all(type, l);
            return l.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<Component>();
            inChildren(typeof(T), includeInactive, l);
            return cast<T>(l);
        }

        // ---- messages ----
        public void SendMessage(string methodName) { EngineHost.sendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { EngineHost.sendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { EngineHost.sendMessage(this, methodName, value, true, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { EngineHost.sendMessage(this, methodName, null, false, options); }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string head = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject g in EngineHost.objects)
            {
                if (g.destroyed || g.objName != head || (rooted && g.tf.parentTf != null) || !g.activeInHierarchy) continue;
                if (rest == null) return g;
                Transform t = g.tf.Find(rest);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag simply finds nothing here (null, or an empty array below), unlike
        /// Unity, which throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in EngineHost.objects)
                if (!g.destroyed && g.tagValue == tag && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (GameObject g in EngineHost.objects)
                if (!g.destroyed && g.tagValue == tag && g.activeInHierarchy) r.Add(g);
            return r.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Default-Material" }; // as Unity gives primitives
            if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else g.AddComponent<BoxCollider>();
            return g;
        }
    }
}
