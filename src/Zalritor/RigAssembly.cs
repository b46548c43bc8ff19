// Numbers the collider-carrying parts of an entity's rig.
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
    public class RigAssembly : MonoBehaviour {
        List<Transform> parts;

        void Awake() {
            parts = new List<Transform>();
            foreach (Collider col in GetComponentsInChildren<Collider>())
                if (!parts.Contains(col.transform))
                    parts.Add(col.transform);
        }

        // the part's index in the rig, -1 when it is not a part
        public int getID(Transform part) {
            if (parts == null) Awake();
            return parts.IndexOf(part);
        }
    }
}
