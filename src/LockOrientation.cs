/*
 * Each frame, points the object's forward axis at world up.
 */
using UnityEngine;

public class LockOrientation : MonoBehaviour {
	Transform tf;

	void Awake () {
		tf = transform;
	}
	
	// Update is called once per frame
	void Update () {
		tf.LookAt(tf.position + Vector3.up); 
	}
}
