/*
 * Drives one AI passenger that first wanders toward a home building or goal entrance and then runs
 * after, jumps into, rides in and jumps out of its savior's vehicle. Awake sets up the Player and
 * PlayerEntity pair. slowUpdate, every half second, picks between the home target and the savior.
 * FixedUpdate does the steering, hopping and the jump into the hold zone. Collision callbacks keep
 * the ground flag and short sideways detours. A static field lets only one victim at a time jump
 * toward a hold zone, and the isEscaping and intendingEscape flags shut off later retargeting.
 */
using UnityEngine;
using UnityEngine.Events;
using Zalritor;
public class Victim : MonoBehaviour, IPassenger{
	private bool dbMode = false;
	/// <summary>
	/// Shared counter across all victims. It is bumped before use, so the first victim gets id 2.
	/// </summary>
	public static int cID=1;
	public AudioClip[] ouchClips;

	[HideInInspector]
	public Transform tf;

	[HideInInspector]
	public Rigidbody rb;

	public float speed = 10;
	public float jumpAngToTarget = 10;
	public float tempTargetDur = 5;
	public float autoKillAtYpos = -10;

	//------
	[HideInInspector]
	public bool isGettingAbducted = false;

	[HideInInspector]
	public bool isEscaping = false;
	/// <summary>
	/// Set by enterEscapeZone. Like isEscaping, it makes findNewHome, runToSavior and
	/// OnCollisionEnter return early.
	/// </summary>
	bool intendingEscape = false;

	[HideInInspector]
	public float sqrDistToHomeTarget;
	private float timeEnteredHoldZone = -999;
	private float timeExitedHoldZone = -999;
	private float timeJumpTowardHoldZone = -999;

	public string nickname = "Victim";

	[HideInInspector]
	public Player attacker;

	[HideInInspector]
	public Player savior;

	[HideInInspector]
	public Building homeBuilding;

	private int id;
	private PlayerEntity curEntity;
	private Player player;
	private bool physicsActive = true;
	private bool runningToSavior = false;
	/// <summary>
	/// Counts physics steps. It is used to sample ground contact every tenth step and to split
	/// steering work between victims by parity.
	/// </summary>
	private int cFrame = 0;
	private float sqrDistToSavior = Mathf.Infinity;
	private float timeOfLastBounce=0;
	private bool onGround=false;
	private bool headingTowardGoal=false;
	private bool withinGoal=false;
	private bool inHoldZone=false;
	private Transform holdZoneTF;
	private Vector3 enteredHoldZonePos;
	private float prevSqrDistToHoldZone;
	private AudioSource audioSrc;
	private int cFramesOffGround=0;
	private float jumpTowardHoldZoneEnergy=0;
	/// <summary>
	/// Static, so every victim sees it. FixedUpdate only starts a new jump while it is null, which
	/// lets one victim jump toward a hold zone at a time.
	/// </summary>
	private static Victim oneVictimJumpingTowardHoldZone;
	/// <summary>
	/// Short detour point set after hitting scenery. FixedUpdate steers to it for tempTargetDur
	/// seconds and then clears it.
	/// </summary>
	private Vector3? tempTargetPos = null;
	private float startTempTargetTime=0;
	private int collisionStayFrame=0;
	private Vector3 prevTempTurnDir;
	/// <summary>
	/// Static, so the 0.2 second ouch throttle applies to all victims together rather than to each
	/// one.
	/// </summary>
	private static float lastOuchClipTime;

	
	/// <summary>
	/// Builds the PlayerEntity with a new Player component whose ids come from the shared counter.
	/// It records the spawn pose in a new empty transform and, in a soccer game, aims even ids at
	/// the ball and odd ids at the tagged player. The slowUpdate timer starts at once and repeats
	/// every 0.5 s.
	/// </summary>
	public void Awake(){
		tf = transform;
		rb = GetComponent<Rigidbody>();
		rb.maxAngularVelocity = 1;
		curEntity = GetComponent<PlayerEntity>();
		audioSrc = GetComponent<AudioSource>();
		curEntity.init();
		player = gameObject.AddComponent<Player>();
		++cID;
		id = cID;
		player.init(false,cID,cID,1,true);
		player.nickname = nickname+" "+cID;
		curEntity.insertPlayer(player);
		curEntity.spawnTF = new GameObject().transform;
		curEntity.spawnTF.position = curEntity.tf.position;
		curEntity.spawnTF.rotation = curEntity.tf.rotation;

		speed-= id % 5; // the counter is never reset, so speeds cycle (8, 7, 6, 10, 9) instead of turning negative

		if(Game.s.isSoccerGame){
			if(id%2==0){
				curEntity.assignTarget(GameObject.Find("SoccerBall"));
			}else{
				curEntity.assignTarget(GameObject.FindGameObjectWithTag("Player"));
			}
		}

		gameObject.tag="Victim";

		InvokeRepeating("slowUpdate",0, 0.5f);

	}//*****************************
	/// <summary>
	/// Runs after Awake. It puts the victim on the client's team and falls back to the client as
	/// savior when no savior was assigned beforehand.
	/// </summary>
	private void Start(){
		player.assignTeam(Game.s.client.teamName, false);
		if(!savior){
			savior = Game.s.client;
		}
	}//*****************************
	private void OnDestroy(){
		StopAllCoroutines();
	}//*****************************
	/// <summary>
	/// Resets the hold-zone timestamps so the 5 s and 8 s cooldowns from an earlier savior don't
	/// delay behaviour toward the new one.
	/// </summary>
	public void assignSavior(Player newSavior){
		savior = newSavior;
		print (id+" new savior="+savior.nickname);
		timeExitedHoldZone = -999;
		timeEnteredHoldZone = -999;
		timeJumpTowardHoldZone = -999;
	}//***********************
	public void assignAttacker(Player _attacker){
		attacker = _attacker;
	}//*****************************
	/// <summary>
	/// Half-second decision pass, and it does nothing once escaping. Distances are squared, so 9000
	/// means about 95 units from where the victim boarded, 22500 means 150 units and 1000 means
	/// about 32 units.
	/// </summary>
	private void slowUpdate(){
		if(isEscaping){
			return;
		}

		if(savior){
			sqrDistToSavior = (tf.position-savior.tf.position).sqrMagnitude;
		}

		if(curEntity.targetTF != savior.tf){
			updateSqrDistToHome();
		}

  		if (inHoldZone){
			// Measured from the point of boarding rather than from the car. If the car carries the
			// victim far away and a different home is near (more than 100 units from the boarding
			// point, under 50 from here), the victim jumps out.
			float sqrDistToHoldZone = (enteredHoldZonePos - tf.position).sqrMagnitude;
  			if (sqrDistToHoldZone > 9000){ // Victim is pulled away from car, so more toward home!
				if (GameManagerDefend.s.victimHomes.Count > 0){
					Building closestHome = Building.getClosestBuilding(tf.position,GameManagerDefend.s.victimHomes.ToArray());
					float distVictimPullsToNewHome = (closestHome.tf.position - enteredHoldZonePos).magnitude;
					if (distVictimPullsToNewHome > 100){
						float distToNewHome = (closestHome.transform.position-tf.position).magnitude;
						if(distToNewHome<50){
							print("JUMP TOWARD NEW BARN!");
							jumpOutOfHoldZone();
  						}
					}
				}
  			}
  		}else { // "if !inHoldZone"
  			//If client misses ship, he gives up on reaching it!!! Set savior to be new closest target
  			if (runningToSavior){
  				if(savior.isClient){
  					if (sqrDistToSavior > 22500 && GameManagerDefend.s.victimHomes.Count > 0){
  						if(dbMode){
  							print (id+" give up on Client savior");
  						}
  						findNewHome();
  					}
  				}
  			}else {// if really didn't need to run towards savior because not enough danger or not needing cheat, so find new home
				GameObject closestHomeToGoal = null;
				// While near or heading into the goal, the goal target is only dropped on a 2
				// percent roll each pass, which is about once every 25 s on average.
				if (withinGoal || headingTowardGoal){ // victim is near or heading towards Goal and will soon enter it, so can turn off goal kick target perpetually
					if(Random.value>0.98f){
						closestHomeToGoal = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position); // This caused goal save bug. Need for far home though
						headingTowardGoal = false;
						withinGoal = false;
					}
				} else if(!headingTowardGoal){ // if he didn't already get target heading towards goal
					if (sqrDistToHomeTarget<40){
						closestHomeToGoal = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position,true);
  					}
  				}
				if (closestHomeToGoal && closestHomeToGoal != curEntity.target){
					homeBuilding = closestHomeToGoal.GetComponentInParent<Building>();
					curEntity.assignTarget(closestHomeToGoal);
  				}

  				if (curEntity.target && curEntity.target.name=="Goal"){
  					headingTowardGoal = true;
  				}else {
  					headingTowardGoal = false;
  				}
  			}
		}

		//Always run to savior if far from home target too, but not within 5 seconds of a jump away
		if(!runningToSavior){
			// Waits 5 s after any exit from a hold zone. Without that, a victim that just jumped
			// out would chase the car straight back.
			if(Time.time-timeExitedHoldZone>5){
				if(sqrDistToHomeTarget>sqrDistToSavior || sqrDistToSavior<1000){
					if(savior.curEntity.health>20){
						runToSavior();
					}
				}
			}
		}

		if(tf.position.y<autoKillAtYpos){
			resetPos();
		}

	}//*****************************
	/// <summary>
	/// Drops the victim 50 units above the client. slowUpdate calls this when the victim falls
	/// below autoKillAtYpos.
	/// </summary>
	public void resetPos(){
		tf.position = Game.s.client.tf.position+Vector3.up*50;
	}//*****************************
	/// <summary>
	/// A missing target counts as distance 0, so the slowdown and "near home" checks treat the
	/// victim as already home.
	/// </summary>
	private void updateSqrDistToHome(){
		if(curEntity.targetTF){
			sqrDistToHomeTarget = (tf.position-curEntity.targetTF.transform.position).sqrMagnitude;
		}else {
			sqrDistToHomeTarget=0;
		}
	}//***********************
	/// <summary>
	/// Picks the closest home entrance. C# binds &amp;&amp; tighter than ||, so the victim runs to
	/// the savior either when no entrance is found or when a 20 percent roll hits while the savior
	/// is within 100 units (sqr 10000). The savior also needs more than 10 health.
	/// </summary>
	public void findNewHome(){
		if(isEscaping || intendingEscape){
			return;
		}		
		runningToSavior = false;
		headingTowardGoal = false;
		withinGoal = false;
		GameObject closestHomeToGoal = null;
		if (GameManagerDefend.s.victimHomes.Count>0){
			closestHomeToGoal = GameManagerDefend.s.getClosestVictimHomeEntrance(tf.position, true); // victim will be completely accurate and get closest home EVEN if his savior is client. Might run to savior anyway randomly though to provide the necessary timing
			if (!closestHomeToGoal || Random.value>0.8f && (tf.position-savior.tf.position).sqrMagnitude<10000){
				if(savior.curEntity.health>10){
					runToSavior();
				}
			} else {
				if (closestHomeToGoal){
					if(dbMode){
						print(id+" target="+closestHomeToGoal.name);
					}					
					curEntity.assignTarget(closestHomeToGoal);
					headingTowardGoal = true;
				}
			}
  		} else {
  			runToSavior();
  		}

	}//*****************************
	private void runToSavior(){
		if(isEscaping || intendingEscape){
			return;
		}
		if(dbMode){
			print (id+" runToSavior: "+savior.gameObject);
		}
		runningToSavior = true;
		curEntity.assignTarget(savior.tf.gameObject);
	}//*****************************
	/// <summary>
	/// Unlike OnTriggerExit, this is not gated on physicsActive.
	/// </summary>
	private void OnTriggerEnter(Collider other){
		if(other.name=="Goal"){
			withinGoal = true;
		}
	}//----
	private void OnTriggerExit(Collider other){
		if (!physicsActive){
			return;
		}
		if(other.name=="Goal"){
			withinGoal = false;
		}
	}//----
	/// <summary>
	/// Samples contact only on every tenth step and stores that step in collisionStayFrame.
	/// FixedUpdate clears onGround on any later step, so the flag mostly comes from
	/// OnCollisionEnter.
	/// </summary>
	private void OnCollisionStay(Collision collision){
		if (cFrame%10==0){
			collisionStayFrame = cFrame;
			onGround = false;
			int layer = collision.collider.gameObject.layer;
			if (layer==LayerMask.NameToLayer("Ground") || layer == LayerMask.NameToLayer("Collider_Road") || layer==LayerMask.NameToLayer("Player")){
				onGround = true;
			}
		}
	}//----
	/// <summary>
	/// A hard hit (relative speed above about 70.7, sqr 5000) plays a sound. Hitting anything other
	/// than ground, road or player sets a point 20 units to one side as a temporary target.
	/// </summary>
	private void OnCollisionEnter(Collision collision){
		if(intendingEscape || isEscaping){
			return;
		}
		if(collision.relativeVelocity.sqrMagnitude>5000){
			sayOuch();
		}
		int layer = collision.collider.gameObject.layer;
		if (layer==LayerMask.NameToLayer("Ground") || layer==LayerMask.NameToLayer("Collider_Road") || layer==LayerMask.NameToLayer("Player")){
			onGround = true;
		}else {
			// TURN AWAY FROM COLLISIONS WITH ENVIRONMENT!
			float turnAng=0;
			Vector3 tempTargetDir = -tf.right;
			if(curEntity.targetTF){
				// Get angle
				Vector3 dirToTarget = tf.InverseTransformPoint(curEntity.targetTF.position);
				if(dbMode){
					db.cube(curEntity.targetTF.position, 3);
				}
				// Within twice tempTargetDur (10 s by default) of the last detour, the same side
				// is reused. This keeps a victim from flip-flopping between left and right against
				// one wall.
				if(Time.time-startTempTargetTime<tempTargetDur*2){
					tempTargetDir = prevTempTurnDir==Vector3.right?tf.right:-tf.right;
				}else{
					// Atan2 of the local x and z, divided by pi, gives the signed bearing in
					// half-turns from -1 to 1. A positive value means the target is to the right,
					// so the detour goes right.
					turnAng = Mathf.Atan2(dirToTarget.x, dirToTarget.z) / Mathf.PI;
					if(turnAng>0){
						prevTempTurnDir = Vector3.right;
						tempTargetDir = tf.right;
					}else{
						prevTempTurnDir-=Vector3.right;
						tempTargetDir=-tf.right;
					}
				}
			}
			tempTargetPos = tf.position+tempTargetDir*20;
			if(dbMode){
				db.cube((Vector3)tempTargetPos, 1.02f, "");
			}
			startTempTargetTime = Time.time;
		}
	}//----
	/// <summary>
	/// Road and ground clear onGround here, but Player contact does not, even though
	/// OnCollisionEnter and OnCollisionStay treat it as ground.
	/// </summary>
	private void OnCollisionExit(Collision collision){
		if (!physicsActive){
			return;
		}
		int layer = collision.collider.gameObject.layer;
		if (layer==LayerMask.NameToLayer("Ground") || layer == LayerMask.NameToLayer("Collider_Road")){
			onGround = false;
		}

	}//***********************
	/// <summary>
	/// Inactive means kinematic with collisions off. CancelInvoke drops any pending re-enable so an
	/// older delayed call can't turn collisions back on after a later deactivate.
	/// </summary>
	private void setPhysicsActive(bool active, float detectCollisionsDelay=0){
		print (id+" setPhysicsActive: "+active+"   detectCollisionsDelay="+detectCollisionsDelay);
		physicsActive = active;
		rb.isKinematic = !physicsActive;
		CancelInvoke("delayedCollisionsActivate");
		if (active && detectCollisionsDelay>0){
			Invoke("delayedCollisionsActivate",detectCollisionsDelay);
		}else{
			rb.detectCollisions = physicsActive;
		}
	}//*****************************
	private void delayedCollisionsActivate(){
		rb.detectCollisions = true;
	}//*****************************
	public void startGettingAbducted(){
		isGettingAbducted = true;
		sayOuch();
	}//*****************************
	public void stopGettingAbducted(){
		isGettingAbducted = false;
	}//*****************************
	/// <summary>
	/// Picks a random clip and then randomizes pitch. The pitch is set after PlayOneShot, so it
	/// applies from the next sound on.
	/// </summary>
	private void sayOuch(){
		if(Time.time-lastOuchClipTime<0.2f){
			return;
		}
		audioSrc.PlayOneShot(ouchClips[Random.Range(0, ouchClips.Length)]);
		audioSrc.pitch = Random.Range(0.8f, 1.6f);
		lastOuchClipTime = Time.time;
	}//***********************
	public void abducted(){
		if(oneVictimJumpingTowardHoldZone==this){
			oneVictimJumpingTowardHoldZone=null;
		}
	}
	/// <summary>
	/// Only acts for victims whose savior is the client. It moves the victim from the client's car
	/// to the nearest escape vehicle and reuses the hold-zone jump in FixedUpdate, with full energy
	/// and physics off, to carry it there.
	/// </summary>
	public void enterEscapeZone(bool doRemoveFromList = true){
		print("enterEscapeZone: intendingEscape!");
		if(savior != Game.s.client || isEscaping || intendingEscape){
			return;
		}
		jumpOutOfHoldZone(doRemoveFromList);
		assignSavior(GameManagerDefend.s.getEscapeVehicleNearest(tf.position).player);
		intendingEscape = true;
		oneVictimJumpingTowardHoldZone = this;
		setPhysicsActive(false);
		jumpTowardHoldZoneEnergy = 100;

	}//***********************
	/// <summary>
	/// Ends a jump. If the car is full, the victim stays outside with holdZoneTF null. On an escape
	/// vehicle the rescue is rewarded, and isEscaping with kinematic physics keeps the victim
	/// parked until something else removes it.
	/// </summary>
	public void enterHoldZone(Transform _holdZoneTF){
		oneVictimJumpingTowardHoldZone=null;
		print("oneVictimJumpingTowardHoldZone=null");

		if(savior.drivingCar.passengers.Count==savior.drivingCar.maxPassengers){
			print (id+" cannot enter hold zone because there is already max passengers in savior vehicle!");
			holdZoneTF = null;
			return;
		}
		savior.drivingCar.addPassenger(player);
		holdZoneTF = _holdZoneTF;

		inHoldZone = true;
		timeEnteredHoldZone = Time.time;
		enteredHoldZonePos = tf.position;

		if(savior.isClient && GameManagerDefend.s.numVictimsRescued==0){
			Game.s.informBottom("Get to the Airport!",10);
		}else if(savior.drivingCar.isEscapeVehicle){
			Zalritor.GameManagerDefend.s.rewardRescue(savior.curEntity.botBrain);
			isEscaping=true;
			setPhysicsActive(false);
		}
	}//*****************************
	/// <summary>
	/// Impulse of 25 times mass along the target direction plus straight up, about 45 degrees
	/// upward on flat ground. Collisions stay off so the car's body doesn't knock the victim back.
	/// FixedUpdate then pulls it in while the energy drains.
	/// </summary>
	public void jumpTowardHoldZone(){
		oneVictimJumpingTowardHoldZone = this;
		timeJumpTowardHoldZone = Time.time;
		runningToSavior = false;
		Vector3 jumpToDir = (curEntity.targetTF.position-tf.position).normalized;
  		rb.AddForce((jumpToDir+Vector3.up)*rb.mass*25,ForceMode.Impulse);
  		rb.detectCollisions = false;
  		jumpTowardHoldZoneEnergy = 100;
	}//*****************************
	/// <summary>
	/// Throws the victim off at the car's velocity plus a small forward-up impulse.
	/// setPhysicsActive(true, 0.1f) schedules collisions back on, and the explicit detectCollisions
	/// = false keeps them off until that 0.1 s invoke fires.
	/// </summary>
	public void jumpOutOfHoldZone(bool doRemoveFromList = true){
		print(player.nickname+" jumpOutOfHoldZone");
		if(doRemoveFromList && savior.drivingCar.passengers.Contains(player)){
			savior.drivingCar.removePassenger(player);
		}
		if(oneVictimJumpingTowardHoldZone==this){
			oneVictimJumpingTowardHoldZone = null;
		}
		timeExitedHoldZone = Time.time;


		holdZoneTF = null;
		inHoldZone = false;
		onGround = false;
		runningToSavior = false;
		setPhysicsActive(true, 0.1f);
		curEntity.assignTarget(null);
		rb.velocity = savior.drivingCar.rb.velocity;
		rb.AddForce((tf.forward+Vector3.up)*rb.mass*2,ForceMode.Impulse);
		rb.detectCollisions = false;
		Game.s.informBottom("", 0.1f);//***** Necessary because Game Client displays holdText
	}//*****************************
	/// <summary>
	/// Order matters. The hold-zone branches return before the normal steering, and the null-target
	/// check comes before anything reads targetTF.
	/// </summary>
	private void FixedUpdate(){
		cFrame++;
		if (savior.isActive){
			if(inHoldZone || oneVictimJumpingTowardHoldZone==this){
				if (inHoldZone){
					if(physicsActive){
						setPhysicsActive(false);
					}
					// Leaves a car whose driver is nearly dead so the victim isn't carried off
					// with it.
					if(savior.curEntity.health<10){
						jumpOutOfHoldZone();
						return;
					}
					Quaternion oldRot = tf.localRotation;
			  		tf.rotation = holdZoneTF.root.rotation;
			  		if(savior.isClient){
						tf.Rotate(0,180,0);
					}
			  		// With energy 0 the blend is 0.25 toward the car's facing per step. The
			  		// client's car faces the victim backward because of the 180 degree turn.
			  		tf.rotation = Quaternion.Slerp(oldRot,tf.localRotation,0.25f/(jumpTowardHoldZoneEnergy+1));
				} else {
					// Energy 100 drops by 4 each step. It reaches exactly 0 after 25 steps, and
					// the 26th step goes below zero and calls enterHoldZone.
					jumpTowardHoldZoneEnergy -= 4;
					if (jumpTowardHoldZoneEnergy<0){
						jumpTowardHoldZoneEnergy = 0;
						enterHoldZone(savior.drivingCar.passengerHoldZone);
					}else {

						sqrDistToSavior = (tf.position-savior.tf.position).sqrMagnitude; // Just a double check, but it messes up, so he just gives up.

						Vector3 distToHoldZone = savior.drivingCar.passengerHoldZone.position-tf.position;
						float sqrDistToHoldZone = distToHoldZone.sqrMagnitude;
						// After the first five steps (energy under 80), moving away from the hold
						// zone zeroes the energy. The next decrement then goes negative and ends
						// the jump through enterHoldZone.
						if(jumpTowardHoldZoneEnergy<80 && sqrDistToHoldZone>prevSqrDistToHoldZone){
							jumpTowardHoldZoneEnergy=0;
						}
						prevSqrDistToHoldZone = sqrDistToHoldZone;

						// Gives up if the client's car is more than 10 units away (sqr 100) once
						// half the energy is spent.
						if(savior.isClient && jumpTowardHoldZoneEnergy<50 && sqrDistToSavior>100){//losing sight of ship - just give up
							print("Too far from savior.. so jumping giving up");
							jumpOutOfHoldZone();
							return;
						}

						Vector3 jumpDir = savior.drivingCar.passengerHoldZone.position+Vector3.up*2-tf.position;//***
						// Force grows with both distance and remaining energy, on top of the
						// direct position Lerp below. lerpT with a 0.02 s step is 0.08 when
						// escaping versus 0.01 otherwise.
						Vector3 forceVec = (jumpDir+jumpDir.normalized)*rb.mass*(jumpTowardHoldZoneEnergy+1);
						// don't struggle to hang onto car tooo long after enterEscapeZone
						float lerpT = intendingEscape?Time.deltaTime*4:(Time.deltaTime/2);
						rb.AddForce(forceVec*lerpT*10);
						rb.velocity *= 0.96f;//**** NECESSARY SO HE DOESN'T GO FLYING. SO HE TAKES A FEW HOPS AND WAITS IF HE GETS PUSHED AWAY
						tf.position = Vector3.Lerp (tf.position, savior.drivingCar.passengerHoldZone.position+Vector3.up, lerpT);

						Quaternion oldRot = tf.rotation;
						tf.LookAt(savior.drivingCar.passengerHoldZone.position);
						tf.rotation = Quaternion.Lerp(oldRot, tf.rotation, Time.deltaTime*3);
					}
				}				
				return;
			}
		}
		if(!curEntity.targetTF){
			if(dbMode){
				print (id+" no more targetTF, so findNewHome()");
			}
			findNewHome();
			return;
		}
		if (isGettingAbducted){
			return;
		}

		// Returns when cFrame plus id is even, so each victim steers on every other step and
		// victims with ids of different parity take turns.
		if((cFrame+id)%2 == 0){
			return;
		}

		//Jump toward hold zone
		if(savior.isClient && !oneVictimJumpingTowardHoldZone && savior.isActive && onGround && sqrDistToSavior < 300 && savior.drivingCar.passengers.Count<savior.drivingCar.maxPassengers && Time.time-timeExitedHoldZone>8 && Time.time-timeJumpTowardHoldZone>2){
			jumpTowardHoldZone();
		}

		//SIMPLISTIC!!! ONLY ONE WHO JUST VIRTUALLY FINISHES IN GOAL CAN KEEP WALKING TOWARD IT!*****
		if(withinGoal && headingTowardGoal){
			return;
		}

		Vector3 targetPos = curEntity.targetTF.position;
		if(tempTargetPos != null){
			if(Time.time-startTempTargetTime<tempTargetDur){
				targetPos = (Vector3)tempTargetPos;
				if(dbMode){
					db.lineFollow(9, tf.position, (Vector3)tempTargetPos, 0.1f, "");
				}
			}else{
				tempTargetPos = null;
			}
		}
		Vector3 dir = (targetPos-tf.position).normalized;
		float dAng = Vector3.Angle(dir, tf.forward);
		bool badAngle=dAng>jumpAngToTarget;
		// Turn rate scales with speed. At rest the Slerp factor is 0, so a stopped victim only
		// turns after a push or a hop.
		if(!onGround || dAng>jumpAngToTarget){
	  		Quaternion oldRot = tf.localRotation;
	  		Vector3 turnTowardsPos = targetPos;
	  		turnTowardsPos.y = tf.position.y;
	  		tf.LookAt(turnTowardsPos);
	  		tf.rotation = Quaternion.Slerp(oldRot,tf.localRotation,rb.velocity.magnitude*Time.deltaTime*0.4f);
	  	}


		if(onGround){
			cFramesOffGround = 0;


			float sqrDist = Vector3.SqrMagnitude(tf.position - targetPos);
			// Compared with a squared distance: about 8.9 units when chasing the savior and about
			// 5.9 units otherwise.
			float maxDist = runningToSavior?80:35;
			if (sqrDist>maxDist){
				badAngle = true;
				// Thrust factor is sqrDist times 0.0005, clamped. 400 gives 0.2, raised to 0.5.
				// 2000 gives 1.0. 4000 gives 2, capped at 1.5.
				rb.AddRelativeForce(0,0, rb.mass*speed*Mathf.Clamp(sqrDist*0.0005f,0.5f,1.5f));
			} else {
				badAngle = false;
			}

			
			// Jump if really need angle, or if wrong angle and not just crashed, or if just bored and haven't jumped in forever
			if( badAngle ){
				// Besides turning hops every half second, a slow victim hops when bored. At speed
				// 4 the wait is 20/17, about 1.2 s, while near-zero speed allows a hop every step.
				if((dAng>jumpAngToTarget && Time.time-timeOfLastBounce > 0.5f) || Time.time-timeOfLastBounce > 20/(rb.velocity.sqrMagnitude+1)){
					timeOfLastBounce = Time.time;
					rb.AddForce(Vector3.up*rb.mass*8,ForceMode.Impulse);
					if(Time.time-startTempTargetTime<tempTargetDur){
						// During a detour the hop also kicks backward in proportion to the turn
						// angle, which pulls the victim off the obstacle it just hit.
						rb.AddForce(-tf.forward*rb.mass*dAng*0.1f, ForceMode.Impulse);
					}
				}
	  		}

		}else{
			cFramesOffGround++;
			// Extra downward pull grows with the square of the steps in the air. 10 steps gives 20
			// times mass, and the cap of 80 is reached at 20 steps.
			float addGravFactor = cFramesOffGround*cFramesOffGround*0.2f;
			if(addGravFactor>80){
				addGravFactor = 80;
			}
			rb.AddForce(0,-rb.mass*addGravFactor,0);
		}

		// Scale down speed
  		if (sqrDistToHomeTarget<30 || headingTowardGoal){
  			rb.velocity = new Vector3(rb.velocity.x*0.97f, rb.velocity.y, rb.velocity.z*0.97f);
  		}

		// If didn't hit ground this frame, etc
		if(cFrame>collisionStayFrame){
			onGround = false;
		}

	}//*****************************
	/// <summary>
	/// Runs after physics and animation, so a kinematic rider is snapped each frame to the hold
	/// zone plus one unit along the car's up axis.
	/// </summary>
	private void LateUpdate(){
		if(tf && inHoldZone && !physicsActive){
			tf.position = holdZoneTF.position+holdZoneTF.root.up;
		}
	}//*****************************
}
