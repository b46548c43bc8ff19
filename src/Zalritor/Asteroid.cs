// A shootable rock, destroyed once its health is used up.
using UnityEngine;

namespace Zalritor {
    public class Asteroid : MonoBehaviour {
        public float health = 20f;

        public void doHit(float damage) {
            health -= damage;
            if (health > 0) return;
            Destroy(gameObject);
        }
    }
}
