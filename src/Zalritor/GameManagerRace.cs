/*
 * Runs race mode on top of the shared GameManager. On scene start it creates or joins the Photon
 * room; in single player it skips networking. startGame then publishes the local player's
 * properties, fixes the countdown start time and runs the countdown coroutine, which drives the
 * stoplight and clock and may start the local car. StartRace, when called, releases the client,
 * spawns bots and switches to Racing. sortThePlayerList gathers results into one CarInfo per
 * photonID, sorts them by rankWon and fills sortedPlayerListResults, while OnGUI draws the
 * connection state, countdown text, XP popups and the player column.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor {
  public class GameManagerRace : GameManager {
    /// <summary>
    /// Assigned in Awake, so it refers to the last instance to wake.
    /// </summary>
    public static GameManagerRace s;

    public GameObject raceFinishObj;
    public GameObject raceStartObj;
    /// <summary>
    /// Taken from the finish object spawned in startGame and null before then; finish only calls it
    /// when it is present.
    /// </summary>
    FinishBox finishBox;
    public Stoplight stoplight;
    public Texture bgResultsRace;
    public Texture lobbyBtnImg;
    [Space(20)][Header("Race")]
    public int totalLaps = 1;
    public int bgResultsRace_Ypos;

    [Space(10)]
    public int numBotLookAheadPathPoints = 12;
    public float  baseBotSpeedCoef = 4;
    public float  botSpeedSeparation=.2f;

    [Space(10)]
    public int bgResultsRace_Xsep = 60;
    public int bgResultsRace_Xpos = 20;
    public int returnToLobbyYPos = -100;
    /// <summary>
    /// Accumulates CarInfo objects across calls of sortThePlayerList and is null until the first
    /// call.
    /// </summary>
    CarInfo[] sortedCarInfoList;
    /// <summary>
    /// Incremented before use in getStartTF, so the first caller gets slot 1.
    /// </summary>
    int startPosNum;               //giving spawn positions on starting line (-1,-2,-3...., +1,+2,+3....)
    Vector3 startPos;
    public GUIStyle activeStyle;
    /// <summary>
    /// Starts far above any real countdown, so the first computed second always counts as a change;
    /// OnGUI also reads it to choose the countdown label.
    /// </summary>
    int raceCountdownSecondsLeft = 999999;  //used to count down to race start
    /// <summary>
    /// Set once the countdown drops under one second, which ends the countdown loop.
    /// </summary>
    bool raceStarted;

    //for SP Race
    public int lineUpDistSep = 15;
    public float botDifficultyCoef = .2f;

    public GameManagerRace() {
    }


    void Awake() {
      doAwake();
      s = this;
    }

    //------------------------------------------------
    void Start() {
      doStart();
      if (g.canvasGame is CanvasRace) ((CanvasRace)g.canvasGame).init(null); //the race HUD: doStart only ran CanvasGame.init

      //------------------------
      //MASTER CLIENT: CREATE ROOM
      photon = GameObject.Find("Photon");
      sceneName = SceneManager.GetActiveScene().name;
      // Single player and the hosting client both build the room properties, but only the online
      // host creates a Photon room with them.
      if (Game.isSinglePlayer || MainMenu.pIsHost) {
        Hashtable levelProp = new Hashtable() {
          {"levelName", sceneName},
          {"netVersion", Game.netVersion},
          {"kills", 0},
          {"startTimeRaceCountdown", 0.0},
          {"curGameState", (int)GameState.Start},
          {"countdownToRace", -1},
          {"totalTimeRaceCountdown", Game.totalTimeRaceCountdown},
        };

        //ROOM expectations properties
        string[] roomPropsInLobby = { "levelName", "countdownToRace", "netVersion" };
        int maxPlayers = Game.maxPlayers;
        if (Game.isSinglePlayer) {
          //single player needs no Photon room
        } else {
          //------------------------CREATE PHOTON ROOM-------------------------------
          RoomOptions options = new RoomOptions();
          options.CustomRoomProperties = levelProp;
          // Only these three keys are visible to clients browsing the lobby; the master updates
          // countdownToRace each second during startRaceCountdown.
          options.CustomRoomPropertiesForLobby = roomPropsInLobby;
          options.MaxPlayers = (byte)maxPlayers;
          PhotonNetwork.CreateRoom(MainMenu.chosenRoomName, options, TypedLobby.Default);
        }


      } else {
        /////////--------------------CLIENT : JOIN ROOM -----------------------------
        print("...PhotonNetwork.JoinRoom > MainMenu.pRoomName:" + MainMenu.chosenRoomName);
        // Clients join by the name chosen in the menu; startGame later reads the countdown start
        // time and game state from this room's properties.
        PhotonNetwork.JoinRoom(MainMenu.chosenRoomName);
        //always check connectivity
        StartCoroutine(checkConnection());
      }
    }

    /// <summary>
    /// Sets up the local player for the race: publishes its properties, settles the car choice,
    /// fixes the countdown start time, spawns the start and finish objects, then either starts free
    /// roam at once or runs the countdown.
    /// </summary>
    public override void startGame() {
      print("GameManagerRace:StartGame()");
      //client update game kills/rank
      myProps = new Hashtable();
      // Every value is stored as a string, and updateCarInfoPhotonPlayers reads them back with
      // TryParse; rankWon 999 marks a racer with no place, which sorts last.
      myProps.Add("xpEarned", "0");
      myProps.Add("killsWon", "0");
      myProps.Add("rankWon", "999");
      myProps.Add("rankWonElapsedTime", "0");       //after race, approximate time from go until when won
      myProps.Add("xp", string.Empty + phpLogin.curXP);
      myProps.Add("login", string.Empty + phpLogin.formLogin);
      myProps.Add("nickname", string.Empty + phpLogin.formNickname);

      myProps.Add("upgrades", phpLogin.getUpgradesTxt());
      myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));

      PhotonNetwork.player.SetCustomProperties(myProps);
      // chosenCarNum is 1-based: with three car prefabs, number 4 gives 3 >= 3 and is reset to car
      // 1.
      if ((Game.chosenCarNum-1) >= GameData.s.settings.carPrefabs.Length) {
        print(">>>>>>>>>>>>>>>>>>>>>>>> WARNING :  chosenCar does not exist!");
        Game.chosenCarNum = 1;
      }

      ////////////////////////////////
      //CHECK PARAMS
      if (Game.chosenCarNum == 0) {
        Game.chosenCarNum = 1;
      }

      ////////////////////////////////
      if (g.client == null) startClient("red"); //online the client's car comes with its Photon player; the countdown holds it on the grid
      // The CarInfo is keyed by the car's photonID, and sortThePlayerList fills in its fields
      // later.
      createCarInfoFor(g.client.drivingCar);

      //START COUNTDOWN?  SP or MasterClient
      if (Game.isSinglePlayer) {
        // Single player times the countdown with local Time.time, online play with the shared
        // PhotonNetwork.time.
        g.startTimeRaceCountdown = Time.time;
      } else if (PhotonNetwork.isMasterClient) {
        g.startTimeRaceCountdown = PhotonNetwork.time;

        // The master writes the start time into the room so that other clients count down from the
        // same moment.
        PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
      } else {
        g.startTimeRaceCountdown = (double)PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
        // A client that arrives when the room is not in Countdown leaves instead of joining a race
        // already under way.
        if ((GameState)PhotonNetwork.room.CustomProperties["curGameState"] != GameState.Countdown) {
          print("PROBLEM:  Mode is NOT countdown .. assume Race Already Started - Go Back To Lobby");  //PROBLEM, Mode is NOT countdown .. assume Race Already Started - Go Back To Lobby
          LeaveRoom();
        }
      }


      //SPAWN : START AND FINISH
      Instantiate(raceStartObj, g.paths.points[0].position, g.client.tf.rotation);
      //finishObj just for show, in this stage. will be used when game ends
      GameObject finishObj = Instantiate(raceFinishObj, g.paths.points[0].position, g.client.tf.rotation);
      finishBox = finishObj.GetComponentInChildren<FinishBox>();

      // Free roam skips the countdown and starts the car immediately.
      if (Game.chosenPhase == Game.kPhaseFreeRoam) {
        g.client.drivingCar.netcar.startRace(); //the NetCar is on the car (online the Player is apart from it)
        return;
      } else {

        //display countdown on scoreboard
        StartCoroutine(startRaceCountdown());
      }

    }


    //provides a staggered starting position on the startline
    public Transform getStartTF() {

      startPosNum++;
      // A new empty GameObject is created on every call and returned to the caller.
      Transform curTF = new GameObject("startPos " + startPosNum).transform;
      curTF.position = Paths.s.points[0].position;
      curTF.rotation = Paths.s.points[0].rotation;

      Vector3 pos = curTF.position;

      // Slots 1 and 2 sit left and right of the first path point, 3 and 4 are two spacings
      // forward, and 5 and 6 four spacings forward. From slot 7 on no case matches, so the car
      // stands on the point itself. Example: with lineUpDistSep 15, slot 4 is 15 right and 30
      // forward.
      switch (startPosNum) {
        case 1:
          pos -= curTF.right * lineUpDistSep;
          break;
        case 2:
          pos += curTF.right * lineUpDistSep;
          break;
        case 3:
          pos -= curTF.right * lineUpDistSep;
          pos += curTF.forward * lineUpDistSep * 2;
          break;
        case 4:
          pos += curTF.right * lineUpDistSep;
          pos += curTF.forward * lineUpDistSep * 2;
          break;
        case 5:
          pos -= curTF.right * lineUpDistSep;
          pos += curTF.forward * lineUpDistSep * 4;
          break;
        case 6:
          pos += curTF.right * lineUpDistSep;
          pos += curTF.forward * lineUpDistSep * 4;
          break;
      }

      curTF.position = pos;
      return curTF;

    }

    //called when player crosses finish line
    public override void finish() {

      //Game over Car vanishes after x seconds, switch to freefly
      if (finishBox) {
        finishBox.finish();
      }
      // Rebuilds the results table as soon as the local player finishes.
      sortThePlayerList();

    }

    /// <summary>
    /// Keeps the client car frozen while counting down to the start. It first waits for a nonzero
    /// start time, then every 0.01 s recomputes the time left from that start time and updates the
    /// clock, the stoplight and the room's countdownToRace.
    /// </summary>
    IEnumerator startRaceCountdown() {
      g.client.drivingCar.startFreezeMode();
      g.cam.startCam();
      // The countdown lasts 40 s online, or 6 s in single player or when
      // PhotonNetwork.countOfPlayers is at most 1.
      Game.totalTimeRaceCountdown = 40;
      if (Game.isSinglePlayer) {
        Game.totalTimeRaceCountdown = 6;
      } else if (PhotonNetwork.countOfPlayers <= 1) {
        Game.totalTimeRaceCountdown = 6;
      }
      StartCoroutine(g.setGameState(GameState.Countdown));
      // Polls every 0.1 s until a start time exists: the master stamps it, and other clients wait
      // for the room property, using 0 while there is no room.
      while (g.startTimeRaceCountdown == 0) {
        if (Game.isSinglePlayer) {
          g.startTimeRaceCountdown = Time.time;
        } else if (PhotonNetwork.isMasterClient) {
          g.startTimeRaceCountdown = PhotonNetwork.time;
          if (g.startTimeRaceCountdown > 0) {
            print("__NEW startTime:" + g.startTimeRaceCountdown);
            PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
            break;
          }
        } else {
          //if joining late then
          if (PhotonNetwork.room != null) {
            g.startTimeRaceCountdown = (double)PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
          } else {
            g.startTimeRaceCountdown = 0;
          }

          if (g.startTimeRaceCountdown > 0) {
            break;
          }
        }
        //wait for Master to start it
        yield return new WaitForSeconds(.1f);
      }
      //used if Photon lost connection

      while (!raceStarted && (Game.isSinglePlayer || PhotonNetwork.connected)) {
        //calc elapsedTime and time left
        double raceLengthSeconds = Game.totalTimeRaceCountdown; //NOTE!  poor man's variable (skip storing the seconds in Room Prop)


        // The loop below also stops if an online client loses its Photon connection.
        if (Game.isSinglePlayer) {
          g.elapsedTime = Time.time - g.startTimeRaceCountdown;
        } else {
          g.elapsedTime = PhotonNetwork.time - g.startTimeRaceCountdown;
        }

        // Example: length 6 and elapsed 2.4 leave 3.6 s, which floors to 3 whole seconds.
        g.curTimeLeft = raceLengthSeconds - g.elapsedTime;

        //Update Room Properties for secsLeft, if it changed

        int secsLeft = Mathf.FloorToInt((float)g.curTimeLeft);
        // Only a drop to a new whole second is recorded, so the master writes the room property
        // once per second instead of on every tick.
        if (secsLeft < raceCountdownSecondsLeft) {
          raceCountdownSecondsLeft = secsLeft;

          if (!Game.isSinglePlayer && PhotonNetwork.isMasterClient) {
            setMyRoomProp("countdownToRace", raceCountdownSecondsLeft);
          }

        }

        //update stoplight state
        if (stoplight != null) {
          // The flag girl appears at 6 s left and the light sequence at 3 s; the two active flags
          // stop either one restarting on later ticks.
          if (!stoplight.isFlagGirlActive && g.curTimeLeft <= 6.0f) {
            stoplight.startFlagGirl();
          }
          if (!stoplight.isActive && g.curTimeLeft <= 3.0f) {
            StartCoroutine(stoplight.startCountdown());              //start light sequence RED-YELLOW-GREEN
          }
        } else {
          print("WARNING! stoplight is null!");
        }

        //DONE WITH COUNTDOWN AND READY TO START GAME
        if (g.curTimeLeft < 1) {
          print("----------------------------------------------------");
          print("Start Race!");
          // The race starts once less than one second is left, e.g. at 0.8 s.
          raceStarted = true;
          // Only single player, the master, or a client already more than one second past the
          // start calls startRace here.
          if (Game.isSinglePlayer || PhotonNetwork.isMasterClient || g.curTimeLeft < -1) {
            g.client.drivingCar.netcar.startRace(); //the NetCar is on the car (online the Player is apart from it)
          }
          g.canvasGame.txtClock.text = string.Empty;
          // Zeroing the time left hides any negative value left over from a late start.
          g.curTimeLeft=0;
          yield break;
        }


        //set new time on clock
        g.canvasGame.txtClock.text = Game.getClockTxt((float)g.curTimeLeft, false);

        //check countdown again in moments
        yield return new WaitForSeconds(.01f);
      }
    }

    //SERVER, given the sign, then host will tell others that game started
    public void StartRace() {
      //CLIENT sends msg across wire for startClient.. wait a second
      print("GameManagerRace:StartRace() > startClient() , startSpawnBots()");
      // Online, this only lifts the freeze that startRaceCountdown applied.
      if (Game.isSinglePlayer) startClient("red"); else g.client.curEntity.stopFreezeMode(); //online startClient ran on joining
      botManager.startSpawnBots();

      StartCoroutine (g.setGameState(GameState.Racing));
    }

    
   
    //------------DETERMINE RACE RANKINGS-------------------
    //points for each rank in race mode  (RACE PHASE BRANCH)
    public override int getMyRankPointsEarned(int rankWon) {
      print("getMyRankPointsEarned for RANK:" + rankWon);

      // Points count down from the number of racers: with 6 racers, rank 1 earns 6 and rank 6
      // earns 1; kill-all phases and later earn nothing.
      int rankPoints = 0;

      if (Game.chosenPhase >= Game.kPhaseKillAll) {
        print("Game.chosenPhase=" + Game.chosenPhase + ", so No Rank Points Earned!");
        return 0;
      }
      // Ranks must lie in 1..maxPlayers-1, so rank 0, the unranked 999 and anything from
      // maxPlayers up earn 0.
      if (rankWon > 0 && rankWon < Game.maxPlayers) {
        rankPoints = Game.totalRacers - rankWon + 1;
        print("Game.totalRacers:" + Game.totalRacers);
        print("SO rankPoints=" + rankPoints);
      } else {
        print("getMyRankPointsEarned:WARNING rankWon is either 0, or " + rankWon + " >=Game.maxPlayers:" + Game.maxPlayers);
      }

      // A rank beyond the racer count goes negative (e.g. 3 racers and rank 5 give -1) and is
      // clamped to 0.
      if (rankPoints < 0) {
        print("WARNING: points<0 so defaulting to 0");
        rankPoints = 0;
      }
      print("rankPoints=" + rankPoints);
      return rankPoints;
    }


    /// <summary>
    /// Adds a new GameObject with a CarInfo keyed by the car's photonID. It does not check for an
    /// existing one, so callers test getCarByActorID first, and every other field keeps its default
    /// until updateCarInfo.
    /// </summary>
    void createCarInfoFor(mgCar _car) {
      GameObject go = new GameObject("CarInfo" + _car.player.nickname);
      CarInfo cinfo = go.AddComponent<CarInfo>();
      cinfo.actorID = _car.player.photonID;
      print("createCarInfoFor: photonID=" + go.GetComponent<CarInfo>().actorID);

    }

    /// <summary>
    /// Copies the car's result and player data into its CarInfo; a CarInfo for the player's
    /// photonID must already exist.
    /// </summary>
    public void updateCarInfo(mgCar _car) {
      print("========= updateCarInfo ============" + _car.player.actorID);
      CarInfo cinfo = getCarByActorID(_car.player.photonID); // CarInfos are keyed by photonID (createCarInfoFor)

      cinfo.killsWon = _car.player.killsWon;
      cinfo.rankWon = _car.rankWon;
      cinfo.rankWonElapsedTime = _car.rankWonElapsedTime;
      cinfo.xpEarned = _car.player.xpEarned;
      cinfo.curXP = _car.player.curXP;
      cinfo.curLevel = _car.player.curLevel;
      cinfo.nickname = _car.player.nickname;
      cinfo.isBot = _car.player.isBot;
      cinfo.isClient = _car.player.isClient;
    }

    //find carinfo by actorID using search
    CarInfo getCarByActorID(int actorID) {
      // Linear search over every active CarInfo in the scene, returning the first whose actorID
      // matches.
      CarInfo[] carInfos = FindObjectsOfType<CarInfo>();
      foreach (CarInfo curCarInfo in carInfos) {
        if (actorID == curCarInfo.actorID) {
          return curCarInfo;
        }
      }
      //found nothing so return null
      return null;
    }

  



    //update carInfos from the Photon players' properties
    void updateCarInfoPhotonPlayers() {
      print("--------------updateCarInfoPhotonPlayers()----------------");
      print("PhotonNetwork.playerList.Count=" + PhotonNetwork.playerList.Length);
      // Each Photon player is matched to its local Player by ID; players without a car are
      // skipped, and missing CarInfos are created on demand.
      foreach (PhotonPlayer curPlayer in PhotonNetwork.playerList) {
        mgCar curCar = g.getPlayerWithActorID(curPlayer.ID).drivingCar;

        if (curCar == null) {
          continue;
        }

        //CREATE CAR INFO IF MISSING
        if (getCarByActorID(curCar.player.photonID) == null) {
          createCarInfoFor(curCar);
        }

        if (curCar.player.isClient) {  //client is best source for result, but Master for now is not saving client values!
          updateCarInfo(curCar);
        } else {
          // Remote players are reset to no kills and the unranked 999, then overwritten by each
          // string property that parses. Missing or unparsable values keep the default, and
          // rankWonElapsedTime keeps its previous value.
          curCar.player.killsWon = 0;
          curCar.rankWon=999;
          int killsWon;
          if (int.TryParse(curPlayer.CustomProperties["killsWon"] as string, out killsWon)) {
            curCar.player.killsWon = killsWon;
          }
          int rankWon;
          if (int.TryParse(curPlayer.CustomProperties["rankWon"] as string, out rankWon)) {
            curCar.rankWon = rankWon;
          }
          double rankWonElapsedTime;
          if (double.TryParse(curPlayer.CustomProperties["rankWonElapsedTime"] as string, out rankWonElapsedTime)) {
            curCar.rankWonElapsedTime = rankWonElapsedTime;
          }
          int xpEarned;
          if (int.TryParse(curPlayer.CustomProperties["xpEarned"] as string, out xpEarned)) {
            curCar.player.xpEarned = xpEarned;
          }
          int xp;
          if (int.TryParse(curPlayer.CustomProperties["xp"] as string, out xp)) {
            // Total XP is the stored xp plus this race's earnings ("1200" and "50" give 1250), and
            // the level below is assigned from it.
            curCar.player.curXP = xp + curCar.player.xpEarned;
          }
          curCar.player.assignLevel(curCar.player.curXP);


          updateCarInfo(curCar);
        }
      }
    }

    //NOTE! different for race then land rush
    public override void sortThePlayerList() {
      // Online, the Photon players are refreshed first; the loop below then covers bots and the
      // single player, whose results come from their cars.
      if (!Game.isSinglePlayer) {
        updateCarInfoPhotonPlayers();
      }
      foreach (Player p in g.getAllPlayers()) {  // bots (and the single player) have no Photon properties: their cars hold the result
        if (p.drivingCar == null || !(p.isBot || Game.isSinglePlayer)) continue;
        if (getCarByActorID(p.photonID) == null) createCarInfoFor(p.drivingCar);
        updateCarInfo(p.drivingCar);
      }

      int n = 0;

      if (sortedCarInfoList != null && sortedCarInfoList.Length > 0) {
        print("APPENDING sortedPlayerList, count is now:" + sortedCarInfoList.Length);
        // Union keeps the earlier entries and adds each new CarInfo once, comparing by reference.
        sortedCarInfoList = sortedCarInfoList.Union(FindObjectsOfType<CarInfo>()).ToArray();
      } else {
        print("ALERT! sortedPlayerList has no information yet, so creating one based on typeof(CarInfo)'s in the room!");
        sortedCarInfoList = FindObjectsOfType<CarInfo>();
      }
      //    //Sort List Based on rank won
      Array.Sort(sortedCarInfoList, new CarInfoPlayerCompare());

      //prepare results
      sortedPlayerListResults = new Hashtable[sortedCarInfoList.Length];
      // Rows follow the ascending rankWon order from CarInfoPlayerCompare, so unranked 999 entries
      // fall to the end; ties come out in no fixed order because Array.Sort is not stable.
      n = 0;

      foreach (CarInfo cInfo in sortedCarInfoList) {

        // XP is scaled and floored: 45 earned with xpCoef 1.5 gives 67, shown as "+67" with a
        // total of "67".
        int xpEarned = Mathf.FloorToInt(cInfo.xpEarned * Game.xpCoef);
        string playerName = cInfo.nickname;
        string killsWonTxt = string.Empty + cInfo.killsWon;
        string secsToFinish = string.Empty + cInfo.rankWonElapsedTime;
        string xpEarnedTxt = "+" + xpEarned;
        int xpTotal = xpEarned; 
        string curLevelTxt = string.Empty + cInfo.curLevel;


        sortedPlayerListResults[n] = new Hashtable();
        sortedPlayerListResults[n]["name"] = playerName;
        sortedPlayerListResults[n]["rankWonElapsedTime"] = secsToFinish;
        sortedPlayerListResults[n]["xp"] = xpEarnedTxt;   // the shared results screen parses both for every row
        sortedPlayerListResults[n]["total"] = string.Empty + xpTotal;
        // Bots get no kills or level entries.
        if (!cInfo.isBot) {
          sortedPlayerListResults[n]["kills"] = killsWonTxt;
          sortedPlayerListResults[n]["level"] = curLevelTxt;
        }
        sortedPlayerListResults[n]["isClient"] = cInfo.isClient;

        n++;
      }
    }



    void Update() {//check for inactivity
      // Inactivity only counts while racing in a room with a client present.
      if (g.gameState == GameState.Racing) {
        if (PhotonNetwork.room != null && g.client!=null) {
          //if inactive for x seconds, then logout
          if (Time.time - g.client.timeOfLastActivity > inactivityLogout) {
            // After inactivityLogout seconds of idling, a further 10 s countdown runs. With
            // inactivityLogout 60 and 62.3 s idle it shows 8; at 0 or below the player leaves the
            // room.
            logoutCountdown = Mathf.CeilToInt(inactivityLogout + 10 - (Time.time - g.client.timeOfLastActivity));
            // The warning is posted only when the whole-second value changes, not on every frame.
            if (logoutCountdown != prevLogoutCountdown) {
              if (logoutCountdown > 0) {
                g.inform("[INACTIVE] You will be logged out in:" + logoutCountdown);
              } else {
                LeaveRoom();
              }
              prevLogoutCountdown = logoutCountdown;
            }
          }
        }
      }

    }

    //---------------------------------------------------------
    void OnGUI() {
      //---------
      if (GUI.Button(new Rect(0, 0, 50, 24), "MENU")){
        PauseMenu.s.toggleVisibleOptionMenu();
      }


      //---------
      if (!Game.isSinglePlayer && PhotonNetwork.room == null) {
        // Online without a room, only the connection status is drawn; from 3 s before
        // attemptingRoomConnectionTimeout the label switches to unavailable.
        if (attemptingRoomConnection) {
          Rect rRect = new Rect((Screen.width / 2) - 60,
                                (Screen.height / 2) - 25,
                                150,
                                50);
          if (attemptingRoomConnectionSecs < attemptingRoomConnectionTimeout - 3) {
            GUI.Label(rRect, " ... Connecting ... ");
          } else {
            GUI.Label(rRect, "Room is Unavailable!");
          }
        }
        return;
      }//else (not in a room during this update cycle, so nothing to draw)




      // While the options menu is visible, everything except the MENU button is skipped.
      if (Game.optionsMenuVisible) {
        return;
      }
        

      // SKIN
      GUI.skin = customSkin;
      activeStyle = new GUIStyle(GUI.skin.button);

      GUIStyle curSkinGUIHeaderBig = GUI.skin.GetStyle("headerBig");
      GUIStyle curSkinGUIHeader = GUI.skin.GetStyle("header");
      GUI.skin.label.alignment = TextAnchor.UpperCenter;

      curSkinGUIHeaderBig.alignment = TextAnchor.UpperCenter;
      
      //SHOW COUNTDOWN
      if (g.gameState == GameState.Countdown) {
        GUILayout.FlexibleSpace();
        // The countdown text sits near the bottom of the screen and moves up to 15% of screen
        // height while more than 9 s remain. From 4 to 9 s it shows GET READY, and the last 3 s
        // show no text.
        Rect countdownR = new Rect((Screen.width / 2) - 200, Screen.height * 0.9f, 400, 800);
        if (raceCountdownSecondsLeft > 9) {
          countdownR.y = Screen.height * 0.15f;
        }

        GUILayout.BeginArea(countdownR);
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        if (raceCountdownSecondsLeft > 9) {
          GUILayout.Label("Waiting For Players", curSkinGUIHeaderBig, GUILayout.Width(400));
        } else if (raceCountdownSecondsLeft > 3) {
          GUILayout.Label("GET READY!", curSkinGUIHeaderBig, GUILayout.Width(400));
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndArea();
      }






      ///////////////////////////  --------- SHOW EARNED XP ------------///////////////////////
      if (cInformKillTexture > 0) {
        // cInformKillTexture works as a display timer that counts down by frame time while the
        // popup shows.
        cInformKillTexture -= Time.deltaTime;
        string txt0 = "+" + curInformKillTextureXP + "xp";

        GUIStyle skinHuge = GUI.skin.GetStyle("huge");
        float xPos = 0;
        float yPos = Screen.height * 0.6f;

        // The XP text is drawn three times: a dark copy offset 4 px down-right, a red copy 2 px
        // up-left, then the green text on top.
        Rect invR = new Rect(xPos + 4, yPos + 4, Screen.width, Screen.height);
        skinHuge.normal.textColor = new Color(.1f, .15f, .1f);
        GUI.Label(invR, txt0, skinHuge);
        invR = new Rect(xPos - 2, yPos - 2, Screen.width, Screen.height);
        skinHuge.normal.textColor = new Color(.5f, 0f, 0f);
        GUI.Label(invR, txt0, skinHuge);

        //display it

        invR = new Rect(xPos, yPos, Screen.width, Screen.height);
        skinHuge.normal.textColor = new Color(.2f, 1f, .2f);
        GUI.Label(invR, txt0, skinHuge);
      }


      GUI_DrawPlayers();

    }//end OnGUI()

    /// <summary>
    /// Lists each Photon player in a left column with nickname, level from its CarInfo (0 when no
    /// Player or CarInfo is found), and kills only once that property is set.
    /// </summary>
    public void GUI_DrawPlayers() {
      GUILayout.BeginArea(new Rect(10, 60, 100, 400));

      GUILayout.BeginVertical();

      GUI.skin.label.normal.textColor = Color.white;
      GUI.skin.label.alignment = TextAnchor.UpperLeft;

      string playerTxt = string.Empty;
      foreach (PhotonPlayer p in PhotonNetwork.playerList) {
        Player pl = g.getPlayerWithActorID(p.ID);
        CarInfo cInfo = pl ? getCarByActorID(pl.photonID) : null;
        int pLvl = 0;
        if (cInfo != null) {
          pLvl = cInfo.curLevel;
        }

        GUILayout.BeginHorizontal();
        playerTxt = p.CustomProperties["nickname"] as string;
        playerTxt += "\nLvl: " + pLvl;
        if (p.CustomProperties["killsWon"] != null) {
          playerTxt += "\nK: " + (p.CustomProperties["killsWon"] as string);
        }
        GUILayout.Label(playerTxt);
        GUILayout.EndHorizontal();
      }

      GUILayout.EndVertical();
      GUILayout.EndArea();
    }

    //static sort functions

    //for CarInfo
    public class CarInfoPlayerCompare : Comparer<CarInfo> {
      public override int Compare(CarInfo playerX, CarInfo playerY) {
        // Sorts by ascending rankWon, so place 1 comes first and the unranked 999 last.
        return playerX.rankWon - playerY.rankWon;
      }
    }
  }
}
