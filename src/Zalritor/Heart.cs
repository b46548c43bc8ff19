/*
 * Moves a target ahead of the client player and gives a kill when the client's projectile hits it.
 * When it is hit, or strays too far, it spawns a copy near the client and destroys itself.
 */
using Zalritor;
using UnityEngine;

namespace Zalritor {
	internal class Heart : MonoBehaviour {
        public GameObject detonator;
        private Game g;
        private float lifeTime = 0;

        // Use this for initialization
        void Start () {
            g = FindObjectOfType<Game>();
        }
	
        void FixedUpdate() {
            lifeTime += Time.deltaTime;
            // The 6 second grace period keeps a new copy alive while it is still out of range.
            if (g.client && lifeTime > 6 && Vector3.Distance(transform.position, g.client.tf.position) > 1000) {
                die();
            }
        }

        void OnCollisionEnter(Collision col) {
            if (col.gameObject.tag == "projectile") {
                print("ROCKET HIT!");
                if (col.gameObject.GetComponent<mgGun>().pentity.player.isClient) {
                    explode();
                }
            }
        }

        void explode() {
            print("EXPLODE!");
            g.client.valentineKill();
            Instantiate(detonator, transform.position, Quaternion.identity);
            die();
        }
    
        void die() {
            // The copy lands 700 to 1100 units ahead, up to 200 to each side, and 300 to 500
            // above.
            Instantiate(gameObject, g.client.tf.position + g.client.tf.forward * (700 + Random.Range(0, 400)) + new Vector3(Random.Range(-200, 200), 350 + Random.Range(-50, 150), Random.Range(-200, 200)), Quaternion.identity);
            Destroy(gameObject);
        }
	}
}
