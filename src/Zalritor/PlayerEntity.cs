/*
 * Drives one combatant's life cycle on top of Unity physics. Awake caches components and hides the
 * overhead health bar. init and insertPlayer then bind the entity to a Player and set its tags,
 * layers and camera, and initPos picks a spawn point. All damage and healing funnel through
 * addHealth, which calls explode at zero health; explode deactivates the body and schedules revive
 * through Invoke. FixedUpdate either holds a frozen pose or regenerates health and refreshes
 * camera, altitude and planet distances, while Update scales the health bars that addHealth made
 * visible. getXPEarnedForKill turns a death into experience points and drops orbs at deathPos.
 */
namespace Zalritor
{
	using UnityEngine;
	
	public class PlayerEntity : MonoBehaviour
	{
		protected Game g;

		public GameObject[] activateOnInitObjs;           //Objects to display after spawning (spectator)
		public GameObject[] deactivateOnDeathObjs;        //Objects to deactivate after dying

		public GameObject deathOrbPrefab;
		/// <summary>
		/// Orbs dropped per point of xpEarnedForDeath; with the defaults 100 and 0.03,
		/// getXPEarnedForKill spawns RoundToInt(3) = 3 orbs.
		/// </summary>
		public float deathOrbCountCoef = 0.03f;

		public bool isPickUp = false;                      //If this is a pickup orb...
		public int typeNum = 1;                          //0 could mean not used, 1 might be car, 2 grav puck, 3 mag bullets...
		public float baseShootDelay = 0.13f;            //initial delay needed between each bullet release, should be 0 for spawn turrets
		public float shootingRangeAngle = 180;         //only fire within this angle in ctf_ or arena_ modes

		public bool ignoreBulletForce = false;
		public bool isVehicle;
		public bool insideUnderwaterTunnel;
		public float rotSpeedToVelCoef = 1.0f;

		private bool _isTrackingPlayer = true;

		public bool isTrackingPlayer
		{
			get { return _isTrackingPlayer; }
			// Changing the flag also records the client's position, the current distance to it and
			// the time, but only once a client exists; the setter dereferences g, so Awake or init
			// must have run first.
			set
			{
				_isTrackingPlayer = value;

				if (g.client)
				{
					this.trackingPlayerStartPos = g.client.transform.position;
					this.trackingPlayerStartDist = (this.tf.position - g.client.tf.position).magnitude;
					this.startTrackingPlayerTime = Time.time;
				} 
			}
		}

		public bool isSpawnProtectable = true;				//isSpawnProtectable was bot.isSpawnProtectable
		public float trackingPlayerStartDist = 0;
		public Vector3 trackingPlayerStartPos = new Vector3(0, 0, 0);
		public float startTrackingPlayerTime = 0;
		public float distToPlayer;
		public float altitude;
		
		[HideInInspector]public float health = 100;
		[HideInInspector]public bool isActive = true;
		[HideInInspector]public Transform tf;
		[HideInInspector]public Rigidbody rb;
		[HideInInspector]public Player player;
		[HideInInspector]public mgGun gun;
		/// <summary>
		/// Starts very large so nothing counts as near the camera until FixedUpdate measures it.
		/// </summary>
		[HideInInspector]public float distToCam = 999999;						//Used for optimizing calls that need not be frequently called

		//-- Upgrades --
		[HideInInspector]public float damageUpgrade;						//Used to add to damage, not just multiply
		/// <summary>
		/// Set to the purchased upgrade level in assignUpgrades and left at zero otherwise.
		/// </summary>
		[HideInInspector]public float gunRechargeUpgrade;					//less shoot delay
		//--    --
		[HideInInspector]public Victim victim;
		[HideInInspector]public Flag targetFlag;
		[HideInInspector]public GameObject homeBase;
		[HideInInspector]public bool isBuilt = false;
		[HideInInspector]public bool isInFront = false;
		[HideInInspector]public float curVelocityMag = 0;
		/// <summary>
		/// Raised in FixedUpdate for far or off-screen entities; only the bot path there resets it.
		/// </summary>
		[HideInInspector]public bool optimized = false;						//Set true when sufficiently far away, freezing most calculations! 
		[HideInInspector]public HitInfo recentHitInfo;                      //may not be needed anymore
		[HideInInspector]public Flag flagAttached;
		[HideInInspector]public Transform spawnTF;
		[HideInInspector]public Transform startposT;
		[HideInInspector]public Transform startTrans;								//Used to reset
		[HideInInspector]public int netID = 0;
		/// <summary>
		/// Suicide lets a bot respawn in explode without BotManager's spawn count check.
		/// </summary>
		public enum InjuryCause { None = 0, Suicide = 1, Projectile = 2 };
		[HideInInspector]public InjuryCause recentDeathCause;
		[HideInInspector]public int curPathNum = 0;
		[HideInInspector]public int cPathsMetCurLap = 0;
		[HideInInspector]public Collider[] colliders;
		[HideInInspector]public float distToPlanet;
		[HideInInspector]public float distToPlanetSeaLevel;
		
		
		[HeaderAttribute("Special Attributes")]
		public int xpEarnedForDeath = 100;
		public float throttleCoef = 2.0f;
		public float turboThrottleCoef = 1.5f;
		public float armorCoef = 1.0f;
		public float turboJuiceBurnRate = 30.0f;
		public float turboJuiceRechargeRate = 5.0f;

		protected Transform healthBarGreenTF;
		protected RadarSystem radar;
		protected GameObject healthBarObj;
		/// <summary>
		/// Copied from the Healthbar component in Awake; in Update it multiplies the camera
		/// distance term of the overhead bar size.
		/// </summary>
		protected float healthBarScaleCoef;
		/// <summary>
		/// Seconds the overhead bar stays visible; addHealth sets it to 3 on damage, and Update
		/// counts it down and hides the bar at zero.
		/// </summary>
		protected float cShowHealth = 0;
		/// <summary>
		/// Guards init so component lookups and the planet rigidbody registration happen once.
		/// </summary>
		protected bool inited = false;

		[SpaceAttribute(10)]
		public Vector3 flagPos = new Vector3(0, 2, 2);

		[HideInInspector]public int curLap = 1;
		[HideInInspector]public int goalPathNum = 5;
		[HideInInspector]public Vector3 localPlanetUp = Vector3.up;

		[HideInInspector]public Vector3 deathPos = new Vector3();
		[HideInInspector]public bool showTeammateProtected = true;
		public float healthBarYPosCoef = -2f;
		public float healthBarMinSize = 3f;
		public float healthRegenRate = 1.0f;

		//Vars used to freeze players:
		protected Vector3 rbDeathVel = Vector3.zero;
		/// <summary>
		/// Filled by startFreezeMode; while frozen, FixedUpdate pins the body to freezePos and
		/// freezeRot, and stopFreezeMode restores the saved velocities.
		/// </summary>
		protected Vector3 freezeAngVel = Vector3.zero;
		protected Vector3 freezeVel = Vector3.zero;
		protected Vector3 freezePos = Vector3.zero;
		protected Quaternion freezeRot = Quaternion.identity;


		public GameObject target;
		public Transform targetTF;

		[HideInInspector]public CarCam carCam;
		[HideInInspector]public BotBrain botBrain;

		protected RigAssembly rigAssembly;

		/// <summary>
		/// Runs for every entity before init; the health bar is found by child names and its
		/// renderers are hidden, so it appears only after damage.
		/// </summary>
		void Awake()
		{
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
			radar = tf.GetComponentInChildren<RadarSystem>();
			rigAssembly = GetComponent<RigAssembly>();

			if (tf.Find("HealthBar"))
			{
				healthBarObj = tf.Find("HealthBar").gameObject;
				healthBarGreenTF = healthBarObj.transform.Find("HealthGreen");
				healthBarScaleCoef = healthBarObj.GetComponent<Healthbar>().scaleCoef;
			}
			if (healthBarObj != null) showChildren(healthBarObj.transform, false);
		}

		/// <summary>
		/// Also stores the squared distance to the new target on the Victim, if one exists; passing
		/// null clears targetTF.
		/// </summary>
		public virtual void assignTarget(GameObject newTargetObj)
		{
			target = newTargetObj;
			if (target)
			{
				targetTF = target.transform;
				if (victim) victim.sqrDistToHomeTarget = (tf.position - target.transform.position).sqrMagnitude;
			}
			else targetTF = null;
		}

		//For initing players that were spawned as NPC's
		public virtual void init()
		{
			if (inited) return;
			inited = true;
			g = Game.s;
			tf = transform;
			botBrain = GetComponent<BotBrain>();
			victim = GetComponent<Victim>();

			// Registration uses the rb cached in Awake.
			if (g.hasPlanet) g.planet.addRigidbody(rb);

			gun = gameObject.GetComponentInChildren<mgGun>();

			colliders = gameObject.GetComponentsInChildren<Collider>();
		}

		//Only called by player when spawned into the level:
		public virtual void insertPlayer(Player _player)
		{
			// The link runs both ways: the Player points back at this entity and is marked as on
			// foot.
			player = _player;
			player.curEntity = this;
			player.drivingCar = null;
			player.isInCar = false;
			// The client's body is tagged Player and every other body Enemy; initPos counts
			// Enemy-tagged objects when spacing bot spawns.
			if (player.isClient) gameObject.tag = "Player";
			else gameObject.tag = "Enemy";

			initLayers();

			carCam = GetComponent<CarCam>();
			// The camera rig is initialised for the client, removed from remote humans and kept on
			// bots.
			if (carCam != null)
			{
				if (player.isClient) carCam.init();
				else if (!player.isBot) Destroy(carCam);
			}

			if (gun != null)
				gun.init();

			// Runs last so setActive sees the bound player; it enables the root collider and makes
			// the rigidbodies non-kinematic.
			setActive(true);
		}

		public void assignRecentHitInfo(Vector3 pos, Vector3 vel)
		{
			recentHitInfo = new HitInfo(pos, vel);
		}

		void initLayers()
		{
			Collider[] colliders = tf.GetComponentsInChildren<Collider>();
			foreach (Collider collider in colliders)
			{
				// The client's Default-layer colliders move to the Player layer, and Player-layer
				// colliders on other entities go back to Default, so only the local body sits on
				// Player; other layers stay as they are.
				if (player.isClient)
				{	//reassign to player layer in unity inspector:
					if (collider.gameObject.layer == LayerMask.NameToLayer("Default")) collider.gameObject.layer = LayerMask.NameToLayer("Player");
				}
				else
					if (collider.gameObject.layer == LayerMask.NameToLayer("Player")) collider.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}


		/// <summary>
		/// Without an explicit transform the spawn point is chosen by play mode; player must
		/// already be bound because this reads teamName and isBot.
		/// </summary>
		public void initPos(Transform assignSpawnTF = null)
		{
			if (assignSpawnTF != null) spawnTF = assignSpawnTF;
			else
			{
				spawnTF = new GameObject ("spawnPos" + tf.name).transform;

				if (Game.playMode == PlayMode.Arena)
				{
					if (GameObject.Find("spawnPos_" + player.teamName) == null)
					{
						print("initPos:WARNING:  no spawnPos_" + player.teamName + " found!");

						//if enemy, set to not radar le:
						if (player.isBot) 
						{
							// Fallback for a bot with no team spawn: 20 units ahead of the client
							// plus 3 per Enemy-tagged object, lifted 10 up; with 4 enemies that is
							// 32 units ahead.
							spawnTF.position = g.client.tf.position + g.client.tf.forward * (20 + GameObject.FindGameObjectsWithTag("Enemy").Length * 3) + Vector3.up * 10;
							spawnTF.localRotation = g.client.tf.localRotation;
						}
						else
						{
							spawnTF.position = tf.position;
							spawnTF.localRotation = tf.localRotation;
						}
					}
					else
						spawnTF = GameObject.Find("spawnPos_" + player.teamName).transform;
				}
				else if (Game.playMode == PlayMode.Race) {
					spawnTF = GameManagerRace.s.getStartTF ();

				}
				else 
				{
					spawnTF = GameObject.Find("spawnPos_").transform;
				}
			}

			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;

			// Keeps a copy of the spawn pose for later resets.
			startTrans = Game.dupTrans (tf);

			for (int i = 0; i < activateOnInitObjs.Length; i++)
				activateOnInitObjs[i].SetActive(true);
		}

		/// <summary>
		/// Health always comes from the orb; turbo is added only while driving and is capped at 100
		/// after the addition.
		/// </summary>
		public void suckOrb(Orb orb)
		{
			addHealth(orb.replenishHealth, InjuryCause.None);
			if (player.drivingCar)
			{
				player.drivingCar.turboJuice += orb.replenishTurbo;
				CarDash.s.highlightTurbo();
				if (player.drivingCar.turboJuice > 100) player.drivingCar.turboJuice = 100;
			}
		}
		
		public void addHealth(float amount, InjuryCause injuryCause=InjuryCause.None)
		{
			// Ignored outside a play level.
			if (!g.isPlayLevel) return;

			// Healing stops once health reaches 100. Nothing changes on an inactive, dead,
			// finished or frozen entity, so FixedUpdate's regeneration does nothing during a
			// freeze.
			if (amount > 0 && health >= 100) return;
			if (!isActive || health <= 0 || player.botIsFinished || player.cFreezeMode != 0) return;
			
			if (player.nametag != null && player.isEnemy && amount < 0)
				player.nametag.showEnemyTag();

			health += amount;

			// Damage on anyone but the client shows the overhead bar for 3 seconds.
			if (!player.isClient && healthBarObj != null && amount < 0)
			{
				cShowHealth = 3;
				showChildren(healthBarObj, true);
			}

			// Crossing zero hides the bar and starts death; later calls return early because
			// health is no longer positive.
			if (health <= 0)
			{
				cShowHealth = 0;
				showChildren(healthBarObj, false);
				
				explode(injuryCause);
			}
		}

		/// <summary>
		/// Turns an absolute value into a delta so it goes through addHealth's guards and death
		/// handling; health 80 with newHealth 50 applies -30.
		/// </summary>
		public void updateHealth(float newHealth, InjuryCause injuryCause=InjuryCause.None)
		{
			if (newHealth != health)
				addHealth(newHealth - health, injuryCause);
		}
		
		
		public virtual void showDamageBlast(PlayerEntity fromEntity, Vector3 pos, int weaponNum = 0)
		{
		}

		
		//only goes through here if 0 or less health...
		protected virtual void explode(InjuryCause injuryCause)
		{
			// Velocity and position are saved before setActive moves inactive non-client bodies
			// under their base.
			recentDeathCause = injuryCause;
			rbDeathVel = rb.velocity;
			deathPos = rb.position;

			if (botBrain)
				botBrain.explode();
			else if (victim) 
				victim.resetPos();

			// Only an active entity schedules a revive, so repeated calls do not stack Invoke
			// timers.
			if (isActive)
			{
				setActive(false);

				if (player.isBot && botBrain != null)
				{
					// A bot that killed itself always respawns; otherwise BotManager decides
					// whether another spawn is allowed, and a refusal leaves the bot inactive.
					if (injuryCause == InjuryCause.Suicide)
						Invoke("revive", botBrain.respawnDelay);
					else if (BotManager.s.countEnemySpawn(player))
						Invoke("revive", botBrain.respawnDelay);
					else
						print("revive:ABORT - ALL Bots have Spawned!");
				}
				else Invoke("revive", Game.respawnDelay);
			}
		}
		
		/// <summary>
		/// Applies the alive or dead state to the Player, root collider, rigidbodies, death-hidden
		/// objects and the client's camera health bar.
		/// </summary>
		protected virtual void setActive(bool b)
		{
			isActive = b;
			player.isActive = b;
			if (tf.root.GetComponent<Collider>() != null) tf.root.GetComponent<Collider>().enabled = b;

			// When a red base exists, inactive non-client entities are parked 100 units below
			// their team base; any team other than red goes under the blue base.
			if (!player.isClient && !isActive && g.baseRed != null)
			{
				if (player.teamName == "red")
					tf.position = g.baseRed.transform.position + new Vector3(0, -100, 0);
				else
					tf.position = g.baseBlue.transform.position + new Vector3(0, -100, 0);
			}

			if (tf != null)
			{
				Rigidbody[] rbs = tf.GetComponents<Rigidbody>();

				foreach (Rigidbody rb in rbs)
				{
					// Dead bodies become kinematic so physics no longer moves them.
					rb.isKinematic = !b;
				}
			}

			foreach (GameObject deactivateObj in deactivateOnDeathObjs)
				if (deactivateObj != null) deactivateObj.SetActive(b);

			if (g.cam && player.isClient && g.cam.healthBar != null)
				g.cam.healthBar.SetActive(b);
		}

		void OnDestroy()
		{
			if (g.hasPlanet) g.planet.removeRigidbody(rb);
		}

		/// <summary>
		/// The last projectile hit, with the rig part index from RigAssembly.getID.
		/// </summary>
		public struct ProjectileImpact
		{
			public Vector3 impactDir;
			public Vector3 hitPoint;
			public int rigAssemblyIndex;

			public ProjectileImpact(Vector3 impactDir, Vector3 hitPoint, int rigAssemblyID)
			{
				this.impactDir = impactDir;
				this.hitPoint = hitPoint;
				this.rigAssemblyIndex = rigAssemblyID;
			}

		}

		protected ProjectileImpact lastImpact;

		/// <summary>
		/// Requires rigAssembly and the collider to be non-null. The impulse is applied at the hit
		/// point, so off-centre hits also spin the body.
		/// </summary>
		public void bulletForce(Vector3 impactDir, Vector3 hitPoint, Collider rigCollider)
		{
			int rigAssemblyID = rigAssembly.getID(rigCollider.transform);

			lastImpact = new ProjectileImpact(impactDir, hitPoint, rigAssemblyID);

			if (!ignoreBulletForce)
				rb.AddForceAtPosition(impactDir, hitPoint, ForceMode.Impulse);
		}
		
		/// <summary>
		/// Restores full health and hides the overhead bar, then revives the Player and the bot
		/// brain; the client's camera is moved back to its car.
		/// </summary>
		protected virtual void revive()
		{
			setActive(true);
			health = 100;
			addHealth(100);

			if (healthBarObj != null) showChildren(healthBarObj, false);
			player.revive();

			if (botBrain) {
				botBrain.revive ();
			}

			if (player.isClient) carCam.moveCamToCar();
		}

		private bool uAssigned = false;

		//Used to assign upgrades after init...
		public	void assignUpgrades(int[] upgrades)
		{
			// Upgrades apply once per entity; a second call only prints a warning.
			if (uAssigned) { print("WARNING: upgrades are already Assigned!!!"); return; }
			uAssigned = true;

			// Speed multiplies throttleCoef: at level 2 with an influence of 0.1, 2.0 becomes 2.0
			// × 1.2 = 2.4.
			if (upgrades[Game.kSpeed] > 0)
				throttleCoef *= 1.0f + upgrades[Game.kSpeed] * Game.s.speedUpgradeInfluence;

			if (upgrades[Game.kGunDamage] > 0)
				damageUpgrade = upgrades[Game.kGunDamage];

			if (upgrades[Game.kGunRecharge] > 0)
				gunRechargeUpgrade = upgrades[Game.kGunRecharge];

			if (upgrades[Game.kShield] > 0)
			{
				// Shield lowers armorCoef, with a floor of 0.4; Update uses 1/armorCoef to
				// lengthen the overhead bar.
				armorCoef -= Game.s.armorUpgradeInfluence * upgrades[Game.kShield];
				if (armorCoef < 0.4f) { print("WARNING:  armorCoef<0.4  ABORT!!"); armorCoef = 0.4f; }
			}

			if (upgrades[Game.kShieldRecharge] > 0)
				healthRegenRate += upgrades[Game.kShieldRecharge] * Game.s.armorRechargeUpgradeInfluence;

			// Turbo adds 0.065 per level, so level 3 raises 1.5 to 1.695.
			if (upgrades[Game.kTurbo] > 0)
				turboThrottleCoef += upgrades[Game.kTurbo] * 0.065f;

			if (upgrades[Game.kTurboRecharge] > 0)
				turboJuiceRechargeRate += upgrades[Game.kTurboRecharge] * Game.s.turboRechargeInfluence;
		}

		/// <summary>
		/// Saves motion and pose, then sets cFreezeMode so FixedUpdate pins the body and addHealth
		/// ignores changes; the gun is reset and the radar hidden.
		/// </summary>
		public virtual void startFreezeMode()
		{
			freezeVel = rb.velocity;
			freezeAngVel = rb.angularVelocity;

			freezePos = tf.position;
			print("------------------------- freezePos = " + freezePos);
			freezeRot = tf.localRotation;
			isActive = false;
			player.cFreezeMode = 999999;

			if (gun) gun.reset();
			if (radar) radar.isVisible = false;
		}

		/// <summary>
		/// Restores the saved velocities and clears cFreezeMode; position needs no restoring
		/// because FixedUpdate held it at freezePos.
		/// </summary>
		public virtual void stopFreezeMode()
		{
			rb.velocity = freezeVel;
			rb.angularVelocity = freezeAngVel;
			isActive = true;
			player.cFreezeMode = 0;
			if (radar) radar.isVisible = true;
		}

		/// <summary>
		/// Starts from the victim's xpEarnedForDeath, and every call also spawns death orbs at
		/// deathPos. Worked case: base 100 with upgrades off; killsWon 2 adds 200 for 300; not CTF;
		/// secsSinceKilled 200 skips the recency cut; the client is the killer and the victim a
		/// bot, so 300/4 = 75 before earnXPcoef.
		/// </summary>
		public int getXPEarnedForKill(PlayerEntity pentityKiller)
		{
			PlayerEntity pentityKilled = this;

			int xp = 0;
	
			//------------ Add up xp and add / substract according to dynamic rank change:
			xp = pentityKilled.xpEarnedForDeath;
			
			for (int i = 0; i < Mathf.RoundToInt(xp * deathOrbCountCoef); i++)
				Instantiate(deathOrbPrefab, deathPos, Quaternion.identity);

			if (Game.upgradesEnabled)
			{
				xp += pentityKilled.player.curLevel*4;	//award the 2nd player slightly more xp than the first, so the 2nd player wants to kill the 1st!
				// Client level 3 against victim level 5 gives diff -2 and adds 10; client 5
				// against victim 3 subtracts 2.
				int diff = g.client.curLevel-pentityKilled.player.curLevel;
				
				if (diff > 0) xp -= diff;		//aim for someone your same level
				else if (diff < 0) xp += (-diff * 5);	//bonus for killing a higher ranking guy!
			}
			
			// 4 prior kills add 400; the bonus caps at 1000 from 10 kills.
			int xpKillBonus = (int)Mathf.Clamp(pentityKilled.player.killsWon * 100.0f, 0, 1000.0f);
			xp += xpKillBonus;
			
			if (Game.arenaMode == ArenaMode.CaptureTheFlag)
			{
				//Flagger assist bonus:
				PlayerEntity flagger = g.getTeamFlagger (g.client.enemyTeamName);
				if (flagger != null && flagger.player.isClient == false)
				{		//if the client is flagger, then no assist!!
					// Applies only when the flagger that getTeamFlagger returns for the client's
					// enemyTeamName is not the client. At distance 1000 the bonus is floor(2000 ×
					// 0.2) = 400 plus twice the current xp.
					float dist = Vector3.Distance(pentityKilled.tf.position, flagger.tf.position);
					if (dist < 3000)
					{
						int bonus = Mathf.FloorToInt((3000.0f - dist) * 0.2f);
						bonus += Mathf.FloorToInt((float)xp * 2.0f);
						
						if (pentityKiller.player.isClient) g.inform ("Flagger Assist Bonus: +" + bonus + "XP");
						
						xp += bonus; 
					}
				}
			}
			
			//if killed and got xp in recent seconds won't get as much xp:
			if (xp > 0 && pentityKilled.player.secsSinceKilled < 100)
				xp = (int)((double)xp * (pentityKilled.player.secsSinceKilled * 0.01));
			
			//------ be sure at least a few points are dished out...
			if (xp < 10) xp = 10;
			
			// Just before this, a victim killed within the last 100 s scales positive xp by
			// secsSinceKilled/100, so 50 s halves it, and then a floor of 10 applies; killing a
			// flag holder multiplies by Game.xpEarnedForKillingFlagHolderCoef.
			if (pentityKilled.player.killedHoldingFlag)
				xp = Mathf.RoundToInt (xp * Game.xpEarnedForKillingFlagHolderCoef);
			
			// ------------ SOCIAL DAMAGE ----------
			float killerWonProportion;
			
			if (!pentityKiller.player.isClient)
			{
				// When someone other than the client made the kill, the client earns the share
				// given by dmgLocalPlayerCaused as a percent: xp 300 with 40 gives 120, capped at
				// xp, and a share of 10 or less pays nothing.
				killerWonProportion =  Mathf.FloorToInt(xp * pentityKilled.player.dmgLocalPlayerCaused * 0.01f);				//this is what client player earns...
				if (killerWonProportion > xp)
					killerWonProportion = xp;
				xp = (int)killerWonProportion;
				
				if (xp <= 10)
					return 0;
			}
			
			// Bot victims pay a quarter, rounded.
			if (pentityKilled.player.isBot)
				xp = Mathf.RoundToInt(xp / 4.0f);
			
			xp = Mathf.RoundToInt(xp * GameData.s.settings.earnXPcoef);
			
			return xp;
		}

		protected virtual void FixedUpdate()
		{
			// While frozen the body is pinned every physics step and nothing else updates;
			// otherwise health regenerates by healthRegenRate per second.
			if (player.cFreezeMode > 0)
			{
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
				tf.position = freezePos;
				tf.localRotation = freezeRot;
				return;
			}
			else
				addHealth(healthRegenRate * Time.deltaTime);		//auto healing health at regen rate per second

			// A positive z in the main camera's local space means in front of it.
			Vector3 screenPoint = Camera.main.transform.InverseTransformPoint(tf.position);
			if (screenPoint.z > 0) isInFront = true;
			else isInFront = false;
			distToCam = Vector3.Distance(tf.position, Camera.main.transform.position);

			if (g.client == null) return;
			distToPlayer = 0;
			if (!player.isClient) distToPlayer = Vector3.Distance(tf.position, g.client.tf.position);

			if (MapManager.s)
			{
				// Terrain height is sampled only on every 30th frame, so altitude holds between
				// samples; without a MapManager it is plain world y.
				if (Game.cframe % 30 == 0)
				{
					TerrainManager tfm = MapManager.s.getTerrainManagerAtWorldPos(tf.position);

					if (tfm)
						altitude = (tf.position.y - tfm.getHeightAt(tf.position));
				}
			}
			else
			{
				altitude = tf.position.y;
			}

			if (g.hasPlanet)
			{
				// localPlanetUp points from the planet centre to the entity; sea-level distance
				// subtracts the planet radius.
				localPlanetUp = tf.position - g.planet.tf.position;
				distToPlanet = (tf.position - g.planet.tf.position).magnitude;
				distToPlanetSeaLevel = distToPlanet - g.planet.radius;
				localPlanetUp.Normalize();
			}
			if (rb) curVelocityMag = rb.velocity.magnitude;


			//OPTIMIZE: for the ground cars:

			if (!player.isBot)
			{
				//Freeze those non-durable objects if not visible:
				if (!player.isClient)
				{
					// Entities behind the camera, beyond 500 units or beyond five times fpsAvg are
					// marked optimized on frames that are not a multiple of 40; at an fpsAvg of 60
					// the second limit is 300.
					if (isInFront == false || distToCam > 500 || distToCam > g.fpsAvg * 5) 
					{ 
						if (Game.cframe % 40 != 0)
							optimized = true;
					}
				}
				return;
			}

			// Only bots reach here, so only they are reset to unoptimized each step.
			optimized = false;
		}
		
		protected virtual void Update()
		{
			//------------------- Function used to calculate player's health bar position and scale over time:
			if (player.isClient && CarCam.camHealthBarGreenTF != null)
			{
				// The client's on-screen bar scales its z by health × 0.02, so 100 health gives 2
				// and 50 gives 1.
				Vector3 healthbarscale = CarCam.camHealthBarGreenTF.localScale;
				healthbarscale.z = health * 0.02f;
				CarCam.camHealthBarGreenTF.localScale = healthbarscale;
			}


			if (cShowHealth > 0)
			{
				//playerhealthbar:
				float healthbarsize = health * 0.02f;
				healthBarGreenTF.localScale = new Vector3(0.25f, 0.25f, healthbarsize);
				
				//Enemy health bar:
				float scale = Vector3.Distance(Camera.main.transform.position, tf.position) * 0.001f;
				// The bar grows with camera distance: at 1000 units scale is 1, so the size is
				// healthBarMinSize plus healthBarScaleCoef.
				healthbarsize = healthBarMinSize + scale * healthBarScaleCoef;
				
				Vector3 barScale = new Vector3(healthbarsize, healthbarsize * 0.7f, healthbarsize);
				// A lower armorCoef lengthens the bar: 0.4 adds 1.25 and the default 1.0 adds 0.5.
				barScale.z = barScale.z + (1 / armorCoef) * 0.5f;
				
				healthBarObj.transform.localScale = barScale;
				
				// With the negative default healthBarYPosCoef, bigger bars sit lower; size 4 gives
				// 10 - 8 = 2 units above the player.
				healthBarObj.transform.position = player.tf.position + Vector3.up * (10+healthbarsize*healthBarYPosCoef);
				
				cShowHealth -= Time.deltaTime;
				if (cShowHealth <= 0)
				{
					cShowHealth = 0;
					if (healthBarObj) showChildren(healthBarObj, false);
				}
			}
		}
		
		public void showChildren(GameObject obj, bool _bool)
		{
			if (obj == null) return;
			
			showChildren(obj.transform, _bool);
		}

		/// <summary>
		/// Toggles renderers on obj and up to three levels of its descendants; deeper renderers are
		/// left unchanged, and null input does nothing.
		/// </summary>
		public void showChildren(Transform obj, bool _bool)
		{
			if (obj == null) return;
			
			if (obj.GetComponent<Renderer>()) obj.GetComponent<Renderer>().enabled=_bool;
			
			Transform child;
			for(int i=0; i < obj.transform.childCount; i++)
			{
				child = obj.transform.GetChild(i);
				if (child.GetComponent<Renderer>()) child.GetComponent<Renderer>().enabled=_bool;
				
				for(int j=0; j < child.transform.childCount; j++)
				{
					Transform grandchild = child.transform.GetChild(j);
					if (grandchild.GetComponent<Renderer>()) grandchild.GetComponent<Renderer>().enabled=_bool;
					
					for(int k=0; k < grandchild.transform.childCount; k++)
					{
						Transform greatGrandchild;
						
						greatGrandchild = grandchild.transform.GetChild(k);
						if (greatGrandchild.GetComponent<Renderer>()) greatGrandchild.GetComponent<Renderer>().enabled=_bool;
					}
				}
			}
			
		}
	}
}
