/*
 * Fades a renderer's _TintColor alpha back down to a resting value. Start records that value, and
 * setOrigAlpha can replace it.
 */
using UnityEngine;

public class FadeShader : MonoBehaviour {
	//cache
	float origAlpha;		//Original transparency
	public float fadeRate = 0.97f;		//How fast the object fades away

	// Use this for initialization
	void Start () {
		origAlpha = GetComponent<Renderer>().material.GetColor("_TintColor").a;
	}

	// Set initial alpha for this object
	public void setOrigAlpha(float newOrigAlpha){
		origAlpha = newOrigAlpha;
		setAlpha(newOrigAlpha);
	}

	public void setAlpha(float a){
		Color c = GetComponent<Renderer>().material.GetColor("_TintColor");
		c.a = a;
		GetComponent<Renderer>().material.SetColor("_TintColor", c);
	}

	// Update is called once per frame
	void FixedUpdate () {
		// Each physics step multiplies alpha by fadeRate while it is above the resting value. With
		// resting 0.2 and alpha 1, 0.97 per step drops it to about 0.74 after 10 steps, and it
		// keeps falling until it is at or below 0.2.
		if(GetComponent<Renderer>().material.GetColor("_TintColor").a > origAlpha){
			Color c = GetComponent<Renderer>().material.GetColor("_TintColor");
			c.a = c.a * fadeRate;
			GetComponent<Renderer>().material.SetColor("_TintColor", c);
		}
	}
}
