// Stand-in for Unity's Object (UnityEngine): identity, null-when-destroyed, Destroy, Find, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id;
        internal bool destroyed;
        internal string objName = "";

        public Object() { id = ++nextId; }

        internal void newIdentity() { id = ++nextId; destroyed = false; }

        public string name
        {
            get { Component c = this as Component; return c != null ? (c.go != null ? c.go.objName : "") : objName; }
            set { Component c = this as Component; if (c != null) { if (c.go != null) c.go.objName = value; } else objName = value; }
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null) return false;
            return compare(this, o);
        }

        public override int GetHashCode() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool compare(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y) { return compare(x, y); }
        public static bool operator !=(Object x, Object y) { return !compare(x, y); }
        public static implicit operator bool(Object exists) { return !compare(exists, null); }

        // ---- lifetime ----
        public static void Destroy(Object obj, float t = 0)
        {
            if ((object)obj == null || obj.destroyed) return;
            EngineHost.scheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).go;
            if ((object)go == null) return;
            go.transform.root.go.dontDestroy = true;
        }

        // ---- finding ----
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineHost.liveOfType(type)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in EngineHost.liveOfType(typeof(T))) return (T)o;
            return null;
        }

        // an array of the asked type, as Unity's is (callers cast it: (PlayerEntity[])FindObjectsOfType(typeof(PlayerEntity)))
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>(EngineHost.liveOfType(type));
            Object[] r = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(r);
            return r;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in EngineHost.liveOfType(typeof(T))) r.Add((T)o);
            return r.ToArray();
        }

        // ---- instantiate ----
        public static T Instantiate<T>(T original) where T : Object
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            if ((object)srcGo == null && original is Component) srcGo = ((Component)(object)original).go;
            if ((object)srcGo == null)
            {
                Object copy = Cloner.copyAsset(original);
                copy.objName = original.objName + "(Clone)";
                return (T)copy;
            }
            Transform st = srcGo.transform;
            return (T)Cloner.clone(original, st.position, st.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return Instantiate(original);
            return (T)Cloner.clone(original, position, rotation);
        }
    }

    // Instantiate's hierarchy copy: components by MemberwiseClone, references into the copied hierarchy remapped.
    internal static class Cloner
    {
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object clone(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject srcGo = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var gos = new List<GameObject>();
            var comps = new List<Component>();
            GameObject root = copyTree(srcGo, null, map, gos, comps);
            root.objName = srcGo.objName + "(Clone)";
            var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (Component c in comps)
                if (!(c is Transform)) remapFields(c, c.GetType(), map, seen, 0);
            root.transform.position = position;
            root.transform.rotation = rotation;
            EngineHost.registerClones(gos, comps);
            object result;
            map.TryGetValue(original, out result);
            return (Object)result;
        }

        // a non-hierarchy object (material, ScriptableObject...): its arrays, lists and serializable members are copied too
        internal static Object copyAsset(Object original)
        {
            Object copy = (Object)memberwise.Invoke(original, null);
            copy.newIdentity();
            var none = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            remapFields(copy, copy.GetType(), none, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
            return copy;
        }

        static GameObject copyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> gos, List<Component> comps)
        {
            GameObject g = new GameObject(src, true);
            map[src] = g;
            gos.Add(g);
            foreach (Component c in src.components)
            {
                // Each component is copied with MemberwiseClone, so every instance field carries
                // over, private and [NonSerialized] ones included; Unity builds a clone through
                // serialization, so its non-serialized fields start again from their field
                // initializers.
                Component cc = (Component)memberwise.Invoke(c, null);
                cc.newIdentity();
                cc.go = g;
                cc.resetForClone();
                Transform t = cc as Transform;
                if (t != null)
                {
                    t.children = new List<Transform>();
                    t.parentTf = parent;
                    if (parent != null) parent.children.Add(t);
                    g.tf = t;
                }
                g.components.Add(cc);
                map[c] = cc;
                comps.Add(cc);
            }
            foreach (Transform ch in src.transform.children.ToArray())
                copyTree(ch.go, g.transform, map, gos, comps);
            return g;
        }

        static List<FieldInfo> fieldsOf(Type t)
        {
            List<FieldInfo> r;
            if (fieldCache.TryGetValue(t, out r)) return r;
            r = new List<FieldInfo>();
            for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component) && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                r.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            fieldCache[t] = r;
            return r;
        }

        static void remapFields(object target, Type t, Dictionary<object, object> map, Dictionary<object, object> seen, int depth)
        {
            foreach (FieldInfo f in fieldsOf(t))
            {
                object v = f.GetValue(target);
                if (v == null) continue;
                object n = remap(v, f.FieldType, map, seen, depth);
                if (!ReferenceEquals(n, v)) f.SetValue(target, n);
                else if (v.GetType().IsValueType && n != null && isPlain(v.GetType())) f.SetValue(target, n);
            }
        }

        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        // a [Serializable] plain class or struct: Unity copies it by value, so the clone gets its own copy
        static bool isPlain(Type t)
        {
            bool r;
            if (plainCache.TryGetValue(t, out r)) return r;
            r = false;
            if (!t.IsPrimitive && !t.IsEnum && t != typeof(string) && t.Assembly != typeof(object).Assembly
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.IsValueType && t.Assembly == typeof(Object).Assembly))
                for (Type x = t; x != null && !r; x = x.BaseType) r = x.IsDefined(typeof(SerializableAttribute), false);
            plainCache[t] = r;
            return r;
        }

        static object remap(object v, Type declared, Dictionary<object, object> map, Dictionary<object, object> seen, int depth)
        {
            if (v == null) return null;
            if (v is Object)
            {
                object n;
                return map.TryGetValue(v, out n) ? n : v;
            }
            if (depth > 8) return v;
            Delegate dl = v as Delegate;
            if (dl != null)
            {
                Delegate[] parts = dl.GetInvocationList();
                bool changed = false;
                for (int i = 0; i < parts.Length; i++)
                {
                    object nt;
                    if (parts[i].Target == null || !map.TryGetValue(parts[i].Target, out nt)) continue;
                    Delegate nd = Delegate.CreateDelegate(parts[i].GetType(), nt, parts[i].Method, false);
                    if (nd != null) { parts[i] = nd; changed = true; }
                }
                return changed ? Delegate.Combine(parts) : v;
            }
            Type t = v.GetType();
            if (t.IsArray)
            {
                object done;
                if (seen.TryGetValue(v, out done)) return done;
                Array a = (Array)((Array)v).Clone();
                seen[v] = a;
                Type et = t.GetElementType();
                if (!et.IsPrimitive && !et.IsEnum && et != typeof(string) && a.Rank == 1 && (!et.IsValueType || isPlain(et)))
                    for (int i = 0; i < a.Length; i++)
                    {
                        object e = a.GetValue(i);
                        object ne = remap(e, et, map, seen, depth + 1);
                        if (!ReferenceEquals(e, ne) || (e != null && e.GetType().IsValueType && isPlain(e.GetType()))) a.SetValue(ne, i);
                    }
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                object done;
                if (seen.TryGetValue(v, out done)) return done;
                IList src = (IList)v;
                IList l = (IList)Activator.CreateInstance(t, src.Count);
                seen[v] = l;
                Type et = t.GetGenericArguments()[0];
                foreach (object e in src) l.Add(remap(e, et, map, seen, depth + 1));
                return l;
            }
            if (isPlain(t))
            {
                if (t.IsValueType)
                {
                    object boxed = v; // already a boxed copy
                    remapFields(boxed, t, map, seen, depth + 1);
                    return boxed;
                }
                object done;
                if (seen.TryGetValue(v, out done)) return done;
                object copy = memberwise.Invoke(v, null);
                seen[v] = copy;
                remapFields(copy, t, map, seen, depth + 1);
                return copy;
            }
            // Any other reference, such as a Dictionary or HashSet, stays shared between original
            // and clone; Unity does not serialize those types, so its clone gets a fresh value
            // from the field initializer.
            return v;
        }
    }
}
