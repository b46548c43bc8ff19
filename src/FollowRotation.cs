/*
 * Copies followTF's local rotation onto this object every frame, each relative to its own parent.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour {

	public Transform followTF;
	Transform tf;

	void Start () {
		tf = transform;
	}
	
	// Update is called once per frame
	void Update () {
		tf.localRotation = followTF.localRotation;
	}
}
