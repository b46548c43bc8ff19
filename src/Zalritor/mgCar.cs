/*
 * Drives a player-controlled or bot vehicle (car, jet, pickup or boat-like floater) on top of the
 * PlayerEntity base, whose members such as rb, tf, g, player and botBrain it uses throughout. init
 * must run before a player is inserted. Update reads local input each frame, then decides whether
 * turbo is active and spends or recharges its juice. FixedUpdate turns the resulting throttle,
 * steer, jump and turbo state into forces on the rigidbody, handling water, jet flight, offroad
 * slowing, engine throttle and sideways slip in that order. The remaining methods handle
 * passengers, which change the rigidbody mass, race path tracking and laps, respawning at spawn
 * points or back on the track, the death explosion, team colours and force fields, and reactions
 * to trigger volumes by their object names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Zalritor
{
    /// <summary>
    /// Vehicle behaviour layered on PlayerEntity. Input state (steer, throttle, pressingJump) is
    /// written in Update and consumed in FixedUpdate, so the two share these public fields rather
    /// than passing values.
    /// </summary>
    public class mgCar : PlayerEntity
    {
        [Header("Car")]
        public float throttleJuiceCost;//between 0-1
        [SerializeField]
        MeshRenderer[] colorRenderers = null;
        [SerializeField]
        Material blueMat = null;
        [SerializeField]
        Material redMat = null;
        public Transform debugDummy = null;

        [HideInInspector]
        public JetParams jetParams;

        //--- Special Abilities
        public bool canSteerInAir = false;

        [Space(25)]
        public bool applyForces = true;

        public CarType carType = CarType.Car;
        [Space(20)]
        [Header("Steering")]
        public float steerCoef = 0.1f;
        [SerializeField]
        float xtraDownForceOnSteer = 4f;
        [SerializeField]
        float minSteerThrottle = 0.1f;
        [SerializeField]
        float steerDampCoef = 0.9f;
        [SerializeField]
        float maxAngVel = 8f;
        [SerializeField]
        float uprightSpringCoef = 100f;
        [SerializeField]
        float airUprightSpringCoef = .01f;
        public float airSteerFrict = .9f;

        public bool canGrabFlag = true;//for the Arena
        public bool hasFloatTires = true;
        [Space(20)]
        public bool isTank = false;

        /// <summary>
        /// When set, cars not driven by the local client are scaled up with camera distance. The
        /// scale is clamp(1 + distToCam * 0.0001 * scaleWithDistCoef, 1, scaleWithDistMax), so at
        /// distance 1000 with coef 4 the scale is 1.4.
        /// </summary>
        public bool scaleWithDist = false;
        public float scaleWithDistCoef = 4;
        public float scaleWithDistMax = 2;

        /// <summary>
        /// Added to the water height when computing underwaterDepth. A positive value makes the car
        /// count as submerged higher above its pivot.
        /// </summary>
        public float floatOffsetY = 0;
        public float heightFromGround = 3.5f;

        [HideInInspector]
        public float wheelGraphicPosLerpCoef = 1;

        public Collider netSphereCol;//allows network objects to pass through each other

        /// <summary>
        /// The exploder fields are filled in init from a child named "Exploder". explode uses them
        /// to place the hidden breakable mesh at the death pose before shattering it.
        /// </summary>
        GameObject exploderObj;
        Vector3 exploderObjLocalPos;
        Exploder.ExploderObject exploder;
        Quaternion exploderMeshOrientation;

        [HideInInspector]
        public float bank = 0;//for Jet


        [HideInInspector]
        public Ceto.BuoyantStructure buoyStruct;
        [HideInInspector]
        public bool isUniCar;
        [HideInInspector]
        public bool dbMode;
        [HideInInspector]
        public bool insideLoop;
        /// <summary>
        /// The spawn last used by gotoCheckpoint. The next spawn search skips it, so two respawns
        /// in a row do not use the same spawn while another qualifies.
        /// </summary>
        Transform prevRespawnTF;
        [HideInInspector]
        public bool dbCar;
        /// <summary>
        /// Zeroed on every qualifying OnCollisionStay and incremented each active FixedUpdate. It
        /// starts high so the car counts as not having collided recently.
        /// </summary>
        int cFramesSinceCol = 9999;

        [HideInInspector]
        public float steer = 0;
        [HideInInspector]
        public float prevSteerDir;
        [HideInInspector]
        public float throttle = 0;
        [HideInInspector]
        public bool isBraking = false;
        [HideInInspector]
        public bool isOffroad;

        SkinnedMeshRenderer colorSkinnedRenderer;
        public GameObject fx_splash;
        public GameObject fx_spark;
        public GameObject fx_grass;
        public GameObject fx_explode;
        public GameObject[] blastObjs;
        public float blastObjRndForce = 10f;
        GameObject antennae;

        GameObject wakeSprayL, wakeSprayR;
        GameObject wakeSprayLB, wakeSprayRB;

        Light tailLightL;
        Light tailLightR;

        public GameObject wakeSeg;
        Vector3 prevWakeSegPos = Vector3.zero;

        public bool turboEnabled = true;
        public bool botTurboAlwaysOn;
        GameObject turboFX;
        [HideInInspector]
        public float turboJuice = 100f;//0-100,  current power/energy

        /// <summary>
        /// Set while turbo is desired and read when turbo stops, to decide whether the turbo sound
        /// must be stopped.
        /// </summary>
        [HideInInspector]
        public bool pressingTurbo;
        [HideInInspector]
        public bool turboActive;
        [HideInInspector]
        public bool superTurboActive;
        /// <summary>
        /// For cars that are neither the local client nor in single player, this replaces local
        /// input as the turbo request in Update.
        /// </summary>
        [HideInInspector]
        public bool muTurboActive;

        [HideInInspector]
        public float curSpeedFactor;//0 is stopped, 1 is really fast

        [HeaderAttribute("Friction")]
        public float groundFrict = 0.97f;
        public float waterFrict = 0.93f;
        public float airFrict = 0.99f;

        //.1 very slippery, 10 sticky
        public float wheelSlipCoef = 1;

        [HideInInspector]
        public float curSpeed;
        [HideInInspector]
        public float recordSpeed;

        float[] engineForceValues;
        float[] gearSpeeds;
        int currentGear;

        [HideInInspector]
        public Vector3 relativeVelocity;

        [HideInInspector]
        public CarSound carSound;
        [Space(20)]
        AudioSource snd;
        AudioSource sndBoost;
        [HideInInspector]
        public Transform cockpit;
        [HideInInspector]
        public Transform cockpitCamPos;

        [HideInInspector]
        public int cOnWater = 0;//greater than 0 means at least 1 wheel is on water
        [HideInInspector]
        public bool isFloating;
        [HideInInspector]
        public bool isInLake;
        [HideInInspector]
        public float underwaterDepth;

        /// <summary>
        /// Set in insertPlayer for a client that is not a jet. Only then does FixedUpdate run the
        /// airborne levelling and the forward stiffness update.
        /// </summary>
        bool pushUprightIfFlipped;
        bool pressingJump;
        public bool jumpEnabled = true;
        public float jumpForce = 1;
        public float jumpInitForce = 300f;
        [HeaderAttribute("Jump")]
        public GameObject jumpTurboFX;
        /// <summary>
        /// After a ground jump, each fixed step with jump held and juice left gives an extra boost
        /// while the post-incremented cJumpFrames is at most this value. With 10 this allows 11
        /// boost steps (counter values 0 through 10).
        /// </summary>
        public int maxJumpFrames = 10;
        [HideInInspector]
        public int cJumpFrames = 0;
        /// <summary>
        /// Set to 10 by a ground jump and decremented once per active FixedUpdate. A new ground
        /// jump is refused until it reaches 0, so jumps are at least 10 fixed steps apart.
        /// </summary>
        int cJumpLock = 0;

        /// <summary>
        /// Health lost per second in water, multiplied by (curVelocityMag + 2). Applied only to the
        /// local client or bots while active.
        /// </summary>
        public float waterDmg = 30f;
        /// <summary>
        /// Damage per second per unit of relative collision speed in OnCollisionStay. At relative
        /// speed 20 and 0.01 the car loses 0.2 health per second of contact.
        /// </summary>
        public float colliderDamageCoef = 0.01f;

        public bool isRaceBot;//is it dynamic and rate by distance
        [HideInInspector]
        public int rankWon = 999;//999 until finished, so the unfinished sort last
        [HideInInspector]
        public double rankWonElapsedTime;//used for an attempt (flawed from the start) to break ties
        [HideInInspector]
        public bool useRayCol;
        [HideInInspector]
        public NetCar netcar;
        /// <summary>
        /// True between entering and leaving an "AllowCutting" trigger. While set, getPathNum jumps
        /// to the nearest of the next path points instead of stepping one point at a time.
        /// </summary>
        bool insideAllowCutting;
        [HideInInspector]
        public Transform inGravZone;

        /// <summary>
        /// World-space scale of the exploder mesh, recorded in init. explode writes it into
        /// localScale after unparenting, which keeps the debris at the car's rendered size.
        /// </summary>
        Vector3 exploderOrigWorldScale = Vector3.one;
        Vector2 addMouseOffsetPan = Vector2.zero;//added to real mouse position for use in hiding the pause menu

        [HideInInspector]
        public float engineThrottle;

        bool hasWakeSpray;
        int shiftFPS;

        bool turboDesired;
        protected float freezeThrottle;//used for starts in freeze mode to avoid wheels spinning in air

        //--- Vehicle
        [HideInInspector]
        public bool isEscapeVehicle;//has it been marked for an arena escape?
        public int maxPassengers = 1;
        /// <summary>
        /// Players riding in the vehicle. Each added passenger's entity rigidbody mass is added to
        /// rb.mass, and clearing the list restores emptyMass.
        /// </summary>
        public List<Player> passengers;
        public Transform passengerHoldZone;//for the Slicer arena
        public GameObject pasZoneExplodeOnEntry;

        public float forwardStiffnessVelRatio = 0.01f; //ratio between forward direction's stiffness and vehicle velocity, making it so that drifting looks and feels smooth
        /// <summary>
        /// rb.mass as read in init, before any passenger is added. It is restored whenever the
        /// whole passenger list is discarded.
        /// </summary>
        float emptyMass;//without passenger

        JointSpring spr;

        [HeaderAttribute("Wheels")]
        SuperWheel[] superWheels;
        [HideInInspector]
        public WheelFrictionCurve frictCurve;
        [HideInInspector]
        public int wheelsOnGround;
        /// <summary>
        /// Stiffness of the first wheel's forward friction at init. It is the value the curve
        /// returns to at zero forward speed.
        /// </summary>
        [HideInInspector]
        public float maxForwardStiffness;

        /// <summary>
        /// Car rotation captured at death, used to orient the exploder mesh.
        /// </summary>
        Quaternion deathRot;//for optimize

        /// <summary>
        /// Collider of the car's own team force field. assignTeam makes the car's non-wheel
        /// colliders ignore it, so the car passes through its own field.
        /// </summary>
        Collider teamForceFieldCol;

        /// <summary>
        /// Multiplies the direct forward force turbo applies while no wheel touches the ground.
        /// </summary>
        public float airborneThrottleCoef = 1f;

        public mgCar()
        {
        }//end constructor

        /// <summary>
        /// Refuses the passenger when the list already holds maxPassengers or already contains this
        /// player, returning false. Otherwise it adds the passenger, adds its entity's mass to the
        /// car, and for a bot-driven pickup that just became full tells the bot to fly away.
        /// </summary>
        public bool addPassenger(Player passenger)
        {
            if (passengers.Count == maxPassengers || passengers.Contains(passenger))
            {
                return false;
            }//end if

            if (pasZoneExplodeOnEntry)
            {
                // sqrMagnitude below 200 means the zone is within about 14.1 units of the car; the
                // square root is avoided.
                if ((pasZoneExplodeOnEntry.transform.position-tf.position).sqrMagnitude<200)
                {
                    pasZoneExplodeOnEntry.SendMessage("explode");//warn passenger that it will explode
                }//end if            
            }//end if
            passengers.Add(passenger);
            // removePassenger subtracts the same entity mass, so the car's mass goes back to what
            // it was only if that passenger's mass has not changed in between.
            rb.mass += passenger.curEntity.rb.mass;//for realism in slicer escape vehicle
            if (isPickUp && passengers.Count == maxPassengers && botBrain)
            {
                botBrain.intendFlyAway();
            }//end if
            return true;
        }//end addPassanger

        //called when a pedestrian jumps out
        public bool removePassenger(Player passenger)
        {
            print("removePassenger:" + passenger.actorID);
            if (passengers.Count == 0 || !passengers.Contains(passenger))
            {
                print("Cannot find passenger!");
                return false;
            }//end if
            passengers.Remove(passenger);
            rb.mass -= passenger.curEntity.rb.mass;//for realism in slicer escape vehicle
            print("REMOVED!");
            return true;
        }//end removePassenger
             

        /// <summary>
        /// Prepares the car once after spawning. It resets motion state, records emptyMass, caps
        /// angular velocity, gathers wheels, exploder, buoyancy, centre of mass, lights, turbo FX
        /// and cockpit from named children, and sets up jet or car specific parts. insertPlayer
        /// relies on carSound and the wheels found here.
        /// </summary>
        public override void init()
        {
            base.init();
            throttle = 0;
            engineThrottle = 0;
            curSpeed = 0;
            recordSpeed = 0;
            isVehicle = true;
            emptyMass = rb.mass;

            rb.maxAngularVelocity = maxAngVel;

            if (carType == CarType.Jet)
            {
                jetParams = GetComponent<JetParams>();
            }//end if
            
            //assign wheels
            superWheels = gameObject.GetComponentsInChildren<SuperWheel>();

            // The Exploder child's first child is the breakable mesh. Its world scale, local
            // rotation and world offset from the car are recorded so explode can recreate the
            // car's pose with it.
            Transform t = tf.Find("Exploder");
            if (t)
            {
                exploder = t.GetComponent<Exploder.ExploderObject>();
                exploderObj = exploder.transform.GetChild(0).gameObject;
                exploderOrigWorldScale = exploderObj.transform.lossyScale;
                exploderObj.tag = "Exploder";
                exploderMeshOrientation = exploderObj.transform.localRotation;
                exploderObjLocalPos = exploderObj.transform.position - tf.position;
            }//end if

            buoyStruct = GetComponent<Ceto.BuoyantStructure>();          

            //assign C.O.M.
            if (rb && tf.Find("CenterOfMass"))
            {
                rb.centerOfMass = tf.Find("CenterOfMass").localPosition;
            }
            else
            {
                rb = GetComponent<Rigidbody>();
                if (rb == null)
                {
                    rb = gameObject.AddComponent<Rigidbody>();
                    rb.mass = 100f;
                    print("TEMP assume mass 100");
                }//end if
                Transform com = new GameObject("CenterOfMass").transform;
                com.parent = tf;
                com.localPosition = rb.centerOfMass;
            }//end if

            // Multiplies the inherited throttle coefficient by the game-wide top speed factor.
            // Each call to init multiplies it again.
            throttleCoef *= g.topSpeedCoef;

            netcar = tf.root.GetComponent<NetCar>();


            if (tf.Find("Body"))
            {
                if (tf.Find("Body").Find("Lights") &&
                    tf.Find("Body").Find("Lights").Find("TailLightL"))
                {
                    tailLightL = tf.Find("Body").Find("Lights").Find("TailLightL").GetComponent<Light>();
                    tailLightR = tf.Find("Body").Find("Lights").Find("TailLightR").GetComponent<Light>();
                }//end if

                if (tf.Find("Body").Find("TurboFX") != null)
                    turboFX = tf.Find("Body").Find("TurboFX").gameObject;
            }//end if

            if (tf.Find("Antennae") != null)
            {
                antennae = tf.Find("Antennae").gameObject;
            }//end if

            if (isPickUp)
            {
                gameObject.tag = "PickUpCar";
            }//end if

            // Reads the first entry of superWheels, so the car needs at least one SuperWheel child
            // with a wheel collider.
            frictCurve = superWheels[0].wheelCol.forwardFriction;
            maxForwardStiffness = frictCurve.stiffness;

            if (isUniCar )
            {
                rb.isKinematic = false;
            }//end if


            carSound = transform.GetComponent<CarSound>();
            cockpit = tf.Find("Body").Find("Cockpit");
            if (cockpit)
            {
                cockpitCamPos = cockpit.Find("CockpitCamPos");
            }//end if

            // A jet placed in a play level and not a pickup starts at full throttle so it launches
            // straight away. Any other jet has its turbo effect hidden.
            if (carType == CarType.Jet)
            {
                
                if (g.isPlayLevel && !isPickUp)
                {
                    throttle = 1f;
                    engineThrottle = 1f;
                }
                else if (turboFX)
                {
                    turboFX.SetActive(false);
                }
            }
            else
            {
                spr = new JointSpring();
            }//end if
            
        }//end init()
        

        /// <summary>
        /// Pushes the car along its up axis with jumpForce * mass * forceCoef for one physics step.
        /// A ground jump multiplies forceCoef by jumpInitForce, zeroes spin, resets the boost
        /// counter and sets the lock. With jumpForce 1, mass 100 and jumpInitForce 300, a ground
        /// jump applies 3,000,000 and each later air boost applies 10,000.
        /// </summary>
        void jump(bool fromGround)
        {
            float forceCoef = 100f;

            if (fromGround)
            {
                //static jump
                forceCoef *= jumpInitForce;
                cJumpFrames = 0;
                carSound.jump();
                rb.angularVelocity = new Vector3(0, 0, 0);
                cJumpLock = 10;
            }//end if
            
            rb.AddForce(tf.up * jumpForce * rb.mass * forceCoef);
        }//end jump

        /// <summary>
        /// Links the player to this car, then configures client-only behaviour: upright assist for
        /// non-jets, continuous collision detection, the saved colour, and planet gravity. It also
        /// creates the audio sources and sets up the wake spray children.
        /// </summary>
        public override void insertPlayer(Player _player)
        {
            base.insertPlayer(_player);
            player.curEntity = this;
            player.drivingCar = this;
            player.isInCar = true;

            if (player.isClient && carType != CarType.Jet)
            {
                pushUprightIfFlipped = true;
            }//end if
            if (g.hasPlanet)
            {
                g.planet.assignPlayerRB(rb);
            }//end if

            if (carSound != null)
            {
                carSound.init();
                snd = gameObject.AddComponent<AudioSource>();
                sndBoost = gameObject.AddComponent<AudioSource>();
            }//end if

            if (player.isClient && rb != null)
            {
                rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }//end if

            if (player.isClient || g.isInGarage)
            {
                // The saved colour index is keyed by login and car type number. Index 0 means
                // random, so stored index n selects carColorChoices[n-1] and 0 leaves the colour
                // unchanged.
                int colorIndex = PlayerPrefs.GetInt(phpLogin.formLogin + "-carColor"+typeNum, 0);
                if (colorIndex > 0)
                {
                    //-1 since first index 0 is random
                    MainMenu.carColorChoice = MainMenu.carColorChoices[colorIndex - 1];
                    assignColor(MainMenu.carColorChoice);
                }//end if
            }//end if

            //see if we need "water spray" to imitate water resistance
            if (tf.Find("wakeSprayL"))
            {
                hasWakeSpray = true;
                wakeSprayL = tf.Find("wakeSprayL").gameObject;
                wakeSprayR = tf.Find("wakeSprayR").gameObject;
                if (tf.Find("wakeSprayLB"))
                {
                    wakeSprayLB = tf.Find("wakeSprayLB").gameObject;
                    wakeSprayRB = tf.Find("wakeSprayRB").gameObject;
                }//end if

                // Jets not driven by the local client get no wake spray; all spray objects are
                // turned off and hasWakeSpray is cleared.
                if (carType == CarType.Jet && !player.isClient)
                {
                    hasWakeSpray = false;
                    wakeSprayL.gameObject.SetActive(false);
                    wakeSprayR.gameObject.SetActive(false);
                    if (wakeSprayLB)
                    {
                        wakeSprayLB.gameObject.SetActive(false);
                    }//end if
                    if (wakeSprayRB)
                    {
                        wakeSprayRB.gameObject.SetActive(false);
                    }//end if
                }//end if
            }//end if
        }//end insertPlayer


        /// <summary>
        /// this is used for entering houses
        /// </summary>
        public void ejectPlayer()
        {
            if (player == null || !player.canExitCar) // (a car with no player, as the car janitor finds, has none to eject)
            {
                print("WARNING: ejectPlayer() called but player.canExitCar==false!  (ABORT)");
                return;
            }//end if
            print("ejectPlayer");
            player.isInCar = false;
            player.curEntity = null;
            player = null;
            carCam = null;
            if (carSound)
            {
                Destroy(carSound);
            }//end if
        }//end ejectPlayer

        /// <summary>
        /// Clears both turbo flags and stops the turbo sound and effect, but does not change
        /// throttle.
        /// </summary>
        public void turnOffEngine()
        {
            turboActive = false;
            superTurboActive = false;
            if (carSound)
                carSound.stopTurbo();

            if (turboFX)
            {
                turboFX.SetActive(false);
            }//end if
        }//end turnOffEngine

        /// <summary>
        /// Spawns the hit effect for this car. Blue attackers use blast index 0 and every other
        /// team uses 1. The effect is placed 60% of the way from the hit point toward the car's
        /// centre and follows the car's velocity through InheritVelocity.
        /// </summary>
        public override void showDamageBlast(PlayerEntity fromEntity, Vector3 pos, int weaponNum = 0)
        {
            int teamNum = 1;
            if (fromEntity.player.teamNameEnum == TeamName.Blue)
            {
                teamNum = 0;
            }//end if

            GameObject blast = Instantiate(gun.weapons[weaponNum].projectilePrefab.GetComponent<mgProjectile>().damageBlasts[teamNum]);
            blast.transform.position = Vector3.Lerp(pos, tf.position, 0.6f);
            
            InheritVelocity iv = blast.AddComponent<InheritVelocity>();
            iv.init(rb.velocity, 0.99f);
        }//end showDamageBlast

        /// <summary>
        /// Sends every passenger out of the hold zone, optionally destroys them, then replaces the
        /// list and restores emptyMass. The list is replaced after the loop because removing
        /// entries inside the foreach would break the enumeration.
        /// </summary>
        public void allPassengersJumpOut(bool alsoDestroyObj = false)
        {
            if (passengers.Count == 0)
            {
                return;
            }//end if
            
            foreach (Player passenger in passengers)
            {
                passenger.GetComponent<IPassenger>().jumpOutOfHoldZone(false);
                if (alsoDestroyObj)
                {
                    print("Destroying: " + passenger.nickname);
                    Destroy(passenger.gameObject);
                }//end if
            }//end foreach
			
            passengers = new List<Player>();
            rb.mass = emptyMass;
        }//end allPassengersJumpOut

        /// <summary>
        /// Captures the death pose first, then runs the base death. It empties passengers, stops
        /// the engine and sounds, and spawns the explosion and flying parts. For the local client
        /// it exits the car and kills the player, drops a carried arena flag, and finally shatters
        /// the exploder mesh at the death pose.
        /// </summary>
        protected override void explode(InjuryCause deathCause)
        {           
            if (tf == null)
            {
                return;
            }//end if

            deathPos = tf.position;
            deathRot = tf.rotation;
            
	    base.explode(deathCause);

            allPassengersJumpOut();
            turnOffEngine();

            if (carSound != null)
            {
                carSound.explode();
            }//end if

            if (jetParams != null)
            {
                jetParams.explode();
            }//end if

            GameObject explosionFX = null;
            if (fx_explode)
            {
                explosionFX = Instantiate(fx_explode, deathPos, Quaternion.identity);
                // A projectile kill with a known hit velocity gives the explosion a velocity
                // halfway between the hit velocity and the car's velocity at death. For example, a
                // hit of (20,0,0) on a car moving at (0,0,10) gives (10,0,5).
                if (deathCause == InjuryCause.Projectile &&
                    recentHitInfo!=null &&
                    recentHitInfo.velocity != Vector3.zero)
                {
                    Vector3 explodeVel = Vector3.Lerp(recentHitInfo.velocity, rbDeathVel, 0.5f);
                    Explosion ex = explosionFX.GetComponent<Explosion>();
                    ex.init(ex.force, ex.playerForceCoef, ex.radius, ex.damageCoef, explodeVel);
                }//end if

                // Every rigidbody in the explosion effect inherits 40% of the car's death
                // velocity, so debris keeps moving with the wreck.
                foreach (Rigidbody explodable in explosionFX.transform.GetComponentsInChildren<Rigidbody>())
                {
                    explodable.velocity += rbDeathVel * 0.4f;
                }//end if                
            }//end if

            //blast objects , important parts flying after you die
            if (!optimized && blastObjs != null && blastObjs.Length > 0)
            {
                // i counts every blast object, not only tires. A "BlastTire" object at position i
                // in blastObjs spawns above superWheels[i], so blastObjs and superWheels must be
                // ordered to match.
                int i = 0;
                foreach (GameObject go in blastObjs)
                {
                    // Non-tire parts spawn one unit above the death point, offset by a random
                    // direction of length 2.
                    Vector3 spawnPos = deathPos + new Vector3(0, 1, 0) +
                        UnityEngine.Random.onUnitSphere * 2;
                    if (go.tag == "BlastTire")
                    {
                        spawnPos = superWheels[i].transform.position + new Vector3(0, 1, 0);
                    }//end if
                    GameObject blastObj = Instantiate(go, spawnPos, Quaternion.identity);
                    if (blastObjRndForce != 0)
                    {
                        blastObj.GetComponent<Rigidbody>().AddForce((blastObj.transform.position-transform.position).normalized * blastObjRndForce);
                        blastObj.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.onUnitSphere * blastObjRndForce);
                    }//end if
                    blastObj.GetComponent<Rigidbody>().velocity += rbDeathVel;
                    i++;
                }//end for
            }//end if

            if (player.isClient)
            {

                if (g && player.drivingCar && player.canExitCar)
                {
                    g.exitCar();
                }//end if

                if (gun)
                {
                    gun.reset();
                }//end if

                if (player.isInCar)
                {
                    player.die(deathCause);
                }//end if
            }//end if
            
            //drop flag on death
            if (Game.playMode == PlayMode.Arena && flagAttached)
            {
                flagAttached.drop();
                player.killedHoldingFlag = true;

            }//end if


            // Unparents the hidden mesh and gives it the recorded world scale and the death
            // position plus the recorded offset. It is then rotated to the death rotation and
            // turned by the stored local orientation; the Rotate is relative, so the absolute
            // rotation must be set first. Finally it gets the death velocity plus an upward kick
            // of a third of the exploder force before shattering.
            if (exploder && exploderObj)
            {
                exploderObj.SetActive(true);
                exploderObj.transform.parent = null;
                exploderObj.transform.localScale = exploderOrigWorldScale;//because the prefab exploder for some reason gets a local scale
                exploderObj.transform.position = deathPos + exploderObjLocalPos;
                exploderObj.transform.rotation = deathRot;//important this be done first.. the below Rotate() is relative
                exploderObj.transform.Rotate(exploderMeshOrientation.eulerAngles);//<--not sure why this is necessary

                exploderObj.GetComponent<Rigidbody>().velocity = rbDeathVel + Vector3.up*exploder.Force/3;
                exploder.ExplodeObject(exploderObj);// Go
            }//end if            
        }//end explode
                
        /// <summary>
        /// Applies the base active state and shows or hides the antennae's children with it.
        /// </summary>
        public void setActive(bool b)
        {
            base.setActive(b);

            if (antennae != null)
            {
                showChildren(antennae, b);
            }//end if
        }//end setActive

        //called when player respawns
        protected override void revive()
        {
            if (isRaceBot && Game.chosenPhase>=Game.kPhaseKillAll)
            {
                print("Game.chosenPhase=" + Game.chosenPhase +" so, ignoring revive()");
                return;
            }//end if
            base.revive();
            turboJuice = 100f;
            throttle = 0f;
            engineThrottle = 0f;
            cOnWater = 0;
            isInLake = false;
            gotoCheckpoint();

            if (carType == CarType.Jet && jetParams.aircraftCarrier)
            {
                jetParams.aircraftCarrier.init(this);
            }//end if

        }//end revive

        /// <summary>
        /// Stops all motion and places the car. In AI mode it is lifted 500 units. When a "spawns"
        /// object exists and the player is the client or a bot, the car goes to the nearest spawn
        /// more than 50 units away, skipping the previous one, and falls back to spawnTF. Otherwise
        /// racing cars return to the track and others go to spawnTF.
        /// </summary>
        void gotoCheckpoint()
        {
            print("gotoCheckpoint..");

            if (isRaceBot && Game.chosenPhase >= Game.kPhaseKillAll)
            {
                print("Game.chosenPhase=" + Game.chosenPhase + " so, ignoring gotoCheckpoint()");
                return;
            }//end if

            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }//end if
            if (player.isBot)
            {
                botBrain.cStuckframes = 0;
            }//end if
            if (Game.playMode == PlayMode.AI)
            {
                print("No play mode, so push car high up into air");
                tf.position = new Vector3(tf.position.x, tf.position.y + 500, tf.position.z);
            }
            else
            {
                Transform closestSpawnTF = null;
                float closestDist = 999999f;

                Transform spawns = null;
                if (GameObject.Find("spawns")) {
                    spawns = GameObject.Find("spawns").transform;
                }

                if (spawns != null)
                {
                    if (player.isClient || player.isBot)
                    {
                        if (spawns != null)
                        {
                            foreach (Transform sp in spawns)
                            {
                                // A destroyed child ends the search early instead of being
                                // skipped.
                                if (!sp)
                                    break;
                                if (sp == prevRespawnTF)
                                {
                                    continue;
                                }//end if
                                float dist = Vector3.Distance(tf.position, sp.position);
                                // Spawns within 50 units are ignored so the car does not reappear
                                // where it died. With spawns at 30, 80 and 120 units, the one at
                                // 80 is chosen.
                                if (dist > 50 && dist < closestDist)
                                {
                                    closestDist = dist;
                                    closestSpawnTF = sp;
                                }//end if
                            }//end foreach

                            if (closestSpawnTF == null)
                            {
                                closestSpawnTF = spawnTF;
                            }//end if

                            if (closestSpawnTF != null)
                            {
                                // Drops the car 15 units above the spawn, shifted randomly up to
                                // 10 units along its own right axis, so cars sharing a spawn are
                                // less likely to overlap.
                                tf.position = closestSpawnTF.transform.position
                                    + (Vector3.up * 15) + (tf.right * UnityEngine.Random.Range(-10f, 10f));
                                tf.rotation = closestSpawnTF.transform.rotation;
                                prevRespawnTF = closestSpawnTF;
                                tf.rotation = closestSpawnTF.transform.rotation;//needed for drones
                                return;
                            }//end if
                            // Once spawns exist and the player is a client or bot, the method
                            // returns here even if neither a spawn nor spawnTF was found, leaving
                            // the car where it is.
                            return;
                        }//end if
                    }//end if
                }//end if

                if (g.gameState == GameState.Racing)
                {
                    resetToTrack();
                }
                else 
                {
                    if (spawnTF != null)
                    {
                        tf.position = spawnTF.position;
                        tf.rotation = spawnTF.rotation;
                    }//end if
                }//end if
            }//end if
        }//end gotoCheckpoint

        /// <summary>
        /// Steps one path point back (never below 1) and places the car 2 units above that point
        /// with its rotation. On road-only maps with water, it first walks further back until it
        /// finds 11 road points in a row lying more than 1 unit above the water.
        /// </summary>
        public void resetToTrack()
        {
            //moves car back on track
            print("resetToTrack()");

            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }//end if

            if (isRaceBot)
            {
                botBrain.cStuckframes = 0;
            }//end if

            curPathNum--;
            if (curPathNum < 1)
                curPathNum = 1;

            if (g.resetCarOnRoadOnly && g.water != null)
            {
                //move back until not over water
                int cLive = 0;
                // Each pass moves one point back. A road hit above the water extends the run, and
                // the loop stops once 11 consecutive points qualify, leaving curPathNum on the
                // earliest of them. A non-road hit or a road hit near the water restarts the
                // count, a raycast that hits nothing leaves the count as it is, and reaching point
                // 1 stops the search.
                for (int i = 1; i < 1000; i++)
                {
                    curPathNum--;
                    if (curPathNum < 1)
                    {
                        curPathNum = 1;
                        break;
                    }//end if
                    RaycastHit hitInfo;

                    Point testPoint = g.paths.points[curPathNum];
                    // The ray starts 10 units above the path point and points straight down, so it
                    // finds the surface under the point even when the point lies slightly below
                    // it.
                    if (Physics.Raycast(testPoint.position + Vector3.up * 10, -Vector3.up, out hitInfo, Mathf.Infinity))
                    {
                        if (hitInfo.transform.name == "Collider_Road" ||
                            hitInfo.transform.name=="road")
                        {
                            Vector3 pHit = hitInfo.point;
                            if (pHit.y > g.water.transform.position.y + 1f)
                            {
                                cLive++;
                                if (cLive > 10)
                                {
                                    break;
                                }//end if
                                continue;
                            }//end if
                        }//end if
                        cLive = 0;
                    }//end if
                }//end for
            }//end if
            tf.position = g.paths.points[curPathNum].position + Vector3.up * 2;

            tf.rotation = g.paths.points[curPathNum].rotation;
        }//end resetToTrack

        /// <summary>
        /// Applies a team to the car. For the local client, when the enemy team's force field
        /// exists, it is switched to the "ForceField-on" layer at 0.2 alpha. Otherwise, when the
        /// car's own team field exists, every non-wheel collider and the root collider ignore it.
        /// It then tints name and body, sets jet team skins, and marks remote players as enemies.
        /// </summary>
        public void assignTeam(string newTeamName)
        {
            newTeamName = newTeamName.ToLower();

            //set forcefield
            if (player.isClient && GameObject.FindGameObjectWithTag("ForceField-" + player.enemyTeamName) != null)
            {
                GameObject forceFieldObj = GameObject.FindGameObjectWithTag("ForceField-" + player.enemyTeamName).gameObject;
                forceFieldObj.layer = LayerMask.NameToLayer("ForceField-on");//on
                forceFieldObj.SendMessage("setOrigAlpha", 0.2f);
            }
            else if (player.teamName.Length>0 && GameObject.FindGameObjectWithTag("ForceField-" + player.teamName))
            {
                teamForceFieldCol = GameObject.FindGameObjectWithTag("ForceField-" + player.teamName).GetComponent<Collider>();

                foreach (Collider thisCol in tf.root.GetComponentsInChildren<Collider>())
                {
                    if (thisCol.GetComponent<WheelCollider>() == null)
                    {//must ignore wheels since attached to root:Terrain collider
                        Physics.IgnoreCollision(thisCol, teamForceFieldCol);
                    }//end if

                }//end foreach

                Collider rootCol = tf.root.GetComponent<Collider>();
                if (rootCol != null)
                {
                    print("rootCol=" + rootCol + "  IGNORE:" + teamForceFieldCol);
                    Physics.IgnoreCollision(rootCol, teamForceFieldCol);//may be capsule around entire car
                }//end if
            }//end if

            //--- Name Color assign
            SendMessage("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);
            if (colorSkinnedRenderer != null)
            {
                (colorSkinnedRenderer).gameObject.SendMessage("setNameColor", player.teamName, SendMessageOptions.DontRequireReceiver);
            }//end if


            //--- Model color assign
            //assign mesh color + skin for jet (if any)
            bool hasCustomColor = false;
            if (player.teamName=="blue")
            {
                hasCustomColor = assignColor(new Color(0.5f, 0.5f, 0.9f));
			}
            else if (player.teamName == "red")
            {
                hasCustomColor = assignColor(new Color(0.9f, 0.5f, 0.5f));
            }
            else
            {
				hasCustomColor = assignColor(Color.white);//green
			}//end if

            if (!hasCustomColor)
            {
                //he does not have a custom color

                //assign Blue Jet / Red Jet texture
                if (colorRenderers != null)
                {
					print ("Applying Color Texture..");
                    foreach (MeshRenderer mr in colorRenderers)
                    {
                        mr.material = (newTeamName == "blue") ? blueMat : redMat;
                    }//end foreach
                }//end if

            }//end if


            if (carType == CarType.Jet)
            {
                if (newTeamName == "blue")
                {
                    jetParams.assignTeam(TeamName.Blue);
                }
                else if (newTeamName == "red")
                {
                    jetParams.assignTeam(TeamName.Red);
                }//end if
            }//end if

            // On a machine that has a local client, every other car decides whether it counts as
            // an enemy.
            if (!player.isClient && g.client!=null)
            {
                player.assignIsEnemy();
            }//end if
            
        }//end assignTeam

        //returns if color assigned to o.colorRenderers (which is only present for jet)
        public bool assignColor(Color newColor)
        {
            bool isFirst = false;
            int meshNum = 0;
            if (colorRenderers == null)
            {
                return false;
            }//end if
            foreach (Renderer colorRenderer in colorRenderers)
            {
                foreach (Material mat in colorRenderer.materials)
                {
                    meshNum++;
                    if (mat.name.Substring(0, 7) == "ColorMe")
                    {
                        if (meshNum == 1)
                        {
                            isFirst = true;
                        }//end if
                        mat.color = newColor;
                        print("assignColor " + mat.name + ": mat.color=" + mat.color);
                    }
                }//end foreach                
            }//end for
            return isFirst;
        }//end assignColor

        /// <summary>
        /// Only the local client tracks leaving the AllowCutting and GravZone volumes.
        /// </summary>
        void OnTriggerExit(Collider col)
        {
            if (player == null)
            {
                return;
            }//end if
            if (player.isClient)
            {
                if (col.name == "AllowCutting")
                {
                    insideAllowCutting = false;
                }
                else if (col.name == "GravZone")
                {
                    inGravZone = null;
                }//end if
            }//end if
        }//end OnTriggerExit

        /// <summary>
        /// Reacts to trigger volumes by object name. The first block runs for the local client and
        /// bots and handles race resets, cutting zones, escape zones and flags. The final chain
        /// runs for any car with a player, including networked ones, and handles kill colliders,
        /// speed pads, the finish box, loops and gravity zones.
        /// </summary>
        void OnTriggerEnter(Collider col)
        {
            if (player == null)
            { return; }
            if (player.isClient || player.isBot)
            {

                if (Game.playMode == PlayMode.Race)
                {
                    if (col.name == "ResetCube")
                    {
                        wrongWay();
                    }
                    else if (col.name == "AllowCutting")
                    {
                        insideAllowCutting = true;
                    }//end if
                }//end if

                // Reaching the escape zone hands every passenger to the zone, then empties the
                // list and restores the car's empty mass.
                if (player.isClient && passengers.Count>0)
                {
                    if (col.name == "VictimEscapeZone") 
                    {
                        foreach (Player passenger in passengers)
                        {
                            passenger.GetComponent<Victim>().enterEscapeZone(false);
                        }//end foreach
                        passengers = new List<Player>();
                        rb.mass = emptyMass;
                    }//end if
                }//end if


                if (!isPickUp)
                { //bots I guess just ignore

                    if (Game.playMode == PlayMode.Arena && isActive)
                    {
                        string enemyFlagName = "flag-" + player.enemyTeamName;
                        if (canGrabFlag && col.name == enemyFlagName)
                        {
                            Flag flag = col.gameObject.GetComponent<Flag>();
                            grabFlag(flag);
                        }//end if
                    }//end if


                    //'Capture the Flag' enemy base reach
                    if (col.name == "baseTrig-" + player.teamName)
                    {
                        if (flagAttached)
                        {
                            if (player.isBot)
                            {
                                BotManager.s.flagWon(this);
                            }
                            else if (player.netPlayer)
                            {
                                player.netPlayer.flagWon();
                            }
                            else
                            {
                                print("TODO:  Need flagWon implementation for single player!");
                            }
                        }//end if
                    }//end if
                }//end if
            }
            //general collisions |SHARED| with MP
            if (col.name == "Collider_Road_Bot")
            {
                print("HIT Collider_Road_Bot !!!");
                addHealth(-100, InjuryCause.Suicide);
            }
            else if (col.name == "Decal_Speed")
            {
                superTurboActive = true;
                turboJuice = 100;
            }
            else if (col.name == "FinishBox")
            {
                // A lap counts only after more than half of the path points were passed this lap.
                // With 40 points, at least 21 must have been met, so touching the finish box early
                // does nothing.
                if (cPathsMetCurLap > Paths.s.points.Count / 2)
                {
                    newLap();
                }//end if
            }
            else if (col.name == "CubeLoop_enter")
            {
                insideLoop = true;
            }
            else if (col.name == "CubeLoop_exit")
            {
                insideLoop = false;
            }
            else if (col.name == "GravZone")
            {
                inGravZone = col.transform;
            }//end if

        }//end OnTriggerEnter

        /// <summary>
        /// Ignored outside the Battle state or when a flag is already carried. Otherwise the flag
        /// is attached to the car and, outside single player, the grab is reported through the bot
        /// manager or the network player.
        /// </summary>
        void grabFlag(Flag flag)
        {
            if (g.gameState != GameState.Battle)
            {
                print("IGNORING grabFlag:  because g.gameState!=GameState.Battle!");
                return;
            }//end if
            if (!flagAttached)
            {
                print("i have no flag attached, therefore i am grabbing " + player.enemyTeamName);
                flag.attachTo(player.drivingCar); // Attach the flag to the player's car
                flagAttached = flag;

                if (!Game.isSinglePlayer)
                {
                    if (player.isBot)
                    {
                        BotManager.s.flagGrab(flag, this);
                    }
                    else
                    {
                        player.netPlayer.flagGrab();
                    }//end if
                }//end if
            }//end if
        }//end grabFlag

        /// <summary>
        /// Advances the lap and resets lap progress and the path index. With totalLaps 3, the local
        /// client sees "Final Lap!" when curLap becomes 3, and finishLine runs when it becomes 4.
        /// Single-lap races show no lap message.
        /// </summary>
        void newLap()
        {
            int totalLaps = GameManagerRace.s.totalLaps;
            curLap++;
            print(gameObject + ": newLap: " + curLap);
            cPathsMetCurLap = 0;//reset
            curPathNum = 0;
            if (curLap > totalLaps)
            {
                //race is over
                finishLine();
            }
            else if (player.isClient && totalLaps > 1)
            {
                if (curLap == totalLaps)
                {
                    g.inform("Final Lap!");
                }
                else
                {
                    g.inform("Lap " + curLap + " of " + totalLaps);
                }//end if
            }//end if
        }//end newLap

        /// <summary>
        /// Stops the engine. For the local client it switches to the FinishRace state; in single
        /// player it also saves XP, increments the races-done count and raises the phases-completed
        /// value for the current map (stored under its 1-based map index), then shows the results.
        /// A race bot instead reports its rank once and is marked finished.
        /// </summary>
        public void finishLine()
        {
            print("finishLine()");
            turnOffEngine();
            if (player.isClient)
            {
                StartCoroutine(g.setGameState(GameState.FinishRace));//incase it hasnt yet applied

                if (Game.isSinglePlayer)
                {
                    GameManagerRace.s.saveClientXP();
                    PlayerPrefs.SetInt(phpLogin.formLogin + "-numberOfRacesDone", PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone") + 1); // opens the next map (MenuPanels.cs checkLock) and Continue
                    string phasesKey = phpLogin.formLogin + (GameData.s.settings.mapNames.IndexOf(Game.chosenMapName) + 1) + "-phasesCompleted";
                    PlayerPrefs.SetInt(phasesKey, Mathf.Max(PlayerPrefs.GetInt(phasesKey), Game.chosenPhase)); // opens the next phase (MenuPanels.cs checkLockPhase)
                }
                else
                {
                    print("IGNORING saveClientXP() .. is this really what we want to do here??");
                }//end if
                GameManagerRace.s.finish();//the finish box and the sorted results
            }
            else
            {
                if (isRaceBot && !player.botIsFinished)
                {
                    netcar.rankWonBot(player.photonID);//just before it's finished
                    player.botIsFinished = true;
                }//end if
            }//end if
        }//end finishLine

        /// <summary>
        /// Updates curPathNum from getPathNum. When the index changes, it sets the bot look-ahead
        /// goal from the old index and adds any forward steps to lap progress; backward steps are
        /// not subtracted.
        /// </summary>
        public void updatePathPos()
        {
            //update pathpos
            if (Game.s.paths == null)
            {
                return;
            }//end if
            int numPoints = Paths.s.points.Count;
            int newPathNum = getPathNum();

            if (curPathNum != newPathNum)
            {
                goalPathNum = curPathNum + GameManagerRace.s.numBotLookAheadPathPoints;
                // With 100 points, index 95 and a look-ahead of 10, the goal 105 wraps to 5 in
                // multi-lap races and is held at 99 in single-lap races.
                if (goalPathNum >= numPoints)
                {//loop back
                    if (GameManagerRace.s.totalLaps > 1)
                    {
                        goalPathNum -= numPoints;
                    }
                    else
                    {
                        goalPathNum = numPoints - 1;//just go till the end
                    }//end if
                }//end if

                if (newPathNum > curPathNum)
                {
                    cPathsMetCurLap += newPathNum - curPathNum;
                }//end if
            }//end if
            curPathNum = newPathNum;
        }//end updatePathPos()

        /// <summary>
        /// Moves the path index by at most one point per call. It advances when the car is nearer
        /// the next point than the current one and steps back when it is nearer the previous one.
        /// Inside a cutting zone it jumps to the nearest of the following points. At the last point
        /// multi-lap races restart at 0, while a single-lap race stays there. dbMode pins the index
        /// to 0.
        /// </summary>
        int getPathNum()
        {
            //calculate pathpos
            if (dbMode)
            {
                return 0;
            }//end if
            int pNum = curPathNum;

            if (pNum + 1 < Paths.s.points.Count)
            {
                if (insideAllowCutting)
                {
                    return getClosestNextPointNum(100);
                }//end if

                //distance current point
                float distToCurPoint = Vector3.Distance(tf.position, Paths.s.points[pNum].position);

                //distance next point
                float distToNextPoint = Vector3.Distance(tf.position, Paths.s.points[pNum + 1].position);

                // A local client too far from its current point outside free roam is treated as
                // driving the wrong way, which destroys the car.
                if (player.isClient && 
                    Game.chosenPhase!=Game.kPhaseFreeRoam && 
                    distToCurPoint > Game.maxDistToTrack && distToCurPoint>Game.maxDistToTrack)
                {
                    print("Too Far From Track!  Wrong Way!   distToCurPoint:" 
                        + distToCurPoint + "    isPlayer=" + player.isClient);
                    wrongWay();
                }//end if

                //distance KNOWN previous path point
                float distToLastPoint = (pNum >= 1) ?
                    Vector3.Distance(tf.position, Paths.s.points[pNum - 1].position) :
                    999999;

                if (distToCurPoint > distToNextPoint)
                {
                    pNum++;
                }
                else if (distToCurPoint > distToLastPoint)
                {
                    pNum--;
                    if (pNum < 0)
                    {
                        pNum = 0;
                    }//end if
                }//end if
            }
            else if (GameManagerRace.s.totalLaps > 1)
            {
                print("NEW LAP!");
                pNum = 0;
            }//end if
            return pNum;
        }//end getPathPos

        /// <summary>
		/// looks forwards to numAhead and returns the pathnum with the smallest distance
		/// </summary>
		/// <returns>The closest point.</returns>
		/// <param name="numAhead">Number.</param>
		int getClosestNextPointNum(int numAhead)
        {
            float closestDist = 999999;
            int closestPointNum = 0;
            for (int i = curPathNum; i < Paths.s.points.Count; i++)
            {
                float thisDist = Vector3.Distance(tf.position, Paths.s.points[i].position);
                if (thisDist < closestDist)
                {
                    closestPointNum = i;
                    closestDist = thisDist;
                }//end if
                if ((numAhead--) <= 0)
                {
                    break;
                }//end if
            }//end for
            return closestPointNum;
        }//end getClosestNextPointNum

        /// <summary>
        /// Shows a red "WRONG WAY!" to the local client unless it is already the last message, then
        /// deals 100 suicide damage to any car that gets here.
        /// </summary>
        void wrongWay()
        {
            //Run into rock wall awkwardly
            if (player.isClient)
            {
                string wrongWayMsg = "WRONG WAY!";
                if (g.lastInformMsg != wrongWayMsg)
                {
                    g.StartCoroutine(g.inform(wrongWayMsg, 0.5f, Color.red, false));
                }//end if
            }//end if
            
            addHealth(-100, InjuryCause.Suicide);
        }//end wrongWay
        
        /// <summary>
        /// Keeps the current throttle for stopFreezeMode, switches the tail lights on, stops any
        /// turbo sound and effect, and zeroes turbo, throttle and steer input.
        /// </summary>
        public override void startFreezeMode()
        {
            base.startFreezeMode();
            freezeThrottle = throttle;
            if (tailLightL != null)
            {
                tailLightL.enabled = true;
                tailLightR.enabled = true;
            }//end if
            if (turboActive)
            {
                carSound.stopTurbo();
                
                if (turboFX)
                {
                    turboFX.SetActive(false);
                }//end if

                turboActive = false;
                superTurboActive = false;
            }//end if

            pressingTurbo = false;
            throttle = 0;
            steer = 0;
           
        }//end startFreezeMode
        
        public override void stopFreezeMode()
        {
            base.stopFreezeMode();
            throttle = freezeThrottle;
        }//end stopFreezeMode

        /// <summary>
        /// Runs every frame once a player is attached. It zeroes inputs in freeze mode or reads
        /// keyboard input for the local client (steer, throttle, jump, jet climb), updates the tail
        /// lights, drains juice for throttle, then runs the turbo state machine. Bots and remote
        /// cars arrive with steer and throttle already set by other code.
        /// </summary>
        protected override void Update()
        {
            //must be put here, since must be ran on server
            if (player == null)
            {
                return;
            }//end if

            base.Update();

            if (player.cFreezeMode > 0)
            {
                steer = 0;
                throttle = 0;
                engineThrottle = 0;
            } else if (player.isClient)
            { //user input

                turboDesired = false;

                if (Input.anyKey)
                {
                    player.timeOfLastActivity = Time.time;
                }//end if

                // While the chat box has focus, keys type text instead of driving. Steering stops,
                // cars lose throttle, jets keep theirs, and a held jump is released.
                if (mgChat.s.isFocused)
                {
                    steer = 0;
                    if (carType != CarType.Jet)
                    {
                        throttle = 0;
                    }//end if
                    if (pressingJump)
                    {
                        pressingJump = false;
                        carSound.stopJump();
                    }//end if
                }
                else
                {

                    // Q gives full left steer ahead of the horizontal axis.
                    if (Input.GetKey(KeyCode.Q))
                    {
                        steer = -1f;
                    }
                    else
                    {
                        steer = Input.GetAxisRaw("Horizontal");
                    }//end if

                    float throttleDir = 0;
                    if (carType == CarType.Jet)
                    {
                        throttleDir = Input.GetAxisRaw("Vertical");
                        if (throttleDir == 0 && Input.GetKey(KeyCode.Z))
                        {
                            throttleDir = 1;
                        }//end if
                        
                        // Jet throttle is a level, not a direct input: holding up at a rate of 0.5
                        // raises it from 0 to 0.5 in one second, and it is kept between 0 and 1.
                        throttle += throttleDir * jetParams.jetThrottleRate * Time.deltaTime;
                        throttle = Mathf.Clamp01(throttle);
                    }
                    else
                    {
                        //Car

                        throttleDir = Input.GetAxisRaw("Vertical");
                        if (throttleDir == 0 && Input.GetKey(KeyCode.Z))
                        {
                            throttleDir = 1;
                        }//end if
                        // Car throttle follows the vertical axis directly, from -1 (reverse) to 1,
                        // with Z as an extra forward key.
                        throttle = throttleDir;
                    }//end if

                    if (carType == CarType.Car)
                    {
						if (Input.GetKey(KeyCode.Space) && jumpEnabled && player.cFreezeMode == 0)
						{
							pressingJump = true;
						}
						else if (pressingJump)
						{
							pressingJump = false;
							carSound.stopJump();
						}//end if
                    }
                    else if (carType == CarType.Jet && jumpEnabled)
                    {
                        // Jets use the jump keys to nudge velocity along their up axis, R or Space
                        // upward and F downward, at jumpForce units per second.
                        if (Input.GetKey(KeyCode.R) || Input.GetKey(KeyCode.Space))
                        {
                            rb.velocity += tf.up * jumpForce * Time.deltaTime;
                        }
                        if (Input.GetKey(KeyCode.F))
                        {
                            rb.velocity -= tf.up * jumpForce * Time.deltaTime;
                        }//end if
                    }//end if
                }//end if
            }//end if

            if (tailLightL != null)
            {
                // Tail lights show while reversing or braking, and the right light copies the left
                // one.
                tailLightL.gameObject.SetActive(throttle < 0 || isBraking);
                tailLightR.gameObject.SetActive(tailLightL.gameObject.GetActive());
            }//end if


            // Juice also drains with throttle for non-bots, independent of the turbo state.
            if (!player.isBot && turboJuice > 0 && throttleJuiceCost>0)
            { //turbo decay
                turboJuice -= Time.deltaTime * turboJuiceBurnRate * throttleJuiceCost * Mathf.Abs(throttle);
            }//end if

            // Works out turboDesired from the car's controller. The local client uses the shift
            // keys or, for jets, forward input and the runway auto-turbo. Single-player bots use
            // juice thresholds, and networked cars copy muTurboActive. A speed pad's super turbo
            // forces it on.
            if (isActive && turboEnabled)
            {
                if (player.isClient)
                {
                    if (turboEnabled && !mgChat.s.isFocused)
                    {
                        if (carType == CarType.Jet)
                        {
                            if (jetParams.autoTurboOnRunway && jetParams.isOnRunway)
                            {
                                turboDesired = true;
                            }
                            else if (Input.GetAxisRaw("Vertical") > 0 || Input.GetKey(KeyCode.Z))
                            {
                                turboDesired = true;
                            }//end if
                        }
                        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            turboDesired = true;
                        }//end if
                    }
                }
                else if (Game.isSinglePlayer)
                {
                    if (player.isBot)
                    {
                        if (botTurboAlwaysOn)
                        {
                            turboDesired = true;
                        }
                        else if (carType == CarType.Jet || wheelsOnGround >= 2)
                        {
                            // Bots start turbo only above 90 juice and keep it while juice stays
                            // above 10 and steer is almost straight. From 95 juice a bot boosts
                            // down to 10, then waits until the juice recharges past 90.
                            if (turboJuice > 90 || turboDesired)
                            {
                                if (turboJuice > 10 && Mathf.Abs(steer) < 0.05f)
                                {
                                    turboDesired = true;
                                }
                                else
                                {
                                    turboDesired = false;
                                }//end if
                            }
                            else
                            {
                                turboDesired = false;
                            }//end if
                        }//end if
                    }//end if
                }
                else
                {
                    //Multiplayer
                    turboDesired = muTurboActive;
                }//end if

                if (superTurboActive)
                {
                    turboDesired = true;
                }//end if

                // An active turbo burns turboJuiceBurnRate per second, doubled during super turbo.
                // Super turbo ends below 20 juice, and juice never stays below 0.
                if (turboDesired)
                {
                    if (turboJuice > 0)
                    {
                        if (turboActive)
                        {
                            turboJuice -= Time.deltaTime * turboJuiceBurnRate;
                            if (superTurboActive)
                            {
                                turboJuice -= Time.deltaTime * turboJuiceBurnRate;
                            }//end if
                        }//end if
                        if (superTurboActive && turboJuice < 20)
                        {
                            superTurboActive = false;
                        }//end if
                        
                        if (turboJuice<0)
                        {
                            turboJuice = 0;
                            if (turboActive)
                            {
                                carSound.stopTurbo();
                            }//end if
                        }//end if
                    }//end if
                    // Turbo can only start with more than 20 juice, so an emptied tank must
                    // recharge past 20 before it restarts.
                    if (!turboActive && turboJuice >20)
                    {
                        carSound.startTurbo();
                        pressingTurbo = true;
                        turboActive = true;
                    }//end if
                    pressingTurbo = true;
                }
                else
                {
                    if (pressingTurbo && turboActive)
                    {
                        carSound.stopTurbo();
                    }//end if
                    turboActive = false;
                    superTurboActive = false;
                }//end if
                 
                //charge up the turbo
                if (!turboActive && turboJuice < 100)
                {
                    turboJuice += Time.deltaTime * turboJuiceRechargeRate;
                }//end if


                if (turboJuice <= 0)
                {
                    turboActive = false;
                    superTurboActive = false;
                }//end if

                // A car in turbo is forced to full forward throttle regardless of input.
                if (carType != CarType.Jet && turboActive)
                {
                    throttle = 1;
                }//end if


                if (turboFX)
                {
                    turboFX.SetActive(turboActive);
                }//end if

            }//end if
            
        }//end Update

        //for hitting obstacles
        void OnCollisionStay(Collision col)
        {
            if (player == null)
            { return; }
            if (!player.isClient)
            {//dont do this on bots
                return;
            }//end if

            if (carType == CarType.Jet && jetParams.isOnRunway)
            {
                return;
            }//end if


            if (health <= 0)
            {
                return;
            }//end if


            cFramesSinceCol = 0;//this has to go after the !isPlayer continue test, because bot might sit on top of player until !!!!

            if (col.collider == teamForceFieldCol)
            {
                print(tf.name + ":" + col.transform.name);
                print("is forcefield collision!");
            }//end if



            float relativeVel = col.relativeVelocity.magnitude;
            float damage = -(relativeVel * colliderDamageCoef * Time.deltaTime);
            addHealth(damage, InjuryCause.Suicide);
            if (health <= 0)
            {
                player.selfDestruct("Committed Suicide!");
            }//end if
            
        }//end OnCollisionStay


        /// <summary>
        /// Runs the vehicle physics each step while a player is attached, the car is active and not
        /// frozen. It measures speed, tracks the race path, handles jumps, water and boat wakes,
        /// distance scaling and jet flight, then offroad slowing, steering, engine throttle, turbo
        /// thrust and upright assist. Sideways slip removal comes last so it acts on the final
        /// velocity of the step.
        /// </summary>
        void FixedUpdate()
        {
            if (player == null)
            { return; }

            base.FixedUpdate();
            if (player.cFreezeMode > 0 || !isActive)
            {
                return;
            }//end if
            cFramesSinceCol++;

            relativeVelocity = tf.InverseTransformDirection(rb.velocity);//<--this is only used for display now and for MP
            // Speed in the car's horizontal plane, ignoring vertical motion, so falling does not
            // raise curSpeed or recordSpeed.
            curSpeed = new Vector3(relativeVelocity.x, 0, relativeVelocity.z).magnitude;
            if (curSpeed > recordSpeed)
            {
                recordSpeed = curSpeed;
            }//end if
            curSpeedFactor = Mathf.Abs(relativeVelocity.z / 50);

            if (!isVehicle)
            {
                return;
            }//end if

            if (g.gameState == GameState.Racing)
            {
                updatePathPos();
            }//end if

            isBraking = false;
            // Braking means reverse input while still moving forward or standing still; it drives
            // the tail lights in Update.
            if (throttle < 0 && relativeVelocity.z >= 0)
            {//Braking
                isBraking = true;
            }//end if

            bool pressingJumpThisFrame = false;
            // A ground jump needs the lock at 0 and a wheel on the ground or the car floating.
            // Otherwise, while jump is held and juice remains, each step gives an air boost that
            // burns juice at twice the turbo rate, until cJumpFrames passes maxJumpFrames.
            if (jumpEnabled && player.cFreezeMode == 0 && pressingJump && carType == CarType.Car)
            {
                if (cJumpLock == 0 && (wheelsOnGround > 0 || isFloating))
                {
                    jump(true);
                    pressingJumpThisFrame = true;
                }
                else
                {
					if (turboJuice>0)
					{ 
						if (cJumpFrames++ <= maxJumpFrames)
						{
						  jump(false);
						  turboJuice -= Time.deltaTime*turboJuiceBurnRate*2;
						  if (turboJuice<=0)
							{
							  carSound.stopTurbo();
							}//end if
						  pressingJumpThisFrame = true;
						}//end if
						
					}//end if
                }//end if
            }//end if

            // The jump effect follows whether a jump or boost was applied this step, and is only
            // toggled when its state differs.
            if (jumpTurboFX && jumpTurboFX.GetActive() != pressingJumpThisFrame)
            {
                jumpTurboFX.SetActive(pressingJumpThisFrame);
            }//end if


            if (g.hasPlanet)
            {
                underwaterDepth = Game.s.waterY + floatOffsetY - distToPlanet;
            }
            else
            {
                underwaterDepth = Game.s.waterY + floatOffsetY - tf.position.y;
            }//end if

            // A buoyant structure decides water contact on its own: in water the depth is forced
            // to 1 as a flag, and out of water the water counter resets.
            if (buoyStruct != null)
            {
                if (buoyStruct.isInWater)
                {
                    underwaterDepth = 1f;//signal for isInWater
                }
                else
                {
                    cOnWater = 0;
                }//end if
            }//end if




            // An underwater tunnel or a depth at or below 0 counts as dry. Any positive depth
            // counts as water and applies friction, splash and drowning damage.
            if (insideUnderwaterTunnel || underwaterDepth <= 0)
            {
                cOnWater = 0;
                isFloating = false;
            }
            else
            {
                cOnWater++;
                isFloating = hasFloatTires;

                // A splash plays only on the first step in water and only when falling faster than
                // 10 units per second, measured relative to the planet on planet maps.
                if (cOnWater == 1)
                {
                    bool hitWater = false;
                    if (!g.hasPlanet && rb.velocity.y < -10)
                    {
                        hitWater = true;
                    }

                    if (g.hasPlanet && g.planet.tf.InverseTransformVector(rb.velocity).y < -10)
                    {
                        hitWater = true;
                    }//end if
                    if (hitWater)
                    {
                        carSound.splash();
                        if (fx_splash)
                        {
                            Instantiate(fx_splash, tf.position, Quaternion.identity);
                        }//end if
                    }//end if
                }//end if
                // Whole velocity is scaled once and the vertical part a second time, so with 0.93
                // horizontal speed keeps 93% and vertical keeps about 86.5% per step.
                rb.velocity *= waterFrict;

                Vector3 tmpVel = rb.velocity;
                tmpVel.y *= waterFrict;//helps cars go faster
                rb.velocity = tmpVel;
                rb.angularVelocity *= waterFrict;

                if (isActive && waterDmg > 0)
                {
                    if (player.isClient || player.isBot)
                    {
                        // Damage grows with speed: waterDmg 30 at speed 8 costs 30 * 10 = 300
                        // health per second, and a stationary car still loses 60.
                        addHealth(-waterDmg * (curVelocityMag + 2) * Time.deltaTime, InjuryCause.Suicide);
                        if (health <= 0)
                        {
                            player.selfDestruct("Drowned!");
                        }//end if
                    }//end if
                }//end if
            }//end if

            // A floating car is pushed forward by throttle at 30 times the mass-scaled throttle.
            // It is lifted along the planet's local up with a force proportional to its depth
            // below the water line.
            if (isFloating && cOnWater > 0)
            {
                rb.AddForce(tf.forward * throttle * throttleCoef * rb.mass * 30);

                if (underwaterDepth > 0)
                {
                    rb.AddForce(localPlanetUp * (underwaterDepth * rb.mass * 40));
                }//end if
            }//end if

            if (isInLake)
            {
                cOnWater++;
            }//end if

            //boat graphics
            if (!optimized && wakeSeg != null)
            {
                updateBoatGraphics(relativeVelocity);
            }//end if
            //end boat graphics
            
            if (scaleWithDist && !player.isClient)
            {
                // For example, distToCam 2000 with coef 4 gives 1.8, and any result above
                // scaleWithDistMax is capped.
                float s = Mathf.Clamp(1 + distToCam * 0.0001f * scaleWithDistCoef, 1, scaleWithDistMax);
                tf.localScale = new Vector3(s, s, s);
            }//end if

            //==================== jet apply forces ================

            if (carType == CarType.Jet && isActive)
            {
                calculateJetForces();

                if (player.isClient)
                {
                    if (jetParams.isOnRunway)
                    {
                        throttle = 1;
                        jetParams.timeSinceRunway = 0;
                        jetParams.exitRunwayRot = tf.localRotation;

                        float distToCarrier = Vector3.Distance(tf.position,
                            jetParams.aircraftCarrier.transform.position);
                        // More than 600 units from the carrier means the jet has left the runway,
                        // so the flag is cleared.
                        if (distToCarrier > 600)
                        {
                            jetParams.isOnRunway = false;
                            print("WARNING: Player is faraway from its runway, yet still thinks we are on runway! (FIXING)");
                        }//end if
                    }
                    else
                    {
                        //transition from exiting runway..
                        jetParams.timeSinceRunway += Time.deltaTime;
                        // For 1.2 seconds after the runway, rotation is blended from the takeoff
                        // rotation and vertical velocity ramps up from zero. At 0.6 seconds both
                        // are halfway.
                        float totalTime = 1.2f;
                        if (jetParams.timeSinceRunway < totalTime)
                        {
                            tf.localRotation = Quaternion.Lerp(jetParams.exitRunwayRot, tf.localRotation, jetParams.timeSinceRunway / totalTime);
                            rb.velocity = new Vector3(rb.velocity.x, Mathf.Lerp(0, rb.velocity.y, jetParams.timeSinceRunway / totalTime), rb.velocity.z);
                        }//end if
                    }//end if
                }//end if

                //rotate to aimed direction?
                if (player.isClient || player.isBot)
                {
                    Ray ray = new Ray(tf.position, tf.forward);
                    Vector2 pos = Input.mousePosition;
                    Vector2 offset = Vector2.zero;
                    float xPos = 0;
                    float yPos = 0;
                    if (player.isClient)
                    {
                        if (jetParams.isOnRunway)
                        {
                            // On the runway the aim is pinned at screen centre, 60% of the height,
                            // and with the pause menu open at exact centre, so the jet does not
                            // chase the cursor.
                            pos = new Vector2(Screen.width / 2f, Screen.height * 0.6f);
                        }
                        else if (PauseMenu.isVisible)
                        {
                            pos = new Vector2(Screen.width / 2f, Screen.height / 2f);
                        }//end if

                        // The mouse becomes a -0.5..0.5 fraction on each axis and then an offset
                        // on a 960x540 reference. A cursor at the right edge gives offset.x 480
                        // whatever the real screen size.
                        xPos = Mathf.Clamp(pos.x, 0, Screen.width) / Screen.width - 0.5f;
                        yPos = Mathf.Clamp(pos.y, 0, Screen.height) / Screen.height - 0.5f;

                        if (PauseMenu.isVisible && !CarCam.viewModeCockpit)
                        {
                            //hide this from bottom in third person, when menu visible
                            yPos = 0.02f;
                        }

                        offset.x = 960 * xPos;
                        offset.y = 540 * yPos;

                        ray = Camera.main.ScreenPointToRay(g.screenCenter + offset);
                    }
                    else
                    {
                        // Bots supply the offset from their brain directly, and the ray points
                        // straight ahead so the target lies in front of the jet.
                        offset = botBrain.getSteerVector();
                        ray = new Ray(tf.position, tf.forward);//dummy
                    }//end if

                    // The look target is 1000 units along the ray; the rotation keeps the planet's
                    // local up as its up direction.
                    Vector3 pointOnPlane = ray.GetPoint(1000);

                    Quaternion q = Quaternion.LookRotation((pointOnPlane - tf.position), localPlanetUp);


                    bank = 0;
                    // Banking from sideways aim only happens in the air. With wheels down the jet
                    // turns without rolling.
                    if (wheelsOnGround == 0)
                    {
                        bank = -offset.x * jetParams.mouseSensitivity.x;
                        bank = Mathf.Clamp(bank, -jetParams.bankingClamp.x, jetParams.bankingClamp.x);
                    }//end if

                    // Vertical aim sets the pitch angle directly, limited by the vertical banking
                    // clamp.
                    float adjY = Mathf.Clamp(-(offset.y * jetParams.mouseSensitivity.y), -jetParams.bankingClamp.y, jetParams.bankingClamp.y);
                    q.eulerAngles = new Vector3(adjY, q.eulerAngles.y, q.eulerAngles.z);

                    float jetRotSpeed = jetParams.jetRotSpeed;
                    if (cOnWater > 0)
                    {
                        jetRotSpeed *= jetParams.underwaterSteerFrict;
                        bank *= jetParams.underwaterSteerFrict;
                        rb.velocity *= jetParams.underwaterFrict;//slows down a lot too
                    }//end if


                    //high speed = low jet rot speed
                    jetRotSpeed -= Mathf.Abs(relativeVelocity.z) * 0.0001f * jetParams.rotSpeedToVelCoef;

                    if (jetRotSpeed < 0.1f)
                    {
                        jetRotSpeed = 0.1f;
                    }//end if

                    // While the gun is panning, cockpit view rotates the jet directly from the aim
                    // offset. Third-person view limits how far the target can pitch.
                    if (gun && gun.isPanning)
                    {
                        //different controls while firing missiles..
                        if (CarCam.viewModeCockpit)
                        {
                            tf.Rotate(-offset.y * jetRotSpeed * 0.18f * Time.deltaTime, 0, 0);
                            tf.Rotate(0, 0, -offset.x * jetRotSpeed * 0.12f * Time.deltaTime);
                        }
                        else
                        {
                            // Clamps the quaternion's x component directly.
                            q = new Quaternion(Mathf.Clamp(q.x, -0.3f, 0.2f), q.y, q.z, q.w);//dont allow pitch to move too far while panning

                            //normal
                            tf.localRotation = Quaternion.Lerp(tf.rotation, q, jetParams.jetRotSpeed * Time.deltaTime);
                        }//end if
                    }
                    else
                    {
                        tf.localRotation = Quaternion.Lerp(tf.rotation, q, jetRotSpeed * Time.deltaTime);
                        if (bank != 0)
                        {
                            //bank:
                            tf.RotateAround(tf.position, tf.forward, bank * jetParams.jetBankZCoef * jetRotSpeed);

                            //lift up while banking
                            tf.RotateAround(tf.position, tf.right, -Mathf.Abs(bank * jetParams.jetBankXCoef * jetRotSpeed));
                        }//end if
                    }//end if
                }//end if
            }//end if

            //==================== end jet apply forces ================

            isOffroad = false;
            // Counts wheels whose onGround is set. The offroad slowdown is applied once per
            // counted wheel, so the coefficient compounds: 0.99 with 4 wheels leaves about 96% of
            // horizontal speed.
            int cWheelsOffroad = 0;
            if (superWheels != null)
            {
                foreach (SuperWheel wheel in superWheels)
                {
                    if (wheel.onGround)
                    {
                        isOffroad = true;
                        cWheelsOffroad++;
                    }//end if
                }
            }//end if

            if (isOffroad && g.isSlowerOffroad)
            {
                for (int i = 1; i <= cWheelsOffroad; i++)
                {
                    rb.velocity = new Vector3((rb.velocity.x * g.slowerOffroadCoef), rb.velocity.y, (rb.velocity.z * g.slowerOffroadCoef));
                }//end for
            }//end if

            if (cJumpLock > 0)
            {
                cJumpLock--;
            }//end if


            //jet steering
            if (steer != 0 && carType == CarType.Jet)
            {
                if (wheelsOnGround > 0)
                {
                    //could also be swimming
                    if (Mathf.Abs(throttle) < minSteerThrottle)
                    {
                        throttle = Mathf.Sign(throttle) * minSteerThrottle;
                    }//end if

                    float pushForce = steer * rb.mass * steerCoef;

                    float jetSteer = 1f;
                    if (cOnWater > 0)
                    {
                        jetSteer *= waterFrict;
                    }//end if

                    jetSteer -= Mathf.Abs(relativeVelocity.z) * 0.0001f * rotSpeedToVelCoef;

                    if (jetSteer < 0.1f)
                    {
                        jetSteer = 0.1f;
                    }//end if

                    rb.AddRelativeTorque(0, pushForce * jetSteer, 0);
                }
                else
                {
                    rb.AddRelativeTorque(0, steer * rb.mass * steerCoef * 0.4f, 0);
                }//end if
                     
                //add some gentle downward pressure to help land
                rb.AddForce(-tf.up * rb.mass * Mathf.Abs(tf.InverseTransformVector(rb.angularVelocity).y) * xtraDownForceOnSteer);
            }
            else
            {
                //steer damping
                Vector3 dampVel = rb.angularVelocity;
                dampVel.y *= steerDampCoef;
                rb.angularVelocity = dampVel;
            }//end if

            // Jets get thrust straight from throttle. Cars instead build engineThrottle, which is
            // read elsewhere to drive the wheels.
            if (carType == CarType.Jet && applyForces)
            {
                if (throttle != 0)
                {
                    Vector3 force = tf.forward * rb.mass * throttle * throttleCoef;
                    rb.AddForce(force);
                }//end if
            }
            else
            {
                //check for break
                if (wheelsOnGround > 0)
                {
                    if (relativeVelocity.z > 0 && engineThrottle < 0)
                    {//braking.. reverse engine throttle
                        engineThrottle *= 0.9f;
                        //dampen
                        rb.velocity *= 0.95f;
                    }
                    else if (relativeVelocity.z < 0 && engineThrottle > 0)
                    {//accelerate
                        engineThrottle *= 0.9f;
                        rb.velocity *= 0.95f;
                    }//end if
                }//end if
                // Accumulating then decaying by 0.97 settles at about 32 times throttle *
                // throttleCoef. With both at 1 engineThrottle approaches roughly 32.3.
                engineThrottle += throttle * throttleCoef;
                engineThrottle *= 0.97f;
            }//end if

            // Turbo adds to car engineThrottle, more with super turbo. When airborne it also
            // pushes forward directly, scaled by juice / 50, so full juice doubles that force and
            // half juice gives the base amount.
            if (turboActive && applyForces)
            {
                if (carType != CarType.Jet)
                {
                    engineThrottle += throttle * turboThrottleCoef;
                    if (superTurboActive)
                    {
                        engineThrottle += throttle * g.superTurboCoef;
                    }//end if
                }//end if

                if (wheelsOnGround == 0)
                {
                    Vector3 forcePerFrame = tf.forward * rb.mass * turboThrottleCoef * airborneThrottleCoef;
                    forcePerFrame *= (turboJuice / 50);
                    rb.AddForce(forcePerFrame);
                }//end if
            }//end if


            // With upright assist on a non-planet map, a car with no wheel down is slerped toward
            // a level heading. Its forward friction stiffness drops with forward speed: max 1,
            // speed 20 and ratio 0.01 give 0.8, clamped between 0 and 1.
            if (pushUprightIfFlipped)
            {
                //pushes car back upwards.. simulates suspension


                Quaternion prevRot = tf.rotation;


                if (!g.hasPlanet)
                {
                    //NON PLANET CODE

                    if (wheelsOnGround < 4)
                    {
						if (wheelsOnGround == 0)
						{
							Vector3 targNonJump = tf.position + tf.forward;
							targNonJump.y = tf.position.y;
							tf.LookAt (targNonJump, localPlanetUp);
							tf.rotation = Quaternion.Slerp (prevRot, tf.rotation, airUprightSpringCoef);
						}//end if
                    }//end if

                    if (maxForwardStiffness > 0)
                    {
                        //change forward direction friction from vel
                        //at rest, stiffness
                        frictCurve.stiffness = Mathf.Clamp01(maxForwardStiffness - (relativeVelocity.z * forwardStiffnessVelRatio));
                    }//end if
                }//end if

            }//end if

            //finally, reduce sideways slipping
            if (wheelsOnGround > 0)
            {
                Vector3 velInCar = tf.InverseTransformVector(rb.velocity);
                float slip = wheelSlipCoef / velInCar.sqrMagnitude;//.01f is fairly sticky, 1f pretty slippery
                if (slip > 1)
                {
                    slip = 1;
                    velInCar.x = 0;
                }
                else
                {
                    velInCar.x *= 1 - slip;
                }//end if

                rb.velocity = tf.TransformVector(velInCar);
            }//end if
            //---------------------------------------

        }//end FixedUpdate

        /// <summary>
        /// While on water, drops a wake segment each time the car has moved 4 to 6 units (3 plus a
        /// random 1 to 3) since the last one. Each segment sits 0.2 above the water surface and
        /// keeps only the car's yaw.
        /// </summary>
        void updateBoatGraphics(Vector3 relativeVelocity)
        {
            if (g.water == null)
            {
                return;
            }//end if
            if (cOnWater > 0 && Vector3.Distance(prevWakeSegPos, tf.position) > 3f + UnityEngine.Random.Range(1f, 3f))
            {
                GameObject wakeSegGO = Instantiate(wakeSeg, tf.position, tf.rotation);
                wakeSegGO.GetComponent<WakeSeg>().setParent(this);

                wakeSegGO.transform.position = new Vector3(tf.position.x, g.water.transform.position.y + 0.2f, tf.position.z);
                wakeSegGO.transform.localEulerAngles = new Vector3(0, tf.localEulerAngles.y, 0);
                prevWakeSegPos = tf.position;
            }//end if
        }//end updateBoatGraphics

        /// <summary>
        /// Applies jet aerodynamics each active step. It does nothing on a planet with zero
        /// friction, and on the runway it only cancels vertical velocity. Otherwise it turns
        /// velocity toward the nose, adds lift from forward speed, pushes down above the height
        /// limit, and applies air friction.
        /// </summary>
        void calculateJetForces()
        {
            if (g.hasPlanet && g.planet.playerFrict == 0)
            {
                return;
            }//end if

            if (!player.isClient && jetParams.isOnRunway)
            {
                print(netID + " isOnRunway!");
            }//end if
            if (jetParams.isOnRunway)
            {//idle jets protect them from blowing away during takeoff

                rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                return;
            }//end if

            //place some of the z+x thrust into upwards thrust

            Vector3 relVel = tf.InverseTransformDirection(rb.velocity);
            // Only forward motion counts, so a jet moving backward gets no alignment pull.
            float actualForce = Mathf.Max(0, relVel.z);
            float aeroDyn = 0;
            if (actualForce > 0)
            {
                // The squared alignment of nose and velocity weights the pull: flying straight
                // gives 1 and flying 90 degrees sideways gives 0. The Lerp fraction is that weight
                // * forward speed * aerodynamicEffect * deltaTime, capped at 1 by Lerp; speed 50,
                // effect 0.02 and a 0.02 step give 0.02.
                aeroDyn = Vector3.Dot(transform.forward, rb.velocity.normalized);
                aeroDyn *= aeroDyn;

                float incPointingForwardCoef = jetParams.aerodynamicEffect;
                if (g.hasPlanet)
                {
                    incPointingForwardCoef *= g.planet.playerFrict;
                }
                rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * actualForce,
                    aeroDyn * actualForce * incPointingForwardCoef * Time.deltaTime);
            }//end if

            // Lift is forward speed along the nose. With wheels down or in water an extra vertical
            // share proportional to forward speed is added, helping takeoff.
            Vector3 jetLift = relVel.z * tf.forward;
            if (wheelsOnGround > 0 || cOnWater>0)
            {
                jetLift.y += relVel.z * jetParams.groundedLiftCoef;
            }//end if

            if (g.hasPlanet)
            {
                jetLift *= g.planet.playerFrict;
            }//end if
            rb.AddForce(jetLift * jetParams.jetLiftCoef);

            if (g.jetHeightLimit > 0)
            {
                //prevent flying above this Y
                if (rb.position.y > g.jetHeightLimit)
                {
                    // The downward force grows with the excess height: 10 units over the limit
                    // pushes down with 10 times the mass.
                    rb.AddForce(-Vector3.up * (rb.position.y - g.jetHeightLimit) * rb.mass);
                }//end if
            }//end if

            // Wind resistance scales x and z every step. y is scaled only when gravity is off, so
            // falling under gravity is not slowed.
            Vector3 airFrictVel = rb.velocity;
            airFrictVel.x *= airFrict;//wind resistance
            if (!rb.useGravity)
            {
                airFrictVel.y *= airFrict;
            }//end if
            airFrictVel.z *= airFrict;

            rb.velocity = airFrictVel;
        }//end calculateJetForces

    }//end mgCar class
}//end namespace
