/*
 * Runs a defend round: victims spawn around victim homes, enemy bots pick victims and homes to
 * attack, and escape vehicles fly victims off to be rescued. Setup scales difficulty, victim count
 * and bot spawns by the chosen map, in Start or, if startGame arrives first, from startGame. The
 * victims, victimHomes and escapeVehicles lists are shared state: bots query them for targets, and
 * rescue, abduction and home destruction remove entries. The round ends through endRound when
 * victims or homes run out, player lives reach zero or all enemies are killed.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon;
using ExitGames.Client.Photon; //needed for hashtable CustomProperties

namespace Zalritor {
	public class GameManagerDefend : UnityEngine.MonoBehaviour{

		public List<Building> testDefendTargets;//ability to test defend game
		public string victimName = "Cow";
		[HideInInspector] public List<Building> victimHomes;
		public int totalVictims = 25;
		[HideInInspector]public int numVictimsRescued;
		[HideInInspector]public int totalBucksEarnedForRescues;
		public GameObject victimPrefab;
		//EscapeVehicle
		[HideInInspector] public Transform escapeVehicleSpawnTF;
		public List<mgCar> escapeVehicles;
		public bool startVictimsIntendEscape;
		[Range(0, 100)]public float difficultyLevel = 50;
		public int playerLivesRemaining= 3;
		[HideInInspector] public int totalVictimsAbducted;
		[HideInInspector] public List<Victim> victims;
		[HideInInspector] public CanvasDefender canvas;
		 //set from canvas
		public static GameManagerDefend s;

		/// <summary>
		/// Each Awake overwrites s, so other code reaches the most recently awakened instance.
		/// </summary>
		void Awake () {	s = this;	}

		void Start () { //Called from Game() after it has init itself
			if (canvas) return; // startGame ran it first (Game.Start may come before this Start)

			//set difficultyLevel based on chosen map (higher map num = more difficult)
			if(ClientData.chosenMapID<1){
				print ("OOPS! ClientData.chosenMapID<1 !");
				ClientData.chosenMapID = 1;
			}
			// Example: map 3 adds 10 to difficulty and 10 victims, so 25 becomes 35; map 1 adds
			// nothing.
			s.difficultyLevel += (ClientData.chosenMapID-1)*5;
			totalVictims += (ClientData.chosenMapID-1)*5;

			// Map 3 allows 7 bot spawns; maps above 3 also add one bot to totalBots.
			BotManager.s.maxSpawnCount = 4 + ClientData.chosenMapID;
			if(ClientData.chosenMapID>3){ BotManager.s.totalBots++; }

			canvas = Game.s.canvasUI.GetComponent<CanvasDefender>();
			canvas.init(this);

			//AllowInactiveActivate targets
			if(testDefendTargets.Count>0){
				foreach(Building building in testDefendTargets){
					// Test targets are shown only when there is no map manager or it is disabled.
					building.gameObject.SetActive(!MapManager.s || !MapManager.s.isEnabled);
				}
			}
			// Every Building flagged isVictimHome is appended to victimHomes, after any added
			// earlier by addVictimHome.
			Building[] buildings = FindObjectsOfType<Building>();
			if(buildings.Length>0){
				foreach(Building building in buildings){
					print (building);
					if(building.isVictimHome) victimHomes.Add(building);
				}
			}
		}

		public void startGame(){ //called from CanvasDefender UIset

			print ("GameManagerDefend: startGame()");
			if (!canvas) Start(); // called from Game.Start before this Start: set canvas and find the homes now

			BotManager.s.startSpawnBots();

			spawnVictimEscapeVehicle(); //intended for victims

			if(victimHomes.Count>0){
				int victimHomesIndex = 0;
				victims = new List<Victim>();
				// Victims are dealt round-robin over the homes: 5 victims and 2 homes give homes
				// 0,1,0,1,0. With no homes no victims spawn and victims is not rebuilt.
				for(int i=0; i<totalVictims; i++){
					GameObject vg = Instantiate(victimPrefab);
					Victim victim = vg.GetComponent<Victim>();
					Building homeB = victimHomes[victimHomesIndex].GetComponent<Building>();
					victim.homeBuilding = homeB;
					victim.tf.position = homeB.tf.position + (victim.tf.position).rnd(40, true) + Vector3.up*5;
					if(startVictimsIntendEscape){
						// Uses the first escape vehicle, which the spawnVictimEscapeVehicle call
						// above has added.
						victim.assignSavior( escapeVehicles[0].player );
					}
					victims.Add(victim);
					victimHomesIndex++;
					if(victimHomesIndex>=victimHomes.Count)
						victimHomesIndex = 0;
				}
			}

			canvas.updateStats();
		}

		public void startFlyAway (BotBrain botSavior) {////called from SoundManager.s.playSeqVoices3d
			botSavior.gameObject.GetComponent<CarSound>().takeOff();
			// A replacement escape vehicle spawns 4 seconds after take-off.
			Invoke("spawnVictimEscapeVehicle", 4);
		}

		public void rewardRescue(BotBrain botSavior){
			List<Player> passengers = botSavior.player.drivingCar.passengers;
			if(passengers.Count>0){
				numVictimsRescued += passengers.Count;
				// The reward grows with the running total: with bucksPerVictimRescued at 10, 3
				// passengers after 2 earlier rescues give 50 + 5*10 = 100.
				int reward = 50 + (numVictimsRescued * canvas.bucksPerVictimRescued);
				ClientData.s.Bucks += reward;
				totalBucksEarnedForRescues += reward;
				canvas.showInfo(numVictimsRescued + " " + victimName + "s Rescued!", 3, Color.white);
				canvas.updateStats();
			}else{
				print ("OOPS! this rescue vehicle has no passengers! " + botSavior.player.drivingCar);
			}
		}

		public void finishFlyAway (BotBrain botSavior){ //called from SoundManager.s.playSeqVoices3d using onFinish invoke
			foreach(Player passenger in botSavior.player.drivingCar.passengers) victims.Remove(passenger.GetComponent<Victim>()); // saved: gone with the jet
			canvas.updateStats();
			// endRound only schedules the end, so passengers still jump out and the vehicle is
			// removed and destroyed below.
			if(victims.Count == 0){
				endRound();//end game
			}
			botSavior.player.drivingCar.allPassengersJumpOut(true);
			escapeVehicles.Remove(botSavior.player.drivingCar);
			Destroy(botSavior.gameObject);
		}

		public void assignEscapeVehicleSpawn(Transform tf){
			print ("assignEscapeVehicleSpawn: " + tf);
			escapeVehicleSpawnTF = tf; //called when map has a victim-safe zone (such as the church in huts)
		}

		void spawnVictimEscapeVehicle () {
			// escapeVehicleSpawnTF is set only by assignEscapeVehicleSpawn.
			Player escBot = BotManager.s.spawnBot( 3, Game.s.client.teamName, escapeVehicleSpawnTF ); //botType 3 = EscapeBot always bronzePilot atm
			escBot.curEntity.botBrain.intendWaitForPassenger();
			escBot.drivingCar.isEscapeVehicle = true;
			escapeVehicles.Add(escBot.drivingCar);
		}


		public void addVictimHome (Building building){
			victimHomes.Add(building);
		}

		public Building getIdealVictimHomeToAttack (BotBrain botBrain) { //bot pass itself in
			// Picks a random home and ignores the bot; it needs at least one home.
			return victimHomes[ Random.Range(0, victimHomes.Count) ];
		}

		public mgCar getEscapeVehicleNearest (Vector3 pos) {
			float closestSqrMag = Mathf.Infinity;
			mgCar closestVehicle = null;
			float sqrMag = 0;
			// Linear scan by squared distance; returns null when there are no escape vehicles.
			for(int i=0; i<escapeVehicles.Count; i++){
				mgCar escapeVehicle = escapeVehicles[i];
				print ("escapeVehicle: " + escapeVehicle);
				sqrMag = (escapeVehicle.tf.position-pos).sqrMagnitude;
				if(sqrMag < closestSqrMag){
					closestSqrMag = sqrMag;
					closestVehicle = escapeVehicle;
				}
			}
			return closestVehicle;
		}

		// public method called from bot
		public Victim chooseVictim (BotBrain botBrain) {//bot passes itself in, if (!victim) victim = game.chooseVictim(this);  called from bot invoke sometimes
			Victim prevVictim = botBrain.attackVictim;

			// getIdealVictim squares this to 2025 before comparing, so only victims strayed beyond
			// 45 units from their home target qualify; with no homes the filter is off.
			float minSqrDistStrayed = 45;
			if(victimHomes.Count==0) minSqrDistStrayed = 0;

			Victim victim = getIdealVictim(botBrain.transform.position, minSqrDistStrayed);
			if(victim==null){
				print ("No ideal victim found!");
			}else{
				victim.assignAttacker(botBrain.player);
			}
			// Releases the bot's previous victim when it switches, even when none was found, so
			// other bots can choose it.
			if(prevVictim && victim!=prevVictim){
				print ("Assign prevVictim.attacker to null!");
				prevVictim.assignAttacker(null);
			}
			return victim;
		}

		public Victim getIdealVictim (Vector3 pos, float minSqrDistStrayed = 0) {
			minSqrDistStrayed *= minSqrDistStrayed;

			float closestSqrMag = 999999;
			Victim closestVictim = null;

			float tempSqrMag = 0;
			for(int i=0; i<victims.Count; i++){
				Victim victim = victims[i];

				//EXCLUDE victims that already have an attacker
				if(victim.attacker)
					continue;
				if(victim.isEscaping)
					continue;

				if(victim.sqrDistToHomeTarget<minSqrDistStrayed){
					continue;
				}

				tempSqrMag = (victim.tf.position-pos).sqrMagnitude;
				// Score is squared distance to the bot minus half the victim's squared distance
				// from home, so strayed victims win: 100 and 400 scores -100, beating 50 and 0.
				// Scores above 999999 are never picked.
				tempSqrMag -= victim.sqrDistToHomeTarget * .5f;

				if(tempSqrMag < closestSqrMag){
					closestSqrMag = tempSqrMag;
					closestVictim = victim;
				}
			}
			return closestVictim;
		}

		public GameObject getClosestVictimHomeEntrance(Vector3 pos, bool includingGoal = false){
			//return Goal or Entrance child of home

			float closestSqrMag = Mathf.Infinity;
			Transform closestHome = null;
			float sqrMagHighBounty = 70;
			float sqrMag=0;
			for(int i=0; i<victimHomes.Count; i++){
				// Inactive homes are skipped.
				if(!victimHomes[i].gameObject.GetActive()){
					continue;
				}
				sqrMag = (victimHomes[i].transform.position - pos).sqrMagnitude;
				if(sqrMag < closestSqrMag){
					closestSqrMag = sqrMag;
					closestHome = victimHomes[i].transform;
				}
			}

			//ALSO, ALLOW OPEN ACCESS TO GOAL IF CLOSE ENOUGH TO HOME
			float closestHomeGoalSqrMag = Mathf.Infinity;
			Transform closestHomeGoalTF = null;
			if(closestHome){
				if(includingGoal){
					// With includingGoal the home's child named Goal is returned and the entrance
					// search is skipped.
					return closestHome.Find("Goal").gameObject;
				}
				foreach(Transform homeChild in closestHome.GetComponentsInChildren<Transform>()){
					// GetComponentsInChildren includes the home itself, so it is skipped; among
					// children tagged Entrance the nearest wins.
					if(homeChild==closestHome || homeChild.tag != "Entrance"){
						continue;//cant use main go itself!
					}
					sqrMag = (homeChild.position - pos).sqrMagnitude;
					if(sqrMag < closestHomeGoalSqrMag){
						closestHomeGoalSqrMag = sqrMag;
						closestHomeGoalTF = homeChild;
					}
				}
				if(closestHomeGoalTF){
					return closestHomeGoalTF.gameObject;
				}
			}
			// Falls back to the home itself when it has no Entrance child, or null when no active
			// home exists.
			return closestHome == null ? null : closestHome.gameObject;
		}


		public void abductVictim(Victim victim, UFO ufo){
			// The Contains check makes repeat calls for the same victim do nothing.
			if(victims.Contains(victim)){
				totalVictimsAbducted++;
				victim.abducted();
				victims.Remove(victim);
				Destroy(victim.gameObject);
				canvas.updateStats();
				if(victims.Count==0){
					// With endRound's own 4 second delay, the round ends 7 seconds after the last
					// abduction.
					Invoke("endRound", 3);
				}
			}
		}

		public void destroyVictimHome(Building building){
			victimHomes.Remove(building);
			canvas.updateStats();
			// endRound is delayed, so victims and bots tied to this home are still retargeted
			// below.
			if(victimHomes.Count==0)
				endRound();
			foreach(Victim victim in victims){
				if(victim.homeBuilding==building){
					victim.findNewHome();
				}
			}
			foreach(Player bot in BotManager.s.bots){
				if(bot.curEntity.botBrain.targetBuilding == building){
					bot.curEntity.botBrain.targetBuilding = null;
					bot.curEntity.botBrain.intendTargetVictim();
				}
			}
		}

		public void botKill (Player bot, Player playerKilled) {// AllowCallFromPlayerEntity! //stop bots from respawning/
			print ("GameManagerDefend: botKill: " + bot.name + ":" + playerKilled.name);
			// Only the local client's deaths cost lives; the round ends when lives reach exactly
			// 0.
			if(playerKilled==Game.s.client){
				playerLivesRemaining--;
				CanvasGame.s.updateStats();
				if(playerLivesRemaining==0)
					endRound();
			}
		}

		//UI BUTTONS

		public void incrementTotalEnemiesKIlled (int newTotal) { // called from canvasUI
			ClientData.s.Bucks += s.canvas.bucksPerEnemy;
			//if playerKilledTargetCount==maxSpawnCount, all enemies are killed, user has won the round!
			if(newTotal == BotManager.s.maxSpawnCount){
				print ("YOU WIN!  All enemies are killed!");
				endRound();
			}
		}

		void endRound () { //called from canvasUI!
			print ("endRound");
			// Each call schedules its own doEndRound 4 seconds later.
			Invoke("doEndRound", 4);
		}

		void doEndRound () {
			print ("doEndRound");
			Game.s.endRound();
			canvas.showResults(true);
		}
	}
}
