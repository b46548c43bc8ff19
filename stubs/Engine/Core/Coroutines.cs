// Stand-in for Unity's coroutine yield types (UnityEngine): YieldInstruction, WaitForSeconds, Coroutine, AsyncOperation...
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
        public WaitForFixedUpdate() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal int kind;          // EngineHost.Wait* constants
        internal double until;
        internal object wait;
        internal int frame, phase;
        internal List<Coroutine> waiters;

        internal Coroutine() { }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// Only isDone and progress exist here; Unity's AsyncOperation also offers
    /// allowSceneActivation, priority and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float prog;
        public bool isDone { get { return done; } }
        public float progress { get { return prog; } }
    }
}
