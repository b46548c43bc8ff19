// Stand-in for Unity's Standard Assets used by the game: the car's WheelEffects, water's PlanarReflection and WaterBase, and the (unused) Aeroplane namespace.
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    public class WheelEffects : MonoBehaviour
    {
        public bool skidding;
        public bool PlayingAudio;

        public void EmitTyreSmoke() { skidding = true; }

        public void EndSkidTrail() { skidding = false; }

        public void PlayAudio()
        {
            AudioSource a = GetComponent<AudioSource>();
            if (a != null) a.Play();
            PlayingAudio = true;
        }

        public void StopAudio()
        {
            AudioSource a = GetComponent<AudioSource>();
            if (a != null) a.Stop();
            PlayingAudio = false;
        }
    }
}

namespace UnityStandardAssets.Water
{
    public class PlanarReflection : MonoBehaviour
    {
        public LayerMask reflectionMask = -1;
    }

    public class WaterBase : MonoBehaviour
    {
    }
}

namespace UnityStandardAssets.Vehicles.Aeroplane
{
    internal class AeroplaneNamespace
    {
    }
}
