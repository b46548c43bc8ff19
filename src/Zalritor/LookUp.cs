/*
 * Once in Awake, faces the point from planet.getUpDir when a planet exists, and otherwise faces
 * straight down.
 */
using UnityEngine;

namespace Zalritor {
	public class LookUp : MonoBehaviour {
		void Awake () {
			if (Game.s.hasPlanet)
				transform.LookAt(Game.s.planet.getUpDir(transform.position));
			else
				transform.LookAt(transform.position+Vector3.down);
		}
	}
}
