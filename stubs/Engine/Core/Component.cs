// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): component lookup, enabled, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.tf; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        // hooks for other engine parts (physics): called when a live component is added / destroyed
        internal virtual void onAdded() { }
        internal virtual void onRemoved() { }
        internal virtual void resetForClone() { }

        public Component GetComponent(string type) { return go.byName(type); }
        public Component GetComponent(Type type) { return go.first(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
        {
            var l = new List<Component>();
            go.inChildren(t, includeInactive, l);
            return l.ToArray();
        }

        /// <summary>
        /// Only this overload exists here; Unity also has SendMessage with just a name, with a name
        /// and value, or with a name and options.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            EngineHost.sendMessage(go, methodName, value, true, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                EngineHost.enabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && go != null && !go.destroyed && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;

        internal override void resetForClone() { awoken = started = enableCalled = false; }

        public static void print(object message) { Debug.Log(message); }

        public void Invoke(string methodName, float time) { EngineHost.addInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.addInvoke(this, methodName, time, Math.Max(0f, repeatRate)); }
        public void CancelInvoke() { EngineHost.cancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { EngineHost.cancelInvoke(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.startCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineHost.findMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                EngineHost.write("Error: Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator e = EngineHost.invoke(this, m, null, methodName) as IEnumerator;
            return e == null ? null : EngineHost.startCoroutine(this, e, methodName);
        }

        /// <summary>
        /// Stopping by name is supported, but Unity's StopCoroutine overloads taking a Coroutine or
        /// an IEnumerator are absent here.
        /// </summary>
        public void StopCoroutine(string methodName) { EngineHost.stopCoroutines(this, methodName); }
        public void StopAllCoroutines() { EngineHost.stopCoroutines(this, null); }
    }
}
