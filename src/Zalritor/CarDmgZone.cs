/*
 * Turns a trigger on the client's own car into ramming damage against other players. Copies on
 * other players' cars disable their collider on first contact, so only the client's car deals
 * damage. Damage grows with the car's speed, its speed lead over the target and its downward
 * closing speed when above it, and the result is passed to the game's damage and message displays.
 */
using UnityEngine;

namespace Zalritor {
    class CarDmgZone : MonoBehaviour {
        private mgCar car;
        private Game g;
        public float dmgCoef = 1;

        void Start () {
            g = Game.s;
            car = transform.root.GetComponent<mgCar>();
        }

        void OnTriggerEnter(Collider col) {
            if (car.player != g.client) {
                GetComponent<Collider>().enabled = false;
                return;
            }
            // if colliding with another player:
            PlayerEntity enemy = col.gameObject.transform.root.GetComponent<PlayerEntity>();
            if (!enemy) {
                return;
            }
            if (enemy.player == null) {
                print("OOPS! no player inserted for enemy: " + enemy);
                return;
            }
            if (car.player.teamName == "neutral" || enemy.player.teamName != car.player.teamName || enemy.player.teamName == "neutral") {
                // Either side killed less than 10 seconds ago is spared.
                if (enemy.player.secsSinceKilled < 10 || car.player.secsSinceKilled < 10) {
                    return;
                }
                if (enemy == car) {
                    print("ABORT enemy and car are the same!");
                    return;
                }
                // Damage is negative: with the car at 50 and the enemy at 30, -5 minus 4 gives -9,
                // and dmgCoef 1 with the 0.2 factor leaves -1.8.
                float dmg = -car.curVelocityMag * 0.1f;
                if (car.curVelocityMag > enemy.curVelocityMag) {
                    dmg -= (car.curVelocityMag - enemy.curVelocityMag) * 0.2f;
                }
                Vector3 carPos = car.rb.position;
                if (carPos.y > enemy.rb.position.y) {
                    Vector3 carVel = car.rb.velocity;
                    if (carVel.y - enemy.rb.velocity.y < 0) {
                        // Applies only when the car is above and closing downward, adding half the
                        // negative relative vertical speed.
                        dmg += (car.rb.velocity.y - enemy.rb.velocity.y) * 0.5f;
                    }
                }
                dmg *= dmgCoef;
                dmg *= 0.2f;
                Vector3 hitPoint = transform.position - col.transform.root.position;
                float score = car.player.doDamage(enemy.player, dmg, hitPoint);
                g.informDmg(Mathf.RoundToInt(score), enemy.tf.position, enemy.rb.velocity);
                g.inform("CRUSH  " + Mathf.RoundToInt(-score) + " !");
            }
        }
    }
}
