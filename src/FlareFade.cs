/*
 * Each physics step, dims a lens flare by its depth along the camera's view, and decays it by 10%
 * per step past maxDist.
 */
using UnityEngine;

public class FlareFade : MonoBehaviour {
	
	Transform tf;
	Transform camTF; 
	public float maxDist = 1000;
	LensFlare flare;
	float brightness;
	public float brightnessCoef = 50;

	void Start () {
		camTF = Camera.main.transform;
		tf = transform;
		flare = GetComponent<LensFlare>();
		brightness = flare.brightness * brightnessCoef;
	}

	void FixedUpdate () {
		Vector3 camera2flare =  tf.position -camTF.position;
		float distFlare = Vector3.Dot(camera2flare,camTF.forward);
		if (distFlare < maxDist) {
			// With base 1, coef 50 and depth 200 this gives 0.25, halved to 0.125; the result is
			// capped at 0.5.
			flare.brightness = Mathf.Clamp01(brightness/distFlare) * 0.5f;
		} else {
			flare.brightness *= 0.9f;
		}
	}
}
