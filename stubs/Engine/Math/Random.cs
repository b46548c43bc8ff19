// Stand-in for Unity's Random (UnityEngine): xorshift128 generator; int Range max exclusive, float Range inclusive.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static int lastSeed;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            lastSeed = seed;
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        /// <summary>
        /// The message points to Random.state, which Unity has but this stub does not define, so
        /// here InitState is the only replacement a caller can move to.
        /// </summary>
        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed { get { return lastSeed; } set { InitState(value); } }

        static uint next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        public static float value { get { return (next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(next() % (uint)((long)max - min)));
            if (min > max) return (int)(min - (long)(next() % (uint)((long)min - max)));
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    float m = v.magnitude;
                    if (m > 1e-3f) return v / m;
                }
            }
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
