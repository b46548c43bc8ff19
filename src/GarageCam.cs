/*
 * Eases the main camera toward a target transform every physics step and, if set, keeps it aimed
 * at a point.
 */
using UnityEngine;
public class GarageCam : MonoBehaviour {

	public Transform targetTF;
	public Transform aimAt;
	public float speed = 0.3f;
	Transform camT;
	
	void Start () {
		camT = Camera.main.transform;
	}
	
	void FixedUpdate () {
		// Each step covers a small fraction of the gap: 0.02 s times speed 0.3 moves it 0.6% of
		// the way.
		camT.position = Vector3.Lerp(camT.position, targetTF.position, Time.deltaTime * speed);
		if(aimAt)
		camT.LookAt(aimAt.position);
	}
}
