// One wheel entry of OffroadCarController.Wheels.
using UnityEngine;

namespace Zalritor {
    [System.Serializable]
    public class Offroad_Wheel {
        public WheelCollider wheelCollider;
        public bool Steering;
    }
}
