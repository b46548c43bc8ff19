// The game's Orb: a pickup orb, holding what it gives back when sucked in (PlayerEntity.suckOrb).
using UnityEngine;

namespace Zalritor {
    public class Orb : MonoBehaviour {
        public float replenishHealth = 10f;
        public float replenishTurbo = 10f;
    }
}
