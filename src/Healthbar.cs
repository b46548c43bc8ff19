/*
 * Each frame, aims this object at the main camera and then turns it -90 degrees about Y; it stays
 * idle if no main camera existed at Start.
 */
using UnityEngine;

public class Healthbar : MonoBehaviour {
	private Transform cam;
	private Transform tf;
	public float scaleCoef = 0.15f;

	private void Start(){
		tf = transform;
		if (Camera.main) {
						cam = Camera.main.transform;
				}
	}
		
	private void Update(){
		if(!cam) return;
		tf.LookAt(cam.position, cam.up);
		tf.Rotate(new Vector3(0,-90,0));
		
	}
}
