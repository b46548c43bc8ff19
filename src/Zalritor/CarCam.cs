/*
 * Drives the main camera for the object this sits on. Vehicles get a chase view, with extra
 * handling for aimed, cockpit, infantry, death, flag-capture and planet play, plus an objective
 * arrow, underwater fog and shake. init caches the main camera and its named children and shrinks
 * the far plane until startCam restores it, and FixedUpdate does nothing before startCam.
 * FixedUpdate places and aims the chase camera, then LateUpdate overrides that pose for cockpit or
 * aimed mode and swaps fog below the water line. viewModeCockpit and viewModeAimed are static, so
 * every instance shares them.
 */
using UnityEngine;

namespace Zalritor {
    public class CarCam : MonoBehaviour {
        public bool relative_FOV_enabled;
        public bool shakeEnabled;

        public float heightLerp = 0.2f;
        public float verticalAimSpeed = 0.2f;
        public float lookUp = 2f;
        public float dist = 2;
        public float height = 6f;
        public float approachSpeed = 5;
        public float expandFarClipCoef =3;
        public float fovSensitivity = 0.07f;
        public float lookAhead = 2f;
        public float rotateSpeed = 0.2f;
        public float seaLevelFarClipPlane = 4000;
        public float aimedModeDist = 8f;
        public float aimedModeHeight = 6f;

        public float deathCamSpeed = 0.5f;
        public float deathCamDist = 10f;

        public static bool viewModeCockpit;
        public static bool viewModeAimed;
        public static Transform camHealthBarGreenTF;
        [HideInInspector] public Transform carTF;
        [HideInInspector] public bool isUnderWater;
        private Game g;
        private bool viewModeInfantry;
        [HideInInspector] public Transform bossT;
        private Camera eventCam;
        private float fov;
        public Color underwaterFogColor;
        public float underwaterFogEnd;
        private Color fogColorOrig;
        private float fogEndOrig;
        private float farClipPlane;
        private Camera cam;
        private Camera farcam;
        private Transform camTF;
        private Vector3 goalPos;
        private Vector3 prevGoalPos;
        private Vector3 newTargetPosition;
        private mgCar car;
        private mgPlanet planet;
        private bool usePlanetY;
        private bool useLocalY;
        private float prevY;
        private Quaternion prevRot;
        public GameObject arrowPointer;
        private Vector3 arrowPointAtPos;
        public GameObject healthBar;
        /// <summary>
        /// Counts fixed steps spent in FlagCaptured; the winning base is looked up only on the
        /// first, and the count returns to 0 once another state is reached.
        /// </summary>
        private int cFinishDelay;
        private Transform winningBaseT;
        private bool inited;
        /// <summary>
        /// Inspector chase distance; dist is rebuilt from it every step so the death-cam push-back
        /// never accumulates.
        /// </summary>
        private float origDist;
        private float deathTime;
        public AnimationCurve deathCam;
        [HideInInspector] public float nearClip;

        private AudioListener audioListener;
        private bool started;
        private float shakeDuration;
        private float shakeAmount;
        /// <summary>
        /// Drain rate of shakeDuration per second; at 1, a shake of amount 1 lasts 0.5 seconds.
        /// </summary>
        private float decreaseFactor = 1f;
        private Vector3 shakePos = Vector3.zero;

        void Awake () {
            // In the garage only this component is removed; the object stays.
            if (Game.s.isInGarage) {
                Destroy(this);
            }
        }

        void Start () {
            // init may already have been called from elsewhere; the inited check keeps it from
            // running twice.
            if (g == null && !inited) {
                init();
            }
        }

        /// <summary>
        /// Must run before startCam and the update loops, which use cam, camTF, car and g without
        /// null checks.
        /// </summary>
        public void init () {
            inited = true;
            g = Game.s;
            if (g) {
                g.cam = this;
            }
            cam = Camera.main;
            nearClip = cam.nearClipPlane;
            farClipPlane = cam.farClipPlane;
            // A far plane only 0.1 past the near plane leaves almost nothing drawn until startCam
            // puts back the saved value.
            cam.farClipPlane = cam.nearClipPlane + 0.1f;

            if (cam.transform.Find("farcam")) {
                farcam = (cam.transform.Find("farcam")).GetComponent<Camera>();
            }
            origDist = dist;
            fov = cam.fieldOfView;
            camTF = cam.transform;
            carTF = transform;
            car = GetComponent<mgCar>();
            fogColorOrig = RenderSettings.fogColor;
            fogEndOrig = RenderSettings.fogEndDistance;

            // Without an mgCar the object counts as infantry, and FixedUpdate skips everything
            // after the arrow logic.
            if (car == null) {
                viewModeInfantry = true;
            }

            planet = FindObjectOfType<mgPlanet>();
            // A planet in the scene turns on planet mode, where offsets and look-up follow the
            // car's own up axis instead of world Y.
            usePlanetY = planet != null;
            if (usePlanetY) {
                useLocalY = true;
            }

            if (camTF.Find("arrowPointer")) {
                arrowPointer = camTF.Find("arrowPointer").gameObject;
                arrowPointer.SetActive(false);
            }
            if (camTF.Find("eventCam") != null) {
                eventCam = camTF.Find("eventCam").GetComponent<Camera>();
                eventCam.enabled = false;
            }
            if (camTF.Find("HealthBar") != null) {
                healthBar = camTF.Find("HealthBar").gameObject;
                // camHealthBarGreenTF is static and is assigned only when g.client is set.
                if (g.client) {
                    camHealthBarGreenTF = healthBar.transform.Find("HealthGreen");
                }
                healthBar.SetActive(false);
            }
            // Seeds the smoothing history so the first FixedUpdate blends from the camera's
            // current pose.
            prevY = camTF.position.y;
            prevRot = camTF.rotation;
        }

        /// <summary>
        /// Restores the far plane cut in init and unpauses audio; FixedUpdate stays idle until this
        /// is called.
        /// </summary>
        public void startCam () {
            started = true;
            cam.farClipPlane = farClipPlane;
            AudioListener.pause = false;
        }

        public void moveCamToCar () {
            // For a car at the origin facing +Z, this puts the camera at (0, 5, -10) looking at
            // (0, 2, 0).
            camTF.position = carTF.position - carTF.forward * 10 + new Vector3(0, 5, 0);
            camTF.LookAt(carTF.position + Vector3.up * 2);
        }

        void FixedUpdate () {
            if (!started) {
                return;
            }

            // In capture-the-flag, FlagCaptured counts steps and finds the winning base by name
            // once. Results pins the camera on the winning base and ends the step early. Any other
            // state resets the counter and hides the event camera.
            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                if (g.gameState == GameState.FlagCaptured) {
                    cFinishDelay++;
                    if (cFinishDelay == 1) {
                        winningBaseT = GameObject.Find("BaseTeam-" + g.winningTeam).transform;
                    }
                } else if (g.gameState == GameState.Results) {
                    // point at winning base
                    if (g.winningBase && g.winningTeam.Length > 0 && g.winningBase.transform != null) {
                        // Offset direction is 50 up and 450 against the base's right, normalized
                        // and then scaled to eventCamDist; the look target is 0.1 of that distance
                        // above the base.
                        camTF.position = g.winningBase.transform.position + (Vector3.up * 50 - g.winningBase.transform.right * 450).normalized * GameData.s.settings.eventCamDist;
                        camTF.LookAt(g.winningBase.transform.position + Vector3.up * GameData.s.settings.eventCamDist * 0.1f);
                    }
                    return;
                } else {
                    if (cFinishDelay > 0) {
                        if (eventCam != null) {
                            eventCam.enabled = false;
                        }
                        cFinishDelay = 0;
                    }
                }
            }
            
            // In Defend mode, the arrow aims at the escape spawn while the driver carries
            // passengers or is out of bounds. Otherwise, before any rescue and with no passengers,
            // the prompt is sent again every step.
            if (Game.playMode == PlayMode.Defend) {
                bool isObserving = false;
                if ((g.client.drivingCar.passengers.Count > 0 || g.client.isOutOfBounds) && GameManagerDefend.s.escapeVehicleSpawnTF) {
                    Vector3 escapeDest = GameManagerDefend.s.escapeVehicleSpawnTF.position;
                    // Inside FixedUpdate, deltaTime is the fixed step, so with a 0.02 s step the
                    // aim point closes 20% of the remaining gap each step.
                    arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, escapeDest, Time.deltaTime * 10);
                    arrowPointer.transform.LookAt(arrowPointAtPos);
                    isObserving = true;
                } else {
                    if (GameManagerDefend.s.numVictimsRescued == 0 && g.client.drivingCar.passengers.Count == 0) {
                        Game.s.informBottom("Go Get a " + GameManagerDefend.s.victimName + "!", 10);
                    }
                }
                // An inactive client never sees the arrow, even when a target exists.
                if (!g.client.isActive) {
                    isObserving = false;
                }
                if (isObserving) {
                    if (!arrowPointer.gameObject.GetActive()) {
                        arrowPointer.gameObject.SetActive(true);
                    }
                } else if (arrowPointer.gameObject.GetActive()) {
                    arrowPointer.gameObject.SetActive(false);
                }
            } else if (arrowPointer && arrowPointer.GetActive()) {
                Vector3 arrowDisplayPos = new Vector3(0, 0, 0);
                if (g.gameState == GameState.Racing && Paths.s.points.Count > 0) {

                    // In the boss phase the arrow follows the boss instead of the next path point.
                    if (Game.chosenPhase == Game.kPhaseKillBoss && bossT != null) {
                        arrowDisplayPos = bossT.position;
                    } else {
                        arrowDisplayPos = Paths.s.points[g.client.drivingCar.goalPathNum].position;
                    }
                    
                } else if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                    // A driver carrying a flag is pointed at their own base, otherwise at the
                    // enemy flag; any team other than Blue is handled as Red.
                    if (g.client.teamNameEnum == TeamName.Blue) {
                        if (g.client.drivingCar != null && g.client.drivingCar.flagAttached != null) {
                            arrowDisplayPos = g.baseTrigBluePos;
                        } else {
                            arrowDisplayPos = g.flagRed.tf.position;
                        }
                    } else {
                        if (g.client.drivingCar != null && g.client.drivingCar.flagAttached != null) {
                            arrowDisplayPos = g.baseTrigRedPos;
                        } else {
                            arrowDisplayPos = g.flagBlue.tf.position;
                        }
                    }
                }
                arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, arrowDisplayPos, Time.deltaTime * 10);
                arrowPointer.transform.LookAt(arrowPointAtPos);
            }
            // Infantry and aimed views get no chase placement; the aimed pose is set in
            // LateUpdate.
            if (viewModeInfantry) {
                return;
            }

            if (viewModeAimed) {
                return;
            }

            if (relative_FOV_enabled) {
                // FOV widens with forward speed: with fovSensitivity 0.07, a z velocity of 100
                // adds 7 degrees.
                cam.fieldOfView = fov + (car.relativeVelocity.z * fovSensitivity);
            }

            // While the client is dead, deathTime grows and the deathCam curve pulls the camera
            // back; a curve value of 0.5 with deathCamDist 10 adds 5 units to dist.
            if (g.client.isActive) {
                deathTime = 0;
                dist = origDist;
            } else {
                deathTime += Time.deltaTime;
                dist = origDist + deathCam.Evaluate(deathTime * deathCamSpeed) * deathCamDist;
            }

            // In planet mode the goal follows the car's own up, jets use world up, and other
            // vehicles get a horizontal offset from ClampY0 with height set separately.
            if (useLocalY) {
                goalPos = carTF.position - carTF.forward * dist + carTF.up * height;
            } else {
                if (car.carType == CarType.Jet) {
                    goalPos = carTF.position - carTF.forward * dist + Vector3.up * height;
                } else {
                    goalPos = carTF.position.ClampY0() - carTF.forward.ClampY0().normalized * dist;
                    // Height is then eased from the camera's current y; cJumpFrames raises the
                    // blend, so heightLerp 0.2 with cJumpFrames 2 gives a factor of 0.6.
                    goalPos.y = carTF.position.y + height;
                    if (Mathf.Abs(camTF.position.y - goalPos.y) < 20) {
                        goalPos.y = Mathf.Lerp(camTF.position.y, goalPos.y, heightLerp * (1 + car.cJumpFrames));
                    }
                    goalPos.y = Mathf.Lerp(camTF.position.y, goalPos.y, heightLerp * (1 + car.cJumpFrames));
                }
            }

            // The goal is left alone during countdown; otherwise a dead car whose goal lies below
            // its death point keeps the camera at its current height.
            if (g.gameState == GameState.Countdown) {              
                
            } else if (!car.isActive && goalPos.y < car.deathPos.y) {
                goalPos.y = camTF.position.y;
            }
            // With approachSpeed 5 and a 0.02 s step, the camera covers 10% of the remaining
            // distance each step.
            camTF.position = Vector3.Lerp(camTF.position, goalPos, approachSpeed * Time.deltaTime);

            if (useLocalY) {
                newTargetPosition = carTF.position + carTF.up * lookUp + carTF.forward * lookAhead;
            } else {
                newTargetPosition = carTF.position + Vector3.up * lookUp + carTF.forward * lookAhead;
            }

            // Up points from the planet centre to the camera unless the car is in a gravity zone,
            // whose own up then wins.
            if (usePlanetY) {
                Vector3 upVector;
                upVector = (camTF.position - g.planet.tf.position).normalized;
                if (g.client.drivingCar.inGravZone) {
                    upVector = g.client.drivingCar.inGravZone.transform.up;
                }
                camTF.LookAt(newTargetPosition, upVector);

                // With a far camera, crossing 100 units of altitude swaps between one skybox
                // camera drawing 1 to 2000 and a split where the main camera draws 1 to 100 over a
                // depth-only clear and the far camera draws 100 to 10000. The enabled checks make
                // each swap happen once per crossing.
                if (farcam) {
                    // in air
                    if (farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel < 100) {
                        cam.clearFlags = CameraClearFlags.Skybox;
                        cam.nearClipPlane = 1;
                        cam.farClipPlane = 2000;
                        farcam.enabled = false;
                    } else if (!farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel >= 100) {
                        cam.clearFlags = CameraClearFlags.Depth;
                        cam.nearClipPlane = 1;
                        cam.farClipPlane = 100;
                        farcam.enabled = true;
                        farcam.nearClipPlane = 100;
                        farcam.farClipPlane = 10000;
                    }
                } else {
                    // Without a far camera the far plane grows with altitude: 4000 plus 500
                    // altitude times 3 gives 5500.
                    cam.farClipPlane = seaLevelFarClipPlane + g.client.drivingCar.distToPlanetSeaLevel * expandFarClipCoef;
                }
            } else if (useLocalY) {
                camTF.LookAt(newTargetPosition, carTF.up);
            } else {
                // In flat mode only the look target's height is eased, from last step's camera
                // height, by verticalAimSpeed.
                newTargetPosition.y = Mathf.Lerp(prevY, newTargetPosition.y, verticalAimSpeed);
                camTF.LookAt(newTargetPosition);
            }
            // Rotation blends from last step's result, so at rotateSpeed 0.2 each step covers 20%
            // of the turn; prevY and prevRot carry this step's pose into the next.
            camTF.rotation = Quaternion.Lerp(prevRot, camTF.rotation, rotateSpeed);
            prevY = camTF.position.y;
            prevRot = camTF.rotation;
            
            if (viewModeInfantry) {
                return;
            }

            // Inside a loop the smoothing is replaced outright: the camera sits dist behind and
            // dist above on the car's own axes and looks 10 units up the car's up axis.
            if (car.insideLoop) {
                Vector3 newCamPos = car.tf.position - car.tf.forward * dist + car.tf.up * dist;
                camTF.position = newCamPos;
                camTF.LookAt(car.tf.position + car.tf.up * 10, car.tf.up);
            }

            // Depends on winningBaseT, which was found on the first FlagCaptured step.
            if (g.gameState == GameState.FlagCaptured && g.winningTeam.Length > 0) {            
                showEventCam();            
            }

            // A new random kick, scaled by amount and remaining duration, is added when the offset
            // is zero or on about 10% of steps. The offset then decays by 5% per step, rotation is
            // reset to prevRot, and the duration is clamped to 0 once spent.
            if (shakeEnabled) {
                if (shakeDuration > 0) {
                    if (shakePos == Vector3.zero || Random.value > 0.9f) {
                        shakePos += Random.insideUnitSphere * shakeAmount * shakeDuration;
                    }
                    shakePos *= 0.95f;
                    camTF.position += shakePos;
                    shakeDuration -= Time.deltaTime * decreaseFactor;
                    camTF.localRotation = prevRot;
                } else {
                    shakeDuration = 0f;
                }
            }
        }

        /// <summary>
        /// Runs after the fixed-step placement, so the cockpit and aimed poses override the chase
        /// pose each frame.
        /// </summary>
        void LateUpdate () {
            if (viewModeCockpit) {
                updateCockpitPos();
            }
            // Below the water line the fog colour is set every frame, but start and end change
            // only on entry. Leaving restores the colour and end captured in init and sets start
            // back to 0.
            if (g.worldHasWater) {
                if (camTF.position.y < g.waterY) {
                    RenderSettings.fogColor = underwaterFogColor;
                    if (!isUnderWater) {
                        isUnderWater = true;
                        RenderSettings.fogStartDistance = -underwaterFogEnd;
                        RenderSettings.fogEndDistance = underwaterFogEnd;
                    }
                } else if (isUnderWater) {
                    isUnderWater = false;
                    RenderSettings.fogColor = fogColorOrig;
                    RenderSettings.fogStartDistance = 0;
                    RenderSettings.fogEndDistance = fogEndOrig;
                }
            }
            if (viewModeInfantry) {
                return;
            }

            // The camera sits aimedModeHeight above and aimedModeDist behind the gun on its own
            // axes, with the same rotation. A FOV of 40 marks aimed mode, so the saved fov returns
            // only when the FOV is exactly 40.
            if (viewModeAimed) {
                Transform barrelTF = car.gun.tf;
                camTF.position = barrelTF.position + barrelTF.up * aimedModeHeight - barrelTF.transform.forward * aimedModeDist;
                camTF.rotation = barrelTF.rotation;
                cam.fieldOfView = 40;
                if (farcam) {
                    farcam.fieldOfView = 40;
                }
            } else if (cam.fieldOfView == 40) {
                cam.fieldOfView = fov;
                if (farcam) {
                    farcam.fieldOfView = fov;
                }
            }
        }

        public void updateCockpitPos () {
            camTF.position = car.cockpitCamPos.position;
            camTF.rotation = car.cockpitCamPos.rotation;
        }

        /// <summary>
        /// Needs eventCam and winningBaseT to be set, and uses the same framing as the Results
        /// view.
        /// </summary>
        void showEventCam () {
            eventCam.enabled = true;
            eventCam.transform.position = winningBaseT.position + (Vector3.up * 50 - winningBaseT.right * 450).normalized * GameData.s.settings.eventCamDist;
            eventCam.transform.LookAt(winningBaseT.position + Vector3.up * GameData.s.settings.eventCamDist * 0.1f);
        }

        /// <summary>
        /// Duration is amount clamped to 0..1 and then halved, while the kick uses the unclamped
        /// amount: amount 3 lasts 0.5 s but kicks three times as hard as 1. Each call clears the
        /// previous offset.
        /// </summary>
        public void shakeCam (float amount) {
            if (!shakeEnabled) {
                return;
            }
            shakeDuration = Mathf.Clamp01(amount) * 0.5f;
            shakeAmount = amount;
            shakePos = Vector3.zero;
        }
    }
}
