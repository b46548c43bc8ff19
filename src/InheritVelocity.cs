/*
 * Moves the object in world space by vel each physics step, shrinking vel by friction; at 0.95,
 * twenty steps leave about 36%.
 */
using UnityEngine;

public class InheritVelocity : MonoBehaviour {

	public Vector3 vel; //dir m/s
	public float friction; 
	Transform tf;
	
	void Awake () {
		tf = transform;
	}

	public void init(Vector3 vel,float friction=0.95f) {
		this.vel=vel;
		this.friction = friction;
	}

	void FixedUpdate () {
		vel *= friction;
		tf.Translate(vel*Time.deltaTime,Space.World);
	}
}
