/*
 * Each LateUpdate, sets local y to followObj's local y plus yOffset plus difY; x and z are kept.
 */
using UnityEngine;

class FollowYpos : MonoBehaviour {
	
	public Transform followObj;
	public float yOffset;
	Transform tf;
	Vector3 localPos;
	float difY;
	
	// Use this for initialization
	void Start () {
		tf = transform;
		localPos = tf.position;
		// The parent's height is read once, at Start (none without a parent).
		difY = followObj.parent ? followObj.parent.localPosition.y : 0f;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		tf.localPosition = new Vector3(tf.localPosition.x,followObj.localPosition.y + difY + yOffset,tf.localPosition.z);		
	}
}
