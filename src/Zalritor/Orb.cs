// A pickup orb, holding what it gives back when sucked in (PlayerEntity.suckOrb).
using UnityEngine;

namespace Zalritor {
    public class Orb : MonoBehaviour {
        public float replenishHealth = 10f;
        public float replenishTurbo = 10f;

        // a live player's car that reaches the orb sucks it in
        void OnTriggerEnter(Collider col) {
            PlayerEntity car = col.transform.root.GetComponent<PlayerEntity>();
            if (car && car.isVehicle && car.player && car.isActive) {
                car.suckOrb(this);
                Destroy(gameObject);
            }
        }
    }
}
