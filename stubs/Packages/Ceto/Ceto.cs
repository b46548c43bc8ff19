// Stand-in for the Ceto ocean: the singleton Ocean with its sea level and a plain wave height, and BuoyantStructure's in-water test.
using UnityEngine;

namespace Ceto
{
    public class Ocean : MonoBehaviour
    {
        static Ocean current;

        public static Ocean Instance { get { return current; } }

        public float level = 0f;
        public float waveAmplitude = 0.5f;
        public float waveLength = 40f;
        public float waveSpeed = 1f;

        void Awake() { current = this; }
        void OnEnable() { current = this; }
        void OnDestroy() { if (current == this) current = null; }

        // Sea level plus two crossing swells that move with time.
        public float QueryWaves(float x, float z)
        {
            float k = 2f * Mathf.PI / Mathf.Max(waveLength, 0.01f), t = Time.time * waveSpeed;
            return level + waveAmplitude * 0.5f * (Mathf.Sin(k * x + t) + Mathf.Sin(k * 0.7f * z + t * 1.3f));
        }
    }

    public class BuoyantStructure : MonoBehaviour
    {
        // True while the structure's origin is below the ocean surface.
        public bool isInWater
        {
            get
            {
                Ocean o = Ocean.Instance;
                if (o == null) return false;
                Vector3 p = transform.position;
                return p.y < o.QueryWaves(p.x, p.z);
            }
        }
    }
}
