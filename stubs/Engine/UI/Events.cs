// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>): listeners run in order on Invoke.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();

        internal void add(Delegate call) { if (call != null) calls.Add(call); }
        internal void remove(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }
        public void RemoveAllListeners() { calls.Clear(); }

        // the events a UI component owns exist per component instance, as runtime listeners are not copied with the object
        internal static T of<T>(object owner) where T : UnityEventBase, new() { return Owned<T>.table.GetValue(owner, o => new T()); }
        static class Owned<T> where T : class { internal static readonly ConditionalWeakTable<object, T> table = new ConditionalWeakTable<object, T>(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { add(call); }
        public void RemoveListener(UnityAction call) { remove(call); }
        public void Invoke() { foreach (Delegate d in calls.ToArray()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { add(call); }
        public void RemoveListener(UnityAction<T0> call) { remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in calls.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
}
