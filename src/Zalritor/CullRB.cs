/*
 * Once at start, disables this Rigidbody's collisions when it is farther than 150 ×
 * Game.qualityLevel from the main camera.
 */
using UnityEngine;

namespace Zalritor {
	public class CullRB : MonoBehaviour {

		void Start () {
			if (Vector3.Distance(transform.position,Camera.main.transform.position)>150*Game.qualityLevel)
				GetComponent<Rigidbody>().detectCollisions = false;
		}
	}
}
