// An entity's radar display, shown or hidden through its renderers.
using UnityEngine;

namespace Zalritor {
    public class RadarSystem : MonoBehaviour {
        bool _isVisible = true;

        public bool isVisible {
            get { return _isVisible; }
            set {
                _isVisible = value;
                foreach (Renderer r in GetComponentsInChildren<Renderer>())
                    r.enabled = value;
            }
        }
    }
}
