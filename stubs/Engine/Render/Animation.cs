// Stand-in for Unity's legacy Animation, AnimationState and WrapMode (UnityEngine): play state by name, clips last one second unless looping.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animation states are played by name and last one second, except Loop, PingPong and
    /// ClampForever, which never end; CrossFade switches at once.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationState
    {
        internal float started = -1f;
        internal float length = 1f;
        public string name { get; internal set; }
        public int layer { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }

        internal bool playing
        {
            get
            {
                if (started < 0f) return false;
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return true;
                return Time.time - started < length;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        const string defaultName = "Default Take";

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states) if (s.name == name) return s;
                // Unity returns null for an unknown name; here the lookup creates and keeps a new
                // state, so Play on any name succeeds.
                AnimationState n = new AnimationState { name = name };
                states.Add(n);
                return n;
            }
        }

        public bool isPlaying { get { foreach (AnimationState s in states) if (s.playing) return true; return false; } }

        public bool IsPlaying(string name)
        {
            foreach (AnimationState s in states) if (s.name == name) return s.playing;
            return false;
        }

        public bool Play() { return Play(states.Count > 0 ? states[0].name : defaultName); }

        public bool Play(string animation)
        {
            AnimationState st = this[animation];
            foreach (AnimationState s in states) if (s != st && s.layer == st.layer) s.started = -1f;
            st.started = Time.time;
            return true;
        }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public void Stop() { foreach (AnimationState s in states) s.started = -1f; }

        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
    }
}
