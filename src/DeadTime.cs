/*
 * Destroys its game object LifeTime seconds after Start; Update does nothing.
 */
using UnityEngine;

public class DeadTime : MonoBehaviour {
	public float LifeTime = 3;
	void Start () {
		Object.Destroy(this.gameObject, LifeTime);
	}
	void Update () {
	}
}
