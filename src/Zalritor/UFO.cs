/*
 * Controls a flying enemy built on BotBrain and mgCar. Start caches components and creates a
 * separate gravity-free "dummy" rigidbody that the gun and headlight aim at, then enables either
 * volumetric or mesh light cones. fixStep, called from outside once per step, does the per-step
 * work. It steers and thrusts toward the brain's target while holding altitude, and fires at the
 * dummy while over the target building. It moves the dummy toward the client or a random patrol
 * point, adjusts the headlight and pulls any victim held in the tractor beam. An abduction starts
 * through detectVictim or startAbductingVictim and ends on timeout, on high anger or when the
 * victim is taken.
 */
using UnityEngine;

namespace Zalritor {
[RequireComponent (typeof (BotBrain))]
    [RequireComponent(typeof(mgCar))]
    public class UFO : MonoBehaviour {

        public float minAltitude = 50;
        public float abductSpeed = 1;
        public bool useHeadlight = true;

        /// <summary>
        /// Used only with mesh cones: it eases toward 0 while tracking the player and toward 1
        /// while patrolling, and scales both emission and cone width.
        /// </summary>
        private float headlightEmissionBrightness = 1.0f;
        /// <summary>
        /// Fixed to true here; it picks which cone rendering Start enables and which headlight
        /// branch fixStep runs.
        /// </summary>
        private bool useVolumetricLights = true;

        public float trackPlayerDummySpeed = 3f;  // a "dummy" object that UFO will shoot at in order to height his aim
        public float trackPlayerDummyFrict = 0.9f;  // a "dummy" object that UFO will shoot at in order to height his aim

        public GameObject orbyPrefab;
        public AudioSource engineAudio;
        public GameObject trackPlayerDummyPrefab;
        public GameObject beamObj;
        public GameObject headlightObj;
        public GameObject abductBeamBurst;

        public Material headlightMatPrefab;
        public MeshRenderer headlightConeRenderer;

        private Material headlightMat;
        private Color headlightEmissionClr;
        private Light headlight;

        private GameObject trackPlayerDummy;
        private bool isShootingBuilding = false;
        private Rigidbody trackPlayerDummyRB;
        private int id;

        [HideInInspector] public Transform tf;
        [HideInInspector] public Victim abductingVictim;
        [HideInInspector] public mgCar car;

        private Game g;
        private BotBrain botBrain;
        private Vector3 trackPos;
        private float timeStartedAbductingVictim;
        public static int cID;

        void Start()
        {
            // Post-increment, so the first UFO gets id 0.
            id = cID++;
            tf = transform;
            g = Game.s;
            botBrain = GetComponent<BotBrain>();
            car = GetComponent<mgCar>();
            car.isTrackingPlayer = false;
            car.isSpawnProtectable = false;

            // A separate scene object with no gravity or collisions that only marks the aim point.
            trackPlayerDummy = Instantiate(trackPlayerDummyPrefab);
            trackPlayerDummyRB = trackPlayerDummy.GetComponent<Rigidbody>();
            trackPlayerDummyRB.useGravity = false;
            trackPlayerDummyRB.detectCollisions = false;
            trackPlayerDummyRB.position = tf.forward * 10;
            trackPlayerDummyRB.name = "Track Player Dummy " + id;

            // use volumetric or non-volumetric spotlight cones:
            beamObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;  // turn ON/OFF volumetric/nonvolumetric beam cone
            beamObj.transform.Find("BeamCone").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;  // turn ON/OFF volumetric/nonvolumetric beam cone
            setBeam(false);
            if (useHeadlight)
            {
                headlight = headlightObj.GetComponent<Light>();

                // clone the original headlight cone - to prevent Unity3D from insanely flickering all the other headlight cones in the scene, when just one is affected!
                headlightMat = Instantiate(headlightMatPrefab);  // make a clone instance of material, to prevent Unity3D from changing them ALL in the scene!
                headlightConeRenderer.sharedMaterial = headlightMat;
                // The original emission is cached so each step scales from it instead of
                // compounding earlier changes.
                headlightEmissionClr = headlightMat.GetColor("_EmissionColor"); // copy original emission color

                // use volumetric or non-volumetric spotlight cones:
                headlightObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;  // turn ON/OFF volumetric/nonvolumetric beam cone
                headlightObj.transform.Find("BeamCone-Headlight").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;  // turn ON/OFF volumetric/nonvolumetric beam cone
            }
            else if (headlightObj)
            {
                // With the headlight off, the object is removed, and fixStep never touches it
                // because useHeadlight stays false.
                Destroy(headlightObj);
            }
        }

        /// <summary>
        /// Over the target building, every 10th frame with an 80% chance, it picks a point near the
        /// building using rnd(50). Elsewhere it does the same every 80th frame around the UFO with
        /// rnd(500), passed through ClampY0.
        /// </summary>
        void updateTrackPos()
        {
            if (botBrain.withinTargetMagnetRange)
            {
                if (botBrain.cFrame % 10 == 0 && Random.value > 0.2f)
                {
                    trackPos = botBrain.targetBuilding.tf.position + Vector3.zero.rnd(50);
                }
            }
            else if (botBrain.cFrame % 80 == 0 && Random.value > 0.2f)
            {
                trackPos = (tf.position + Vector3.zero.rnd(500)).ClampY0();
            }
        }

        /// <summary>
        /// Anger above 5 breaks off an abduction; anger caused by the client always starts player
        /// tracking.
        /// </summary>
        public void notifyIncreasedAnger(float newAnger, Player enemy)
        {
            if (newAnger > 5 && abductingVictim)
            {
                stopAbductingVictim();
            }
            if (enemy.isClient)
            {
                detectPlayer(true);
            }
        }

        public void detectPlayer(bool _bool)
        {
            // The dummy is kinematic while tracking because fixStep then moves it by lerp rather
            // than by forces.
            trackPlayerDummyRB.isKinematic = _bool;
            car.isTrackingPlayer = _bool;
            if (_bool == true)
            {
                botBrain.intendTargetClient();
                setBeam(false);
            }
        }

        public void detectVictim(Victim newVictim)
        {
            // Ignored when anger is above 5, when already abducting, or when over the target
            // building.
            if (botBrain.anger > 5)
                return;
            if (abductingVictim)
                return;
            if (botBrain.withinTargetMagnetRange)
                return;

            startAbductingVictim(newVictim);
        }

        public void startAbductingVictim(Victim victim)
        {
            timeStartedAbductingVictim = Time.time;
            abductingVictim = victim;
            abductingVictim.startGettingAbducted();
            setBeam(true);
        }

        /// <summary>
        /// Requires abductingVictim to be set; afterwards the brain falls back to attacking victim
        /// homes.
        /// </summary>
        public void stopAbductingVictim()
        {
            abductingVictim.stopGettingAbducted();
            setBeam(false);
            abductingVictim = null;
            botBrain.intendAttackVictimHomes();
        }

        public void setBeam(bool active)
        {
            beamObj.SetActive(active);
        }

        public void fixStep()
        {
            // Spawns an orby every 240 frames. The id × 3 offset shifts the frame, so id 1 fires
            // at cFrame 237, 477 and so on.
            if (orbyPrefab && (botBrain.cFrame + botBrain.id * 3) % 240 == 0)
            {
                Instantiate(orbyPrefab, tf.position, Quaternion.identity);
            }

            // Stops tracking after 10 s if anger is at most 1 and the player is farther away than
            // when tracking began.
            if (car.isTrackingPlayer && botBrain.anger <= 1 && car.trackingPlayerStartDist < car.distToPlayer)
            {
                if (Time.time - car.startTrackingPlayerTime > 10)
                {
                    detectPlayer(false);
                }
            }

            Vector3 lookPos = botBrain.botTargetPos;
            if (botBrain.intent == BotBrain.Intention.AttackVictimHomes && botBrain.withinTargetMagnetRange)  // if we are over the building preparing to abduct the victim...
            {
                car.throttle = 0;  // stop moving!
                // While hovering, it faces the client.
                lookPos = g.client.curEntity.tf.position;
            }

            // steer the ufo:
            Vector3 oldPos = tf.position;
            lookPos.y = oldPos.y;  // look in a forward-facing direction (x,z)
            Quaternion oldRot = tf.localRotation;
            tf.LookAt(lookPos);
            // LookAt computes the target rotation, and the Slerp then turns only deltaTime × 3 of
            // the way from the old one, smoothing turns.
            tf.localRotation = Quaternion.Slerp(oldRot, tf.localRotation, Time.deltaTime * 3);

            if (car.throttle != 0)
            {
                float throttleFwdCoef;
                switch (botBrain.intent)
                {
                    case BotBrain.Intention.AttackVictims:
                        throttleFwdCoef = 2; break;
                    default:
                        throttleFwdCoef = 0.5f; break;
                }

                // Distance scales thrust, clamped between the intent's minimum and 4. At 150 units
                // it gives 1.5 normally but 2 under AttackVictims, and it caps at 4 from 400 units
                // on.
                float distCoef = Mathf.Clamp(botBrain.distToTarget * 0.01f, throttleFwdCoef, 4);
                Vector3 force = tf.forward * car.throttle * car.throttleCoef * botBrain.speedCoef * distCoef;

                // Below minAltitude, the lift is proportional to the shortfall; otherwise a
                // vertical term pulls toward the target's height.
                if (car.altitude < minAltitude)
                {
                    force += Vector3.up * (minAltitude - car.altitude);
                }
                else
                {
                    force += Vector3.up * (botBrain.botTargetPos.y - tf.position.y);
                }
                // Scaling by mass makes the force act as an acceleration.
                car.rb.AddForce(force * car.rb.mass);
            }

            if (!car.isTrackingPlayer && botBrain.withinTargetMagnetRange)
            {
                isShootingBuilding = true;
            }
            else
            {
                isShootingBuilding = false;
            }

            if (isShootingBuilding)
            {
                // On frames that are multiples of shootBuildingFreq, it fires at the dummy with a
                // 70% chance.
                if (botBrain.cFrame % botBrain.shootBuildingFreq == 0 && Random.value > 0.3f)
                {
                    car.gun.aimPos = trackPlayerDummyRB.position;
                    car.gun.shoot();
                }
            }


            // make trackPlayerDummy chase a random spot around the magnet building:
            if (car.isTrackingPlayer)
            {
                trackPos = g.client.tf.position;
            }
            else
            {
                updateTrackPos();
            }
            // While tracking, the kinematic dummy lerps onto the client. While patrolling, a
            // constant force pushes it, its velocity is damped by trackPlayerDummyFrict, and it
            // snaps to trackPos when more than about 70.7 units away (sqrMagnitude 5000).
            Vector3 dir = trackPos - trackPlayerDummyRB.position;
            Vector3 force2 = dir.normalized * trackPlayerDummySpeed;
            if (car.isTrackingPlayer)
            {
                trackPlayerDummyRB.position = Vector3.Lerp(trackPlayerDummyRB.position, trackPos, Time.deltaTime * 2);
            }
            else
            {
                trackPlayerDummyRB.AddForce(force2);
                trackPlayerDummyRB.velocity *= trackPlayerDummyFrict;

                if (dir.sqrMagnitude > 5000)
                    trackPlayerDummyRB.position = trackPos;
            }

            if (useHeadlight)
            {
                headlightObj.transform.LookAt(trackPlayerDummyRB.position);
                // The beam length is the distance from the UFO to the dummy.
                float headlightLen = Vector3.Distance(tf.position, trackPlayerDummyRB.position);

                if (useVolumetricLights)
                {
                    // using volumetric/4D lighting cones (can only turn on/off intensity, not emission brightness):

                    if (car.isTrackingPlayer)  // focused on player
                    {
                        // The spot angle shrinks with distance: at 20 units it eases toward 30°
                        // while tracking, or 60° (1200/len) while patrolling. Patrol eases at a
                        // quarter of the tracking rate.
                        headlight.intensity = Mathf.Lerp(headlight.intensity, headlightLen * 0.03f, Time.deltaTime * 2);
                        headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 600 / headlightLen, Time.deltaTime * 2);
                    }
                    else  // in patrol mode
                    {
                        headlight.intensity = Mathf.Lerp(headlight.intensity, headlightLen * 0.05f, Time.deltaTime / 2);
                        headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 1200 / headlightLen, Time.deltaTime / 2);
                    }
                }
                else
                {
                    // using older-fashioned non-volumetric lighting cones (next best thing for older or lesser hardware)

                    // adjust the material Emission property:
                    if (car.isTrackingPlayer)  // focused on player
                    {
                        headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 0.0f, Time.deltaTime * 2);
                    }
                    else // in patrol mode
                    {
                        headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 1.0f, Time.deltaTime / 2);
                    }
                    headlightMat.SetColor("_EmissionColor", headlightEmissionClr * headlightEmissionBrightness);

                    // adjust length of cone geometry, to suit distance of headlightLen:
                    float coneGeometryDefaultLen = 12;
                    // X and Y follow the brightness, so the cone narrows as it fades; Z is len /
                    // 12 × 0.5, so 48 units gives 2.
                    Vector3 newScale = new Vector3(headlightEmissionBrightness, headlightEmissionBrightness, headlightLen / coneGeometryDefaultLen * 0.5f);
                    headlightObj.transform.localScale = newScale;
                }

            }


            if (abductingVictim)
            {
                // An abduction times out 5 s after it starts.
                if (Time.time - timeStartedAbductingVictim > 5)
                {
                    stopAbductingVictim();
                }
                else
                {
                    Vector3 distVec = (tf.position - abductingVictim.tf.position);
                    if (distVec.sqrMagnitude < 100)  // ( dist < 10 )
                    {
                        // victim has reached tractor destination, so TAKE THE VICTIMS!:
                        abductVictim();
                    }
                    else
                    {
                        // While pulling, the UFO loses 20% of its velocity per step. The victim is
                        // pushed toward the UFO with a force scaled by its mass, deltaTime, 1000
                        // and abductSpeed, and its velocity is damped by 3%.
                        car.rb.velocity *= 0.8f;
                        Vector3 towardVictim = (tf.position - abductingVictim.rb.position).normalized * abductingVictim.rb.mass * Time.deltaTime * 1000 * abductSpeed;
                        abductingVictim.rb.AddForce(towardVictim);
                        abductingVictim.rb.velocity *= 0.97f;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the victim to GameManagerDefend and clears the reference. The burst is switched
        /// off before on, so it re-activates even if a previous burst is still active. The next
        /// intent depends on whether the UFO is still over the target building.
        /// </summary>
        void abductVictim()
        {
            GameManagerDefend.s.abductVictim(abductingVictim, this);
            abductingVictim = null;

            if (abductBeamBurst.GetActive())
            {
                abductBeamBurst.SetActive(false);
            }
            abductBeamBurst.SetActive(true);

            setBeam(false);
            if (botBrain.withinTargetMagnetRange)
            {
                botBrain.intendAttackVictimHomes();
            }
            else
            {
                botBrain.intendTargetVictim();
            }
        }

        /// <summary>
        /// Only the engine audio is switched off here and back on in revive.
        /// </summary>
        public void explode()
        {
            engineAudio.enabled = false;
        }

        public void revive()
        {
            engineAudio.enabled = true;
        }
    }
}
