/*
 * Flies a fired projectile, detects what it hits and turns the hit into effects, forces and
 * damage. fire must run after instantiation to set the shooter, velocity and enemy list; until
 * then alive stays false and Update does nothing. Without a Rigidbody, Update moves the projectile
 * itself and casts a ray along a separate ray path every fourth frame; with one, physics moves it
 * and OnCollisionEnter reports hits. Water, enemy proximity and ray hits lead to splash or impact,
 * and impact calls explode, which deals area damage through causeDamage and pushes nearby
 * rigidbodies. Damage values are negative health changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Ceto;
using Renvofen;

namespace Zalritor {
    public class mgProjectile : MonoBehaviour {
        public float damage = 4;
        public int speed = 600;        
        public float life = 8;
        public int impactForce = 200;        
        public float impactArea = 10;
        public float scaleDistHitArea = 2;
        /// <summary>
        /// Proximity trigger distance in the scaled units of checkArea; zero disables the proximity
        /// check, and explode also adds it to the area-damage radius.
        /// </summary>
        public float explodeDistThresh;        
        public float areaDmgDist;
        public float hitBlastFXDur = 10;
        public float hitBlastForce = 50000;
        public float hitBlastPlayerForceCoef = 0.1f;
        public float hitBlastRadius = 20;
        public bool showTeamColorBlastOnHit = true;
        public bool impactHoles = true;
        public GameObject hitBlastFX;
        public float hitBlastExtraDmg;
        public List<GameObject> impactObjects = new List<GameObject>();
        float rayUpdateDistance = 40;
        GameObject bulletObj;
        GameObject impactPrefab;
        public GameObject[] impactPrefabs;
        public GameObject damageBlast;
        public GameObject[] damageBlasts;
        public GameObject damageBlastBIG;

        [HideInInspector]
        public bool doDamage;
        [HideInInspector]
        public Vector3 velocity;
        /// <summary>
        /// Velocity of the ray path, which may start at the camera rather than at the projectile.
        /// </summary>
        Vector3 rayVelocity;
        /// <summary>
        /// prevRayEndPoint is where the next raycast starts; it only advances when a cast runs, so
        /// frames between casts are covered by one longer ray.
        /// </summary>
        Vector3 newPos, newPosRay, prevRayEndPoint;
        bool hasHit;
        Game g;
       
        [HideInInspector] public Transform tf;
        [HideInInspector] public Rigidbody rb;
        [HideInInspector] public PlayerEntity pentity;
        [HideInInspector] public Player player;
        LayerMask layerMask;
        [HideInInspector] public bool alive;
        bool forShowOnly;
        Player closestEnemy;
        float prevDist;
        /// <summary>
        /// Direction, point and rigidbody of the latest ray hit; cleared in each Update before
        /// casting, so doImpactForce only sees a hit made in the same frame.
        /// </summary>
        Vector3? impactDir;
        Vector3? hitPoint;
        Rigidbody hitRB;
        public GameObject fx_splash, blueFX, redFX;
        [HideInInspector] public PlayerEntity enemyTargetForShowOnly;
        List<Player> teamEnemies;
        int cFrame;

        // Use this for initialization
        void Awake() {            
            // Caches the game singleton, transform and rigidbody; a missing Rigidbody means Update
            // moves the projectile itself.
            g = Game.s;           
            tf = transform;
            rb = GetComponent<Rigidbody>();                                 
        }

        // Use this for initialization
        void Start() {
            // Raycasts skip the Ignore Raycast, TrackWall and Player layers. Start runs after
            // WeaponLauncher calls fire in the spawning frame but before the first Update, so the
            // mask is set before the first cast.
            int ignoreLayer = 1 << LayerMask.NameToLayer("Ignore Raycast");
            int trackWall = 1 << LayerMask.NameToLayer("TrackWall");
            int playerLayer = 1 << LayerMask.NameToLayer("Player");
            layerMask = ~(ignoreLayer | trackWall | playerLayer);
        }

        /// <summary>
        /// Trails stop at once and the effect objects are hidden one second later; Invoke finds
        /// doRemoveFX by its name string, so renaming the method silently drops the delayed step.
        /// </summary>
        void removeFX() {
            blueFX.GetComponent<TrailRenderer>().enabled = false;
            redFX.GetComponent<TrailRenderer>().enabled = false;
            Invoke("doRemoveFX", 1f);
        }

        void doRemoveFX() {
            if (blueFX) {
                blueFX.SetActive(false);
                redFX.SetActive(false);
            }
        }

        public void fire(Player _player, GameObject bulletObj, bool raycastFromCamera = false) {            
            this.bulletObj = bulletObj;
            // Large start value so the first in-range distance in checkArea always counts as
            // closer.
            prevDist = 999999;            
            // The lifetime destroy is scheduled before the null check, so even a projectile with
            // no player goes away; such a projectile never becomes alive and so never moves or
            // hits.
            Destroy(gameObject, life);
            if (_player == null)
                return;
            player = _player;           
            assignTeamName(player.teamName);
            pentity = player.curEntity;
            if (player.isBot) {
                showTeamColorBlastOnHit = true;
                // Bot bullets scale speed by their brain's coefficient, rounded to an int: 600 ×
                // 0.75 gives 450.
                speed = Mathf.RoundToInt(speed * pentity.botBrain.bulletVelocityCoef);
            }
            if (player.isClient) {
                // Within this branch player.isClient is true, so the lights turn off whenever the
                // average frame rate is below 50.
                if ((player.isClient && Game.s.fpsAvg < 50) || (!player.isClient && Game.s.fpsAvg < 60)) {
                    blueFX.GetComponent<Light>().enabled = false;
                    redFX.GetComponent<Light>().enabled = false;
                }
            }
            velocity = speed * tf.forward;
            if (pentity != null && pentity.rb != null) {
                // The shooter's rigidbody velocity, after ClampY0, adds its magnitude as extra
                // speed along the aim direction: speed 600 and a shooter moving at 20 give 620
                // along forward.
                float newMag = velocity.magnitude + pentity.rb.velocity.ClampY0().magnitude;
                velocity = velocity.normalized * newMag;
            }            
            newPos = tf.position;
            // With raycastFromCamera the hit ray starts at the camera and travels along its
            // forward at the base speed, while the visible projectile keeps its own path.
            if (raycastFromCamera) {
                newPosRay = Camera.main.transform.position;
                rayVelocity = speed * Camera.main.transform.forward;
            } else {
                newPosRay = newPos;
                rayVelocity = velocity;
            }
            prevRayEndPoint = newPosRay;
            if (rb != null) {                
                rb.AddForce(velocity * 40, ForceMode.Impulse);                
            }
            alive = true;
            // The enemy list is a snapshot taken at firing; players added later are not seen
            // unless updateTeamEnemies runs again.
            updateTeamEnemies();
        }

        public void assignTeamName(string teamName) {
            // Only the names blue and red enable a trail effect; any other name leaves both off.
            if (blueFX == null)
                return;
            if (teamName == "blue") {
                blueFX.SetActive(true);                
            } else if (teamName == "red") {
                redFX.SetActive(true);                
            }
        }

        public void splash() {
            // Ends the flight without damage or explode: hasHit makes Update return, and the life
            // timer from fire still destroys the object.
            removeFX();
            hasHit = true;
            alive = false;
            Instantiate(fx_splash, tf.position + Vector3.up * 0.05f, Quaternion.Euler(-90, 0, 0));
        }

        public void updateTeamEnemies() {
            teamEnemies = getTeamEnemies();
        }

        /// <summary>
        /// Returns true when the projectile should burst near an enemy. Distance is divided by the
        /// enemy's x scale times scaleDistHitArea and doubled for bots: 10 units, scale 1,
        /// coefficient 2 gives 5, or 10 for a bot. The first enemy under explodeDistThresh is
        /// taken, and the burst comes on a later frame when that distance stops shrinking. Once
        /// closestEnemy is set, a frame with nobody in range also returns true, since dist0 stays
        /// at 999999.
        /// </summary>
        public bool checkArea() {
            if (teamEnemies == null)
                updateTeamEnemies();
            float dist; float dist0 = 999999;
            foreach (Player p in teamEnemies) {
                if (p != null && p.tf != null && p.isActive) {
                    dist = Vector3.Distance(tf.position, p.tf.position);
                    dist /= (p.tf.localScale.x * scaleDistHitArea);
                    if (p.isBot)
                        dist *= 2;
                    if (dist < explodeDistThresh && dist <= dist0) {
                        closestEnemy = p;
                        dist0 = dist;
                        break;
                    }
                }
            }
            if (closestEnemy != null) {
                if (dist0 >= prevDist)
                    return true;
                else
                    prevDist = dist0;
            }
            return false;
        }

        public void impact(bool showTeamColorBlast = true) {
            // With two or more prefabs the impact matches the shooter's team, blue first;
            // otherwise impactPrefab keeps whatever it held.
            if (showTeamColorBlast && impactPrefabs.Length > 1) {
                if (player.teamNameEnum == TeamName.Blue) {
                    impactPrefab = impactPrefabs[0];
                } else {
                    impactPrefab = impactPrefabs[1];
                }
            }
            if (impactPrefab) {                
                GameObject go = Instantiate(impactPrefab, tf.position, tf.rotation);                
                Destroy(go, 2f);
            }
            if (TerraGen.s != null)
                TerraGen.s.digCrater(tf.position, damage * 0.1f, 0.5f);
            if (g.cam != null) {
                // Camera shake falls off with squared distance: damage 4 at 10 units gives 80 × 4
                // / 100 = 3.2.
                g.cam.shakeCam(80f * damage / Vector3.SqrMagnitude(Camera.main.transform.position - tf.position));
            }
            explode();
        }

        void OnCollisionEnter(Collision collision) {
            // Dead projectiles and Debri-layer contacts are ignored, so debris cannot set off the
            // blast.
            if (!alive || collision.gameObject.layer == LayerMask.NameToLayer("Debri"))
                return;
            impact();            
        }

        public void explode() {   
            if (!alive || pentity == null) {
                return;
            }
            // Clearing alive first makes repeat calls from the proximity, ray and collision paths
            // return at once.
            alive = false;
            if (g == null || pentity == null) {
                Destroy(gameObject);
                return;
            }
            if (hitBlastFX) {
                GameObject hitBlast = Instantiate(hitBlastFX, tf.position, tf.rotation);                
                Explosion explosion = hitBlast.GetComponent<Explosion>();
                explosion.init(hitBlastForce, hitBlastPlayerForceCoef, hitBlastRadius, hitBlastExtraDmg, velocity);
                Destroy(hitBlast, hitBlastFXDur);
            }                        
            bool hitSomeone = false;
            // Area damage reaches the proximity threshold plus areaDmgDist, in the same scaled
            // units as checkArea.
            float dmgArea = explodeDistThresh + areaDmgDist;
            if (dmgArea > 0) {
                hitSomeone = doAreaDamage(dmgArea);
            }
            if (impactForce > 0 ) {
                doImpactForce();
            }
            if (GetComponent<Renderer>()) {
                GetComponent<Renderer>().enabled = false;
            }
            if (tf.childCount > 0 && tf.GetChild(0).GetComponent<Renderer>() != null) {
                tf.GetChild(0).GetComponent<Renderer>().enabled = false;
            }
            // Renderers are hidden and the bullet made kinematic rather than destroyed at once,
            // leaving 1.5 and 2 seconds for attached effects to finish.
            if (bulletObj) {
                if (bulletObj.GetComponent<Renderer>()) {
                    bulletObj.GetComponent<Renderer>().enabled = false;
                }                
                if (bulletObj.GetComponent<Rigidbody>()) {
                    bulletObj.GetComponent<Rigidbody>().isKinematic = true;
                }
                Destroy(bulletObj, 1.5f);
            }
            Destroy(gameObject, 2f);
        }

        void doImpactForce() {
            // Force is applied only on a machine with a local client, skipping colliders whose
            // root is the client's transform.
            if (g.client == null)
                return;
            Collider[] hitColliders;            
            hitColliders = Physics.OverlapSphere(tf.position, impactArea, -1, QueryTriggerInteraction.Ignore);
            foreach (Collider hit in hitColliders) {
                if (hit.transform.root == g.client.tf)
                    continue;
                // The force goes to the root's Rigidbody once per collider found, so a root with
                // three colliders in range is pushed three times.
                Rigidbody rigidbody = hit.transform.root.GetComponent<Rigidbody>();                
                if (rigidbody) {                    
                    rigidbody.AddExplosionForce(impactForce, tf.position, impactArea, 1);                    
                }
            }
            // A ray hit adds an impulse along the flight direction at the exact hit point.
            if (hitRB) {
                if (impactDir != null && hitPoint != null)
                    hitRB.AddForceAtPosition((Vector3)impactDir * impactForce, (Vector3)hitPoint, ForceMode.Impulse);                
            }
        }

        bool doAreaDamage(float dmgArea) {
            // Deals falloff damage to each active, reachable enemy within dmgArea and returns
            // whether any was hit. Base damage is -(damage + damageUpgrade × influence), divided
            // by a tenth of the scaled distance: damage 4 gives -8 at distance 5, -2 at 20 and -80
            // at 0.5. Bot shooters multiply it by 1.8 and the victim's armorCoef scales it; it is
            // only dealt when the shooter is the local client or a bot.
            bool hitSomeone = false;
            if (teamEnemies != null) {
                foreach (Player p in teamEnemies) {
                    if (p == null || !p.isActive)
                        continue;
                    if (p.drivingCar != null && !p.drivingCar.isActive)
                        continue;
                    // Humans inside the spawn protection window are skipped; bots never are.
                    if (p.curEntity.isSpawnProtectable && !p.isBot && p.secsSinceKilled < g.spawnProtectionSecs)
                        continue;
                    float dist = Vector3.Magnitude(tf.position - p.tf.position);
                    dist /= (p.tf.localScale.x * scaleDistHitArea);
                    if (dist <= dmgArea) {                        
                        float extraDamage = 0;
                        extraDamage = -(damage + pentity.damageUpgrade * g.damageUpgradeInfluence);
                        if (dist > 0)
                            extraDamage /= dist * 0.1f;
                        // A positive value only arises from a negative damage total and is zeroed
                        // so it never heals.
                        if (extraDamage > 0) {
                            extraDamage = 0;
                        } else {
                            hitSomeone = true;
                            p.curEntity.assignRecentHitInfo(tf.position - pentity.tf.position, velocity);
                            extraDamage *= p.curEntity.armorCoef;
                        }                        
                        bool damageClient = false, damageBot = false;
                        if (pentity.player != null && pentity.player.isClient) {
                            damageClient = true;
                        } else if (pentity.player.isBot) {
                            damageBot = true;
                        }                        
                        if (damageBot) {
                            extraDamage *= 1.8f;
                        }
                        if (damageClient || damageBot) {
                            if (extraDamage < 0 && !forShowOnly && p.curEntity.health > 0) {
                                Vector3 relativePos = tf.position - p.tf.position;
                                causeDamage(player.curEntity, p.curEntity, extraDamage, relativePos);
                            }
                        }                        
                    }
                }
            }
            return hitSomeone;
        }

        public void causeDamage(PlayerEntity fromEntity, PlayerEntity damagedEntity, float _dmg, Vector3 relativePos) {            
            // Any hit removes at least one point of health: -0.3 becomes -1.
            if (_dmg > -1)
                _dmg = -1;
            if (damagedEntity.isSpawnProtectable && !damagedEntity.player.isBot && damagedEntity.player.secsSinceKilled < g.spawnProtectionSecs) {
                g.inform("(Spawn Protected)");
                return;
            }
            if (damageBlast != null || damageBlasts.Length > 0) {
                GameObject dblast;
                // A killing hit uses the big blast at the victim; otherwise a team-coloured blast,
                // blue first, or the single blast appears at the projectile.
                if (damageBlastBIG != null && damagedEntity.health + _dmg <= 0) {
                    dblast = Instantiate(damageBlastBIG, damagedEntity.tf.position, tf.rotation);                                    
                } else if (damageBlasts.Length > 0) {
                    int teamIndex;
                    if (fromEntity.player.teamNameEnum == TeamName.Blue)
                        teamIndex = 0;
                    else
                        teamIndex = 1;
                    dblast = Instantiate(damageBlasts[teamIndex], tf.position, tf.rotation);                    
                } else {
                    dblast = Instantiate(damageBlast, tf.position, tf.rotation);                    
                }
                Destroy(dblast, 2);
            }
            Vector3 position = damagedEntity.tf.position;
            float dmgDone = 0;
            // Vehicle pickups are damaged through the car manager and leave dmgDone at zero, so no
            // number is shown for them.
            if (damagedEntity.isPickUp && damagedEntity.isVehicle) {
                g.carManager.causeDamage(damagedEntity, _dmg);
            } else {
                dmgDone = player.doDamage(damagedEntity.player, _dmg, relativePos);
            }
            if (!damagedEntity.player.isClient && dmgDone != 0) {                
                // Numbers for other players are scaled by ten: dmgDone -0.83 shows as -8.
                g.informDmg(Mathf.RoundToInt(dmgDone * 10), position, damagedEntity.rb.velocity);
            }
        }

        List<Player> getTeamEnemies() {
            // Bot shooters include the local client if it is on another team; then each other
            // player and bot of a different team is added, skipping bots already listed.
            List<Player> enemies = new List<Player>();                        
            if (player.isBot) {
                if (g.client && g.client.teamNameEnum != player.teamNameEnum) {
                    enemies.Add(g.client);
                }
            }
            foreach (Player p in g.otherPlayers) {
                if (p.teamNameEnum != player.teamNameEnum) {
                    enemies.Add(p);
                }
            }
            foreach (Player p in g.botManager.bots) {
                if (p.teamNameEnum != player.teamNameEnum && !enemies.Contains(p)) {
                    enemies.Add(p);
                }
            }
            return enemies;
        }

        void Update() {
            // Per frame: move, test water, test proximity, then raycast for non-physics
            // projectiles; hasHit or a dead projectile stops all of it.
            if (hasHit || !alive)
                return;
            if (pentity == null) {
                print("DESTROY");
                Destroy(gameObject);
                return;
            }
            if (rb) {
                newPos = tf.position;
            } else {
                // Manual motion advances both the visible position and the ray path, each by its
                // own velocity.
                newPos += velocity * Time.deltaTime;        
                tf.position = newPos;
                newPosRay += rayVelocity * Time.deltaTime;                
            }            
            cFrame++;

            // below water
            if (g.water && !pentity.insideUnderwaterTunnel) {
                bool belowWater = false;
                if (g.hasPlanet) {                    
                    Vector3 dir = newPos - g.planet.tf.position;
                    float dist = dir.magnitude;
                    belowWater = dist < g.planet.waterRadius;
                } else {                    
                    if (Ocean.Instance) {
                        if (Mathf.Abs(tf.position.y - Ocean.Instance.level) < 10) {
                            float groundY = Ocean.Instance.QueryWaves(tf.position.x, tf.position.z);
                            belowWater = tf.position.y < groundY;
                        } else {
                            belowWater = newPos.y < Game.s.waterY;
                        }
                    } else {
                        belowWater = newPos.y < Game.s.waterY;
                    }
                }
               
                if (belowWater) {
                    splash();
                    return;
                }
            }

            // A proximity burst does not set hasHit, so the rest of this frame still runs; the
            // cleared alive flag stops the next frame.
            if (explodeDistThresh > 0 && checkArea())
            {
                removeFX();
                impact(showTeamColorBlastOnHit);
            }
            // Physics projectiles report hits through OnCollisionEnter and skip the raycast.
            if (rb)
                return;

            Vector3 rayDir = (newPosRay - prevRayEndPoint);
            float rayDist = rayDir.magnitude;
            impactDir = null;
            hitPoint = null;
            hitRB = null;
            // The ray spans everything travelled since the last cast, so at 600 units a second and
            // 60 fps each fourth-frame cast covers 40 units; under one unit it waits.
            if (cFrame % 4 == 0 && rayDist >= 1) {
                RaycastHit hit;                
                if (Physics.Raycast(prevRayEndPoint, rayDir.normalized, out hit, rayDist, layerMask)) {
                    if (hit.collider.tag == "Water") {
                        splash();
                        return;
                    }
                    bool addBulletHole = false;
                    Quaternion rot = Quaternion.FromToRotation(Vector3.up, hit.normal);                                        
                    PlayerEntity hitPentity = hit.transform.root.GetComponent<PlayerEntity>();
                    Player hitPlayer = null;
                    if (hitPentity != null)
                        hitPlayer = hitPentity.player;
                    // Active players register a hit; inactive ones only if a matching impact
                    // object is found below.
                    if (hitPlayer != null) {
                        if (hitPlayer.isActive) {
                            addBulletHole = true;
                        } else {
                            addBulletHole = false;
                        }
                    }
                    Collider col = hit.collider;
                    // Any tag that begins with ForceField counts as a force field.
                    bool isForceField = (col.tag.Length >= 10 && col.tag.Substring(0, 10) == "ForceField");
                    if (hitPlayer != null && hitPlayer == player) {
                        if (Application.isEditor && pentity.gun.debugMode)
                            print("HIT SELF!  " + hit.collider.name);
                        addBulletHole = false;                        
                    } else if (impactHoles) {
                        // The first impact object whose name equals the collider tag is spawned
                        // 0.02 off the surface, facing along the normal, and marks a hit;
                        // non-player colliders without a match let the projectile fly on.
                        for (int i = 0; i < impactObjects.Count; i++) {
                            if (impactObjects[i] == null)
                                continue;                                                        
                            if (hit.collider.tag == impactObjects[i].name) {
                                addBulletHole = true;
                                Instantiate(impactObjects[i], hit.point + hit.normal * 0.02f, rot);
                                break;
                            }
                        }
                    }
                    if (addBulletHole) {                        
                        // Snap to the hit point and set hasHit so later frames do nothing.
                        newPos = hit.point;
                        hasHit = true;
                        impactDir = tf.forward;
                        hitPoint = hit.point;
                        hitRB = hit.rigidbody;
                        tf.position = newPos;
                        // Blood-tagged colliders with a rigidbody pass a bullet push to the hit
                        // player's entity.
                        if (hitRB != null && hit.collider.tag == "Blood" && hitPlayer) {
                            hitPlayer.curEntity.bulletForce((Vector3)impactDir * impactForce, hit.point, hit.collider);
                        }
                        if (!hitPlayer) {
                            // Any non-player hit takes one health point from the enclosing
                            // Building, if there is one.
                            Building building = hit.transform.GetComponentInParent<Building>();
                            if (building)
                                building.addHealth(-1);
                        }                        
                        if (col.tag == "Asteroid") {
                            Asteroid asteroid = hit.collider.gameObject.GetComponent<Asteroid>();
                            if (asteroid)
                                asteroid.doHit(damage);
                        } else if (col.tag == "ExplosiveMine") {
                            ExplosiveMine expMine = hit.collider.transform.root.GetComponent<ExplosiveMine>();
                            // Mines explode only after two seconds alive; a younger mine stops the
                            // projectile here without an impact.
                            if (expMine.timeAlive > 2)
                                expMine.explode();
                            else
                                return;
                        } else if (isForceField) {
                            hit.collider.gameObject.GetComponent<FadeShader>().setAlpha(0.5f);
                        }                        
                        removeFX();
                        if (hitPlayer != null) {
                            impact(showTeamColorBlastOnHit);
                        } else {
                            impact();
                        }
                        // Hit damage and messages are handled only for bot shots and the local
                        // client's shots, and bot-on-bot hits are skipped.
                        if (player.isBot || (g.client && player == g.client)) {                            
                            if (hitPlayer != null && (!player.isBot || !hitPlayer.isBot)) {
                                if (hitPlayer.curEntity.isSpawnProtectable && hitPlayer.secsSinceKilled < g.spawnProtectionSecs) {
                                    g.inform("(Spawn Protected)");
                                } else if (hitPlayer.teamName == player.teamName) {
                                    // Teammates are never damaged; vehicle pickups are passed
                                    // over, and protected teammates show a message.
                                    if (hitPlayer.drivingCar != null && hitPlayer.drivingCar.isPickUp) {    // if pickup hit
                                    } else if (hitPlayer.curEntity.showTeammateProtected) {
                                        g.inform("(TeamMate Protected)");
                                        g.informDmg(-999999, tf.position, Vector3.zero);
                                    }    
                                } else if (col.tag == "Blood" && doDamage) {
                                    hit.collider.GetComponent<HitBox>().applyDamage(damage, this);                                        
                                }
                            } else {
                                if (col.tag == "SoccerBall") {
                                    hit.transform.GetComponent<mgNetBall>().hit(this);
                                }                                
                            }                            
                        }
                    }
                }
                prevRayEndPoint = newPosRay;
            }
        }
    }
}
