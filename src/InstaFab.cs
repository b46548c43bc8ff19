/*
 * In Awake, spawns _prefab as a child that sits exactly at this object's origin, unrotated and
 * unscaled.
 */
using UnityEngine;

public class InstaFab : MonoBehaviour {
	public GameObject _prefab;
	void Awake () {
		GameObject go = Instantiate(_prefab);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = new Vector3(1,1,1);
	}
}
