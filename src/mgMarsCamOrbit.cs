/*
 * Keeps the camera facing the origin while moving it in local space, speeding up while z is
 * negative and slowing afterward; past z 10, readyForLogo is set.
 */
using UnityEngine;


class mgMarsCamOrbit : MonoBehaviour {


	public GameObject mars;
	public GameObject flare;
	[HideInInspector] public bool readyForLogo = false;
	
	private Transform tf;
	private float vel = 0;


	void Start()
	{
		tf = transform;
	}


	void FixedUpdate()
	{
		if (tf.position.z < 0) {
			vel += 0.0004f;
		}
		else {
			if (tf.position.z > 10) {
				readyForLogo = true;
			}
			vel *= 0.98f;
		}

		tf.LookAt(Vector3.zero);
		tf.Translate(vel, 0, vel*4);

		mars.transform.RotateAroundLocal(new Vector3(0,1,0), 0.1f * Time.deltaTime);
	}
}
