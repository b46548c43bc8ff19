/*
 * Runs each wheel of a rigidbody car: it reads the wheel collider's ground hit, works out the
 * spring pressure and the sideways and forward speed at the wheel, and uses them to push the car
 * forward, damp spins when partly airborne, play skid sound, dig terrain and throw debris chunks.
 * Each step the per-step state is reset first, and the ground hit fills in pressure, contact
 * layers and the wheel's target position. dirtForce, onGround and the contact flags are public
 * outputs read by Skidsmoke. The wheel graphic then spins, steers and rides up and down toward
 * that target.
 */
using UnityEngine;

namespace Zalritor {

public class SuperWheel : MonoBehaviour {

	private Game g;
	public float damper = 1.0f;
	public float radius = 0.5f;
	public float springPressureCoef = 1; 
	public float wheelDampingRate = 100.0f;

	public bool controlWheelsEnabled = true;
	private Vector3 addForce = Vector3.zero;

	private Vector3 wheelPosGoal;
	private int rotDir = 1;
	public bool pushTerrain;
	public float downwardVelForce = 3;
	public float angularDamping = 0.1f;
	
	private Vector3 localVel = Vector3.zero;
	private float	curTraction = 0;
	private bool	isSteerWheel;
	private mgCar	car;

		public WheelCollider wheelCol;
	
	private Skidmarks skidmarks;
	private Vector3	wheelVelo = Vector3.zero;
	private Transform wheelGraphic, tf, tiresPushPoint;
	private Vector3 lastEmitPosition = Vector3.zero;
	private int lastSkidmark = -1;
	[HideInInspector]
	public bool	isGrounded;
	private float	maxReach;
	private float	springPressure, skidGroundSpeed;
	[HideInInspector]
	public float	groundPressure;
	public bool skidChunksEnabled = true;
	public float skidChunkVelMag = 5;
	public float skidSoundVol = 0.01f;
	
	public float debriChunkFreq = 1;

	float LOD1 = 200;
	private bool	isLeftWheel;
	public float skidThresh;
	TerrainManager terrainManager;
	bool isTouchingGround;
	[HideInInspector]
	public float dirtForce;
	GameObject curGroundObj, prevGroundObj;
	[HideInInspector]
	public bool	onRoadOrGround, onRoad, onGround;

	void Awake () {
		g = Game.s;
		tf = transform;
		terrainManager = FindObjectOfType<TerrainManager>();
		// With useRayCol set the wheel collider lookup is skipped and radius keeps its serialized
		// value.
		car = tf.root.GetComponent<mgCar>();
		tiresPushPoint = tf.parent.Find("TiresPushPoint");
				
		if(!car.useRayCol)
		{
		if(wheelCol == null){
			wheelCol = GetComponent<WheelCollider>();

			if(wheelCol == null)
			{
				wheelCol = (tf.root.Find("Collider_" + tf.name).GetComponent<WheelCollider>());
			}
		}
		
		if(wheelCol != null)
		radius = wheelCol.radius;
		}
		// The graphic may rise at most half a radius above its rest position, e.g. radius 0.5
		// allows 0.25.
		maxReach = radius / 2;
		skidmarks = GetComponent<Skidmarks>();

		if(!g.isPlayLevel)
			skidChunksEnabled = false;

		if(tf.childCount > 0)
		{
			// The first child is treated as the visible wheel; without children the wheel object
			// itself moves.
			wheelGraphic = transform.GetChild(0);
		}
		else
		{
			wheelGraphic = transform;
		}
		
		rotDir = 1;
		// Only names ending in FL or FR steer; every other wheel only spins.
		if(tf.name.EndsWith("FL") || tf.name.EndsWith("FR"))
			isSteerWheel = true;
	}


	void Start () {
		wheelCol.wheelDampingRate = wheelDampingRate;
	}
	
	void FixedUpdate () {
		if (g.isInGarage)
			return;
			
		if (car.maxForwardStiffness > 0)
			wheelCol.forwardFriction = car.frictCurve;
		
		// Optimized cars that are not the local client skip the wheel simulation, and dirtForce is
		// zeroed so their dust stays off.
		if (car.player && !car.player.isClient && car.optimized) {
			dirtForce = 0;
			return;
		}
		
		wheelPosGoal = Vector3.zero;
		isGrounded = false;
		curTraction = 0;
		springPressure = 0;
		dirtForce = 0;
		wheelVelo = car.rb.GetPointVelocity(wheelGraphic.transform.position);			
		localVel	= tf.InverseTransformDirection(wheelVelo);
		// The local x component is the sideways sliding speed, which drives skid sound, dirt and
		// debris.
		skidGroundSpeed = Mathf.Abs(localVel.x);

		Vector3 hitPoint = Vector3.zero;
		Vector3 hitNormal = Vector3.zero;
		float expForce = 0;
		
		onRoadOrGround = false;
		onGround = false;
		onRoad = false;
		
		bool isExcavating = false;
		if(g.hasSculptableTerrain)
		{
			// While the gun is firing or panning on sculptable terrain the ground hit is ignored,
			// so the wheel counts as airborne and applies no traction.
			if(car.gun.isFiring || car.gun.isPanning)
				isExcavating = true;
		}

		if(!isExcavating && !car.useRayCol)
		{
		WheelHit hitpoint = new WheelHit();

		if(wheelCol.GetGroundHit (out hitpoint))
		{
		isGrounded = true;
			
		if(hitpoint.collider != null)
		{
			int groundLayer = hitpoint.collider.gameObject.layer;
			onGround = groundLayer == LayerMask.NameToLayer("Ground");
			onRoad = groundLayer == LayerMask.NameToLayer("Collider_Road");
			bool isUniShape = groundLayer == LayerMask.NameToLayer("UniShape");
			if (onGround || onRoad || isUniShape)
				onRoadOrGround = true;
			
			hitPoint = hitpoint.point;
			expForce = hitpoint.force;
			hitNormal = hitpoint.normal;
			
			if (car.carType == CarType.Jet && !car.jetParams.isOnRunway) {
				// Wheel damage to a flying jet scales with contact force, damage coefficient and
				// speed, and is negative. The health change is applied only when its size exceeds
				// wheelDmgThresh.
				float dmg = -(expForce * car.colliderDamageCoef * car.curVelocityMag * Time.deltaTime) * 0.000001f;
				if (dmg < -car.jetParams.wheelDmgThresh)
					car.addHealth(dmg * car.jetParams.wheelDmgCoef, PlayerEntity.InjuryCause.Suicide);
			}
			
			
			// isTouchingGround is only updated when a hit has a collider, so on other steps it
			// keeps its last value.
			isTouchingGround = LayerMask.LayerToName(hitpoint.collider.gameObject.layer) =="Ground";
			if(isTouchingGround)
			{
			curGroundObj = hitpoint.collider.gameObject;
			if(curGroundObj != prevGroundObj)
			{
			// The TerrainManager is fetched again only when the wheel moves onto a different
			// ground object.
			terrainManager = curGroundObj.GetComponent<TerrainManager>();
			prevGroundObj = curGroundObj;
			}
			}
			if(controlWheelsEnabled)
			{
			wheelPosGoal = (tf.InverseTransformPoint(hitPoint + tf.up * wheelCol.radius));
			// The target is the hit point raised by the radius in wheel space, clamped to between
			// -maxReach and 0 so the graphic never drops below rest.
			wheelPosGoal.y = Mathf.Clamp(wheelPosGoal.y, -maxReach, 0);
			
			// uniwheels
			if (car.isUniCar)
				wheelPosGoal.y += wheelCol.radius * 0.4f;
			}
			if(hitpoint.force > 0)
					springPressure = 1 + (hitpoint.force * 0.001f * springPressureCoef);
			else
					springPressure = 1;

		}
        		}
		}

		// This unbraced condition guards only the following if, so skid sound needs the wheel
		// grounded and the car moving.
		if(isGrounded && car.curVelocityMag > 0)

		if(skidGroundSpeed >= skidThresh || (car.isBraking && Mathf.Abs(car.relativeVelocity.z) > 1))
		{
			if (car.player && car.player.isClient)
				car.carSound.Skid(Mathf.Clamp01(skidGroundSpeed * skidSoundVol));
		}
		if(springPressure > 0)
		{
			curTraction  = springPressure;
			dirtForce += springPressure * 1.2f;
			
			if(car.applyForces && car.engineThrottle != 0)
			{
			if (car.carType != CarType.Jet || car.jetParams.isOnRunway)
			{
			// The push is along the car's forward axis and scales with mass plus traction, so
			// heavier contact adds a little drive. Every grounded wheel adds its own share.
			Vector3 forceVector = car.tf.forward * (car.rb.mass + curTraction);			// add more power over the bumps
			if (!isTouchingGround)
				forceVector *= 0.9f;	// 10% reduction in the air
			car.rb.AddForce(forceVector * car.engineThrottle);
			}
            		}

		}
		// When some but not all four wheels are down, each lifted wheel pushes its corner down in
		// proportion to the spin rate. That step also removes angularDamping of the angular
		// velocity, keeping 90% with 0.1.
		if(!isGrounded && car.wheelsOnGround > 0 && car.wheelsOnGround < 4)
		{
			car.rb.AddForceAtPosition(-tf.up * car.rb.angularVelocity.magnitude * car.rb.mass * downwardVelForce, tf.position);			
			car.rb.angularVelocity *= 1.0f - angularDamping;
		}
		dirtForce += skidGroundSpeed * 0.03f;
		dirtForce -= Mathf.Abs(localVel.z) * 0.03f;
		// The constant 7 offsets the grounded base: pressure 6 gives 7.2, plus 10 m/s sideways
		// (+0.3) and 20 m/s forward (-0.6), so dirtForce ends at -0.1. Off the ground it is about
		// -7 plus the sideways term.
		dirtForce -= 7;


		if(pushTerrain)
		{
		// Terrain is only dug while the car falls faster than 5 m/s and dirtForce is above 16,
		// i.e. hard landings.
		if(car.rb.velocity.y < -5)
		{
		if(Renvofen.TerraGen.s != null && dirtForce > 16)
		{
		Renvofen.TerraGen.s.subtractDensity(tf.position, 0.2f + dirtForce * 0.01f, dirtForce * 0.0005f);
		}
		else if(terrainManager != null && dirtForce > 16)
		{
			StartCoroutine(terrainManager.push(tf.position, -0.0000002f * dirtForce * dirtForce * car.rb.mass, (int)(radius * 3)));
		}
		}
		}

		// The chance of a chunk per step is about (dirtForce - 1) / (1000 / debriChunkFreq):
		// dirtForce 25 at frequency 1 gives about 24/999, near 2.4%.
		if(isTouchingGround && skidChunksEnabled && localVel.magnitude > 3 && dirtForce > 20 && Random.Range(1f, 1000 / debriChunkFreq) < (int)dirtForce)
		{
		Vector3 chunkPos 	= Game.getRndVector(radius * 0.5f, 0.4f) + wheelGraphic.transform.position - (tf.up * (radius * 0.25f)) - car.tf.forward * radius;
		float sc 		= Random.Range(0.01f, 0.1f);
		sc += dirtForce * car.rb.mass * 0.000001f;
		Vector3 velo 		= wheelVelo * 0.9f + wheelVelo * skidGroundSpeed * 0.005f + car.tf.up * springPressure * 0.1f;
		g.debriManager.createSkidChunk(chunkPos, sc, velo * skidChunkVelMag);
		}

		if(controlWheelsEnabled && wheelGraphic.gameObject.activeInHierarchy)
		{
			updateWheelGraphic();
		}
	}

	void updateWheelGraphic(){

		if(!car.isBraking || isSteerWheel)
		{
		// The spin rate is forward speed over radius in radians per second, turned into degrees
		// for this step. A braking rear wheel stops spinning visually.
		wheelGraphic.Rotate ((float)rotDir * Vector3.right * (localVel.z / radius) * Time.deltaTime * Mathf.Rad2Deg);
		}
		if(isSteerWheel)
		{
		Vector3 steerAngles = wheelGraphic.parent.localEulerAngles;
		steerAngles.y = car.steer * 40.0f;	
		// The steering parent eases toward steer times 40 degrees of yaw instead of snapping.
		wheelGraphic.parent.localRotation = Quaternion.Slerp(Quaternion.Euler(wheelGraphic.parent.localEulerAngles), Quaternion.Euler(steerAngles), Time.deltaTime * 5);
		}
		
		wheelPosGoal.x = wheelGraphic.localPosition.x;
		wheelPosGoal.z = wheelGraphic.localPosition.z;
		// Only the height changes, and with no ground hit the goal stays zero, which returns the
		// wheel to rest.
		wheelGraphic.localPosition = wheelPosGoal;
      }

	bool isGroundTag(string _tag)
	{
	return _tag == "Mud" || _tag == "Ground" || _tag == "Dirt" || _tag == "Sculptable";
    }
	
	bool isGroundLayer(int _layer)
	{
	return LayerMask.LayerToName(_layer) == "Ground" || LayerMask.LayerToName(_layer) == "Collider_Road";
    }
}

}
