/*
 * Reapplies the world rotation captured in Awake every frame, which cancels any parent rotation.
 */
using UnityEngine;

public class lockToOrigRot : MonoBehaviour {
	Transform tf;
	Quaternion origRot;
	void Awake () {
		tf = transform;
		origRot = tf.rotation;
	}
	void Update () {
		tf.rotation = origRot;
	}
}
