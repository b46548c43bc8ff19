/*
 * Pushes this object's Rigidbody once at start with a force and a torque. If the object has no
 * Rigidbody, it does nothing.
 */
using UnityEngine;

public class AddForce : MonoBehaviour {
	public Vector3 Force;
	public bool RandomForce;

	public Vector3 TurqueForce;
	public bool RandomTurque;

	void Start(){
		if(!GetComponent<Rigidbody>()){
			return;
		}

		if (RandomForce) {
			// Each axis is drawn between minus and plus its value and replaces the field. For
			// example, Force (4, 0, 2) gives x in [-4, 4], y 0 and z in [-2, 2].
			Force = new Vector3 (Random.Range (-Force.x, Force.x), Random.Range (-Force.y, Force.y), Random.Range (-Force.z, Force.z));
		}
		GetComponent<Rigidbody>().AddForce(Force);


		if (RandomTurque) {
			TurqueForce = new Vector3 (Random.Range (-TurqueForce.x, TurqueForce.x), Random.Range (-TurqueForce.y, TurqueForce.y), Random.Range (-TurqueForce.z, TurqueForce.z));
		}
		GetComponent<Rigidbody>().AddTorque (TurqueForce);
	}
}
