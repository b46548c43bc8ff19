/*
 * When a Player-tagged collider touches, makes the local client self-destruct if that Player
 * reports isClient.
 */
using UnityEngine;

namespace Zalritor {
	public class KillOnContact : MonoBehaviour {
		void OnCollisionEnter(Collision col) {
			if (col.collider.tag == "Player") {
				Player p = col.gameObject.GetComponent<Player>();
				if (p.isClient)
					Game.s.client.selfDestruct("Commited Suicide!");
		
			}

		}
	}
}
