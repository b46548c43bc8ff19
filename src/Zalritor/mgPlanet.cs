// A round world that pulls its registered rigidbodies to its centre and thins the air with the player's altitude.
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
    public class mgPlanet : MonoBehaviour {
        [HideInInspector] public Transform tf;
        public float radius = 500f;             // sea level, from the centre
        [HideInInspector] public float waterRadius;
        public float gravity = 9.81f;
        public float atmosphereHeight = 1000f;  // above sea level the air (playerFrict) thins to 0 here
        [HideInInspector] public float playerFrict = 1f;

        List<Rigidbody> rbs = new List<Rigidbody>();
        Rigidbody playerRB;

        void Awake() {
            tf = transform;
        }

        // the outward direction from the planet's centre through pos
        public Vector3 getUpDir(Vector3 pos) {
            return (pos - tf.position).normalized;
        }

        public void addRigidbody(Rigidbody rb) {
            if (rb == null || rbs.Contains(rb)) return;
            rb.useGravity = false;
            rbs.Add(rb);
        }

        public void removeRigidbody(Rigidbody rb) {
            rbs.Remove(rb);
            if (rb) rb.useGravity = true;
        }

        public void assignPlayerRB(Rigidbody rb) {
            playerRB = rb;
            addRigidbody(rb);
        }

        void FixedUpdate() {
            for (int i = rbs.Count - 1; i >= 0; i--) {
                if (rbs[i] == null) {
                    rbs.RemoveAt(i);
                    continue;
                }
                rbs[i].AddForce(-getUpDir(rbs[i].position) * gravity, ForceMode.Acceleration);
            }
            if (playerRB) {
                float altitude = (playerRB.position - tf.position).magnitude - radius;
                playerFrict = atmosphereHeight > 0 ? Mathf.Clamp01(1 - altitude / atmosphereHeight) : 1;
            }
        }
    }
}
