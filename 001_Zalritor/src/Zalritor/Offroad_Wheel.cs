// Stand-in for the game's missing Offroad_Wheel: one wheel entry of OffroadCarController.Wheels.
using UnityEngine;

namespace Zalritor {
    [System.Serializable]
    public class Offroad_Wheel {
        public WheelCollider wheelCollider;
        public bool Steering;
    }
}
