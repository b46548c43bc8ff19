/*
 * Deactivates every object in objs, at Start rather than Awake.
 */
using UnityEngine;

public class HideOnAwake : MonoBehaviour {
	public GameObject[] objs;
	void Start () {
		foreach (var o in objs)
			o.SetActive(false);
	}

}
