using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Zalritor {
    public class mgNetPlayer : Photon.MonoBehaviour {

        public string avatarConfig = string.Empty;

        public MTAvatar avatar;
        public bool avatarEnabled;

        private float teleportPosThreshold = 300f;
        private Player player;
        private mgCar drivingCar;
        private Game g;

        private Vector3 correctPlayerPos = Vector3.zero;
        private Vector3 prevCorrectPlayerPos = Vector3.zero;
        private Quaternion correctPlayerRot = Quaternion.identity;
        private Vector3 correctPlayerVel = Vector3.zero;            // We lerp towards this
        private Vector3 correctPlayerAngularVel = Vector3.zero;     // We lerp towards this
        private Quaternion prevCorrectPlayerRot = Quaternion.identity;

        [HideInInspector]
        public Vector3 correctAimPos = Vector3.zero;

        private float correctThrottle, correctEngineThrottle, correctSteer;
        private bool correctTurboActive;

        private static int soloFlagCaptures;
        private float timeSinceLastFlagWon;

        private void Awake() {
            g = Game.s;
            PhotonNetwork.sendRate = 5;
            PhotonNetwork.sendRateOnSerialize = 5;
            player = GetComponent<Player>();
        }

        private void OnPhotonInstantiate(PhotonMessageInfo info) {
            print("OnPhotonInstantiate:" + info.ToString());
            print("info.sender.ID=" + info.sender.ID);
            print("photonView.owner.ID=" + photonView.owner.ID);
            print("chosenCarNum=" + (string)photonView.owner.CustomProperties["chosenCarNum"]);
            int chosenCarNum = int.Parse((string)photonView.owner.CustomProperties["chosenCarNum"]);
            bool isClient = false;
            bool isMine = photonView.isMine;

            if (photonView.GetComponent<PhotonView>().instantiationData != null)
                if (photonView.GetComponent<PhotonView>().instantiationData.Length >= 2) {
                    // instantiation data field may make this redundant...
                    chosenCarNum = (int)photonView.GetComponent<PhotonView>().instantiationData[1];
                }

            if (BotManager.s && !isMine)
                BotManager.s.otherPlayerJoinedRoom();

            player.init(isMine, photonView.viewID, photonView.owner.ID, chosenCarNum, isClient);
            drivingCar = player.drivingCar;
            teleportPosThreshold = 40f;
            if (drivingCar && drivingCar.carType == CarType.Jet)
                teleportPosThreshold = 300f;

            if (g.gameManager == null) {
                print("WARNING: g.gameManager==null .. trying PhotonNetwork.LeaveRoom() and LoadLevel(Splash) ");
                if (PhotonNetwork.room != null)
                    PhotonNetwork.LeaveRoom();
                if (Application.loadedLevelName != "Splash")
                    SceneManager.LoadScene("Splash");
                return;
            }

            if (PhotonNetwork.SendMonoMessageTargets == null) {
                PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
            }
            print("SendMonoMessageTargets ADD: " + player.gameObject + "COUNT=" + PhotonNetwork.SendMonoMessageTargets.Count);
            PhotonNetwork.SendMonoMessageTargets.Add(player.gameObject);

            readInitPlayerProps();
            string teamName;

            if (Game.playMode == PlayMode.Arena && !photonView.isMine) {
                teamName = player.teamName;
                print("assignTeam teamName=" + teamName);
                player.assignTeam(teamName);
                if (g.client != null)
                    player.assignIsEnemy();

                // Do not set driving ID to the player with the same ID of the car he's sitting in!!!
                // (This overrides car.getPlayerDriving() of the owner permission when some internal boolean is false!)
                if (photonView.owner.CustomProperties["car.netcar.drivingCarID"] != null) {
                    drivingCar.netcar.drivingCarID = int.Parse((string)photonView.owner.CustomProperties["car.netcar.drivingCarID"]);
                    if (drivingCar.netcar.drivingCarID > 0) {
                        g.carManager.insertPlayer(drivingCar.netcar.drivingCarID, photonView.viewID);
                    }
                }
            }// -- if not playMode==arena

            // Add all remote players to our other players list.. which will be looped for world action
            if (!player.isClient) {
                print("OnPhotonInstantiate() > addOtherPlayer: " + player.nickname + ":" + player.actorID);
                g.addOtherPlayer(player);
            }

            gameObject.name += photonView.viewID;
            if (photonView.owner.CustomProperties["login"] != null)
                player.isAdmin = (((string)photonView.owner.CustomProperties["login"]) == "siteadmin");

            avatarConfig = string.Empty;

            // Save my avatarConfig to my prefs....
            if (avatarEnabled && g.isInGarage)
                avatarConfig = getLocalAvatarConfig();

            if (!photonView.isMine) {
                if (photonView.owner.CustomProperties["avatarConfig"] != null) {
                    avatarConfig = (string)photonView.owner.CustomProperties["avatarConfig"];
                } else {
                    // NO_AVATARCONFIGURATION
                    avatarConfig = getRndAvatarConfig();
                }
            }

            // If the flag is owned then configure the player/flag for that
            string flagOwnerPhotonID = (string)PhotonNetwork.room.CustomProperties["flagOwner_" + player.enemyTeamName];
            if (flagOwnerPhotonID != null && flagOwnerPhotonID.Length > 0) {
                if (flagOwnerPhotonID == ("" + player.photonID)) {
                    // This player is the flag-owner! Make sure it sticks to this tank..
                    Flag enemyFlag = g.getFlagNamed(player.enemyTeamName);
                    enemyFlag.attachTo(player.curEntity);
                    player.curEntity.flagAttached = enemyFlag;
                    print("As i enter room, i see the enemy flag attached to :" + player.nickname);
                }
            }

            if (Game.upgradesEnabled && photonView.owner.CustomProperties["upgrades"] != null) {
                player.curEntity.assignUpgrades(phpLogin.getUpgradesList((string)photonView.owner.CustomProperties["upgrades"]));
            }

            // If I am the master, just update everyone for lobby display... a new player has joined.
            if (PhotonNetwork.isMasterClient)
                g.gameManager.roomNicknames_updateForLobby();

        }

        private void readInitPlayerProps() {

            player.nickname = (string)photonView.owner.CustomProperties["nickname"];
            print(player + "read nickname: " + player.nickname);
            player.teamName = (string)photonView.owner.CustomProperties["teamName"];

            if (!player.isClient) {
                if (photonView.owner.CustomProperties["xp"] != null) {
                    int readLevel = int.Parse((string)photonView.owner.CustomProperties["xp"]);
                    player.assignLevel(readLevel);
                } else {
                    Debug.LogError("WARNING: xp is missing from props!");
                    player.assignLevel(0);
                }
                player.killsWon = int.Parse((string)photonView.owner.CustomProperties["killsWon"]);
                player.flagsWon = int.Parse((string)photonView.owner.CustomProperties["flagsWon"]);
                player.addXPearned(int.Parse((string)photonView.owner.CustomProperties["xpEarned"]));
            } else {
                player.assignLevel(phpLogin.curXP);
            }
        }

        public void readBattleResultProps() {
            // We only need level to be updated for name when BattleResult.
            int readLevel = int.Parse((string)photonView.owner.CustomProperties["xp"]);
            player.assignLevel(readLevel);

            // Also read their earned XP.
            player.assignXPearned(int.Parse((string)photonView.owner.CustomProperties["xpEarned"]));
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer _photonPlayer) {
            Player _player = g.getPlayerWithActorID(_photonPlayer.ID);

            if (_player != null) {

                if (_player.curEntity.flagAttached) {
                    print("EXITING player was carrying flag, so we must now cleanup the flag for him!");
                    updateRoomPropFlagOwner(_player.enemyTeamName, null);
                }
                PhotonNetwork.SendMonoMessageTargets.Remove(_player.gameObject);
                print("REMOVED: SendMonoMessageTargets: " + _player.gameObject + "COUNT=" + PhotonNetwork.SendMonoMessageTargets.Count);


                // Suicide this player
                _player.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);

                g.removeOtherPlayer(_player);

                if (_player.drivingCar != null) {
                    // If the player has already gotten INTO the car, eject him so his player reference is freed from the car/controller.
                    if (_player.canExitCar)
                        _player.drivingCar.ejectPlayer();

                    // Eject or not, destroy the car. A null player means the car is empty...
                    Destroy(_player.drivingCar.gameObject);
                }

                // If they left, we take away the curEntity associated with them regardless...
                Destroy(_player.curEntity.gameObject);

                // If I am the master, just update everyone for lobby display... a player has left.
                if (PhotonNetwork.isMasterClient)
                    g.gameManager.roomNicknames_updateForLobby();
            }

            // If i'm the host of the arena without any other players, let the bot manager know its time to clean up.
            if (BotManager.s && g.client && g.otherPlayers.Count == 0) {
                BotManager.s.allPlayersLeftRoom();
            }

        }


        private string getLocalAvatarConfig() {
            if (PlayerPrefs.GetString(MTAvatar.prefName).Length == 0) {
                print("GET RANDOM!");
                return getRndAvatarConfig();
            }
            return PlayerPrefs.GetString(MTAvatar.prefName);
        }

        public static string getRndAvatarConfig() {
            int num = UnityEngine.Random.Range(1, 9);
            switch (num) {
                case 1: return "male|eyes|male_eyes_blue|face|male_face-2|hair|male_hair-1_blond|pants|male_pants-1_green|shoes|male_shoes-1_black|top|male_top-2_orange";
                case 2: return "male|eyes|male_eyes_brown|face|male_face-1|hair|male_hair-1_orange|pants|male_pants-2_blue|shoes|male_shoes-1_black|top|male_top-1_blue";
                case 3: return "male|eyes|male_eyes_green|face|male_face-1|hair|male_hair-2_blond|pants|male_pants-2_purple|shoes|male_shoes-2_red|top|male_top-1_pink";
                case 4: return "male|eyes|male_eyes_green|face|male_face-2|hair|male_hair-1_blond|pants|male_pants-1_blue|shoes|male_shoes-1_black|top|male_top-2_gray";

                case 5: return "female|eyes|female_eyes_green|face|female_face-1|hair|female_hair-1_brown|pants|female_pants-1_dark|shoes|female_shoes-1_blue|top|female_top-1_blue";
                case 6: return "female|eyes|female_eyes_green|face|female_face-2|hair|female_hair-2_cyan|pants|female_pants-2_orange|shoes|female_shoes-2_yellow|top|female_top-2_orange";
                case 7: return "female|eyes|female_eyes_brown|face|female_face-2|hair|female_hair-1_brown|pants|female_pants-1_green|shoes|female_shoes-1_yellow|top|female_top-1_pink";
                case 8: return "female|eyes|female_eyes_brown|face|female_face-1|hair|female_hair-1_red|pants|female_pants-2_black|shoes|female_shoes-2_blue|top|female_top-2_green";
            }

            return string.Empty;
        }

        public void updateGameStateRoomProp(GameState newGameState) {
            // MasterClient should broadcast the gameState of the room.....

            if (PhotonNetwork.isMasterClient) {
                if (newGameState == GameState.FlagCaptured) {
                    // The captured state is different, it is actually the very END, but we dont want to share this
                    // because our respawns are handled by the players themselves... we restart at Battle right after telling the player "FlagCaptured!"
                    print("--NEW:isMasterClient:  do not update room props for FlagCaptured mode");
                } else {
                    g.gameManager.setMyRoomProp("curGameState", (int)newGameState);
                }
            }
        }

        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // IMPORTANT: player is always set...
            // no need to refresh the drivingCar reference every frame, cuz its set after each new Player is setup.
            drivingCar = player.drivingCar;

            if (stream.isWriting) {
                if (drivingCar != null) {
                    stream.SendNext(drivingCar.tf.position);
                    stream.SendNext(drivingCar.tf.rotation);
                    stream.SendNext(drivingCar.rb.angularVelocity);
                    stream.SendNext(drivingCar.rb.velocity);
                    stream.SendNext(drivingCar.gun.aimPos);
                    stream.SendNext(drivingCar.throttle);
                    stream.SendNext(drivingCar.engineThrottle);
                    stream.SendNext(drivingCar.steer);
                    stream.SendNext(drivingCar.turboActive);
                } else {
                    stream.SendNext(player.curEntity.tf.position);
                    stream.SendNext(player.curEntity.tf.rotation);
                    stream.SendNext(player.curEntity.rb.angularVelocity);
                    stream.SendNext(player.curEntity.rb.velocity);
                    stream.SendNext(player.curEntity.gun.aimPos);
                }
            } else {
                correctPlayerPos = (Vector3)stream.ReceiveNext();
                correctPlayerRot = (Quaternion)stream.ReceiveNext();
                correctPlayerAngularVel = (Vector3)stream.ReceiveNext();
                correctPlayerVel = (Vector3)stream.ReceiveNext();
                correctAimPos = (Vector3)stream.ReceiveNext();

                if (drivingCar != null) {
                    correctThrottle = (float)stream.ReceiveNext();
                    correctEngineThrottle = (float)stream.ReceiveNext();
                    correctSteer = (float)stream.ReceiveNext();
                    correctTurboActive = (bool)stream.ReceiveNext();
                }

                updateNetPlayer();
            }
        }

        private void updateNetPlayer() {
            if (Game.isSinglePlayer || player.isBot)
                return;

            if (photonView == null || photonView.isMine)
                return;

            if (player.isInCar && (!drivingCar.isActive)) {
                correctPlayerPos = (player.teamNameEnum != TeamName.Blue) ? Game.s.baseRed.transform.position + Vector3.down * 1000 : Game.s.baseBlue.transform.position + Vector3.down * 1000;
            }

            if (player.isInCar) {
                if (!drivingCar.rb.isKinematic) {
                    drivingCar.rb.velocity = correctPlayerVel;
                    drivingCar.rb.angularVelocity = correctPlayerAngularVel;
                }

                drivingCar.throttle = correctThrottle;
                drivingCar.engineThrottle = correctEngineThrottle;
                drivingCar.muTurboActive = correctTurboActive;
                drivingCar.steer = correctSteer;
                drivingCar.gun.aimPos = correctAimPos;

            } else {
                if (!player.curEntity.rb.isKinematic) {
                    player.curEntity.rb.velocity = correctPlayerVel;
                    player.curEntity.rb.angularVelocity = correctPlayerAngularVel;
                }
            }
        }

        private void FixedUpdate() {
            if (player.isClient || player.isBot)
                return;
            // ^^^ NOTE: For assigning positions we use FixedUpdate (CPU Frames = physics frames) instead of network view update rate, because it is much more accurate.

            PlayerEntity _curEntity = player.curEntity;

            float dist = Vector3.Distance(_curEntity.tf.position, correctPlayerPos);
            // RIGIDBODY CORRECTION:
            if (dist < teleportPosThreshold) {
                _curEntity.tf.position = Vector3.Lerp(_curEntity.tf.position, correctPlayerPos, Time.deltaTime);
            } else {
                _curEntity.tf.position = correctPlayerPos;
            }

            if ((Quaternion.Angle(_curEntity.tf.rotation, correctPlayerRot) < 45)) {
                _curEntity.tf.rotation = Quaternion.Lerp(_curEntity.tf.rotation, correctPlayerRot, Time.deltaTime * 2f);
            } else {
                _curEntity.tf.rotation = correctPlayerRot;
            }
        }

        // !!!!!!!!!!!!!!!!!!!!!!!!!   ACTIONS             !!!!!!!!!!!!!!!!!!   !!!!!!!!!!!!!!!!!!!
        public void updateRoomPropFlagOwner(string flagName, Player grabPlayer) {
            print(flagName + " updateFlagOwner: " + grabPlayer);
            if (grabPlayer) {
                print("grabPlayer: " + grabPlayer.nickname + ":" + grabPlayer.photonID);
                PhotonNetwork.room.CustomProperties["flagOwner_" + flagName] = "" + grabPlayer.photonID;
            } else {
                // If grabPlayer is null then clear the flag owner ID
                PhotonNetwork.room.CustomProperties["flagOwner_" + flagName] = "";
            }
            // This next call syncs the room custom properties that we modified above... (we need to do this after updating the local copy).
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }

        public void flagGrab() {
            if (g.gameState != GameState.Battle) {
                print("OOPS! flagGrab() called but we are not in Battle mode yet!");
                return;
            }

            // Inform huds, cuz we wont be getting our own RPC!
            string msg = g.client.nickname + " grabbed " + g.client.enemyTeamName + " flag!";
            g.inform(msg);

            if (!Game.isSinglePlayer) {
                // NEW: Set the grabber photonID reference in our ROOM so others (including new players) will know who is the grabber of which flag at any time
                print("(localPlayer) flagGrab: updateRoomPropFlagOwner!");
                updateRoomPropFlagOwner(g.client.enemyTeamName, g.client);

                // Now let everyone else know that we grabbed the flag...
                print("flagGrab() inform others I grabbed flag.. g.player.photonID=" + g.client.photonID);
                photonView.RPC("RPCflagGrab", PhotonTargets.Others, g.client.photonID, msg);
            }
        }

        private float timeOfLastFlagWon = 0f;
        public void flagWon() {
            if (g.gameState == GameState.Results)
                return;

            // Suppress duplicate WinFlag transmissions (shouldn't happen)
            float dt = Time.time - timeOfLastFlagWon;
            if (dt < 4f) {
                print("!!!!!!!!!!!!!!   CHEATER   !!!!!!!!!!!!!!!!!!!");
                return;
            }
            timeOfLastFlagWon = Time.time;

            // Inform huds, update red/blue team flag counter on game mgr
            string msg = g.client.nickname + " captured the flag! +1 " + g.client.teamName + " Team!";
            photonView.RPC("RPCflagWon", PhotonTargets.Others, g.client.photonID, msg);
            g.inform(msg, 5);

            g.winningTeam = g.client.teamName;
            g.flagCaptured(g.client.curEntity);
            if (g.winningTeam == "red")
                g.teamRedFlags++;
            else if (g.winningTeam == "blue")
                g.teamBlueFlags++;
            g.updateTeamStats();

            // The winning player saves his win count, other players will honor the flagsWon via the room property "flagOwner_"+_flagName...
            g.gameManager.setMyCustomProp("flagsWon", "" + g.client.flagsWon);

            int numEnemies = g.getTeamEnemies(g.client).Length;

            // Bot game's always outnumber players, adjust the reward for capturing the flag so bot games don't keep leveling me rediculously!
            int numOSkill = numEnemies;
            if (BotManager.s && BotManager.s.bots.Count > 0) {
                print("numEnemies=" + numOSkill);
                numOSkill = Mathf.Clamp(numOSkill, 1, Mathf.FloorToInt(BotManager.s.bots.Count * 0.5f));
                print("BOT Adjusted numEnemies=" + numOSkill);
            }

            int xpFlag = Mathf.FloorToInt(Game.flagWinBonusCoef * (numOSkill + 1));
            xpFlag = Mathf.RoundToInt(xpFlag * Game.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases);
            xpFlag = Mathf.RoundToInt(xpFlag * GameData.s.settings.earnXPcoef);
            g.client.addXPearned(xpFlag);
            g.gameManager.informKillTexture(Mathf.FloorToInt(xpFlag * Game.xpCoef), "Flag");

            // Reset my damage caused since the capture began.
            g.client.damageICausedSinceCapture = 0;
        }

        [PunRPC]
        void RPCshowFireAim(int playerFiring_photonID, Vector3 _aimPos) {
            // We might want to ignore it if player is too far away...
            // otherwise .. 20 players sharing 100 rounds a second == god awful.
            PlayerEntity playerFiring = g.getPlayerWithPhotonID(playerFiring_photonID).curEntity;
            float reciprocity = playerFiring.distToCam;
            float dotAim = 0f;
            if (g.client != null) {
                Vector3 fireVec = playerFiring.gun.aimPos - playerFiring.tf.position;
                Vector3 fireVecNormed = fireVec.normalized;
                Vector3 camVec = g.client.tf.position - playerFiring.tf.position;
                Vector3 camVecNormed = camVec.normalized;
                dotAim = Vector3.Dot(fireVecNormed, camVecNormed);
                if (playerFiring.player.teamName == g.client.teamName) {
                    reciprocity *= 2;
                }
            }

            bool debug = false;
            if (reciprocity < 6000) {
                if (reciprocity > 250) {
                    // BAD SHOT
                    if (dotAim < 0.1f && ((Time.time - playerFiring.gun.timeOfLastShowFire) < reciprocity * 0.0006f)) {
                        return;
                    } else if (dotAim < 0.3f) {
                        if (debug) print("BAD AIM!");
                        if ((Time.time - playerFiring.gun.timeOfLastShowFire) < reciprocity * 0.0004f) {
                            return;
                        }
                    } else {
                        if (debug) print("GOOD AIM!");
                        if ((Time.time - playerFiring.gun.timeOfLastShowFire) < reciprocity * 0.0002f) {
                            return;
                        }
                    }
                } else {
                    // Really close! Display the shot unless it points away.
                    if (dotAim < -0.1f) {
                        if (debug) print("VERY close, but TERRIBLE shot!");
                        return;
                    } else {
                        if (debug) print("VERY CLOSE! Show Bullet!");
                    }
                }
                if (debug) print("RPCshowFire:" + playerFiring.name);
                playerFiring.gun.showFire(_aimPos);
            } else {
                if (debug) print("RPCShowFIre:" + playerFiring.name + " ignoring distance:" + reciprocity);
            }
        }

        public void showFireAim(Vector3 _aimPos) {
            // The room object may not be set yet.
            if (PhotonNetwork.room == null) {
                return;
            }
            if (Game.isSinglePlayer || Game.netOff || PhotonNetwork.room.PlayerCount <= 1)
                return;
            photonView.RPC("RPCshowFireAim", PhotonTargets.Others, g.client.photonID, _aimPos);
        }

        [PunRPC]
        void RPCflagGrab(int carPhotonID, string msg) {
            // The masterClient or some other RPC target told me another client grabbed the enemy flag...
            if (object.Equals(g.gameState, GameState.Battle)) {
                g.inform(msg);
            }
            Player grabPlayer = g.getPlayerWithPhotonID(carPhotonID);
            // This is necessary for hud displaying..
            print("another player informs me: RPCflagGrab>grabPlayer=" + grabPlayer + "  ID=" + carPhotonID);

            if (grabPlayer) {
                Flag flag = GameObject.Find("flag-" + grabPlayer.enemyTeamName).GetComponent<Flag>();

                // In case my flagAttached is mistakenly still attached from before (usually after an attack)
                if (player.drivingCar.flagAttached == flag) {
                    print("OOPS! I thought I had this flag! " + player.drivingCar.flagAttached.name + " == " + flag.name);
                    player.drivingCar.flagAttached.drop();
                }
                flag.attachTo(grabPlayer.drivingCar);                       // This makes the flag stick to the player's car.
                grabPlayer.drivingCar.flagAttached = flag;       // This reference helps the carSpecs know what flag is with the car.
            } else {
                Debug.LogError("OOPS! flag grabber photonID is missing!");
            }
        }

        //===== RACE =========================================
        //====================================================

        [PunRPC]
        void RPCrankWon(string rankWonCarName, double elapsedTime) {
            print("MasterClient=> RPCrankWon: " + rankWonCarName + " ... elapsedTime:" + elapsedTime);
            if (elapsedTime < g.elapsedTime) {
                print("WARNING! cheater? MasterClient=> RPCrankWon: time discrepancy=" + (g.elapsedTime - elapsedTime));
                // catch the really lousy cheaters (that just put the time really low to secure a win...)
                if (g.elapsedTime - elapsedTime > 3) {
                    elapsedTime = g.elapsedTime;
                }
            }
            if (g.gameManager.prevRankTime <= elapsedTime) {
                print("RPCrankWon=> WARNING: prevRankTime<elapsedTime for this player! (ADJUSTING) " + rankWonCarName);
                // Adjust their rank time by (0.1)sec
                elapsedTime = g.gameManager.prevRankTime - 0.1;
            }

            Game.rankCount++;
            photonView.RPC("RPCrankWonInform", PhotonTargets.All, int.Parse(rankWonCarName), Game.rankCount, elapsedTime);
            print("XXXX CALL:RPCrankWonInform: " + rankWonCarName + ":  Game.rankCount=" + Game.rankCount + ":" + elapsedTime);
        }

        [PunRPC]
        void RPCrankWonInform(int rankWonCarPhotonID, int rankNum, double elapsedTime) {
            print("XXXX RPCrankWonInform:" + rankWonCarPhotonID + ":" + rankNum + ":" + elapsedTime);
            if (rankNum > Game.rankCount) {
                Game.rankCount = rankNum;
                print("Synced Game.rankCount=" + Game.rankCount);
            }

            mgCar carWon = (g.getPlayerWithPhotonID(rankWonCarPhotonID) ?? g.getAllPlayers().Find(p => p.photonID == rankWonCarPhotonID)).drivingCar; //bots too
            carWon.rankWon = rankNum;
            carWon.rankWonElapsedTime = elapsedTime;

            print("---RPCrankWonInform-----------");
            print("rankWonCarPhotonID:" + rankWonCarPhotonID);
            print("rankWon:" + carWon.rankWon);
            print("rankWonElapsedTime:" + carWon.rankWonElapsedTime);

            if (g.client != null && carWon.player.isClient) {
                // Set local props and save them to profile for more
                g.gameManager.setMyCustomProp("rankWonElapsedTime", "" + elapsedTime);
                g.gameManager.setMyCustomProp("rankWon", "" + rankNum);
                g.gameManager.saveClientXP();
                print("-- ADDED HONOR POINTS --");
                print("TODO: update the player's clock display to the now adjusted, authoritated elapsed time");
            } else {
                string rankWord = string.Empty;
                switch (rankNum) {
                    case 1: rankWord = "1st"; break;
                    case 2: rankWord = "2nd"; break;
                    case 3: rankWord = "3rd"; break;
                    default: rankWord = rankNum + "th"; break;
                }
                string msg = carWon.player.nickname + " finished " + rankWord + " place!";
                g.inform(msg, 4);
            }
            g.gameManager.sortThePlayerList();
        }

        [PunRPC]
        void RPCstartRace() {
            print("RPCstartRace()");
            GameManagerRace gmr = g.gameManager as GameManagerRace;
            gmr.StartRace();
        }

        //====================================================
        [PunRPC]
        void RPCflagWon(int winningCarPhotonID, string msg) {
            // RECENT UPDATE: as a result of checkpoint-based bots and multiple CPU races, FlagWon was happening on AI CPUs turning them EVIL!
            // (because this code got called anyway on everyone else in the room) Course that made the game lose!
            // If i was the winning player, ignore this command as the Client already did all this.
            // Actually.. make this a double protection and suppress:

            float dt;

            if (timeSinceLastFlagWon != 0f) {
                dt = Time.time - timeSinceLastFlagWon;
                if (dt < 4f) {
                    print("This might be a CHEATER! (IGNORING)");
                    return;
                }
            }
            timeSinceLastFlagWon = Time.time;

            mgCar carWon = g.getPlayerWithPhotonID(winningCarPhotonID).drivingCar;
            if ((g.client != null) && carWon.player.isClient) {
                print("WARNING: receiving RPCflagWon, but i am the winner!  ABORTing");
                return;
            }

            g.inform(msg, 5);
            g.winningTeam = carWon.player.teamName;
            g.flagCaptured(carWon);

            // Flag winning XP has suppressed player for a while...
            if (g.client != null) {
                if (g.winningTeam == g.client.teamName) {
                    // XP flag bonus = float damage caused since flag capture begins (so everyone in the game gets a fair share)
                    int captureAssistXP = Mathf.FloorToInt(g.client.damageICausedSinceCapture * 2f);
                    print("--->g.player.damageICausedSinceCapture=" + g.client.damageICausedSinceCapture);
                    print("--->xpShareFlagBonus>>>captureAssistXP=" + captureAssistXP);
                    // Gotta limit it by the distance of half of the kill XP since its guarranteed these players just got a kill-based AND flag-capture XP.
                    int limitBonus = Mathf.FloorToInt(Game.flagWinBonusCoef * (g.getTeamEnemies(g.client).Length + 1) * 0.5f);
                    if (captureAssistXP > limitBonus) {
                        print("--->captureAssistXP is bigger than half the winner's earning.  Clamping to:" + limitBonus);
                        captureAssistXP = limitBonus;
                    }
                    if (captureAssistXP >= 10) {
                        g.client.addXPearned(captureAssistXP);
                        g.gameManager.informKillTexture(Mathf.FloorToInt(captureAssistXP * Game.xpCoef), "Flag");
                    }
                }
            }
            if (g.client) {
                g.client.damageICausedSinceCapture = 0;
            }
            if (g.winningTeam == "red")
                g.teamRedFlags++;
            else if (g.winningTeam == "blue")
                g.teamBlueFlags++;
            g.updateTeamStats();
        }

        [PunRPC]
        void RPCdoDamage(int carPhotonID1, int carPhotonID2, float dmg, Vector3 relativePos, PhotonMessageInfo info) {
            if (carPhotonID1 == carPhotonID2)
                return;

            Player playerKiller = g.getPlayerWithPhotonID(carPhotonID1);
            Player playerKilled = g.getPlayerWithPhotonID(carPhotonID2);
            if (playerKiller == null || playerKilled == null) {
                Debug.Log("Warning:  a Player is missing! -> " + playerKiller + "  ID:" + carPhotonID1 + "  [][][]  " + playerKilled + "   ID:" + carPhotonID2);
                return;
            }
            PlayerEntity pentityKiller = playerKiller.curEntity;
            PlayerEntity pentityDamaged = playerKilled.curEntity;
            if (pentityKiller == null || pentityDamaged == null) {
                Debug.Log("Warning:  a PlayerEntity is missing! -> " + pentityKiller + ":" + pentityDamaged);
                return;
            }

            if (pentityDamaged.isActive == false) {
                print("pentityDamaged is NOT active (Ignoring Damge)");
                return;
            }

            // str8 killing code...
            if (g.client != null && pentityDamaged.player.isClient && g.client.isActive) {
                pentityDamaged.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
                g.client.recordDamageThisLife(carPhotonID1, dmg);

                // report dmg to client
                g.informDmg(Mathf.FloorToInt(dmg), pentityDamaged.tf.position, pentityDamaged.rb.velocity);

                // Visual feedback that the player was damaged...
                pentityDamaged.showDamageBlast(pentityKiller, pentityDamaged.player.tf.position + relativePos, 0);

                // update to Room only if its me... If you update other's values
                // then players will experience random death out in the field...
                // as they'll be able to kill players remotely...
                // VERY important when the person is in the car though
                // because it creates invalid PlayerState
                float newHealthForRoom = g.client.curEntity.health;
                if (g.client.drivingCar)
                    newHealthForRoom = g.client.drivingCar.health;

                photonView.RPC("RPCnewHealth", PhotonTargets.All, g.client.photonID, newHealthForRoom);

                if (newHealthForRoom <= 0) {
                    // if dead because of me, let the room know
                    photonView.RPC("RPCnewKill", PhotonTargets.All, pentityKiller.player.photonID, pentityDamaged.player.photonID);
                }


            } else if (pentityDamaged.player.isBot && pentityDamaged.isActive && PhotonNetwork.isMasterClient) {

                pentityDamaged.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
                // these travel only as far as the room, not to the player
                photonView.RPC("RPCnewHealth", PhotonTargets.All, pentityDamaged.player.photonID, pentityDamaged.health);

                if (pentityDamaged.health <= 0) {
                    // if dead because of me, let the room know
                    photonView.RPC("RPCnewKill", PhotonTargets.All, pentityKiller.player.photonID, pentityDamaged.player.photonID);
                }
            }
        }//-- RPCdoDamage()

        [PunRPC]
        void RPCselfDestruct(int carPhotonID, string msg) {
            // Report to the HUD log...
            msg = g.getPlayerWithPhotonID(carPhotonID).nickname + " " + msg;
            if (g.gameState == GameState.Battle || g.gameState == GameState.Racing) {
                g.inform(msg);
            }

            Player suicidePlayer = g.getPlayerWithPhotonID(carPhotonID);
            if (suicidePlayer == null)
                return;
            suicidePlayer.curEntity.updateHealth(0, PlayerEntity.InjuryCause.Suicide);
        }

        [PunRPC]
        void RPCnewKill(int carPhotonIDKiller, int carPhotonIDKilled) {

            Player playerKiller = g.getPlayerWithPhotonID(carPhotonIDKiller);
            Player playerKilled = g.getPlayerWithPhotonID(carPhotonIDKilled);
            if (playerKiller == null || playerKilled == null) {
                print("RPCnewKiller:" + carPhotonIDKiller + " KILLED:" + carPhotonIDKilled);
                Debug.Log("RPCnewKill:Warning:  a car is missing! -> playerKiller=" + playerKiller);
                Debug.Log("RPCnewKill:Warning:  a car is missing! -> playerKilled=" + playerKilled);
                return;
            }
            PlayerEntity pentityKiller = playerKiller.curEntity;
            PlayerEntity pentityKilled = playerKilled.curEntity;

            playerKiller.killsWon++;

            // We must record SCORE caused toward enemies only....
            if (playerKiller == g.client)
                g.gameManager.setMyCustomProp("killsWon", "" + g.client.killsWon);

            g.addTeamKill(playerKiller.teamNameEnum);

            if (g.client != null && pentityKiller.player.teamName == g.client.teamName) {

                int xpKillWin = pentityKilled.getXPEarnedForKill(pentityKiller);
                if (xpKillWin > 0) {
                    g.client.addXPearned(xpKillWin);
                    string captionType = "Kill";
                    // In case where victim and killer are both client (weird, but could happen...)
                    if (!pentityKiller.player.isClient)
                        captionType = "Assist";
                    g.gameManager.informKillTexture(Mathf.FloorToInt(xpKillWin * Game.xpCoef), captionType);
                }

            }

            // Reset some things; after death
            pentityKilled.player.dmgLocalPlayerCaused = 0;
            pentityKilled.player.secsSinceKilled = 0;
            pentityKilled.player.killedHoldingFlag = false;
            string verbage = pentityKilled.player.isClient ? "were" : "was";
            string msg = pentityKilled.player.nickname + " " + verbage + " killed by " + pentityKiller.player.nickname + "!  +1 " + pentityKiller.player.teamName + " Team!";
            // only show when in battle for now
            if (g.gameState == GameState.Battle) {
                g.inform(msg, 2);
            }
        }

        [PunRPC]
        void RPCnewHealth(int playerPhotonID, float newHealth) {

            // as a result of ignoring this packet, he display might look like a weird health is there when its not
            // ie; sometimes showing wrong health for vehicles
            // but when the masterClient assumes someone is dead when they are driving vehicles, its the wrong player on floor!

            Player playerPlayer = g.getPlayerWithPhotonID(playerPhotonID);
            if (playerPlayer == null) {
                Debug.Log("RPCnewHealth:Warning:  a player is missing! -> " + playerPlayer);
                return;
            }

            if ((g.client == null || !playerPlayer.isClient)) {
                // Set his health from this new authoratitve source
                if (playerPlayer.drivingCar != null) {
                    playerPlayer.drivingCar.updateHealth(newHealth, PlayerEntity.InjuryCause.Projectile);
                } else {
                    // for some reason, player's are somehow being leftover here.. they get the drivingcar,
                    // then when missile, sometimes update is sent to the playerEntity not the driving car....
                    playerPlayer.curEntity.updateHealth(newHealth, PlayerEntity.InjuryCause.Projectile);
                }
            }
        }


        [PunRPC]
        void RPCenterCar(int _netID, int _playerViewID) {
            if (g.carManager.insertPlayer(_netID, _playerViewID)) {
                print("MasterClient:RPCenterCar:netID=" + _netID + "  _playerViewID=" + _playerViewID);

                photonView.RPC("RPCmasterInsertPlayer", PhotonTargets.Others, _netID, _playerViewID);
            }
        }

        [PunRPC]
        void RPCmasterInsertPlayer(int _netID, int _playerViewID) {
            // MasterClient gave us the authorization to join the car..
            //(THIS IS A WORKAROUND TO MULTIPLE PEOPLE ENTERING A CAR AT THE SAME TIME!)
            print("RPCmasterInsertPlayer:" + _netID + ":" + _playerViewID);

            // if I was first in, don't let me take over the car..
            // eject me! (This actually ruins all other people that get the mastersnippit message...)
            if (g.client != null && _playerViewID != g.client.photonID) {
                if (g.client.drivingCar != null && g.client.drivingCar.netID == _netID) {
                    print("PROBLEM!  Another player has got to the car we are driving FIRST!  EJECT!!");
                    g.exitCar();
                }
            }

            g.carManager.insertPlayer(_netID, _playerViewID);
        }

        [PunRPC]
        void RPCexitCar(int _netID, int _playerViewID) {
            // No processing happened to vehicle probably
            if (g.carManager.exitPlayer(_netID, _playerViewID)) {
                print("MasterClient:RPCexitCar:netID=" + _netID + "  _playerViewID=" + _playerViewID);

                photonView.RPC("RPCmasterExitPlayer", PhotonTargets.Others, _netID, _playerViewID);
            }
        }

        [PunRPC]
        void RPCmasterExitPlayer(int _netID, int _playerViewID) {
            // MasterClient gave us the authorization to leave the car..
            //(THIS IS A WORKAROUND TO MULTIPLE PEOPLE ENTERING A CAR AT THE SAME TIME!)
            print("RPCmasterExitPlayer:" + _netID + ":" + _playerViewID);

            g.carManager.exitPlayer(_netID, _playerViewID);
        }


        [PunRPC]
        private void SendChatMessage(string text, PhotonMessageInfo info) {
            mgChat.s.AddMessage(text);
        }

    }
}
