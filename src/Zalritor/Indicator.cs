// The base component of the HUD indicators (ModernIndicator).
using UnityEngine;

namespace Zalritor {
    public class Indicator : MonoBehaviour {
    }
}
