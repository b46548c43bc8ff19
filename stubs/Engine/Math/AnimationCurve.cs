// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): keys sorted by time, linear between keys, clamped outside.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_Time, m_Value;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // stable sort by time
                for (int i = 1; i < k.Length; i++)
                {
                    Keyframe cur = k[i];
                    int j = i - 1;
                    while (j >= 0 && k[j].time > cur.time) { k[j + 1] = k[j]; j--; }
                    k[j + 1] = cur;
                }
                m_Keys = k;
            }
        }

        public int length { get { return m_Keys.Length; } }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    if (span <= 0f) return k[i].value;
                    float t = (time - k[i - 1].time) / span;
                    // This is straight linear interpolation, whereas Unity evaluates a Hermite
                    // curve through the key tangents; Keyframe(time, value) sets those tangents to
                    // zero, so between two keys Unity eases in and out where this stub does not.
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * t;
                }
            }
            return k[k.Length - 1].value;
        }
    }
}
