/*
 * A singleton MonoBehaviour that creates, steps and removes AI-controlled players. startSpawnBots
 * runs the spawnBots coroutine, which spaces out bot creation, picks each bot's car from a
 * difficulty-ordered list and passes it to spawnBot. spawnBot builds the Player, registers it with
 * Game, places it at a team spawn point and adds it to bots. The isEnabled flag and the cBotSpawn
 * counter are shared by every path: destroyAllBots clears both, stops the coroutine and removes
 * every bot, and FixedUpdate steps the bots' brains only while the flag is set. Room events and
 * the component being disabled or re-enabled switch between spawning and teardown, and the kill
 * and flag methods report bot results to Game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {

	public class BotManager : MonoBehaviour {
		/// <summary>
		/// Singleton reference assigned in Awake.
		/// </summary>
		public static BotManager s;
		
		public bool dbMode = false;

		/// <summary>
		/// In Race mode Awake replaces this with one less than Game.totalRacers, so 4 racers give 3
		/// bots.
		/// </summary>
		public int totalBots = 4;
		public float botSpawnDelay = 1;

		public Transform blueSpawnTF;
		public Transform redSpawnTF;

		/// <summary>
		/// Values are 1-based, matching carPrefabs[carChoiceNum - 1] in spawnBot.
		/// </summary>
		public int forceCarChoiceNum = 0;  // 0 for no force.

		/// <summary>
		/// Checked both at the top of each spawn-loop pass and inside countEnemySpawn.
		/// </summary>
		public int maxSpawnCount = 0;  // maximum number of enemy SPAWNS, counted over entire match, after which we'll stop spawning new enemies;
									   // a value of 0 indicates NO maximum count;

		[HideInInspector] public int spawnCount = 0;
		/// <summary>
		/// Filled by spawnBot and replaced with an empty list by destroyAllBots; FixedUpdate and
		/// the targeting methods iterate it.
		/// </summary>
		[HideInInspector] public List<Player> bots;

		/// <summary>
		/// 1-based index of the bot being spawned. The spawn loop increments it, spawnBot reuses it
		/// as the bot's id, nickname number and race speed step, and destroyAllBots resets it to 0
		/// so the next run starts over.
		/// </summary>
		private int cBotSpawn;
		/// <summary>
		/// Set by startSpawnBots and spawnBot and cleared by destroyAllBots; destroyAllBots returns
		/// early while it is false, so repeated calls do nothing.
		/// </summary>
		private bool isEnabled;
		private Game g;
		
		/// <summary>
		/// Lets OnEnable restart spawning only after a real disable, not on the first enable.
		/// </summary>
		private bool wasDisabled;


		void Awake() {
			print ("BotManager.Awake()");
			g = Game.s;
			s = this;

			if (Game.playMode == PlayMode.Race)
				totalBots = Game.totalRacers - 1;

			print ("totalBots="+totalBots);
			// With no bots requested the manager starts disabled, so FixedUpdate and
			// destroyAllBots do nothing.
			isEnabled = (totalBots > 0);
		}
		
		public void otherPlayerJoinedRoom() {
			print ("otherPlayerJoinedRoom");
			destroyAllBots();
		}
		
		/// <summary>
		/// The isEnabled check keeps an empty room from starting a second spawn run while bots are
		/// already active.
		/// </summary>
		public void allPlayersLeftRoom() {
			if (isEnabled)
				return;
			
			print ("allPlayersLeftRoom");
			startSpawnBots();
		}
		
		void OnDisable() {
			wasDisabled = true;
			destroyAllBots();
		}
		void OnEnable() {
			if (wasDisabled)
				startSpawnBots();
			wasDisabled = false;
		}

		/// <summary>
		/// The coroutine is started by name so destroyAllBots can stop it with the same string.
		/// </summary>
		public void startSpawnBots() {
			print ("spawnBots");
			if (totalBots > 0) {
				isEnabled = true;
				StartCoroutine("spawnBots");
			}
		}

		IEnumerator spawnBots()
        {
            print("BotManger: spawnBots()  totalBots=" + totalBots);
            isEnabled = true;

            GameObject[] carPrefabs = GameData.s.settings.carPrefabs;
            // The bot count is capped to the number of carLevelOrder entries. With 4 bots and 6
            // cars, bots 1 to 4 read carLevelOrder indices 3, 2, 1, 0, so later bots step down the
            // order, clamped at 0.
            int difficultyLevel = totalBots;
            int totalCars = GameData.s.settings.carLevelOrder.Length;
            int carChoiceNum = 1;
            if (difficultyLevel > totalCars)
                difficultyLevel = totalCars;

            // The post-increment compares first, so cBotSpawn is 1 inside the first pass. It is
            // not reset here, so a restarted run continues numbering where the last one stopped.
            while (cBotSpawn++ < totalBots)
            {
                if (!isEnabled)
                    yield break;

                if (maxSpawnCount > 0 && spawnCount >= maxSpawnCount)  // have we already spawned maximum allowable number of enemies/bots?
                    yield break;

                // Each wait is counted from the previous spawn and grows with the index. With a
                // delay of 1, the waits are 1 to 2 s, 2 to 3 s, then 3 to 4 s.
                if (botSpawnDelay > 0)  // throttle bot spawn speed
                    yield return new WaitForSeconds(botSpawnDelay * cBotSpawn + Random.value * botSpawnDelay);

                // Rechecked after the wait because destroyAllBots may have run meanwhile.
                if (!isEnabled)
                    yield break;

                if (forceCarChoiceNum > 0)
                {
                    carChoiceNum = forceCarChoiceNum;
                }
                else
                {
                    if (totalCars <= 1)
                    {
                        carChoiceNum = 1;
                    }
                    else
                    {
                        int difficultyIndex = difficultyLevel - cBotSpawn;
                        if (difficultyIndex < 0) difficultyIndex = 0;
                        carChoiceNum = GameData.s.settings.carLevelOrder[difficultyIndex];
                    }

                    // You can't ride in a car that the player is trying to drive:
                    if (g.client && totalCars > 2)
                    {
                        // If the chosen car has the same typeNum as the client's car, the next
                        // number is used, wrapping past carPrefabs.Length back to 1; this happens
                        // only when more than two cars exist.
                        if (g.client.drivingCar != null && carPrefabs[carChoiceNum - 1].GetComponent<PlayerEntity>().typeNum == g.client.drivingCar.typeNum)
                        {
                            carChoiceNum++;
                            if (carChoiceNum > carPrefabs.Length)
                                carChoiceNum -= carPrefabs.Length;
                        }
                    }
                }
                // Every coroutine-spawned bot joins the client's enemy team.
                spawnBot(carChoiceNum, g.client.enemyTeamName);
            }
        }

		public Player spawnBot(int carChoiceNum, string teamAssignment, Transform botSpawnTF=null) {
			// Set here too, so FixedUpdate steps a bot spawned directly rather than through the
			// coroutine.
			isEnabled = true;
			GameObject botObj = Instantiate(GameData.s.settings.carPrefabs[carChoiceNum-1]);
			Player botPlayer = botObj.AddComponent<Player>();
			botPlayer.init(false, cBotSpawn, cBotSpawn, carChoiceNum, true);
			botPlayer.nickname = "Bot " + cBotSpawn;
			botPlayer.assignTeam( teamAssignment, true );
			g.addOtherPlayer(botPlayer);

			// With no spawn point given, a bot is placed by team name. If that name is "blue" it
			// goes to redSpawnTF, otherwise to blueSpawnTF.
			if (botSpawnTF == null) {
				if (g.client)
					botSpawnTF = (g.client.enemyTeamName == "blue" ? redSpawnTF : blueSpawnTF);
				else
					botSpawnTF = (botPlayer.teamName == "blue" ? redSpawnTF : blueSpawnTF);
			}

			PlayerEntity botEntity = botPlayer.curEntity;
			botEntity.initPos(botSpawnTF);

			// Race bots get faster with their index: bot 3 gets baseBotSpeedCoef + 3 ×
			// botSpeedSeparation.
			if (Game.playMode == PlayMode.Race && botPlayer.drivingCar) {
				botPlayer.drivingCar.isRaceBot = true;
				botEntity.botBrain.speedCoef = GameManagerRace.s.baseBotSpeedCoef + cBotSpawn * GameManagerRace.s.botSpeedSeparation;
			}

			botEntity.botBrain.id = cBotSpawn;
			// Only bot 1 in dbMode keeps a working car camera; every other bot's camera component
			// is destroyed.
			if (cBotSpawn == 1 && dbMode)
				botPlayer.curEntity.carCam.init();
			else
				Destroy(botPlayer.curEntity.carCam);

			bots.Add(botPlayer);

			// The return value is ignored, so the cap on spawns is enforced by the check in the
			// spawn loop.
			if (botPlayer.isEnemy) {
				countEnemySpawn(botPlayer);
			}

			return botPlayer;
		}
		
		/// <summary>
		/// With maxSpawnCount 5 and spawnCount 5 it returns false without counting. With
		/// maxSpawnCount 0 it always counts and returns true.
		/// </summary>
		public bool countEnemySpawn(Player playerBot) {
			// this returns (true) if a new spawn is allowed, and (false) if spawn limit has been reached;
			if (spawnCount < maxSpawnCount || maxSpawnCount==0) {
				spawnCount ++;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Only enemy bots without a target building switch to hunting victims.
		/// </summary>
		public void allAvailableBotsTargetVictims() {
			foreach (Player p in bots) {
				if (p.isEnemy && p.curEntity.botBrain.targetBuilding==null)
					p.curEntity.botBrain.intendTargetVictim();
			}
		}
		
		public void allEnemyBotsTargetClient(float _permaAnger=0) {
			print ("allBotsTargetPlayer()");
			foreach (Player p in bots) {
				if (p.isEnemy)
					p.curEntity.botBrain.intendTargetClient(_permaAnger);
			}
		}
		
		/// <summary>
		/// Stops the coroutine before iterating so no new bot is added during teardown.
		/// </summary>
		void destroyAllBots() {
			if (!isEnabled)
				return;
			
			print ("destroyAllBots!");
			isEnabled = false;

			StopCoroutine("spawnBots");
			foreach (Player botPlayer in bots) {
				if ( botPlayer.curEntity.flagAttached ) {
					print ("EXITING player was carrying flag, so we must now cleanup the flag for him!");
					// A bot carrying a flag clears the room's flag-owner property for its enemy
					// team first.
					g.client.netPlayer.updateRoomPropFlagOwner( botPlayer.enemyTeamName, null );
                }
				// The bot is killed as a suicide, unregistered from Game and ejected from its car
				// if allowed, and then its entity object is destroyed.
				botPlayer.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
				g.removeOtherPlayer( botPlayer );
				if (botPlayer.drivingCar && botPlayer.canExitCar)
					botPlayer.drivingCar.ejectPlayer();
				if (botPlayer.curEntity)
					Destroy( botPlayer.curEntity.gameObject );
			}
			// A fresh list and a zero counter let the next spawn run number bots from 1 again.
			bots = new List<Player>();
			cBotSpawn = 0;
		}
		
		/// <summary>
		/// Credits the killer with the kill, XP and a team kill, then resets the killed player's
		/// per-life counters. The kill is announced only during Battle, and the game manager is
		/// notified when the client was the victim.
		/// </summary>
		public void botKillWon(Player playerKiller, Player playerKilled) {
			print ("botKillWon!");
			PlayerEntity killer = playerKiller.curEntity;
			PlayerEntity killed = playerKilled.curEntity;
			killer.player.killsWon ++;
			print (killer.player.nickname + " killsWon=" + killer.player.killsWon);

			// give xp earned to player:
			int xpEarned = killed.getXPEarnedForKill(killer);
			killer.player.addXPearned(xpEarned);
			g.addTeamKill(playerKiller.teamNameEnum);
			
			// clear killed player vars:
			killed.player.dmgLocalPlayerCaused = 0;
			killed.player.secsSinceKilled = 0;
			killed.player.killedHoldingFlag = false;
			
			// The verb changes when the killed player is the client.
			string plural = (killed.player.isClient ? "were" : "was");
			string killStr = killed.player.nickname + " " + plural + " killed by " + killer.player.nickname + "!  +1 " + killer.player.teamName+ " Team!";
			print (killStr);
			if (g.gameState == GameState.Battle)
				g.inform(killStr, 2);

			if (playerKilled == g.client) {
				g.gameManager.botKill( killer.player, g.client);
			}
		}

		/// <summary>
		/// Ignored outside Battle; the message names the client's team flag as the one grabbed.
		/// </summary>
		public void flagGrab(Flag flag, PlayerEntity botCurEntity) {
			if (g.gameState != GameState.Battle) {
				print ("OOPS! flagGrab() called but we are not in Battle mode yet!");
				return;
			}
			string flagGrabStr = botCurEntity.player.nickname + " grabbed " + g.client.teamName + " flag!";
			g.inform (flagGrabStr, 1);
		}

		/// <summary>
		/// Ignored once in Results. Otherwise it announces the capture, records the winning team,
		/// increments that team's flag count and awards XP.
		/// </summary>
		public void flagWon(PlayerEntity botCurEntity) {
			if (g.gameState == GameState.Results)
				return;

			Player botPlayer = botCurEntity.player;
			string flagWinStr = botPlayer.nickname + " captured the flag! +1 " + botPlayer.teamName + " Team!";
			g.inform (flagWinStr, 5);

			g.winningTeam = botPlayer.teamName;
			g.flagCaptured(botPlayer.curEntity);
			if (g.winningTeam == "red")
				g.teamRedFlags ++;
			else if (g.winningTeam == "blue")
				g.teamBlueFlags ++;
			g.updateTeamStats();

			// give xp earned to player:
			int totalEnemies = g.getTeamEnemies(botPlayer).Length;
			// XP is floor(flagWinBonusCoef × (enemies + 1)), then rounded after scaling by the
			// distance coefficient times distBetweenBases. A coefficient of 10 with 3 enemies
			// gives 40, and a distance factor of 0.01 × 200 doubles it to 80.
			int xpEarned = Mathf.FloorToInt(Game.flagWinBonusCoef * (totalEnemies+1));
			xpEarned = Mathf.RoundToInt(xpEarned * Game.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases);
			botPlayer.addXPearned(xpEarned);
			botPlayer.damageICausedSinceCapture = 0;
		}

#region bots

		/// <summary>
		/// Advances every bot's brain once per physics step while spawning is enabled.
		/// </summary>
		void FixedUpdate() {
			if (!isEnabled)
				return;
			
			foreach (Player botPlayer in bots) {
				botPlayer.curEntity.botBrain.fixStepBot();
			}
		}

#endregion

	}

}
