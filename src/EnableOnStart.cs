/*
 * At Start, switches on every behaviour and renderer listed in the two arrays.
 */
using UnityEngine;

public class EnableOnStart : MonoBehaviour {
	public MonoBehaviour[] components;
	public Renderer[] renderers;
	void Start () {
		foreach (var m in components)
			m.enabled =true;
		foreach (var r in renderers)
			r.enabled = true;
	}
}
