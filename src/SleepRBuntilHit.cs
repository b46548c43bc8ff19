/*
 * Keeps a body asleep and fully frozen until something whose root has a Rigidbody hits it, then
 * frees it, shows fx at the first contact point for two seconds and, if removeAfterSecs is
 * positive, removes the object after that delay.
 */
using UnityEngine;

public class SleepRBuntilHit : MonoBehaviour {
	public GameObject fx;
	public float removeAfterSecs;
	Rigidbody rb;
	void Awake (){
		rb = GetComponent<Rigidbody>();
		rb.Sleep();
		rb.constraints = RigidbodyConstraints.FreezeAll;
	}

	void OnCollisionEnter(Collision col){
    if (col.transform.root.GetComponent<Rigidbody>() == null)
      return;

		rb.constraints = RigidbodyConstraints.None;

		if (fx && col.contacts.Length > 0){
			Destroy(Instantiate(fx, col.contacts[0].point, Quaternion.identity), 2f);
		}
		if (removeAfterSecs > 0)
			Destroy(gameObject, removeAfterSecs);
	}

}
