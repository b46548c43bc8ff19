/*
 * Scales the trail width with its root entity's speed every fixed step; a speed of 30 gives a
 * width multiplier of 3.
 */
using UnityEngine;

namespace Zalritor {
    public class Contrail : MonoBehaviour {
        private PlayerEntity pentity;
        private TrailRenderer trailRenderer;

        // Use this for initialization
        void Start () {
            pentity = transform.root.GetComponent<PlayerEntity>();
            trailRenderer = GetComponent<TrailRenderer>();
        }

        void FixedUpdate () {
            trailRenderer.widthMultiplier = pentity.curVelocityMag * 0.1f;
        }

    }
}
