/*
 * Holds one participant's per-match state, such as team, XP, kills, damage tallies and nickname,
 * and ties it to the PlayerEntity it controls. init must run before most other methods, because it
 * sets identity, finds or creates the entity, registers this player with it and, for the local
 * client, sets Game.s.client. Damage flows through doDamage: hits involving a bot are applied
 * locally, while hits between humans go out as an RPC. The damage each enemy deals during a life
 * builds up in damageRecord, so a self-destruct can credit the largest contributor with the kill.
 * Update mirrors the entity's transform and reads the reset keys, and FixedUpdate runs the
 * three-second reset countdown that ends in selfDestruct.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor{
	public class Player : MonoBehaviour, System.IComparable<Player> {
		public GameObject startCarPrefab;
		[HideInInspector]public bool isActive=true; public bool isClient;
		public bool canExitCar;
		[HideInInspector]public mgNetPlayer netPlayer;
		[HideInInspector]public mgCar drivingCar;
		[HideInInspector]public PlayerEntity curEntity;
		[HideInInspector]public Transform tf;
		[HideInInspector]public bool isAdmin;
		[HideInInspector]public bool reported;
		[HideInInspector]public bool isInCar;
		[HideInInspector]public int netID;
		[HideInInspector]public bool isBot;
		[HideInInspector]public bool isEnemy;
		private bool _isOutOfBounds;
		public bool isOutOfBounds{
			get{return _isOutOfBounds;}
			// Only a change of state shows anything: going out of bounds posts the warning, and
			// coming back clears the bottom text. Setting the same value again shows no message.
			set{
				if (_isOutOfBounds == false && value != false){
					Game.s.informBottom("Get Back to Battle!", 2);	 
				}
				else if (_isOutOfBounds == true && value == false){
					Game.s.informBottom("", 2);	 
				}
				_isOutOfBounds = value;
			}
		}
		
		[HideInInspector]public float timeOfLastActivity;
		public int xpEarned;
		[HideInInspector]public int flagsWon;
		[HideInInspector]public int killsWon;
		[HideInInspector]public bool savedClientXP;
		[HideInInspector]public int cFreezeMode; 
		[HideInInspector]public int curXP;
		[HideInInspector]public int curLevel;

		[HideInInspector]public float dmgLocalPlayerCaused;
		[HideInInspector]public float damageICausedSinceCapture;
		[HideInInspector]public Nametag nametag;
		public string teamName = "";
		[HideInInspector]public float secsSinceKilled = 100;
		public TeamName teamNameEnum;
		public string enemyTeamName = "";
		public TeamName enemyTeamNameEnum;
		[HideInInspector]public float fallDamageProtection = 100;
		public string nickname = "Unnamed";
		[HideInInspector]public bool killedHoldingFlag;
		public int photonID;
		public int actorID;
		[HideInInspector]public int rankWon;
		[HideInInspector]public double rankWonElapsedTime;
		[HideInInspector]public Vector3 prevDeathPos = Vector3.zero;
		[HideInInspector]public bool countdownFreeroamActive;
		[HideInInspector]public Transform startposT;
		[HideInInspector]public bool botIsFinished;

		/// <summary>
		/// Time.time when the last reset began, used by the cooldown in Update.
		/// </summary>
		private float prevSuicideTime;
		/// <summary>
		/// Seconds left in a reset countdown. Zero means none is running, and Update only starts a
		/// new one at zero.
		/// </summary>
		private float cCommitingSuicide;
		private Game g;

		// COMBAT ASSISTS
		public Dictionary<int, float> damageRecord; // key is the enemy photonID, and value is the amount of damage dealt
		
		private void Awake(){
			g = Game.s;
			tf = base.transform;
			netPlayer = GetComponent<mgNetPlayer>();
		}
		
		/// <summary>
		/// Two players are equal when their actorIDs match, since GetHashCode returns actorID. Any
		/// argument that isn't a Player gives false.
		/// </summary>
		public override bool Equals(object p){
			Player p2 = p as Player;
			if(p2 == null){
				return false;
			}
			return (GetHashCode() == p2.GetHashCode());
		}
		
		public override int GetHashCode(){
			return actorID;
		}
		
		/// <summary>
		/// A null other compares as equal (0). Otherwise the order is by actorID.
		/// </summary>
		public  int CompareTo(Player other){
			if(other == null) {return 0;}
			return GetHashCode().CompareTo(other.GetHashCode());
		}
		
		/// <summary>
		/// Lets a player be compared directly against an actorID value.
		/// </summary>
		public int CompareTo(int other){
			return GetHashCode().CompareTo(other);
		}

		private void OnDestroy(){
			if(nametag){
				Destroy(nametag.gameObject);
			}
		}

	
		/// <summary>
		/// _chosenEntityNum is 1-based, so 1 picks carPrefabs[0]. Bots use the PlayerEntity on this
		/// object, and with Game.netOff the first PlayerEntity in the scene is used instead of a
		/// new instance. The entity is initialised and given this player before the client's
		/// nickname is set.
		/// </summary>
		public void init(bool _isPlayer, int _photonID, int _actorID, int _chosenEntityNum = 1, bool _isBot = false){
			g = Game.s;
			isClient = _isPlayer;
			if(isClient) {g.client = this; print("ASSIGN g.client="+this);}
			isBot = _isBot;
			photonID = _photonID;
			actorID = _actorID;
			// A nametag is fetched or added for every player except bots while g.hideBotNames is
			// on.
			if((isBot && g.hideBotNames) == false){
				nametag = GetComponent<Nametag>();
				if(nametag == null){
					nametag = gameObject.AddComponent<Nametag>();
				}
			}
			// instantiate the entity
			if(!isBot){
				if(Game.netOff){
					curEntity = FindObjectOfType<PlayerEntity>();
					print("Game.netOff!");
				}
				else{
					GameObject curEntityObj = Instantiate(GameData.s.settings.carPrefabs[_chosenEntityNum-1], tf.position, tf.rotation);
					curEntity = curEntityObj.GetComponent<PlayerEntity>();
				}
			}
			else{
				curEntity = gameObject.GetComponent<PlayerEntity>();
			}
			curEntity.init();
			curEntity.insertPlayer(this);
			if(isClient){
				if(Game.isSinglePlayer){
					nickname = "You";
				}
				else{
					nickname = phpLogin.formNickname;
				}
			}
		}
		
		/// <summary>
		/// Records where the death happened and cancels any reset countdown. Health is only forced
		/// to zero while still above it, so an entity that is already dead is not updated again.
		/// </summary>
		public void die(PlayerEntity.InjuryCause injuryCause){
			if(tf == null){
				print("OOPS! transform is null on Player.cs");
				return;
			}
			prevDeathPos = tf.position;
			cCommitingSuicide = 0;
			if(curEntity.health > 0){
				curEntity.updateHealth(0, injuryCause);
			}
		}
		
		/// <summary>
		/// Clearing damageRecord starts a fresh assist tally for the new life, and
		/// recordDamageThisLife recreates it on the next hit.
		/// </summary>
		public void revive(){
			curEntity.health = 100;
			killedHoldingFlag = false;
			secsSinceKilled = 0;
			damageRecord = null;
		}
		
		/// <summary>
		/// Converts the enum to lowercase text, for example TeamName.Blue becomes "blue", and
		/// passes it to the string overload.
		/// </summary>
		public void assignTeam(TeamName newTeamNameEnum, bool showTeammateProtected = true){
			assignTeam(newTeamNameEnum.ToString().ToLower(), showTeammateProtected);
		}
		
		public void assignTeam(string newTeamName, bool showTeammateProtected = true){
			print(name+" assignTeam="+newTeamName+"  isClient="+isClient);
			curEntity.showTeammateProtected = showTeammateProtected;
			
			teamName = newTeamName;
			// Any name other than "blue" is treated as red, including "neutral", so the enemy
			// fields, targetFlag and homeBase then point at the blue side while teamName keeps the
			// given text.
			if(newTeamName == "blue"){
				teamNameEnum = TeamName.Blue;
				enemyTeamName = "red";
				enemyTeamNameEnum = TeamName.Red;
				curEntity.targetFlag = g.flagRed;
				curEntity.homeBase = g.baseBlue;
			}
			else{
				teamNameEnum = TeamName.Red;
				enemyTeamName = "blue";
				enemyTeamNameEnum = TeamName.Blue;
				curEntity.targetFlag = g.flagBlue;
				curEntity.homeBase = g.baseRed;
			}
			// isEnemy depends on the local client's team, so it is only computed once g.client
			// exists.
			if(g.client){
				assignIsEnemy();
			}
			if(drivingCar){
				drivingCar.assignTeam(teamName);
			}
			if(nametag){
				nametag.assignTeam(teamName);
			}
		}
		
		public void resetXPearned(){
			xpEarned = 0;
		}
		
		public int getXPearned(){
			return xpEarned;
		}
		
		/// <summary>
		/// Keeps curXP and the level derived from it in step with each award. The local client also
		/// publishes both totals, as text, through setMyCustomProp.
		/// </summary>
		public void addXPearned(int amount){
			xpEarned += amount;
			curXP += amount;
			print("addXPearned: "+amount+"  curXP="+curXP);
			curLevel = Game.calcLevel(curXP);
			if(isClient){
				g.gameManager.setMyCustomProp("xp", ""+curXP);
				g.gameManager.setMyCustomProp("xpEarned", ""+xpEarned);
			}
		}
		
		public void assignLevel(int xp){
			curXP = xp;
			curLevel = Game.calcLevel(curXP);
		}
		
		public void assignXPearned(int curXPearned){
			 xpEarned = curXPearned;
		}
		
		public void assignIsEnemy(){
			// Any neutral side counts as an enemy, so a neutral player is an enemy even to another
			// neutral one. Otherwise, enemy means a different team name.
			isEnemy = teamName != g.client.teamName || teamName == "neutral" || g.client.teamName == "neutral";
		}
		
		/// <summary>
		/// Takes 100 health if the entity is still alive. In multiplayer, when the local client is
		/// driving, the enemy who dealt the most damage this life is credited through RPCnewKill to
		/// all, and the other players receive RPCselfDestruct with msg.
		/// </summary>
		public void selfDestruct(string msg){		
			if(curEntity.health > 0){
				curEntity.addHealth(-100, PlayerEntity.InjuryCause.None);
			}
			if(drivingCar && isClient && !Game.isSinglePlayer){
				int groetestEnemyID = getGreatestEnemyID();
				if(g.client != null){
					if(groetestEnemyID != -1){
						netPlayer.photonView.RPC("RPCnewKill", PhotonTargets.All, groetestEnemyID, g.client.photonID);
					}
					netPlayer.photonView.RPC("RPCselfDestruct", PhotonTargets.Others, g.client.photonID, msg);
				}
			}
		}
		
		public void recordDamageThisLife(int enemyPhotonID, float dmg){
			// Amounts are stored as absolute values. For example, hits of -10 and -5 from ID 7
			// leave damageRecord[7] at 15.
			dmg = Mathf.Abs(dmg);
			// COMBAT ASSISTS
			if(damageRecord == null){
				damageRecord = new Dictionary<int, float>();
			}
			if(!damageRecord.ContainsKey(enemyPhotonID)){
				damageRecord.Add(enemyPhotonID, dmg);
			}
			else{
				damageRecord[enemyPhotonID] = damageRecord[enemyPhotonID]+dmg;
			}
		}
		
		/// <summary>
		/// Returns -1 when there is no record or no entry above 0. On a tie, the first key the
		/// dictionary enumerates is kept.
		/// </summary>
		private int getGreatestEnemyID(){
			if(damageRecord == null){return -1;}
			float greatestDamageSoFar = 0;
			int greatestEnemyID = -1;
			foreach(KeyValuePair<int, float> pair in damageRecord){
				if(pair.Value > greatestDamageSoFar){
					greatestDamageSoFar = pair.Value;
					greatestEnemyID = pair.Key;
				}
			}
			return greatestEnemyID;
		}
		
		/// <summary>
		/// dmg is a health change, negative for harm, as the addHealth(-100) calls elsewhere show.
		/// It is scaled by the victim's armorCoef, passed to addHealth as is, and negated for the
		/// tallies so they grow positive. Returns 0 if the victim is already dead, and the scaled
		/// amount otherwise.
		/// </summary>
		public float doDamage(Player damagedPlayer, float dmg, Vector3 relativePos){
			if(damagedPlayer.curEntity.health <= 0){return 0;}
			dmg *= damagedPlayer.curEntity.armorCoef;
			if(isClient){
				g.client.damageICausedSinceCapture += -dmg;
				damagedPlayer.dmgLocalPlayerCaused += -dmg;
			}
			// Hits involving a bot are applied here directly. A bot's death is credited through
			// botKilledByLocalPlayer for the local client and through BotManager for anyone else.
			if(isBot || damagedPlayer.isBot){
				if(damagedPlayer.isBot && damagedPlayer.curEntity.botBrain){ // Minion and Victim are bots without a BotBrain
					damagedPlayer.curEntity.botBrain.dmgByPlayer(this, dmg);
				}
				damagedPlayer.curEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
				if(damagedPlayer.curEntity.health <= 0){
					if(isClient){
						botKilledByLocalPlayer(damagedPlayer.curEntity);
					}
					else{
						BotManager.s.botKillWon(this, damagedPlayer);
					}
				}
			}
			else if(!damagedPlayer.isBot && g.client){
				netPlayer.photonView.RPC("RPCdoDamage", PhotonTargets.All, g.client.photonID, damagedPlayer.photonID, dmg, relativePos);
			}
			return dmg;
		}

		public void valentineKill(){
			// XP is granted unscaled, while the amount shown is multiplied by Game.xpCoef and
			// floored. With xpCoef 1.5, the 50 XP shows as 75.
			int xp = 50;
			addXPearned(xp);
			g.gameManager.informKillTexture(Mathf.FloorToInt(xp * Game.xpCoef), "Valentine");
		}

		private void bugKill(){
			int xp = 100;
			addXPearned(xp);
			g.gameManager.informKillTexture(Mathf.FloorToInt(xp * Game.xpCoef), "Kill");
		}

		/// <summary>
		/// Credits a bot kill to this player in five steps: the kill count, the published kill
		/// total in multiplayer, XP from the bot's entity, a kill notice and a team kill.
		/// </summary>
		private void botKilledByLocalPlayer(PlayerEntity botEntity){
			killsWon++;
			print("botKill killsWon="+killsWon);
			g.gameManager.playerKilledEnemy(this);
			if(!Game.isSinglePlayer && isClient){
				g.gameManager.setMyCustomProp("killsWon", ""+g.client.killsWon);
			}
			int xp = botEntity.getXPEarnedForKill(curEntity);
			addXPearned(xp);
			print(nickname+" xpEarned="+xpEarned);
			g.gameManager.informKillTexture(Mathf.FloorToInt(xp * Game.xpCoef), "Kill");
			g.addTeamKill(teamNameEnum);
		}
		
		private void Update(){	
			if(curEntity != null){ // Keep in sync
				// The Player object follows its entity, so its own tf can stand in for the
				// entity's position.
				tf.position = curEntity.tf.position;
				tf.rotation = curEntity.tf.rotation;
			}
			// Reset input is ignored while chat has focus.
			if(isClient && !mgChat.s.isFocused){
				if(g.playerResetEnabled || Application.isEditor){
					if(cCommitingSuicide == 0 && g.gameState != GameState.Countdown){
						bool resetKeysHeld = false;
						if(Input.GetKey(KeyCode.X) || Input.GetKey(KeyCode.R)){
							resetKeysHeld = true;
						}
						if(resetKeysHeld){
							// In the editor, the key kills the entity at once, with no countdown
							// or cooldown.
							if(Application.isEditor){
								curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
							}
							else{
								// A reset starts only if more than blockTime seconds have passed
								// since the last one (10, or 2 with Game.netOff). Pressing 7 s
								// after a reset with blockTime 10 reports 3 seconds left.
								float timeSincePrevSuicide = Time.time - prevSuicideTime;
								float blockTime = 10;
								if(Application.isEditor){blockTime = 1;}
								if(Game.netOff){blockTime = 2;}
								if(timeSincePrevSuicide > blockTime){
									// Three seconds of countdown, used up in FixedUpdate.
									cCommitingSuicide = 3;
									g.inform("..RESETING..");
									prevSuicideTime = Time.time;
								}
								else{
									g.inform("[You cannot Reset for "+Mathf.CeilToInt(blockTime-timeSincePrevSuicide)+" seconds]");
								}
							}
						}
					}
				}
			}
		}

		private void FixedUpdate(){
			secsSinceKilled += Time.deltaTime;
			if(isClient && cCommitingSuicide > 0){
				cCommitingSuicide -= Time.deltaTime;
				// Health drains by 1 each physics step but stops above 2, leaving the final kill
				// to selfDestruct.
				if(curEntity.health > 2){
					curEntity.addHealth(-1, PlayerEntity.InjuryCause.Suicide);
				}
				// Once the timer drops below zero, the reset finishes through selfDestruct, and
				// the counter returns to 0 so Update can accept another reset.
				if(cCommitingSuicide < 0){
					selfDestruct("");
					cCommitingSuicide = 0;
				}
			}
		}
	}
}
