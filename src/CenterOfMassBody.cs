/*
 * Sets the parent Rigidbody's centre of mass, each time this is enabled, to COM's local position
 * scaled per axis by this object's scale.
 */
using UnityEngine;

public class CenterOfMassBody : MonoBehaviour {
	public Transform COM;
	
	void OnEnable () {
        Rigidbody rb = transform.parent.GetComponent<Rigidbody>();
		rb.centerOfMass = new Vector3(
            COM.localPosition.x * transform.localScale.x,
            COM.localPosition.y * transform.localScale.y,
            COM.localPosition.z * transform.localScale.z
        );
	}
}
