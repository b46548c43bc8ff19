/*
 * Fades out a wake segment placed behind a boat. setParent sizes and tints it from the boat's
 * speed and height above the water, and FixedUpdate then grows and fades it until it destroys
 * itself. setParent must run before the first FixedUpdate, because FixedUpdate reads the transform
 * that setParent stores.
 */
using UnityEngine;

namespace Zalritor {
internal class WakeSeg : MonoBehaviour
{
	Transform tf;
	PlayerEntity boat;
	static GameObject water;
	Renderer renderer;
	float scaleCoef = 1.005f;
	float fadeCoef = 0.97f;

	void Awake()
	{
		renderer = gameObject.GetComponent<Renderer>();
		if ( !water)
			water = Game.s.water;
	}

	public void setParent( PlayerEntity _boat)
	{
		tf = transform;	
		boat = _boat;

		// Speed 0 with the boat 1.5 units above the water gives f = 3 - 1.5 = 1.5, so scale is 1.5
		// and alpha is 0.25. Being 3 or more units above with no speed drops f below 0.1 and
		// removes the segment.
		float f2, f = 3f + (boat.curVelocityMag)* 0.08f;
		f += -( boat.tf.position.y - Game.s.waterY);

		if ( f < 0.1f)
		{
			Destroy( gameObject);
		}
		else
		{
			// Vehicles on float tires get a fixed size of 17 and alpha 0.6, whatever their speed.
			if ( _boat.isVehicle && ((_boat as mgCar).hasFloatTires))
			{
				tf.localScale = new Vector3( 17f,17f,17f);
				renderer.material.color = new Color( renderer.material.color.r, 
				                                    renderer.material.color.g, renderer.material.color.b, .6f);
			}
			else
			{
				tf.localScale = new Vector3( f,f,f);
				f2 = 0.1f* f;		
				f2 += 0.1f;
				// Any f above 3 reaches this cap.
				if ( f2 > 0.4f)
					f2 = 0.4f; //more visible the better, the max speed of boat is the issue
				renderer.material.color = new Color( renderer.material.color.r, 
				                                    renderer.material.color.g, renderer.material.color.b, f2);
			}
		}  
	}

	void FixedUpdate() {
		tf.localScale *= scaleCoef;
		renderer.material.color = new Color( renderer.material.color.r, renderer.material.color.g, 
		                                    renderer.material.color.b, renderer.material.color.a * fadeCoef);
		// Starting at alpha 0.4, it takes about 122 steps at 0.97 per step to fall under 0.01.
		if ( renderer.material.color.a < 0.01f)
			Destroy( gameObject);
	}
}

} //end namespace
