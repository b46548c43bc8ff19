// The off-road car's suspension component (fetched by OffroadCarController, not yet used).
using UnityEngine;

namespace Zalritor {
    public class SuspensionOffroadCar : MonoBehaviour {
    }
}
