/*
 * Turns this object each frame so it faces target's position.
 */
using UnityEngine;

public class PointAtTarget : MonoBehaviour {

	public Transform target;
	Transform tf; 

	// Use this for initialization
	void Start () {
		tf=transform;
	}
	
	// Update is called once per frame
	void Update () {
		tf.LookAt(target.position);
	}
}
