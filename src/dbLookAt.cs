/*
 * Turns this object every frame to face lookAtTF.
 */
using UnityEngine;

public class dbLookAt : MonoBehaviour {
	public Transform lookAtTF;
	void Update () {
		transform.LookAt(lookAtTF);
	}
}
