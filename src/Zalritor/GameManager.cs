/*
 * Runs a networked match session for the local player on Photon. On scene start it sends an
 * unlogged player back to the Splash scene, instantiates the chosen map manager, and then either
 * sets up single-player play directly or creates or joins the room named in MainMenu. When the
 * room is joined, startGame places bases and flags, and team choice (automatic balancing or the
 * on-screen picker) leads to startClient, which publishes the player's properties, spawns its
 * network object and starts the round clock. The master client writes the remaining time into the
 * room every second, other clients read it, and the round ends at zero. Leaving, disconnecting and
 * inactivity all pass through LeaveRoom, which saves earned XP to a web endpoint before Splash is
 * reloaded.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalritor
{
    /// <summary>
    /// Derives from Photon.MonoBehaviour, which provides the photonView used for the lobby RPC and
    /// lets the Photon callbacks below be found by name. Most entry points are virtual, so
    /// subclasses can replace the start, sort and finish steps.
    /// </summary>
    public class GameManager : Photon.MonoBehaviour
    {
        /// <summary>
        /// When set, doShowResults forces a blue win with a fixed message, and showResults skips
        /// the single-player and Race early exit, keeps the panel ten times longer and does not
        /// begin the next round.
        /// </summary>
        public bool dbResultsScreen;

        [Space(10)]
        public GameObject[] mapManagers;
        public GameObject playerPrefab;
        /// <summary>
        /// When true, the team buttons in drawChoosingTeamGUI set Game.chosenCarNum to 1 for blue
        /// or 2 for red before calling startClient.
        /// </summary>
        public bool assignEntityChoiceByTeamChoice;

        internal Game g;
        /// <summary>
        /// Set to this instance in Awake, so the most recently awakened GameManager is the one
        /// reached through s.
        /// </summary>
        public static GameManager s;
        /// <summary>
        /// True while a save is under way. OnLeftRoom and Reconnect poll it every 0.4 seconds and
        /// load Splash only after it drops back to false.
        /// </summary>
        bool savingData;
        [HideInInspector]
        public bool leavingRoom;

        [HideInInspector]
        public mgCar car;
        [HideInInspector]
        public BotManager botManager;

        internal GameObject photon;
        /// <summary>
        /// The local player's Photon custom properties, built in startClient. setMyCustomProp and
        /// resetMyBattleProps change single keys and resend the whole table, so in online play they
        /// depend on startClient having run first.
        /// </summary>
        internal ExitGames.Client.Photon.Hashtable myProps;

        /// <summary>
        /// The team used when there is no room to choose in, both for editor map testing and for
        /// the single-player assignTeam call in doStart.
        /// </summary>
        public TeamName singlePlayerTeam = TeamName.Red;

        public GUISkin customSkin;
        public GUISkin customSkinChooseTeamBlue;
        public GUISkin customSkinChooseTeamRed;

        public Texture flagIconRed;
        public Texture flagIconBlue;
        public Texture bgChooseTeam;

        /// <summary>
        /// The plain colours tint the results headline by winning team, and the variants ending in
        /// 2 tint each result row by that player's team.
        /// </summary>
        public static Color clr_brightRed = new Color(1, 0.4f, 0.4f);
        public static Color clr_brightRed2 = new Color(1, 0.4f, 0.4f);
        public static Color clr_brightBlue = new Color(0.4f, 0.4f, 1f);
        public static Color clr_brightBlue2 = new Color(0.4f, 0.4f, 1f);
        public static Color clr_brightBlue3 = new Color(0.7f, 0.7f, 1f);
        /// <summary>
        /// Copied from g.winningTeam each time sortThePlayerList runs.
        /// </summary>
        public static string winningTeam = string.Empty;
        /// <summary>
        /// Label for the OnGUI pop-up. The default "Kill" shows only the "+Nxp" text, and any other
        /// value is put in front of it.
        /// </summary>
        string curInformType = "Kill";

        /// <summary>
        /// Seconds without activity before slowPhotonUpdate starts warning. The logout itself comes
        /// 10 seconds later.
        /// </summary>
        internal float inactivityLogout = 200;
        internal float logoutCountdown = 10;

        /// <summary>
        /// The last whole-second countdown shown, so the inactivity message is posted again only
        /// when the value changes.
        /// </summary>
        internal float prevLogoutCountdown;
        public Texture informKillTextureMap;
        public int curInformKillTextureXP;
        /// <summary>
        /// Seconds left to show the XP pop-up. informKillTexture sets it to 3.5, and OnGUI
        /// subtracts Time.deltaTime on each call.
        /// </summary>
        internal float cInformKillTexture;

        [HideInInspector]
        public string sceneName = String.Empty;

        /// <summary>
        /// All players ordered by earned XP, highest first. It is rebuilt by sortThePlayerList.
        /// </summary>
        internal Player[] sortedPlayerList;

        /// <summary>
        /// One-based index of the base position marker taken from the room properties. The default
        /// 0 leaves the bases where the scene placed them in startGame.
        /// </summary>
        internal int basePosNum_red;
        internal int basePosNum_blue;

        /// <summary>
        /// One row per sorted player, keyed name, flags, kills, xp, total, level, teamName and
        /// isClient. showResults reads the rows back with exact casts (string, and bool for
        /// isClient), so the stored types must match those casts.
        /// </summary>
        internal ExitGames.Client.Photon.Hashtable[] sortedPlayerListResults;
        /// <summary>
        /// While true, OnGUI draws the team picker. It is set by startChooseTeam and cleared by
        /// either picker button.
        /// </summary>
        internal bool isChoosingTeam;

        internal PauseMenu pauseMenu;

        internal double prevRankTime = 999999;

        /// <summary>
        /// Incremented by playerKilledEnemy and never reset in this class.
        /// </summary>
        [HideInInspector]
        public int totalEnemiesKilled;

        #region Results
        [Header("Results Screen")]
        public GameObject playerResultPrefab;
        public Transform playerResultsParentTF;
        public GameObject panelResults;
        public UnityEngine.UI.Text countdownTxt;
        public UnityEngine.UI.Text resultsMsgTxt;
        internal int totalBots = 5;
        #endregion

        /// <summary>
        /// Set by checkConnection and cleared in OnJoinedRoom. While it is true and there is no
        /// room, OnGUI draws only the connection notice.
        /// </summary>
        internal bool attemptingRoomConnection;
        internal float attemptingRoomConnectionSecs;
        /// <summary>
        /// Seconds checkConnection waits for a room before calling LeaveRoom. OnGUI shows "Room is
        /// Unavailable!" from 11 seconds on, which is the last 3 seconds of the default wait.
        /// </summary>
        internal float attemptingRoomConnectionTimeout = 14;

        public virtual void updateCarInfo(PlayerEntity _car)
        {
        }

        /// <summary>
        /// Counts kills by the local player over the whole session. In Defend mode the running
        /// total is passed to GameManagerDefend.s.
        /// </summary>
        public void playerKilledEnemy(Player enemyKilled)
        {
            totalEnemiesKilled++;

            if (Game.playMode == PlayMode.Defend)
            {
                GameManagerDefend.s.incrementTotalEnemiesKIlled(totalEnemiesKilled);
            }
        }

        /// <summary>
        /// Counts the other players' teamName values, and players with neither red nor blue count
        /// for no team. If the teams differ by at most one and at least two others are present, the
        /// picker is shown. Otherwise the player joins the smaller team, with ties going to blue.
        /// Example: others 2 blue and 0 red gives a difference of 2, so red. Others 1 blue and 1
        /// red shows the picker. A lone other player on blue has difference 1 but fewer than two
        /// others, so red.
        /// </summary>
        void startChooseTeam()
        {
            string rna;
            int b = 0; int r = 0;
            Game.setCursor(true);

            // Frees the mouse so it can reach the picker buttons drawn in OnGUI.
            Screen.lockCursor = false;

            foreach (PhotonPlayer other in PhotonNetwork.otherPlayers)
            {
                // A player without a teamName property gives null here and matches neither
                // comparison.
                string n = (string)other.CustomProperties["teamName"];
                if (n == "red")
                    r++;
                else if (n == "blue")
                    b++;
            }

            int num = Mathf.Abs(b - r);
            if (num <= 1 && PhotonNetwork.otherPlayers.Length >= 2)
            {
                isChoosingTeam = true;
                print ("isChoosingTeam=" + isChoosingTeam);
            }
            else
            {
                if (b > r)
                    rna = "red";
                else
                    rna = "blue";

                isChoosingTeam = false;

                startClient(rna);
            }
        }

        /// <summary>
        /// Photon callback after CreateRoom or JoinRoom succeeds. It does nothing when the
        /// component is disabled and logs and returns in single player. If a leave began before the
        /// join completed, it leaves again at once. Otherwise it ends the connection notice, runs
        /// startGame and then team selection, except in Race. On a scene that is not a play level
        /// it leaves the room, and LeaveRoom goes back to Splash.
        /// </summary>
        void OnJoinedRoom()
        {
            if (!enabled)
                return;
            print("GameManager:OnJoinedRoom() : " + PhotonNetwork.room);

            if (Game.isSinglePlayer)
            {
                print("WARNING: OnJoinedRoom() > Game.isSinglePlayer=" + Game.isSinglePlayer);
                return;
            }

            if (leavingRoom)
            {
                print("WARNING: OnJoinedRoom() : already leaving!");
                LeaveRoom();
                return;
            }

            if (Application.isEditor)
                print(PhotonNetwork.room.CustomProperties);

            // Clears the flag so OnGUI stops drawing the connection notice. checkConnection's own
            // loop stops once PhotonNetwork.room is set.
            attemptingRoomConnection = false;

            if (g.isPlayLevel) //we dont save the player data if we are in the new map editor mode
            {
                startGame();

                // Race skips team choice entirely, so startClient is not reached from here in that
                // mode.
                if (Game.playMode != PlayMode.Race)
                    startChooseTeam();
            }
            else
            {
                print("WARNING: is NOT PlayLevel .. so Leaving Room to try again...!");
                LeaveRoom();
            }
        }

        /// <summary>
        /// Photon callback run as a coroutine. It saves XP only if no save is running, and
        /// saveClientXP itself returns when the client's XP was already saved, for example by
        /// LeaveRoom. It then waits for the save, clears leavingRoom and loads Splash unless that
        /// is already the loaded level.
        /// </summary>
        IEnumerator OnLeftRoom()
        {
            print("LEFT ROOM!");

            if (!enabled)
                yield break;

            if (!savingData)
                saveClientXP();

            while (savingData)
            {
                print("OnLeftRoom:savingData...");
                yield return new WaitForSeconds(0.4f);
            }

            print("DONE SAVING");

            leavingRoom = false;

            if (Application.loadedLevelName != "Splash")
            {
                print("Load Splash!");
                UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
            }
        }

        /// <summary>
        /// Publishes the instance through s before the shared setup in the protected doAwake, which
        /// derived classes can call as well.
        /// </summary>
        void Awake()
        {
            s = this;
            doAwake();
        }

        protected void doAwake()
        {
            g = Game.s;
            if (g.isPlayLevel)
                AudioListener.pause = true;
        }

        void Start()
        {
            doStart();
        }

        /// <summary>
        /// Called by name through Invoke in doStart, so renaming it would silently break the
        /// delayed return to Splash.
        /// </summary>
        void returnToLobby()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
        }

        /// <summary>
        /// Decides how the session begins. Without a login, and outside net-off, single-player and
        /// editor map testing, it returns to Splash after half a second. A BotManager in dbMode
        /// stops after the canvas and manager references are set. Net-off and single-player play
        /// levels set up locally and return. Otherwise the host creates the room and any other
        /// client joins it, while Race stops before either.
        /// </summary>
        public virtual void doStart()
        {
            if (!phpLogin.logged && !Game.netOff && !Game.isSinglePlayer && !Game.inEditorTestMapMode)
            {					
                print("Game.inEditorTestMapMode="+Game.inEditorTestMapMode);
            
                Invoke("returnToLobby",0.5f);
                return;
            }
            
            //if we are in the level editor, no manager is loaded until permitted
            if(mapManagers.Length>0)
                Instantiate(mapManagers[ClientData.chosenMapID-1]);
		

            // The game canvas is handed this manager before any room or client work starts.
            if (g.canvasUI)
            {
                CanvasGame cg = Game.s.canvasUI.GetComponent<CanvasGame>();
                cg.init(this);
            }

            pauseMenu = PauseMenu.s;

            botManager = BotManager.s;

            //bot manager created bots to play against so no need to connect the mpty room and just create player
            if (botManager && botManager.dbMode)
            {
                return;
            }
			
            if (g.isPlayLevel && g.client)
            {
                // Net-off and single-player sessions never reach Photon. They always return at the
                // end of this block, and only Arena and Defend get any setup in it.
                if (Game.netOff || Game.isSinglePlayer)
                {
                    //this is single player mode!!!
                    if (Game.playMode == PlayMode.Arena ||
                        Game.playMode == PlayMode.Defend)
                    {
                        //editor test!
                        if (Game.inEditorTestMapMode)
                        {
                            Game.s.gameManager.startClient(singlePlayerTeam.ToString());
                        
                            if (botManager)
                                botManager.startSpawnBots();

                            g.startFirstRound();
                        }
                        else
                        {
                            g.client.assignTeam(singlePlayerTeam, true);
                        }

                        // A jet's aircraft carrier is initialised with the car it carries.
                        if (g.client.drivingCar && g.client.drivingCar.carType == CarType.Jet)
                        {
                            g.client.drivingCar.jetParams.aircraftCarrier.init(g.client.drivingCar);
                        }

                    }
                    return;
                }
            }


            // In a build with no chosen room name the scene goes back to Splash. In the editor, or
            // when Splash is already loaded, it falls through to the scene-name check below.
            if (MainMenu.chosenRoomName == null && !Application.isEditor)
            {
                print("WARNING: MainMenu.pRoomName is null!");

                if (Application.loadedLevelName != "Splash")
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
                    return;
                }
            }

            sceneName = Application.loadedLevelName;

            // Stops here if this code is still running in the lobby scene, so no room is created
            // or joined from Splash.
            if (sceneName == "Splash")
            {
                print("We are still in lobby!  Aborting!");
                return;
            }

            mgChat.s.startRemoveLobbyPlayer();	//crush this chat instance right away so no lags

            if (Game.playMode == PlayMode.Race)
                return; //GameManagerRace.Start creates or joins the race room

            // The host seeds every room key the rest of the class unboxes: kills and flags as int,
            // curTimeLeft as double, curGameState as int and base indices as int. Joiners in
            // startClient cast these without conversion, so each key's value type here must match
            // the cast used there.
            if (MainMenu.pIsHost)
            {
                int maxPlayers_set = Game.maxPlayers;
            
                string rnDefault = string.Empty;
                string rlDefault = string.Empty;
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props.Add("roomNicknames", rnDefault);
                props.Add("roomLogins", rlDefault);

                props.Add("levelName", sceneName);
                props.Add("levelReq", MainMenu.pLevelReq);
                if (MainMenu.chosenRoomIsPrivate)
                {
                    print("MainMenu.chosenRoomIsPrivate!!!");
                    // Private rooms get netVersion 999999, the same value startCountdown writes
                    // into a room whose host clock has stalled.
                    props.Add("netVersion", 999999);
                }
                else
                {
                    props.Add("netVersion", Game.netVersion);
                }
                props.Add("blueKills", 0);
                props.Add("redKills", 0);
                props.Add("blueFlags", 0);
                props.Add("redFlags", 0);
                props.Add("flagOwner_red", string.Empty);
                props.Add("flagOwner_blue", string.Empty);
                // Stored as the double 0.0 because startClient and startCountdown unbox it with
                // (double). A boxed int here would throw InvalidCastException there.
                props.Add("curTimeLeft", 0.0);
                // Stored as an int and read back by joiners as (GameState).
                props.Add("curGameState", 0);
            
                props.Add("createdByLevel", phpLogin.curLevel);

                if (uSky.uSkyTimeManager.s)
                    props.Add("timeOfDay", uSky.uSkyTimeManager.s.getTime());
            
                props.Add("flagCapturesDropBothFlags", g.flagCapturesDropBothFlags);

                // Half the child count of the basePos object gives the number of selectable
                // positions. Random.Range with int bounds excludes the upper bound, so Range(1, n
                // + 1) yields 1 to n. With 6 children, n is 3 and each team independently gets 1,
                // 2 or 3. Without basePos, n is 0 and Range(1, 1) returns 1.
                int totalBasePositionChecks = 0;
                GameObject basePos = GameObject.Find("basePos");
                if (basePos)
                    totalBasePositionChecks = basePos.transform.childCount /2;
            
                props.Add("basePosNum_red", UnityEngine.Random.Range(1, totalBasePositionChecks + 1));
                props.Add("basePosNum_blue", UnityEngine.Random.Range(1, totalBasePositionChecks + 1));

            
                // Only these keys are shown to clients browsing the lobby. Score, clock, flag and
                // base keys stay inside the room.
                List<String> lobbyProps = new List<string>();
                lobbyProps.Add("levelName");
                lobbyProps.Add("roomNicknames");
                lobbyProps.Add("roomLogins");
                lobbyProps.Add("levelReq");
                lobbyProps.Add("netVersion");
                lobbyProps.Add("curGameState");
                lobbyProps.Add("createdByLevel");
                if (uSky.uSkyTimeManager.s)
                    lobbyProps.Add("timeOfDay");

                string[] lobbyPropsArray = lobbyProps.ToArray();

                RoomOptions roomOptions = new RoomOptions();
                roomOptions.CustomRoomProperties = props; 
                roomOptions.CustomRoomPropertiesForLobby = lobbyPropsArray;
                roomOptions.MaxPlayers = (byte)maxPlayers_set;
                // Room creation goes through OnJoinedRoom on success, just like joining does.
                PhotonNetwork.CreateRoom(MainMenu.chosenRoomName, roomOptions, TypedLobby.Default);

            }
            else
            {
                print("...PhotonNetwork.JoinRoom");
                PhotonNetwork.JoinRoom(MainMenu.chosenRoomName);

                // The join outcome arrives through OnJoinedRoom, and this coroutine handles the
                // case where it never does.
                StartCoroutine(checkConnection());
            }
        }

        /// <summary>
        /// Polls every 0.4 seconds until PhotonNetwork.room exists, and updates
        /// attemptingRoomConnectionSecs for OnGUI. After more than attemptingRoomConnectionTimeout
        /// seconds it calls LeaveRoom, which ends in Splash.
        /// </summary>
        internal IEnumerator checkConnection()
        {					
            attemptingRoomConnection = true;
		
            float startTime = Time.time;
            while (PhotonNetwork.room == null)
            {
                attemptingRoomConnectionSecs=(Time.time-startTime);
                if (Time.time - startTime > attemptingRoomConnectionTimeout)
                {
                    LeaveRoom();
                    break;
                }
                yield return new WaitForSeconds(0.4f);
            }
        }

        /// <summary>
        /// Brings the local player into play on the given team. It publishes the player's
        /// properties and spawns its network object, assigns team and spawn pose, and starts the
        /// camera. It then syncs the round: the master starts a fresh clock, and other clients
        /// adopt the room's clock, scores, time of day and game state. When no other players are
        /// present and this is not Race, bots are spawned.
        /// </summary>
        public virtual void startClient(string chooseTeamName)
        {
            if (!g.hasGarage && Game.chosenCarNum == 0)
            {
                // Only when there is no garage and no car chosen yet: "blue" gives car 1 and any
                // other team gives car 2.
                Game.chosenCarNum = (chooseTeamName == "blue") ? 1 : 2;
                print("No Garage, so choosing entity Num based on team choice: " + Game.chosenCarNum);
            }

            chooseTeamName = chooseTeamName.ToLower();
            print("startClient()");

            // Numbers are stored as strings because readers cast them to string first. For
            // example, roomNicknames_updateForLobby does int.Parse((string)xp).
            myProps = new ExitGames.Client.Photon.Hashtable();	
            myProps.Add("teamName"      , chooseTeamName);
            myProps.Add("xpEarned"      , "0");
            myProps.Add("killsWon"      , "0");
            myProps.Add("flagsWon"      , "0");
		
            myProps.Add("xp"            , ""+phpLogin.curXP);
            myProps.Add("login"         , ""+phpLogin.formLogin);
            myProps.Add("nickname"      , ""+phpLogin.formNickname);
            myProps.Add("upgrades"      , phpLogin.getUpgradesTxt());
            myProps.Add("drivingCarID"  , "0");
            myProps.Add("chosenCarNum", "" + Game.chosenCarNum);
            print(" Game.chosenCarNum)=" + Game.chosenCarNum);

            myProps.Add("isBot"         , "0");

            // The avatar configuration is sent only when a preference name is set, and its value
            // is read from PlayerPrefs under that name.
            if (MTAvatar.prefName.Length>0)
                myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));

            if (!Game.isSinglePlayer)
            {
                PhotonNetwork.player.SetCustomProperties(myProps);
                print("my props: " + PhotonNetwork.player.CustomProperties.ToStringFull());

                //spawn the photon player object at an arbitrary taking off location
                PhotonNetwork.Instantiate(playerPrefab.name, Camera.main.transform.position - Camera.main.transform.forward * 20 + Camera.main.transform.up * 20, Camera.main.transform.rotation, 0);
            }	

            if (g.canvasGame)
                g.canvasGame.init(null);

            // Receives the lowered team name. The car assigned here becomes the car field used
            // below and in saveClientXP.
            g.client.assignTeam(chooseTeamName,true);
            car = g.client.drivingCar;

            if (car)
            {
                // In single player the car is anchored at its current position and rotation
                // through a new "spawnTF" object. Online, initPos receives null.
                if (Game.isSinglePlayer)
                {
                    GameObject go = new GameObject("spawnTF");
                    Transform tf = go.transform;
                    tf.position = car.tf.position;
                    tf.rotation = car.tf.rotation;
				
                    car.initPos(tf);
                }
                else
                {
                    car.initPos(null);
                }
	
                if(car.carType == CarType.Jet)
                {
                    car.jetParams.aircraftCarrier.init(car);
                }
            }	

            g.client.curEntity.stopFreezeMode();
				
            g.showChildren(g.speedometer,g.client.isInCar);
            assignEnemiesOfLocalPlayer();

            // On the master, startCountdown measures elapsed time from this value, so it is set
            // before startClock below.
            g.startTime = Time.time;
            g.cam.startCam();
		
            // Single player stops here because no room properties exist to read or write.
            if (Game.isSinglePlayer)
                return;

            // The master restarts the round at the full Game.totalTimePerRound and publishes it
            // before starting the clock.
            if (PhotonNetwork.isMasterClient)
            {
                g.curTimeLeft = Game.totalTimePerRound;
                g.beganTimeLeft = Game.totalTimePerRound;

                // The local room table is edited and then sent back whole. Every room-property
                // write in this class follows this pattern.
                PhotonNetwork.room.CustomProperties["curTimeLeft"] = g.curTimeLeft;
                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                startClock();
            }
            else if (Game.playMode != PlayMode.Race) //a race room holds no round: GameManagerRace.startGame joins its countdown
            {
                //if the clock was not set for some reason, just use the full amount for now
                if (PhotonNetwork.room.CustomProperties["curTimeLeft"] != null)
                    g.beganTimeLeft = (double)PhotonNetwork.room.CustomProperties["curTimeLeft"];
                else
                    g.beganTimeLeft = Game.totalTimePerRound;

                g.curTimeLeft = g.beganTimeLeft;

                // Unboxed as int, matching how doStart seeds these keys.
                g.teamBlueKills = (int)PhotonNetwork.room.CustomProperties["blueKills"];
                g.teamRedKills = (int)PhotonNetwork.room.CustomProperties["redKills"];	

                g.teamBlueFlags = (int)PhotonNetwork.room.CustomProperties["blueFlags"];
                g.teamRedFlags = (int)PhotonNetwork.room.CustomProperties["redFlags"];

                if (uSky.uSkyTimeManager.s)
                    uSky.uSkyTimeManager.s.setTime((float)PhotonNetwork.room.CustomProperties["timeOfDay"]);

                g.updateTeamStats();

                print("JOING MODE: room CustomProperties: GameState: "+(GameState)PhotonNetwork.room.CustomProperties["curGameState"]);
                // A battle already in progress just starts the local clock. A room whose state is
                // GameState.Zero makes the client leave. Any other state is applied through
                // setGameState.
                if ((GameState)PhotonNetwork.room.CustomProperties["curGameState"] == GameState.Battle)//is it Playing all ready?
                {
                    startClock();
                }
                else
                {
                    GameState curRoomMode = (GameState)PhotonNetwork.room.CustomProperties["curGameState"];
                    print("curRoomMode="+curRoomMode);
                    if (curRoomMode == GameState.Zero)
                    {
                        print("WARNING ROOM MODE IS NOTHING!");
                        LeaveRoom();
                    }
                    else
                    {
                        //(re joining, or mid-way battle
                        StartCoroutine(g.setGameState((GameState)PhotonNetwork.room.CustomProperties["curGameState"]));	

                        // StartCoroutine runs setGameState up to its first yield before returning,
                        // so this check sees any state it has set by then. A client arriving
                        // during Results builds the results rows at once.
                        if (g.gameState == GameState.Results)//if we left or joined in between the gameState
                            sortThePlayerList();
                    }
                }
            }

            if(botManager && g.otherPlayers.Count==0 && Game.playMode != PlayMode.Race) //the race brings its bots at the start (StartRace)
            {
                print("startPlayer() > g.otherPlayers.Count==0 so spawnBots()");
                botManager.startSpawnBots();
            }
        }

        /// <summary>
        /// Finds every PlayerEntity in the scene and calls assignIsEnemy on its Player unless that
        /// is the local client or is tagged "PickUpCar". An entity without a player is logged and
        /// skipped. The method is called from both startGame and startClient.
        /// </summary>
        void assignEnemiesOfLocalPlayer()
        {
            PlayerEntity[] entities = FindObjectsOfType<PlayerEntity>();
        
            foreach (PlayerEntity enty in entities)
            {
                Player pl = enty.player;
                if (!pl)
                {
                    print("OOPS! otherPlayer is missing! " + enty.name);
                    continue;
                }
            
                if (pl != g.client && pl.tag != "PickUpCar")
                    pl.assignIsEnemy();
            }

        }

        //first time photon is ready to send data.  The master client controls all room properties, checks when game ended, and sets the clock
        public virtual void startGame()
        {
            print("GameManager:StartGame");

            // Single player never reaches OnJoinedRoom or the team picker, so the local player is
            // put on red here.
            if (Game.isSinglePlayer)
                Game.s.gameManager.startClient("red");

            if (Game.playMode == PlayMode.Defend) // after the client's team is set: the escape jet takes it
                GameManagerDefend.s.startGame();

            assignEnemiesOfLocalPlayer();

            Optimizer optimizer = GetComponent<Optimizer>();
            // The optimizer starts when there is no MapManager (with a null terrain), or once the
            // map's terrains hold the tile at Vector3.zero. && binds tighter than ||, so the null
            // check on terrains guards only the second case.
            if (optimizer && (MapManager.s == null || MapManager.s.terrains != null && MapManager.s.terrains.ContainsKey(Vector3.zero))) // a map's waits for its centre tile
                optimizer.startOptimizer(MapManager.s == null ? null : MapManager.s.terrains[Vector3.zero].terrain);

            // Everything below applies to Arena only: the room's flag-drop rule, base placement,
            // flag start points and base trigger positions.
            if (Game.playMode != PlayMode.Arena)
                return;

			
            // When the room carries a flag-drop rule, it replaces the local setting.
            if (!Game.isSinglePlayer && PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"]!=null)
            {
                print ("This room flagCapturesDropBothFlags!");
                g.flagCapturesDropBothFlags = (bool)PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"];
            }
				

            // Base indices come from the room only when the scene has a BaseTeam-blue-pos1 marker.
            // Otherwise they keep their current values, which start at 0 and leave the bases in
            // place.
            if (!Game.isSinglePlayer && PhotonNetwork.room.CustomProperties["basePosNum_red"]!=null && GameObject.Find("BaseTeam-blue-pos1")!=null)
            {
                basePosNum_red = (int)PhotonNetwork.room.CustomProperties["basePosNum_red"];
                basePosNum_blue = (int)PhotonNetwork.room.CustomProperties["basePosNum_blue"];
            }
				
            if (basePosNum_red > 0 || basePosNum_blue > 0)
            {
                // Moves each base onto the marker named "BaseTeam-<team>-pos<N>". For example,
                // basePosNum_blue 2 uses BaseTeam-blue-pos2, taking both position and rotation.
                g.baseBlue.transform.position = GameObject.Find("BaseTeam-blue-pos" + basePosNum_blue).transform.position;
                g.baseBlue.transform.rotation = GameObject.Find("BaseTeam-blue-pos" + basePosNum_blue).transform.rotation;
                g.baseRed.transform.position = GameObject.Find("BaseTeam-red-pos" + basePosNum_red).transform.position;
                g.baseRed.transform.rotation = GameObject.Find("BaseTeam-red-pos" + basePosNum_red).transform.rotation;
            }

            //flags available to arena games only
            if (Game.arenaMode == ArenaMode.CaptureTheFlag)
            {
                // Flag start points are refreshed only after the bases have been moved above.
                g.flagRed.updateStartPos();
                g.flagBlue.updateStartPos();
            }

            if (g.baseBlue)
            {
                // Caches the positions of the child triggers named baseTrig-blue and baseTrig-red.
                g.baseTrigBluePos = g.baseBlue.transform.Find("baseTrig-blue").position;
                g.baseTrigRedPos = g.baseRed.transform.Find("baseTrig-red").position;
            }


            // Single player starts its first round here. Online, the first round comes from
            // startCountdown through startClock.
            if (Game.isSinglePlayer)
                g.startFirstRound();
        }

        /// <summary>
        /// Starts two independent coroutines: the once-a-second round clock and the once-a-second
        /// connection and inactivity watchdog.
        /// </summary>
        public void startClock()
        {
            StartCoroutine(startCountdown());
            StartCoroutine(slowPhotonUpdate());
        }

        /// <summary>
        /// Runs once a second while connected. During Battle it applies the inactivity logout and
        /// leaves if the room is gone, and in any state a null room calls LeaveRoom. After the
        /// connection drops it makes one last room check. Repeated LeaveRoom calls return at once
        /// because of the leavingRoom guard.
        /// </summary>
        IEnumerator slowPhotonUpdate()
        {		
            while (PhotonNetwork.connected)
            {
                if (g.gameState == GameState.Battle)
                {
                    if (PhotonNetwork.room != null)
                    {
                        if (g.client && Time.time - g.client.timeOfLastActivity > inactivityLogout)
                        {
                            // Seconds left is CeilToInt(inactivityLogout + 10 - idle time). With
                            // the default 200, idle 203.4 seconds gives ceil(6.6) = 7. At 210
                            // seconds or more the result is 0 or less, and LeaveRoom runs instead
                            // of the message.
                            logoutCountdown = Mathf.CeilToInt(inactivityLogout + 10 - (Time.time - g.client.timeOfLastActivity));
                            if (logoutCountdown != prevLogoutCountdown)
                            {//update logout msg every time it changes on the bottom of the screen
                                if (logoutCountdown > 0)
                                {	//ONLY if there is at least one more sec than 0...(or underflow)
                                    g.informBottom("[INACTIVE] You will be logged out in:" + logoutCountdown, 2f);
                                }
                                else
                                {
                                    LeaveRoom();
                                }
                                prevLogoutCountdown = logoutCountdown;
                            }
                        }
                    }
                    else
                    {
                        LeaveRoom();
                    }
                }

                if (PhotonNetwork.room == null)
                    LeaveRoom();

                yield return new WaitForSeconds(1);
            }

            if (PhotonNetwork.room == null)
            {
                print("WARNING:  PhotonNetwork.room is NULL!");
                LeaveRoom();
            }
        }

        /// <summary>
        /// Round clock, ticked once a second. The master derives the time left from its own start
        /// time and publishes it, with the time of day, to the room. Other clients copy the room
        /// value and treat a long run of identical readings as a stalled host. The round ends
        /// through g.endRound only once masterClientIsReady is set.
        /// </summary>
        IEnumerator startCountdown()
        {	
            print("startCountdown:  (startClock and g.StartBattle)");
            g.startFirstRound();

            while (PhotonNetwork.connected && PhotonNetwork.room != null)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    masterClientIsReady = true;
                    // Example: beganTimeLeft 300, startTime 10 and Time.time 70 give elapsed 60
                    // and 240 seconds left.
                    g.elapsedTime = (Time.time - g.startTime);
                    g.curTimeLeft = g.beganTimeLeft - g.elapsedTime;
                    PhotonNetwork.room.CustomProperties["curTimeLeft"] = g.curTimeLeft;

                    if (uSky.uSkyTimeManager.s)
                        PhotonNetwork.room.CustomProperties["timeOfDay"] = uSky.uSkyTimeManager.s.getTime();
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                }
                else
                {
                    //check if messages are coming in:
                    if (PhotonNetwork.room.CustomProperties["curTimeLeft"]==null)
                    {
                        print("WARNING: CustomProperties[curTimeLeft]==null !!!  (RESETING to 0.0)");
                        PhotonNetwork.room.CustomProperties["curTimeLeft"]=0.0;
                        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                    }	

                    g.curTimeLeft = (double)PhotonNetwork.room.CustomProperties["curTimeLeft"];

                    // Compares successive one-second readings exactly. After more than 100
                    // unchanged readings in a row, the client sets the room's netVersion to 999999
                    // and leaves.
                    if (g.curTimeLeft == g.prevTimeLeft)
                    {
                        clockStuckTime++;
                        if (clockStuckTime > 100)
                        {
                            PhotonNetwork.room.CustomProperties["netVersion"] = 999999;
                            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);

                            print("WARNING: Host seems to be not updating the clock, therefore De-List Room and Leave!  (TEMP FIX)");
                            LeaveRoom();
                            break;
                        }
                    }
                    else 
                    {
                        clockStuckTime=0;
                    }

                    // A non-master client arms the round end only after seeing a positive time, so
                    // a room clock still at 0 does not end the round it just joined.
                    if (g.curTimeLeft > 0)
                        masterClientIsReady = true;
                }

                // Ending the round clears the clock text, clamps the time to 0, calls endRound
                // once and stops this coroutine. masterClientIsReady is reset, so the next round's
                // clock must be armed again.
                if (masterClientIsReady && g.curTimeLeft <= 0)
                {
                    g.canvasGame.txtClock.text = string.Empty;					
                    g.curTimeLeft = 0;
                    g.endRound();
                    masterClientIsReady = false;
                    break;
                }
                else if (g.curTimeLeft <= 0)
                {
                    g.canvasGame.txtClock.text = string.Empty;
                }
                else
                {
                    g.canvasGame.txtClock.text = Game.getClockTxt((float)g.curTimeLeft,false);
                }

                // Kept for the stall check on the next tick.
                g.prevTimeLeft = g.curTimeLeft;

                yield return new WaitForSeconds(1);
            }
        }

        //updates the room properties with the latest names and levels
        [PunRPC]
        public void roomNicknames_updateForLobby()
        {
            if (PhotonNetwork.isMasterClient)
            {
                string rnn = string.Empty;

                string rll = string.Empty;
                for (int i = 0; i < PhotonNetwork.playerList.Count(); i++)
                {
                    PhotonPlayer pl = PhotonNetwork.playerList[i];
                    if (pl.CustomProperties["nickname"] != null)
                    {					
                        int playerLvl = 0;
                        if (pl.CustomProperties["xp"] != null)
                            playerLvl = Game.calcLevel(int.Parse((string)pl.CustomProperties["xp"]));

                        rnn = rnn + pl.CustomProperties["nickname"] + "  [" + playerLvl + "],";
                    }				

                    if (pl.CustomProperties["login"] != null)
                    rll = rll + pl.CustomProperties["login"] + ",";
                }

                PhotonNetwork.room.CustomProperties["roomNicknames"] = rnn;
                PhotonNetwork.room.CustomProperties["roomLogins"] = rll;	

                PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
            }
        }

        /// <summary>
        /// Count of consecutive one-second ticks on which a non-master client saw the same
        /// curTimeLeft. It is reset whenever the value changes.
        /// </summary>
        int clockStuckTime;
        /// <summary>
        /// Arms the round end in startCountdown: always on the master, and on other clients after a
        /// positive time is seen. It is cleared when a round ends.
        /// </summary>
        bool masterClientIsReady;


        #region Player Data

        /// <summary>
        /// Sets savingData and picks a path. Single player stores curXP in PlayerPrefs under "xp".
        /// Guests get a message and nothing is saved. Logged-in players post to the server only
        /// when curXP exceeds initXP, the XP last confirmed as saved. Every path except the post
        /// clears savingData itself, and the post clears it when it finishes.
        /// </summary>
        public void startSavePlayerData()
        {			
            print("startSavePlayerData() .. phpLogin.isGuest=" + phpLogin.isGuest);

            savingData = true;
            if (Game.isSinglePlayer)
            {
                print("isSinglePlayer: curXP="+phpLogin.curXP);

                PlayerPrefs.SetInt("xp",phpLogin.curXP);
                savingData = false;
            }
            else if (phpLogin.isGuest)
            {			
                print("WARNING: phpLogin Failed to login with IP, so unable to save data!");
                g.informBottom("You must Login to save XP!",2f);
                savingData = false;
            }
            else
            {
            	print ("phpLogin.curXP="+phpLogin.curXP+"   phpLogin.initXP="+phpLogin.initXP);

                // Example: initXP 1000 and curXP 1250 starts the post. Equal values just show
                // "Data Saved".
                if (phpLogin.curXP > phpLogin.initXP)
                    StartCoroutine(savePlayerData());
                else
                {
                    g.informBottom("Data Saved",2f);
                    print("No XP Earned"); 
                    savingData = false;
                }
            }
        }

        //used to save both killsWon, and xpEarned (but not trucksBought top set after)
        IEnumerator savePlayerData()
        {
            //element for security is sent in the save packet to make it that much harder for someone to cheat!

            if (!phpLogin.isGuest)
            {
                savingData = true;
                g.informBottom("..Saving Data..",2f);

                WWWForm data = new WWWForm();

                string hash = string.Empty;
                // The input is the decimal digits of curXP followed by those of initXP + 2 ×
                // curXP. Example: curXP 12 and initXP 5 give "12" + "29" = "1229".
                char[] toBeHashedDefault = (string.Empty + phpLogin.curXP + string.Empty + (phpLogin.initXP + phpLogin.curXP * 2)).ToCharArray();
            
                char[] domain = ("HASH_DOMAIN_PLACEHOLDER").ToCharArray();
                // charVal starts at the first digit. For each digit it adds the digit, 7 times the
                // previous digit, 1 if the previous digit exceeds 5, 3 if this digit is below 5,
                // and 13 times the digit. For "1229" the first step gives 1 + 1 + 7 + 3 + 13 = 25
                // before wrapping.
                int charVal = int.Parse(string.Empty+toBeHashedDefault[0]);
                int lastCharVal = charVal;
                foreach (char c in toBeHashedDefault) //the below must exactly match the same in php?
                {
                    int intVal = int.Parse(string.Empty+c); //conver there to an int
                
                    charVal += intVal;
                    charVal += (lastCharVal * 7);
                
                    if (lastCharVal > 5)
                        charVal += 1;
                
                    if (intVal < 5)
                        charVal += 3; 
                
                    charVal += (intVal * 13);
                
                    // Repeated subtraction wraps charVal into the domain's index range. Because
                    // the wrapped value carries into the next digit, each output character depends
                    // on every earlier digit.
                    while (charVal >= domain.Length)	// anything over max length will start the tally 0
                    charVal -= domain.Length;
                
                    hash += domain[charVal];

                    lastCharVal = intVal;
                }

                domain = null;

                data.AddField("hash", hash);

                if (phpLogin.loggedWithIP.Length>0)
                    data.AddField("login", phpLogin.loggedWithIP); //this extra login holder is used to auto login players that have a unique IP
                else
                    data.AddField("login", phpLogin.formLogin);


                data.AddField("nickname", phpLogin.formNickname);
                
                data.AddField("xp", phpLogin.curXP);

                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.URL_playerUpdate, data);
                // Chunked transfer and the Expect: 100-continue handshake are both turned off, so
                // the form goes out as one plain POST body.
                www.chunkedTransfer = false;
                www.useHttpContinue = false;
                                    
                yield return www.SendWebRequest();

                if (mgExtensions.hasError(www) || (!string.Equals(mgExtensions.text(www), "success")))
                {
                    g.informBottom("** ERROR: Save Failed! **", 2f);
                    print("savePlayerData DB ERROR:" + www.error + ":" + mgExtensions.text(www));
                    yield return new WaitForSeconds(4f);
                    if (leavingRoom)
                        savingData = false; //the leave goes on (OnLeftRoom, Reconnect); initXP stays below curXP, so the next save sends this XP
                    else
                        startSavePlayerData();
                }
                else
                {						
                    // Once initXP matches curXP, a later startSavePlayerData sees no new XP and
                    // does not post again.
                    phpLogin.initXP = phpLogin.curXP;

                    g.informBottom("Data Saved", 2f);
                    savingData = false;

                    print("DONE!  savingData=" + savingData);
                }
            }
        }

        #endregion


        /// <summary>
        /// Logs the kill, and in Defend mode forwards it to GameManagerDefend.s.
        /// </summary>
        public void botKill(Player bot, Player playerKilled)
        {
            print("GameManager: botKill: " + bot.name + ":" + playerKilled.name);

            if (Game.playMode == PlayMode.Defend)
            {
                GameManagerDefend.s.botKill(bot, playerKilled);
            }
        }


        /// <summary>
        /// Starts the 3.5-second XP pop-up drawn by OnGUI. A new call restarts the timer and
        /// replaces the amount and label.
        /// </summary>
        public void informKillTexture(int xp, string informType)
        {
            cInformKillTexture = 3.5f;
            curInformKillTextureXP = xp;
            curInformType = informType;
        }

        /// <summary>
        /// The base version gives 0, so the Race rank bonus in saveClientXP adds nothing unless a
        /// subclass overrides this.
        /// </summary>
        public virtual int getMyRankPointsEarned(int rankWon)
        {
            return 0;
        }

        /// <summary>
        /// Refreshes remote players' battle stats from their network properties, sorts all players
        /// by earned XP with the highest first, and stores each one as a results row. The shown XP
        /// is the earned XP, doubled for the winning team, times Game.xpCoef, floored. Example: 120
        /// earned on the winning team with xpCoef 1.5 shows "+360". The rows array is rebuilt on
        /// every call.
        /// </summary>
        public virtual void sortThePlayerList()
        {
            readAllPlayerBattleProps();

            sortedPlayerList = g.getAllPlayers().ToArray();
            winningTeam = g.winningTeam;

            Array.Sort(sortedPlayerList, new PlayerCompare());

            sortedPlayerListResults = new ExitGames.Client.Photon.Hashtable[sortedPlayerList.Length];

            int i = 0;
            foreach (Player p in sortedPlayerList)
            {		
                if (sortedPlayerListResults[i] == null)//only do array set if the player is not all ready set
                {
                    int pCurXP = p.curXP;
                    int gXPEarned = p.getXPearned();					

                    if (p.teamName == g.winningTeam)
                        gXPEarned *= 2;		

                    string gName = p.nickname;			
                    string gFlags = "" + p.flagsWon;
                    string gKills = "" + p.killsWon;
                    string xpEarnedTxt = "+" + Mathf.FloorToInt(gXPEarned * Game.xpCoef);
                    string xpTotal = "" + pCurXP;
                    string levelTxt = "" + Game.calcLevel(pCurXP);

                    sortedPlayerListResults[i] = new ExitGames.Client.Photon.Hashtable();

                    sortedPlayerListResults[i]["name"]      = gName;
                    sortedPlayerListResults[i]["flags"]     = gFlags;
                    sortedPlayerListResults[i]["kills"]     = gKills;
                    sortedPlayerListResults[i]["xp"]        = xpEarnedTxt;
                    sortedPlayerListResults[i]["total"]     = xpTotal;
                    sortedPlayerListResults[i]["level"]     = levelTxt;

                    sortedPlayerListResults[i]["teamName"]  = p.teamName;

                    // Unity's bool conversion is false for a destroyed Player, so such a row gets
                    // isClient false.
                    if (p)
                        sortedPlayerListResults[i]["isClient"]  = p == g.client;
                    else
                        sortedPlayerListResults[i]["isClient"] =false;
                }

                i++;
            }
        }

        /// <summary>
        /// Turns the round's result into phpLogin.curXP and starts the save, once per round;
        /// resetMyBattleProps clears savedClientXP. Race adds rank points first. A client on the
        /// winning team during Results gets its earned XP added again as a win bonus.
        /// </summary>
        public void saveClientXP()
        {
            print("saveClientXP: " + g.client);

            if (g.client == null)
            {
                print("WARNING: g.player was never created, probably because room was NULL (empty or full)");
                return;
            }

            if (g.client.savedClientXP)
            {
                print("ERROR:  saveClientXP must only be called once!  ABORT!!");
                return;
            }

            if (Game.playMode == PlayMode.Race)
            {
                print("car.rankWon=" + car.player.rankWon);
                g.client.addXPearned(getMyRankPointsEarned(g.client.drivingCar.rankWon));
                print("-- RACE MODE -->>> saveClientXP  client.xpEarned:" + g.client.getXPearned());
            }

            int bonusWin = 0;
            if (g.gameState == GameState.Results && g.client.teamName == g.winningTeam) // the round's winners (the static winningTeam is set after the save, by sortThePlayerList)
                bonusWin = g.client.getXPearned();

            // Example: client curXP 5000 and a bonusWin of 300 set phpLogin.curXP to 5300.
            phpLogin.curXP = g.client.curXP + bonusWin;
		
            g.client.savedClientXP = true;
            phpLogin.updateXPstats();

            startSavePlayerData();
        }

        //called from GUI control panel button.. or timer finish.
        public void LeaveRoom()
        {
            if (!enabled)
                return;
            if (leavingRoom)
                return;

            print("___gameManager.LeaveRoom()");

            leavingRoom = true;

            if (g.client != null)
            {
                saveClientXP();
            }

            if (PhotonNetwork.room != null)
            {			
                if (g.client)
                    g.client.selfDestruct("Departed!");

                if (!PhotonNetwork.isMasterClient) //pause the listing of the room if we are to be destroyed, and if we are not the master client
                    photonView.RPC("roomNicknames_updateForLobby", PhotonTargets.MasterClient);

                // The RPC above is sent first, while this client is still in the room.
                PhotonNetwork.LeaveRoom(true);
            }

            PhotonNetwork.SendMonoMessageTargets = null;
            print("RESETING SendMonoMessageTargets to NULL");

            if (GameObject.Find("StreamBundle")) GameObject.Find("StreamBundle").GetComponent<StreamBundle>().kill();
            StartCoroutine(Reconnect());
        }

        /// <summary>
        /// Polls savingData every 0.4 seconds, then loads Splash. OnLeftRoom can also load Splash
        /// after its own wait.
        /// </summary>
        IEnumerator Reconnect()
        {
            while (savingData)
            {
                print("savingData...");
                yield return new WaitForSeconds(0.4f);
            }

            print("RELOADING SPLASH..");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
        }

        /// <summary>
        /// Photon callback on disconnect. LeaveRoom returns early when a leave is already under
        /// way, so the message targets are reset here as well.
        /// </summary>
        void OnDisconnectedFromPhoton()
        {			
            print("OnDisconnectedFromPhoton");
            LeaveRoom();
		
            PhotonNetwork.SendMonoMessageTargets = null;
            print("RESETING SendMonoMessageTargets to NULL");
        }

        /// <summary>
        /// Leaves any room still held when the connection attempt fails.
        /// </summary>
        void OnFailedToConnectToPhoton()
        {
            if (PhotonNetwork.room != null)
            {
                print("LEAVING Room because we are disconnected!");
                PhotonNetwork.LeaveRoom(true);
            }
        }
	
        /// <summary>
        /// Changes one key of myProps and resends the whole table. Values are strings, matching the
        /// convention set in startClient. It does nothing when disabled or in single player.
        /// </summary>
        public void setMyCustomProp(string propName, string propValue)
        {
            if (!enabled)
                return;

            if (Game.isSinglePlayer)
                return;
		
            myProps[propName] = propValue;
            PhotonNetwork.player.SetCustomProperties(myProps);

            print(PhotonNetwork.player + " - setMyCustomProp: " + propName + " = " + propValue);
            print(PhotonNetwork.player.CustomProperties.ToStringFull());
        }

        //locks in the data while reading it in, to prevent errors if data is coming in before all done changing
        public void readAllPlayerBattleProps()
        {
            foreach (Player user in g.getAllPlayers())
            {
                if (user.isClient)
                    continue;

                if (user.netPlayer)
                {
                    user.netPlayer.readBattleResultProps();
                }
            }
        }

        /// <summary>
        /// Resets battle stats for every player, including the local client, through
        /// resetMyBattleProps.
        /// </summary>
        public void resetAllPlayerBattleProps()
        {
            foreach (Player user in g.getAllPlayers())
            {
                resetMyBattleProps(user);	
            }
        }

        //called on mg_init for single game play players, remote-clients, and the local-client
        void resetMyBattleProps(Player player)
        {
            // Zeroes earned XP, kills and flags. For the local client it also allows saveClientXP
            // to run again and publishes the zeroed stats as strings.
            print ("RESET:"+player.nickname);

            //we are only resetting the players CURRENT battle stats, only needed when a new round starts.
            player.resetXPearned();
            player.killsWon = 0;
            player.flagsWon = 0;
            if (player.isClient)
            {
                player.savedClientXP = false;
                myProps["xpEarned"] = "0";
                myProps["killsWon"] = "0";
                myProps["flagsWon"] = "0";
                PhotonNetwork.player.SetCustomProperties(myProps);
                print ("*** resetMyProps ***");
            }
        }

        /// <summary>
        /// The overloads keep the boxed type of the value as given, which matters because readers
        /// unbox with exact casts. An int stored under curTimeLeft, for instance, would break the
        /// (double) reads.
        /// </summary>
        public void setMyRoomProp(string propName, string propValue)
        {
            PhotonNetwork.room.CustomProperties[propName] = propValue;	
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        public void setMyRoomProp(string propName, int propValue)
        {
            PhotonNetwork.room.CustomProperties[propName] = propValue;	

            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        public void setMyRoomProp(string propName, float propValue)
        {
            PhotonNetwork.room.CustomProperties[propName] = propValue;	

            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }
        public void setMyRoomProp(string propName, double propValue)
        {
            PhotonNetwork.room.CustomProperties[propName] = propValue;	
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
        }


        /// <summary>
        /// Immediate-mode team picker over the bgChooseTeam texture: two 128 by 256 image buttons,
        /// blue skin then red, with 50 pixels between them. A click clears isChoosingTeam so the
        /// next OnGUI stops drawing it, sets the car number if assignEntityChoiceByTeamChoice is
        /// on, and starts the client on that team.
        /// </summary>
        void drawChoosingTeamGUI()
        {
            GUI.skin = customSkinChooseTeamBlue;//1152 x 768
            GUIStyle tx = GUI.skin.label;
            // Centred horizontally, with its top at 45 + a quarter of the screen height minus half
            // the texture height, and a fixed height of 600. Example: a 1152 by 768 screen and a
            // 600 by 400 texture give x = 576 - 300 = 276 and y = 45 + 192 - 200 = 37.
            Rect boxRect = new Rect(Screen.width/2-bgChooseTeam.width/2, 45 + Screen.height/4 - bgChooseTeam.height/2, bgChooseTeam.width, 600);
            GUI.Label(boxRect, bgChooseTeam);
            GUILayout.BeginArea(boxRect); // start a box within the centered area	
            GUILayout.BeginVertical(); // we will layout our buttons vertcially				
            GUILayout.BeginHorizontal(); // we will lay our buttons out horizoally
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Space(105);		
		
            GUILayout.BeginHorizontal(); // we will lay our buttons out horizoally
            GUILayout.FlexibleSpace();

            tx.alignment = TextAnchor.UpperCenter;
		
            GUI.skin = customSkinChooseTeamBlue;
            if (GUILayout.Button(string.Empty,GUILayout.Width(128),GUILayout.Height(256)))
            {
                isChoosingTeam = false;

                if (assignEntityChoiceByTeamChoice)
                    Game.chosenCarNum = 1;
				
                startClient("blue");

            }
            GUILayout.Space(50);
		
            GUI.skin = customSkinChooseTeamRed;
            if (GUILayout.Button(string.Empty,GUILayout.Width(128),GUILayout.Height(256)))
            {
                isChoosingTeam = false; 

                if (assignEntityChoiceByTeamChoice)
                    Game.chosenCarNum = 2;

                startClient("red");
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
		
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        /// <summary>
        /// While a join is pending with no room, it draws only the connection notice and returns.
        /// Otherwise it draws the team picker when needed and the XP pop-up.
        /// </summary>
        void OnGUI()
        {	
            if (attemptingRoomConnection && PhotonNetwork.room == null)
            {
                Rect tLbl = new Rect(Screen.width * 0.5f - 60, Screen.height * 0.3f, 150, 50);
                if(attemptingRoomConnectionSecs >= (attemptingRoomConnectionTimeout-3))
                    GUI.Label(tLbl, "Room is Unavailable!");

                return;
            }
			
			
            if(isChoosingTeam)
            {
                drawChoosingTeamGUI();
            }
		

            GUI.skin = customSkin;

            if (cInformKillTexture > 0)
            {
                cInformKillTexture -= Time.deltaTime;

                string theText = "+" + curInformKillTextureXP + "xp";

                // "Kill" gives "+50xp". Any other type T gives "T +50xp".
                if (curInformType != "Kill")
                    theText = curInformType + " " + theText;

                GUIStyle gs = GUI.skin.GetStyle("huge");
                float x1 =0;
                float y1 =Screen.height*.25f;

                // The pop-up is three labels in the "huge" style: a dark shadow offset by +4, a
                // dark red copy offset by -2, and the green text on top. The style's text colour
                // is changed before each draw.
                Rect re = new Rect(x1 + 4, y1 + 4, Screen.width, Screen.height);
                gs.normal.textColor = new Color(0.1f, 0.15f, 0.1f);
                GUI.Label(re, theText, gs);

                re = new Rect(x1 - 2, y1 - 2, Screen.width, Screen.height);
                gs.normal.textColor = new Color(0.5f, 0.0f, 0.0f);
                GUI.Label(re, theText, gs);

                re = new Rect(x1, y1, Screen.width, Screen.height);
                gs.normal.textColor = new Color(0.4f, 1f, 0.4f);
                GUI.Label(re, theText, gs);
            }
        }

        #region Results Screen

        /// <summary>
        /// In dbResultsScreen mode the winner and headline are overridden before the panel
        /// coroutine starts.
        /// </summary>
        public void doShowResults(string resultsMsg)
        {
            if (dbResultsScreen)
            {
                g.winningTeam = "blue";
                resultsMsg = "BLUE Won most Kills! (x2 XP)";
            }

            StartCoroutine(showResults(resultsMsg));
        }

        /// <summary>
        /// Fills the results panel with one row per sortedPlayerListResults entry, colours the
        /// headline and rows by team, and highlights the local player's row. It then counts down
        /// Game.waitBetweenRounds seconds, resets the winning base's fireworks, clears the rows and
        /// begins the next round. Single player and Race stop after drawing and wait on the player
        /// instead.
        /// </summary>
        public IEnumerator showResults(string resultsMsg)
        {
            if (sortedPlayerListResults == null)
                yield return null;	

            panelResults.SetActive(true);
		
            if (String.Equals(g.winningTeam , "red"))
                resultsMsgTxt.color = clr_brightRed;
            else if (String.Equals(g.winningTeam , "blue"))
                resultsMsgTxt.color = clr_brightBlue;
            else
                resultsMsgTxt.color = Color.white;
		
            resultsMsgTxt.text = resultsMsg;

            for (int i = 0; i < sortedPlayerListResults.Length; i++)
            {
                string playerName = (string) sortedPlayerListResults[i]["name"];	
                string flagsWon = (string)sortedPlayerListResults[i]["flags"];
                string killsWon = (string)sortedPlayerListResults[i]["kills"];
                string xpEarned = (string)sortedPlayerListResults[i]["xp"];
                string xpTotal  = (string)sortedPlayerListResults[i]["total"];
                // The total is shown in thousands: total × 0.001 × xpCoef, rounded. Example: 45600
                // with xpCoef 1 gives "46 k".
                string xpTotalCash = "" + Mathf.RoundToInt(((int.Parse(xpTotal) * 0.001f)*Game.xpCoef))+" k";
                string level    = (string)sortedPlayerListResults[i]["level"];
                string teamName = (string)sortedPlayerListResults[i]["teamName"];
                bool isClientPlayer = (bool)sortedPlayerListResults[i]["isClient"];
			
                // Flag counts are blanked unless the arena mode is Capture the Flag.
                if (Game.arenaMode != ArenaMode.CaptureTheFlag)
                    flagsWon = string.Empty;

                Color clr = (teamName == "red") ? clr_brightRed2 : clr_brightBlue2;
                Sprite flagSprite = null;

                GameObject go = Instantiate(playerResultPrefab);
                if (flagSprite != null)
                    go.transform.Find("Image_Flag").GetComponent<UnityEngine.UI.Image>().sprite = flagSprite;

                go.transform.Find("Text_Rank").GetComponent<UnityEngine.UI.Text>().text = string.Empty + (i+1)+".";
                go.transform.Find("Text_Rank").GetComponent<UnityEngine.UI.Text>().color = clr;

                go.transform.Find("Text_Name").GetComponent<UnityEngine.UI.Text>().text = playerName;
                go.transform.Find("Text_Name").GetComponent<UnityEngine.UI.Text>().color = clr;

                go.transform.Find("Text_Kills").GetComponent<UnityEngine.UI.Text>().text = killsWon;
                go.transform.Find("Text_Kills").GetComponent<UnityEngine.UI.Text>().color = clr;

                // The stored text starts with "+", which int.Parse accepts as a leading sign, so
                // "+360" parses to 360.
                int xpEarnedInt = Mathf.FloorToInt(int.Parse(xpEarned));
                go.transform.Find("Text_XP").GetComponent<UnityEngine.UI.Text>().text = xpEarnedInt.commas();
                go.transform.Find("Text_XP").GetComponent<UnityEngine.UI.Text>().color = clr;
				
                go.transform.Find("Text_XPTotal").GetComponent<UnityEngine.UI.Text>().text = xpTotalCash;
                go.transform.Find("Text_XPTotal").GetComponent<UnityEngine.UI.Text>().color = clr;

                go.transform.Find("Text_Level").GetComponent<UnityEngine.UI.Text>().text = level;
                go.transform.Find("Text_Level").GetComponent<UnityEngine.UI.Text>().color = clr;

                // Passing false keeps the prefab's local layout values when the row goes under the
                // results parent.
                go.transform.SetParent(playerResultsParentTF,false);
                if (isClientPlayer)
                {
                    go.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
                }
            }

            if((Game.isSinglePlayer || Game.playMode == PlayMode.Race) && !dbResultsScreen)
            {
                print ("SINGLEPLAYER: ignoring countdown, waiting for player continue");
                yield break;
            }

            // The countdown drops by one each second. Example: a wait of 10 shows 10 down to 1,
            // then clears the text.
            float countdownToNextRound = Game.waitBetweenRounds;

            if (dbResultsScreen)//show longer if debugging
                countdownToNextRound *= 10;

            while (countdownToNextRound > 0)
            {
                countdownTxt.text = "Next Round In: " + countdownToNextRound + " seconds...";
                yield return new WaitForSeconds(1);
                countdownToNextRound--;
            }

            countdownTxt.text = string.Empty;

            // The winning base's "Fireworks" child has its FinishBox reset before the next round.
            if (g.winningBase != null)
                g.winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().reset();
		
            playerResultsParentTF.DestroyChildren();

            panelResults.SetActive(false);

            if (!dbResultsScreen)
                g.beginNextRound();
        }

        #endregion

        public virtual void finish()
        {

        }


        /// <summary>
        /// Orders players by earned XP in descending order. Example: 300 against 120 returns -180,
        /// so the 300 player sorts first. Equal XP returns 0.
        /// </summary>
        public class PlayerCompare : Comparer<Player>
        {
            public override int Compare(Player playerX, Player playerY)
            {
                int xpX = playerX.getXPearned();
                int xpY = playerY.getXPearned();
                return xpY - xpX; // most XP first; 0 for a tie, as a consistent comparer must
            }
        }


    }
}
