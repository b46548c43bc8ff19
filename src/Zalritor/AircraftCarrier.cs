/*
 * Places a jet on its carrier's spawn point and holds the jet's rotation to that point while it is
 * on the runway. init moves the jet there and plays the runway sound. After that, trigger events
 * from the client player's own collider set and clear the jet's runway flag, and LateUpdate copies
 * the spawn rotation each frame while the flag is set. Leaving the trigger also ends the lock
 * until init runs again.
 */
using UnityEngine;

namespace Zalritor {
    public class AircraftCarrier : MonoBehaviour {
        public TeamName teamName;
        private mgCar playerCar;
        private Rigidbody rb;
        private Rigidbody playerRB;
        private Transform playerTF;
        private Transform spawnPosTF;

        public AudioClip runwaySnd;

        private bool inited;
        private bool isPlayer;

        void Awake () {
            if (teamName == TeamName.None) {
                Debug.LogError("Aircraft Carrier requires a TeamName!");
            }
            // Both lookups go through the root, so spawnPos must be a child of the root object
            // itself.
            rb = transform.root.GetComponent<Rigidbody>();
            spawnPosTF = transform.root.Find("spawnPos");
        }

        public void init(mgCar jet) {
            isPlayer = jet.player.isClient;
            playerCar = jet;
            playerRB = playerCar.rb;
            playerTF = playerCar.tf;
            
            playerTF.position = spawnPosTF.position;
            playerTF.rotation = spawnPosTF.rotation;
            inited = true;
            jet.carSound.playRunwaySnd(runwaySnd);
        }

		void LateUpdate () {
            if (!inited) {
                return;
            }
            if (playerCar.jetParams.isOnRunway) {
                playerTF.rotation = spawnPosTF.rotation;
            }
		}

        void OnTriggerStay (Collider col) {
            if (!inited || !isPlayer) {
                return;
            }
            if (col != playerCar.netSphereCol) {
                return;
            }
            playerCar.jetParams.isOnRunway = true;
        }

        void OnTriggerExit (Collider col) {
            if (!inited || !isPlayer) {
                return;
            }
            if (col != playerCar.netSphereCol) {
                return;
            }
            playerCar.jetParams.isOnRunway = false;
            inited = false;
        }
	}
}
