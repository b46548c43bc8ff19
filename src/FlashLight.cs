/*
 * Multiplies the light's intensity by dimCoef every physics step; at 0.9, ten steps leave about
 * 35%.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FlashLight : MonoBehaviour {

	public float dimCoef = 0.9f; // brightness fade for flashlight

	void FixedUpdate () {
		if (!GetComponent<Light>())
			return;
		GetComponent<Light>().intensity *= dimCoef;
	}
}
