/*
 * Moves the object along a unit circle in its local X-Z plane at one radian per second, keeping
 * its height.
 */
using UnityEngine;

public class Orbit : MonoBehaviour {
  void Start () {
	
	}
	

	void Update () {
    float speed = 1f;
    float sinX = Mathf.Sin(Time.time * speed);
    float oldY = transform.localPosition.y;
    var cosZ = Mathf.Cos(Time.time * speed);

    transform.localPosition = new Vector3(sinX, oldY, cosZ);
	}
}
