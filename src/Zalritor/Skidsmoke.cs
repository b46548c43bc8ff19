/*
 * Drives a dust particle emitter under each wheel from how hard the wheel digs in. Awake finds the
 * wheel radius and spawns the smoke object at the tyre's contact point; Start caches the particle
 * modules and schedules slowUpdate every 0.3 s. Each tick accumulates a damped dustiness value
 * from the sibling SuperWheel's dirtForce and the car's velocity, then sets the emission rates
 * from it.
 */
using UnityEngine;

namespace Zalritor {

public class Skidsmoke : MonoBehaviour {
	public GameObject smokePrefab;
	
	GameObject smoke;
	ParticleSystem pSys;
	ParticleSystem.EmissionModule emitter;
	ParticleSystem.MainModule pSysMain;
	Transform	tf;
	float	tireTadius;
	mgCar car;
	SuperWheel superWheel;
	float dustiness;
	Vector3 prevPos;

	public float smokeThresh = 1.0f;
	public float dustinessCoef = 1.0f;
	public float maxDustiness = 5.0f;
	public float dampDustCoef = 0.97f;

	void Awake () {
		// In the garage the component stays disabled, and Start and OnDisable then skip all setup.
		if (Game.s.isInGarage)
			enabled = false;

		if (!enabled)
			return;
			
		tf = transform;
		car = tf.root.GetComponent<mgCar>();
		prevPos = car.transform.position;
		
		WheelCollider col = GetComponent<WheelCollider>();

		if(col == null)
		{
		// Wheels without their own collider look for a root child named "Collider_" plus this
		// wheel's name.
		col = (tf.root.Find("Collider_" + tf.name).GetComponent<WheelCollider>());
		}
		
		tireTadius = col.radius;
		superWheel = GetComponent<SuperWheel>();
		smoke = Instantiate(smokePrefab);
		smoke.transform.parent 				= tf;		
		// Lowering the smoke by the tyre radius puts the emitter at the ground contact rather than
		// the hub.
		smoke.transform.localPosition 		= new Vector3(0, -tireTadius, 0);		
	}
	
	void Start () {
		if (!enabled)
			return;

		pSys = smoke.GetComponent<ParticleSystem>();
		emitter = pSys.emission;
		pSysMain = pSys.main;
		
		InvokeRepeating("slowUpdate", 0.3f, 0.3f);
	}
	
	void OnDisable () {
		// pSys is only set once Start has run, so this guards against resetting before the modules
		// are cached.
		if(pSys)
			reset();
	}
	
	void reset () {
		dustiness 	= 0;
		// With dustiness at zero the rate drops to the 0.0001 floor in updateSmoke.
		updateSmoke(0);
	}
	
	void slowUpdate() {		
		if (car.tf == null)
			return;

		if (!car.tf.gameObject.activeInHierarchy)
			return;

		// smoke stops on runway
		if (car.carType == CarType.Jet && car.jetParams.isOnRunway) {
			reset();
			return;
		}

		// A move of more than 400 units between 0.3 s ticks turns emission off for that tick and
		// re-bases prevPos, so no smoke trail is drawn along the jump.
		if (Vector3.Distance(car.tf.position, prevPos) > 400) {
			emitter.enabled = false;
			prevPos = car.tf.position;
			return;
		}

		emitter.enabled = true;
		prevPos = car.tf.position;

		if(superWheel.onGround)
		{
		if(car.relativeVelocity.magnitude > 1)
		{
		// The squared dirtForce dominates: dirtForce 20 gives 20*20*0.1 = 40, minus smokeThresh 1
		// = 39, plus 0.1 for 10 m/s, so the value is pushed straight to the clamp.
		dustiness += ((superWheel.dirtForce * superWheel.dirtForce * 0.1f) - smokeThresh) * dustinessCoef + car.relativeVelocity.magnitude * 0.01f;
		float sidelingTerm = Mathf.Abs(car.relativeVelocity.x);
		dustiness += sidelingTerm * dustinessCoef;
		}
		// The clamp only applies on the ground; with the defaults dustiness stays within 0 to 5.
		dustiness = Mathf.Clamp(dustiness, 0, maxDustiness);
		}
		dustiness *= dampDustCoef;
		// Off the ground the value decays by 0.97 and then by 0.873 more, roughly 0.85 per tick,
		// so airborne dust fades fast.
		if(!superWheel.onGround)
			dustiness *= dampDustCoef * 0.9f;
		if(dustiness < 1)
		{
			// Values under 1 are cut to zero so the dust stops instead of trailing off forever.
			dustiness = 0;
		}
		updateSmoke(car.curVelocityMag);
	}
	
	void updateSmoke (float vel) {
		// The rate grows with speed and dustiness: at speed 20 and dustiness 4.85, 0.0001 +
		// 20*0.005*4.85*2 is about 0.97 particles. The module structs write through to the
		// particle system, so the cached copies stay live.
		emitter.rateOverTimeMultiplier 		= 0.0001f + vel * 0.005f * dustiness * 2f;
		emitter.rateOverDistanceMultiplier	= emitter.rateOverTimeMultiplier;
	}
}

}
