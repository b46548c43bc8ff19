/*
 * Pins an antenna's first joint to its starting local position after animation each frame and
 * shifts the next two joints by the same amount. On a player that is not the client, the object is
 * deactivated and the component removed.
 */
using UnityEngine;

namespace Zalritor {
    public class Antennae : MonoBehaviour {
        public GameObject[] jointObjs;

        private Vector3 goalPos;

        void Awake () {
            goalPos = jointObjs[0].transform.localPosition;
        }

        void Start () {
            if (transform.root.GetComponent<PlayerEntity>().player && !transform.root.GetComponent<PlayerEntity>().player.isClient) {
                gameObject.SetActive(false);
                Destroy(this);
            }
        }

        void LateUpdate () {
            // All three joints move by one offset, so their spacing is kept; jointObjs needs at
            // least three entries.
            Vector3 sOffset = goalPos - jointObjs[0].transform.localPosition;
            jointObjs[0].transform.localPosition += sOffset;
            jointObjs[1].transform.localPosition += sOffset;
            jointObjs[2].transform.localPosition += sOffset;
        }
    }
}
