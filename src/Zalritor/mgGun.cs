/*
 * Aims and fires a vehicle or soldier weapon for the local player or for a bot. init picks the
 * transform to turn (a turret's aim dummy, rotateObj, or this object), finds the owning player and
 * rigidbody, and must run first because Update relies on what it sets. Each Update works out the
 * shot delay and calls updateAim, which writes aimPos either from bot targeting of the client
 * player or from a mouse or camera ray, then shoot if isFiring is set. LateUpdate turns tf toward
 * aimPos, and shoot or showFire hand the shot to the current WeaponLauncher.
 */
using UnityEngine;
using System.Linq;

namespace Zalritor
{
    public class HitInfo
    {
        public Vector3 relativePos;
        public Vector3 velocity;

        public HitInfo(Vector3 relativePos, Vector3 velocity)
        {
            this.relativePos = relativePos;
            this.velocity = velocity;
        }
    }

    public class mgGun : Photon.MonoBehaviour
    {
        internal Game g;

        public bool debugMode;

        /// <summary>
        /// Used as the aim distance along the ray for tanks, instead of the 1000-unit or raycast
        /// aim other vehicles get.
        /// </summary>
        public float tankAimForwardDist = 100;
        internal bool mouseAimEnabled = true;
        public float speedRot = 12;
        public float panSensitivity = 20.0f;
        protected float aimPosLimitDownY = -10;

        /// <summary>
        /// Scales how far ahead of the moving client a bot aims; 0 makes bots aim straight at the
        /// client.
        /// </summary>
        public float enemyFireAheadCoef = 1.0f;

        /// <summary>
        /// Extra delay per unit of missing turbo juice: with a coefficient of 0.01 and 40 juice
        /// left, 0.6 seconds are added.
        /// </summary>
        public float shootDelayTurboJuiceCoef;
        public GameObject rotateObj;
        public Axis rotateObjAxis;
        /// <summary>
        /// Set in init when rotateObj is used; LateUpdate then takes its up vector from
        /// rotateObjAxis.
        /// </summary>
        bool useRotateObj;

        public Transform firePoint;

        [HideInInspector]
        public Player player;

        [HideInInspector]
        public Rigidbody rb;

        [HideInInspector]
        public float timeOfLastShowFire;

        public WeaponLauncher[] weapons;

        /// <summary>
        /// Index into weapons used by shoot and showFire; init sets it to 0, so weapons needs at
        /// least one entry.
        /// </summary>
        [HideInInspector]
        int curWeaponNum;

        [HideInInspector]
        public PlayerEntity pentity;

        [HideInInspector]
        internal Transform tf;

        internal float xmove;
        internal float ymove;
        [HideInInspector]
        public Vector2 mousePos = new Vector2(0, 0);
        [HideInInspector]
        protected Ray ray = new Ray();
        [HideInInspector]
        public Vector3 aimPos = new Vector3(0, 0, 0);

        [HideInInspector]
        public bool isFiring;
        [HideInInspector]
        public bool isPanning;

        [HideInInspector]
        protected float damageUpgrade;

        float shootDelay;

        bool isEnabled;
        /// <summary>
        /// Only set for human players; it keeps the aim raycast from hitting players, projectiles,
        /// track walls and ignored objects.
        /// </summary>
        protected int layerMask;
        public bool isPanningEnabled = true;

        GunTurret turret;

        Quaternion targetRotation;

        /// <summary>
        /// Compared with shootDelay in shoot to limit the fire rate.
        /// </summary>
        protected float timeOfLastShot;


        public void init()
        {
            g = Game.s;
            turret = GetComponent<GunTurret>();
            if (turret)
            {
                tf = turret.aimDummyTF;
            }
            else if (rotateObj != null)
            {
                tf = rotateObj.transform;
                useRotateObj = true;
            }
            else tf = transform;

            // Returning here leaves player, pentity and isEnabled unset, so Update does nothing.
            if (!g.isPlayLevel)
            {
                print("DESTROY!");
                Destroy(this);
                return;
            }

            // A root without a PlayerEntity is taken to be a soldier, and the player and rigidbody
            // come from mgSoldier instead.
            pentity = tf.root.GetComponent<PlayerEntity>();
            if (pentity != null)
            {
                player = pentity.player;
                rb = pentity.rb;
            }
            else
            {
                player = tf.root.GetComponent<mgSoldier>().player;
                rb = tf.root.GetComponent<Rigidbody>();
            }

            if(player.isClient) {
                CarCam.viewModeCockpit = false;
            }

            if (!player.isBot)
            {
                int playerMask = 1 << LayerMask.NameToLayer("Player");
                int ignoreMask = 1 << LayerMask.NameToLayer("Ignore Raycast");
                int projMask = 1 << LayerMask.NameToLayer("Projectile");
                int trackWallMask = 1 << LayerMask.NameToLayer("TrackWall");
                layerMask = ~(playerMask | ignoreMask | projMask | trackWallMask);
            }


            // reset must come after player and pentity are set, since it only changes panning when
            // both exist.
            reset();
            setType(0);

            // Update returns at once unless this flag is true.
            if (!g || !g.client || pentity.isPickUp)
                isEnabled = false;
            else isEnabled = true;
        }

        void setType(int newTypeNum)
        {
            curWeaponNum = newTypeNum;
        }


        public void reset()
        {
            isFiring = false;
            if (pentity != null && player != null &&player.isClient)
            {
                setPanning(false);
            }
        }

        bool isGUIenabled()
        {
            return isEnabled && !Game.optionsMenuVisible && g.client.cFreezeMode == (int)CFreezeMode.None && mouseAimEnabled;
        }



        private void Update()
        {
            if (!isEnabled)
                return;

            if (player.isClient)
            {
                if (Game.optionsMenuVisible)
                    return;
                if (g.client.cFreezeMode > 0)
                    return;
            }
            else if (!player.isBot)
            {
                return;
            }

            // The delay shrinks with the recharge upgrade but never drops below 0.1 seconds: base
            // 0.5, upgrade 10 and influence 1 give 0.5 − 0.12 = 0.38.
            shootDelay = Mathf.Clamp(pentity.baseShootDelay - pentity.gunRechargeUpgrade * g.rechargeGunUpgradeInfluence * 0.012f, 0.1f, float.PositiveInfinity);
            if (!player.isBot && player.isInCar)
                shootDelay += (100 - player.drivingCar.turboJuice) * shootDelayTurboJuiceCoef;

            if (player.isActive)
            {
                if (player.isBot || player.isClient)
                {
                    updateAim();
                    if (isFiring)
                        shoot();
                }
            }

            // Firing is read from input after shoot has run, so a press takes effect on the next
            // frame's shot.
            if (player.isClient && mouseAimEnabled)
            {
                isFiring = false;
                if (Input.GetMouseButton(0))
                    isFiring = true;

                //check panning
                if (isPanningEnabled)
                {
                    // In a jet with a cockpit, C toggles panning (the cockpit view); other cases
                    // pan only while the right mouse button is held.
                    if (!mgChat.s.isFocused && g.client.drivingCar.carType == CarType.Jet && g.client.drivingCar.jetParams.cockpitEnabled && Input.GetKeyDown(KeyCode.C))
                    {
                        setPanning(!isPanning);
                    }

                    else
                    {
                        if (Input.GetMouseButtonDown(1))
                        {
                            setPanning(true);
                        }
                        else if (Input.GetMouseButtonUp(1))
                        {
                            setPanning(false);
                        }
                    }
                }
            }
        }



        public void setPanning(bool _bool)
        {
            if (g.client.isInCar)
            {
                if (g.client.drivingCar.carType == CarType.Jet)
                {
                    if(g.client.drivingCar.jetParams.cockpitEnabled)
                    { 
                        // The cockpit view uses a near clip of 2 and, when it is left, restores
                        // the camera's configured near clip.
                        CarCam.viewModeCockpit = _bool;
                        if (_bool)
                        {
                            Camera.main.nearClipPlane = 2;
                        } else
                        {
                            Camera.main.nearClipPlane = g.cam.nearClip;
                        }
                        g.client.drivingCar.cockpit.gameObject.SetActive(_bool);
                    }
                }
                else
                {
                    // Non-jet vehicles lock the cursor while panning and clear mousePos so no old
                    // delta carries over.
                    Game.setCursor(false);
                    Cursor.lockState = _bool ? CursorLockMode.Locked : CursorLockMode.None;
                    mousePos = Vector2.zero;
                }
            }
            // The aimed view flag is left alone while the cockpit view is on.
            if(!CarCam.viewModeCockpit)
                CarCam.viewModeAimed = _bool;
            isPanning = _bool;
        }

        void updateAim()
        {
            if (player.isClient)
            {
                if (Game.optionsMenuVisible)
                    return;
                if (g.client.cFreezeMode > 0)
                    return;

                if (CarCam.viewModeCockpit)
                    g.cam.updateCockpitPos();
            }

            // Cleared so a bot branch that returns early leaves no rotation from the panning path.
            targetRotation = Quaternion.identity;

            RaycastHit hit = new RaycastHit();

            // Bots only target the client player, and only while tracking it; isFiring is
            // recomputed from scratch on each call.
            if (g.client.tf && player.isBot && pentity.isTrackingPlayer)
            {
                isFiring = false;
                if (player.botIsFinished)
                {
                    return;
                }

                // No shots at a client who is still inside the spawn protection time.
                if (g.client.curEntity.isSpawnProtectable && g.client.secsSinceKilled < g.spawnProtectionSecs)
                    return;

                float dist = Vector3.Distance(tf.position, g.client.tf.position);

                if (g.client.curEntity.isActive)
                {

                    if (pentity != null && pentity.isVehicle && pentity.player.drivingCar.isRaceBot)
                    {
                        // Positive when the client is ahead of the bot along the track path,
                        // negative when the bot leads.
                        int pathDist = g.client.drivingCar.curPathNum - pentity.curPathNum;
                        int absPathDist = Mathf.Abs(pathDist);
                        float maxDist = 10;
                        float minDist = 0.5f;
                        if (pathDist<0)
                        {
                            // A leading bot is slowed by 0.03% per path step: 100 steps ahead
                            // gives 0.97, and the factor stops at 0.95 from about 167 steps on.
                            float modif = 1+pathDist*0.0003f;
                            if (modif < 0.95f)
                                modif = 0.95f;
                            pentity.rb.velocity *= modif;
                        }
                        // Fires only 1 to 9 path steps from the client, and more often when close
                        // or weak: dist 30 and health 100 give a range of 0 to 3000, about a 3%
                        // chance.
                        if (Mathf.Abs(pathDist) < 10 && absPathDist > minDist && absPathDist < maxDist && Random.Range(0, dist * pentity.health) < 90)
                        {
                            isFiring = true;
                        }
                    }
                    else
                    {
                        // Other bots consider firing within 2000 units, every shootPlayerFreq
                        // frames, with chance (anger + minAnger) × 0.1, so 3 and 1 give 40%.
                        if (dist < 2000
                            && pentity.botBrain.cFrame % pentity.botBrain.shootPlayerFreq == 0
                            && pentity.isTrackingPlayer
                            && Random.value < (pentity.botBrain.anger + pentity.botBrain.minAnger) * 0.1f)
                        {
                            Vector3 clientPos = g.client.tf.position;
                            float angle = Vector3.Angle(pentity.tf.forward, (clientPos - tf.position).normalized);

                            // The client must also be within shootingRangeAngle of the bot's
                            // forward direction.
                            if (player.drivingCar && Mathf.Abs(angle) < pentity.shootingRangeAngle)
                            {
                                isFiring = true;
                            }
                        }
                    }
                }

                if (isFiring)
                {

                    Player target = g.client;

                    Vector3 velocity = target.curEntity.rb.velocity;

                    float fireAheadCoef = enemyFireAheadCoef;

                    // No lead against a target that is almost still.
                    if (target.curEntity.curVelocityMag < 2)
                        fireAheadCoef = 0;

                    // Lead grows with distance: dist 200, velocity (0,0,20), forward (0,0,1) and
                    // coefficient 1 give (4000 + 200) × 0.001 = 4.2 units ahead on z.
                    aimPos = target.tf.position + (velocity * dist * fireAheadCoef + target.tf.forward * dist * fireAheadCoef) * 0.001f;

                    //one may aim ahead, but allow hopping
                    aimPos.y = target.tf.position.y + 1;

                    // Aim error grows with badAim and with distance.
                    var rndVector = Game.getRndVector(pentity.botBrain.badAim * dist * 0.001f);

                    aimPos += rndVector;// differs from the ideal aim
                }
                else
                {
                    // A bot that is not firing aims 100 units along the gun's current facing.
                    ray = new Ray(tf.position, tf.forward);
                    aimPos = ray.GetPoint(100);
                }
            }
            else
            {
                ray = new Ray(tf.position, tf.forward);


                if (mouseAimEnabled)
                {
                    // Panning a non-jet vehicle's gun: tf is turned briefly to build the ray from
                    // this frame's mouse delta, then put back, because LateUpdate does the actual
                    // turning toward aimPos.
                    if (isPanning 
                        && pentity.isVehicle 
                        && ((mgCar)pentity).carType!=CarType.Jet)
                    {
                        Quaternion curRotation = tf.localRotation;

                        mousePos = new Vector2(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"));

                        // For turrets the yaw comes from the mouse delta alone, not added to the
                        // current yaw as in the other branch.
                        if (turret)
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity, -mousePos.x * panSensitivity, 0);
                        else targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity, tf.localRotation.eulerAngles.y - mousePos.x * panSensitivity, 0);


                        tf.localRotation = targetRotation;

                        ray = new Ray(tf.position, tf.forward);

                        tf.localRotation = curRotation;
                    }
                    else ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                }
            }

            if (player.isClient)
            {
                if (player.isInCar && player.drivingCar.isTank)
                {
                    aimPos = ray.GetPoint(tankAimForwardDist);
                }
                else
                {
                    aimPos = ray.GetPoint(1000);

                    // The world is raycast only while firing; otherwise aimPos stays 1000 units
                    // along the ray.
                    if (player.isClient && player.isInCar && isFiring && Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
                    {
                        aimPos = hit.point;
                    }			
                }
            }
        }

        /// <summary>
        /// Maps the axis to localTF's matching direction; any other value gives world up.
        /// </summary>
        Vector3 getLocalRotAxis(Transform localTF, Axis axis)
        {
            Vector3 retAxis = Vector3.up;
            switch (axis)
            {
                case Axis.Forward:
                    retAxis = localTF.forward;
                    break;
                case Axis.Right:
                    retAxis = localTF.right;
                    break;
                case Axis.Up:
                    retAxis = localTF.up;
                    break;

                default:
                    break;
            }
            return retAxis;
        }

        void LateUpdate()
        {
            // tf is null until init has run.
            if (!tf)
                return;

            if (useRotateObj)
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, getLocalRotAxis(tf, rotateObjAxis));
            else
            {
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, tf.root.up);

                // Roll is copied from the vehicle root so the gun tilts with it.
                targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y, tf.root.rotation.eulerAngles.z);
            }

            // Uses fixedDeltaTime, so each frame turns the same fraction: speedRot 12 with 0.02
            // gives 24% of the remaining angle.
            tf.rotation = Quaternion.Slerp(tf.rotation, targetRotation, Time.fixedDeltaTime * speedRot);

            // Local roll is cleared after the slerp so the gun stays level on its mount.
            tf.localEulerAngles = new Vector3(tf.localEulerAngles.x, tf.localEulerAngles.y, 0);
        }

        public void shoot()
        {
            // Calls that come sooner than shootDelay after the last shot are ignored.
            if (Time.time - timeOfLastShot < shootDelay)
                return;

            timeOfLastShot = Time.time;

            // In multiplayer the aim point is sent to the other clients, and the shot counts as
            // activity.
            if (!Game.isSinglePlayer)
            {
                g.client.netPlayer.showFireAim(aimPos);
                g.client.timeOfLastActivity = Time.time;
            }

            weapons[curWeaponNum].shoot(this);
            if (turret)
                turret.recoilTurret();
        }

        /// <summary>
        /// Replays a shot from a given aim point with no delay check; it only records when it
        /// happened.
        /// </summary>
        public void showFire(Vector3 _aimPos)
        {
            aimPos = _aimPos;

            weapons[curWeaponNum].shoot(this);
            timeOfLastShowFire = Time.time;
            if (turret)
                turret.recoilTurret();

        }
    }
}
