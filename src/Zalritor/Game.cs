/*
 * Central MonoBehaviour that sets up each scene's shared session state and drives the round flow.
 * Awake publishes this instance through the static s, copies the title and version settings from
 * GameData, gathers its sibling manager components and scene objects, applies per-title tuning to
 * static fields, and restores the volumes and the screen-resolution choice kept in PlayerPrefs.
 * Round flow runs through the setGameState coroutine: startFirstRound, endRound, flagCaptured,
 * resetFlagRound and beginNextRound all lead into it, and it shows or hides the HUD, decides a
 * winner at Results and, for online play, publishes the state and team scores as Photon room
 * properties. The file also holds static helpers for levels, XP, upgrade costs and clock text,
 * lookups over the client and otherPlayers, car enter and exit, floating inform and damage texts,
 * and an FPS average kept in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Zalritor {
    public class Game : MonoBehaviour {
        public static bool isWebBuild = false;
        public static string phpFolder = "php";
        public static string sponsor = "arcadestudio.example";
        public static string returnToLobbyState = string.Empty;
        public static string title;
        public static string gameVersion;
        public static string displayVersion;
        public static string badWords = "(hitl|hiti|hltl|hlti|bitch|bich|asshole|fag|niger|niga|fucku|fcku|fucky|fcky|fuck|dick|cunt)";
        public static string badWordsRemovePortion = "(hitl|hiti|hltl|hlti|bitch|bich|asshole|fag|nig|fuk|fuck|dick|cunt)";
        public static int netVersion = 2;

        /// <summary>
        /// Divisor in calcLevel and multiplier in calcXPNeededForLevel, so it sets how fast levels
        /// grow with XP; one recognised title lowers it to 50 in Awake.
        /// </summary>
        public static float calcLevelDivider = 100;
        public static float xpCoef = 1;
        /// <summary>
        /// Base unit for costForUpgrade, whose costs double at each level, less this same amount.
        /// </summary>
        public static int costForUpgradeCoef = 10;
        public static int startCash = 500;
        public static int bucksPerLevel = 5;
        public static int maxPlayers = 14;
        public static bool chatEnabled = true;
        public static string login = string.Empty;
        public static int totalRacers = 6;
        public bool allowMusicInEditor = true;
        public int nicknameMaxChars = 16;
        public static bool upgradesEnabled = true;
        public static int maxUpgradeLevelPerStat = 8;
        public static string chosenMapName = string.Empty;
        public static int qualityLevel = 5;
        public Resolution[] screenResolutions;
        public Transform assignWaterY = null;
        public GameObject canvasUI = null;
        public GameObject nameTextPrefab = null;
        public bool hideBotNames = false;
        public bool startInEditorTestMapMode;
        public static bool inEditorTestMapMode;

        [HideInInspector]
        public CanvasGame canvasGame;
        [HideInInspector]
        public GameManager gameManager;
        [HideInInspector]
        public BotManager botManager;
        [HideInInspector]
        public CarManager carManager;
        [HideInInspector]
        public DebriManager debriManager;
        [HideInInspector]
        public mgChat chat;
        [HideInInspector]
        public MainMenu mainMenu;
        [HideInInspector]
        public phpLogin _phpLogin;
        [HideInInspector]
        public GameObject winningBase;
        [HideInInspector]
        public bool isInGarage;
        [HideInInspector]
        public bool isInLobby;

        [HideInInspector]
        public bool autoReportHackOff = false;
        [HideInInspector]
        public Vector2 screenCenter;
        public bool isSlowerOffroad;
        public float jetHeightLimit;
        public bool jetsCanGrabFlag;
        public float assignMaxDistToTrack;
        public bool worldHasWater;
        public static int chosenPhase = 1;
        public static int curRank = 0;
        public static bool netOff = false;
        public static int cframe = 0;
        public Texture2D cursorReticle = null;
        public Texture2D cursorHover = null;
        public static int chosenCarNum;
        public static int curPlayerLevel;
        public static float playerOptimizeDist;

        public static int speedometerVers;

        /// <summary>
        /// Subtracted from the loaded scene index in Awake to give curMapLevelNum; Awake resets it
        /// to 2 when hasGarage is set, otherwise to 1.
        /// </summary>
        public static int offsetLevelNum = 2;
        /// <summary>
        /// 480 seconds is an eight-minute round; Awake shortens it for some titles when gameVersion
        /// is "TEST".
        /// </summary>
        public static double totalTimePerRound = 480; //seconds
        public static double totalTimeRaceCountdown = 30; //seconds
        public static int waitBetweenRounds = 10; //seconds
        public static float respawnDelay = 2;
        public static int mainMenuNum = 1;
        public static float maxDistToTrack = 250;
        public static float flagWinBonusCoef = 150;
        public static float distBetweenBasesFlagWinBonusCoef = 0.0001f;
        public static float xpEarnedForKillingFlagHolderCoef = 2.5f;
        [HideInInspector]
        public float distBetweenBases;
        public static bool curChoiceLocked = false;
        public static bool hasPressedJump;

        /// <summary>
        /// Static copies of the inspector fields assignPlayMode and assignArenaMode, set in Awake
        /// so any code can read the current modes without a Game reference.
        /// </summary>
        public static PlayMode playMode;
        public PlayMode assignPlayMode;
        public static ArenaMode arenaMode;
        public ArenaMode assignArenaMode;

        /// <summary>
        /// Current round phase; only setGameState writes it, and several methods read it to refuse
        /// a transition that is already in effect.
        /// </summary>
        [HideInInspector]
        public GameState gameState;
        public bool isPlayLevel;
        public bool dbFinish;
        public bool inAuthoring;
        public bool generateMarkers;
        [HideInInspector]
        public int trackNum;
        [HideInInspector]
        public int unlockLevel;
        [HideInInspector]
        public Player client;
        [HideInInspector]
        public List<Player> otherPlayers;
        public FinishBox finishBox;
        [HideInInspector]
        public GameObject water = null;
        [HideInInspector]
        public bool paused = false;
        [HideInInspector]
        private GameObject screen_bg;
        [HideInInspector]
        private GameObject screen_Continue;
        private GameObject screen_finish;
        private GameObject screen_finish_completed;
        public GameObject screen_inst;
        [HideInInspector]
        public GameObject speedometer;
        [HideInInspector]
        public TextMesh infoTxt;
        [HideInInspector]
        public TextMesh infoTxtBottom;
        [HideInInspector]
        public TextMesh txt_rank;
        /// <summary>
        /// Reset to zero each time setGameState enters Racing.
        /// </summary>
        [HideInInspector]
        public static int rankCount;

        [HideInInspector]
        public double lapTime;
        [HideInInspector]
        public double startTime;
        [HideInInspector]
        public double startTimeRaceCountdown;
        [HideInInspector]
        public double elapsedTime;
        [HideInInspector]
        public double curTimeLeft;
        [HideInInspector]
        public double prevTimeLeft;
        [HideInInspector]
        public double beganTimeLeft;
        public Paths paths;
        [HideInInspector]
        public CarCam cam;
        private AudioSource src_music;
        private AudioSource src_ambient;

        public AudioClip snd_music;
        public AudioClip snd_ambient;
        [HideInInspector]
        public bool gameActive;
        [HideInInspector]
        public int teamRedKills;
        [HideInInspector]
        public int teamRedFlags;
        [HideInInspector]
        public int teamBlueKills;
        [HideInInspector]
        public int teamBlueFlags;

        [HideInInspector]
        public Flag flagRed;
        [HideInInspector]
        public Flag flagBlue;
        [HideInInspector]
        public GameObject baseRed;
        [HideInInspector]
        public GameObject baseBlue;
        [HideInInspector]
        public Vector3 baseTrigBluePos;
        [HideInInspector]
        public Vector3 baseTrigRedPos;
        [HideInInspector]
        public int countdownToNextRound;
        [HideInInspector]
        public GameObject turboMeter;
        [HideInInspector]
        public Camera weaponCam;
        [HideInInspector]
        public Transform infantryCam;
        [HideInInspector]
        public Transform ragCam;
        [HideInInspector]
        public mgPlanet planet;
        [HideInInspector]
        public bool hasPlanet;
        [HideInInspector]
        public GameAudio gaudio;
        public static bool optionsMenuVisible = false;
        public static bool fullscreenBtnEnabled = false;
        public static bool cursorIsDefault = true;

        /// <summary>
        /// Static handle to the live Game, set first thing in Awake; static helpers such as
        /// setCursor test it before use, and most other classes reach the game through it.
        /// </summary>
        public static Game s = null;
        /// <summary>
        /// Ring buffer of the last 20 per-interval FPS readings, seeded with 60 in Awake so fpsAvg
        /// starts near 60 rather than being pulled down by empty slots.
        /// </summary>
        private float[] _fpsHistory;
        private float fpsLastInterval;
        private int fpsFrames;
        private int cfpsHistory;
        private float fps = 60;
        [HideInInspector]
        public float fpsAvg = 60;
        /// <summary>
        /// Seconds between FPS readings in Update.
        /// </summary>
        private float updateInterval = 1.000f;
        public static int kSpeed = 0;

        /// <summary>
        /// 1-based index into screenResolutions; 0 means none is chosen, so n picks
        /// screenResolutions[n - 1].
        /// </summary>
        [HideInInspector]
        public int playerPreferredScreenResolutionIndexPlusOne;      
        [HideInInspector]
        public bool displayFps = true;
        public AudioClip[] sndHitBlasts;
        public AudioClip[] sndHitBlastMix;
        private int curAudioSrc;
        public float armorRechargeUpgradeInfluence = 0.25f;
        public float turboRechargeInfluence = 0.20f;
        public float topSpeedCoef = 1;
        public float superTurboCoef = 1.2f;
        public float carHandlingCoef = 1;
        public float slowerOffroadCoef = 0.995f;
        public bool carsCanGrabFlag = true;
        public float assignGravity = -20;
        public float spawnProtectionSecs = 5;
        public bool resetCarOnRoadOnly = true;
        public float waterY = -999999;
        public bool hasGarage = true;
        public string groundType = "Mud";
        [HideInInspector]
        public string winningTeam = string.Empty;
        public float musicVol = 1;
        public float sfxVol = 1;
        public bool loopMusic = true;
        public string lastInformMsg = string.Empty;

        #region Awake
        /// <summary>
        /// Runs before Start, so the references it fills (managers, camera texts, flags, bases,
        /// audio) and the per-title statics are ready by the time Start and other components run.
        /// </summary>
        private void Awake() {
            // Set before anything else so that code reached from here, such as setCursor or
            // GameData lookups, can already use Game.s.
            s = this;
            inEditorTestMapMode = startInEditorTestMapMode;
            new ClientData();
            title = GameData.s.settings.title;
            gameVersion = GameData.s.settings.gameVersion;
            displayVersion = GameData.s.settings.displayVersion;
            phpFolder = GameData.s.settings.phpFolder;
            print("GameData>> " + title + " : " + gameVersion + " : " + displayVersion + " : " + phpFolder);
            
            int i;
            // Twenty readings at the one-second updateInterval make fpsAvg an average over about
            // the last twenty seconds.
            _fpsHistory = new float[20];
            for (i = 0; i < _fpsHistory.Length; i++) {
                _fpsHistory[i] = 60;
            }
           
            // The speed-hack detector is stopped at every scene start.
            CodeStage.AntiCheat.Detectors.SpeedHackDetector.StopDetection();

            // Editor runs are uncapped (-1); builds use _targetFrameRate when it is positive and
            // are uncapped otherwise.
            if (Application.isEditor) {
                Application.targetFrameRate = -1;
            } else {
                if (_targetFrameRate > 0) {
                    Application.targetFrameRate = _targetFrameRate;
                } else {
                    Application.targetFrameRate = -1;
                }
                print("targetFrameRate=" + Application.targetFrameRate);
            }
            // Keeps OnValidate from treating the current value as a new inspector edit and
            // reapplying it.
            prevTargetFrameRate = _targetFrameRate;

            // Scene names decide the garage and lobby flags, so renaming those scenes changes
            // these checks.
            isInGarage = SceneManager.GetActiveScene().name == "Garage";
            isInLobby = SceneManager.GetActiveScene().name == "Splash";
            if (canvasUI != null) {
                canvasUI.SetActive(true);
                canvasGame = canvasUI.GetComponent<CanvasGame>();
            }
            gaudio = GetComponent<GameAudio>();
            planet = FindObjectOfType<mgPlanet>();
            hasPlanet = planet != null;
            water = GameObject.FindGameObjectWithTag("Water");
            // With an active water marker: on a planet the water level is a radius taken from the
            // marker's Y scale and given to the planet; on flat maps it is the marker's world Y.
            // Without one, waterY keeps its default of -999999 and worldHasWater keeps its
            // inspector value.
            if (assignWaterY != null && assignWaterY.gameObject.activeSelf) {
                worldHasWater = true;
                if (hasPlanet) {
                    waterY = assignWaterY.localScale.y;
                    planet.waterRadius = waterY;
                } else {
                    waterY = assignWaterY.position.y;
                }
            }
            // Both text templates are looked up as children of the main camera; inform and
            // informDmgThread clone them, so a scene without infoTxt leaves those methods with no
            // template.
            if (Camera.main.transform.Find("infoTxt")) {
                infoTxt = Camera.main.transform.Find("infoTxt").GetComponent<TextMesh>();
            }
            if (Camera.main.transform.Find("infoTxtBottom")) {
                infoTxtBottom = Camera.main.transform.Find("infoTxtBottom").GetComponent<TextMesh>();
            }

            gameManager = GetComponent<GameManager>();
            carManager = GetComponent<CarManager>();
            botManager = GetComponent<BotManager>();
            debriManager = GetComponent<DebriManager>();
            chat = GetComponent<mgChat>();
            mainMenu = GetComponent<MainMenu>();
            _phpLogin = GetComponent<phpLogin>();
            otherPlayers = new List<Player>();
            Physics.gravity = Vector3.up * assignGravity;
            playMode = assignPlayMode;
            arenaMode = assignArenaMode;
            // Only the blue flag's presence is tested; when it is found, both flag references are
            // filled by their scene object names, the same names getTeamFlagger builds as "flag-"
            // + team.
            if (GameObject.Find("flag-blue")) {
                flagBlue = GameObject.Find("flag-blue").GetComponent<Flag>();
                flagRed = GameObject.Find("flag-red").GetComponent<Flag>();
            }
            // Base distance is measured only when the bases exist; otherwise distBetweenBases
            // stays 0.
            if (GameObject.Find("BaseTeam-blue")) {
                baseBlue = GameObject.Find("BaseTeam-blue").gameObject;
                baseRed = GameObject.Find("BaseTeam-red").gameObject;
                distBetweenBases = Vector3.Distance(baseBlue.transform.position, baseRed.transform.position);
            }
            if (PlayerPrefs.HasKey("musicVol")) musicVol = PlayerPrefs.GetFloat("musicVol"); // the volumes kept by setMusicVol and setSfxVol
            if (PlayerPrefs.HasKey("sfxVol")) sfxVol = PlayerPrefs.GetFloat("sfxVol");
            // Music starts here only when a clip is assigned, and in the editor only if
            // allowMusicInEditor is set; src_music stays null otherwise and later code checks it
            // before use.
            if (snd_music) {
                if (!Application.isEditor || allowMusicInEditor) {
                    src_music = gameObject.AddComponent<AudioSource>();
                    src_music.GetComponent<AudioSource>().clip = snd_music;
                    src_music.GetComponent<AudioSource>().volume = musicVol;
                    src_music.loop = loopMusic;
                    src_music.GetComponent<AudioSource>().Play();
                }
            }

            //Game-sepecific settings
            if (hasGarage) {
                offsetLevelNum = 2;
            } else {
                offsetLevelNum = 1;
            }
            // Per-title tuning overwrites static fields, and statics keep their values across
            // scene loads, so each scene load applies them again; a title matching no branch keeps
            // the field defaults.
            if (title == "MotorWars2") {
                if (gameVersion == "TEST") {
                    totalTimePerRound = 30;
                }
                netVersion = 1;
                autoReportHackOff = true;
                alwaysShowNicknames = true;
                respawnDelay = 2;
                xpCoef = 0.1f;
                maxPlayers = 10;
            } else if (title == "AirWars2") {
                if (gameVersion == "TEST") {
                    totalTimePerRound = 60;
                }
                netVersion = 3;
                autoReportHackOff = true;
                alwaysShowNicknames = true;
                respawnDelay = 2;
                xpCoef = 0.1f;
                maxPlayers = 10;
            } else if (title == "Socrage") {
                isSoccerGame = true;
                respawnDelay = 1;
                xpCoef = 0.1f;
                maxPlayers = 6;
            } else if (title == "SoccerCow") {
                isSoccerGame = true;
                respawnDelay = 1;
                xpCoef = 0.1f;
            } else if (title == "MoonWars") {
                autoReportHackOff = true;
                upgradesEnabled = true;
                respawnDelay = 1;
                xpCoef = 0.1f;
                maxPlayers = 14;
            } else if (title == "MotorWars3") {
                autoReportHackOff = true;
                upgradesEnabled = true;
                respawnDelay = 1;
                xpCoef = 0.1f;
                maxPlayers = 14;
            } else if (title == "ToonOffensive") {
                upgradesEnabled = false;
                totalTimePerRound = 5 * 60;
                respawnDelay = 3;
                xpCoef = 0.1f;
                maxPlayers = 10;
            } else if (title == "TankOff") {
                distBetweenBasesFlagWinBonusCoef = 0.0005f; //extra credit for longer maps    
                respawnDelay = 2;
                xpCoef = 1f;
                calcLevelDivider = 50f;
                maxPlayers = 8;
            } else if (title == "ZalritorWars") {
                respawnDelay = 4f;
                xpCoef = 0.1f;
                maxPlayers = 18;
            }

            // Turns the scene index into a map number: with a garage, scene 5 gives map 3; without
            // one, map 4.
            curMapLevelNum = Application.loadedLevel - offsetLevelNum;

            // Needs title, set above, because the saved resolution key contains it.
            initScreenResolutions();
        }
        #endregion Awake

        #region Start
        /// <summary>
        /// Starts the FPS interval clock so Update's first reading covers only time since Start.
        /// </summary>
        private void Start() {
            fpsLastInterval = Time.realtimeSinceStartup;

            // Play levels may start offline: a UniCraft component in the scene forces
            // single-player, and an active object tagged "Player" becomes the local client and the
            // game is started at once.
            if (isPlayLevel) {
                if (FindObjectOfType<Renvofen.UniCraft>()) {
                    netOff = true;
                    print("ASSIGN NET OFF = TRUE");
                    isSinglePlayer = true;
                    print("TEMP: Assuming singleplayer while UniCraft has no implementation for multiplayer yet!");
                }
                // The found object gets a Player component and is initialised as the client with
                // the chosen car; a new empty "spawnPos_" object is left at its starting position.
                GameObject spawnPosGameObj = GameObject.FindGameObjectWithTag("Player");
                if (spawnPosGameObj != null) {
                    if (spawnPosGameObj.gameObject.GetActive()) {
                        // Not parented to anything, so the new object stays where the tagged
                        // object started even after the player moves.
                        GameObject spawnPos = new GameObject("spawnPos_");
                        spawnPos.transform.position = spawnPosGameObj.transform.position;
                        netOff = true;
                        isSinglePlayer = true;
                        client = spawnPosGameObj.AddComponent<Player>();
                        client.init(true, 0, 0, chosenCarNum, false);
                        // While the road editor is active the car's rigidbody is made kinematic
                        // and the follow camera turned off, so the car stays put during editing.
                        if (RoadEditor.isActive) {
                            print("EDIT MODE!  (Freeze Player)");
                            client.drivingCar.rb.isKinematic = true;
                            cam.enabled = false;
                        }
                        client.curEntity.startFreezeMode();
                        gameManager.startGame();
                    }
                }
            } else {
                setCursor(true);
            }
        }

        /// <summary>
        /// Keeps only the 16:9 modes (1920x1080 gives 1.7778, inside the 0.001 tolerance; 1280x1024
        /// gives 1.25 and is dropped), then restores the saved 1-based choice or falls back to the
        /// last entry of that list.
        /// </summary>
        private void initScreenResolutions() {
            var resolutions = new List<Resolution>();
            foreach (Resolution res in Screen.resolutions) {
                float ratio = ((float)res.width) / res.height;
                // A tolerance is used because the ratio is a float division: 1366x768 gives
                // 1.7786, off by about 0.0009, and also passes.
                if (Mathf.Abs(ratio - (16f / 9f)) < 0.001f) {
                    resolutions.Add(res);
                }
            }
            screenResolutions = resolutions.ToArray();

            // The key holds the title, so each title keeps its own choice; GetInt yields 0 for a
            // missing key, which the next check treats as no choice.
            var savedResIndexPlusOne = PlayerPrefs.GetInt("ScreenResIndexPlusOne" + title);

            if (savedResIndexPlusOne == 0 || savedResIndexPlusOne > screenResolutions.Length) { // none kept, or kept for a longer list
                setPlayerPreferredScreenResolutionIndex(screenResolutions.Length);
            } else {
                playerPreferredScreenResolutionIndexPlusOne = savedResIndexPlusOne;
            }
        }

        /// <summary>
        /// Stores the 1-based index both on the instance and in PlayerPrefs; passing 0 records that
        /// no resolution is chosen.
        /// </summary>
        public void setPlayerPreferredScreenResolutionIndex(int resIndexPlusOne) {
            playerPreferredScreenResolutionIndexPlusOne = resIndexPlusOne;
            PlayerPrefs.SetInt("ScreenResIndexPlusOne" + title, resIndexPlusOne);
        }

        /// <summary>
        /// Converts the 1-based choice back to an index into screenResolutions and switches to
        /// fullscreen at that size.
        /// </summary>
        public void applyPlayerPreferredScreenResolutionToFullScreen() {
            var index = playerPreferredScreenResolutionIndexPlusOne - 1;
            if (index < 0) { Screen.fullScreen = true; return; } // no 16:9 resolution listed: fullscreen at the current one
            Screen.SetResolution(s.screenResolutions[index].width, s.screenResolutions[index].height, true);
        }
        #endregion Start

        #region static
        /// <summary>
        /// Stores the choice in cursorIsDefault and applies it: with no reticle texture the system
        /// cursor is shown or hidden; otherwise false puts on the reticle and true restores the
        /// system cursor and unlocks it.
        /// </summary>
        public static void setCursor(bool asDefault) {
            cursorIsDefault = asDefault;
            // Without a live Game the first two branches do nothing, and asDefault true falls
            // through to the final reset.
            if (Game.s && Game.s.cursorReticle == null) {
                Cursor.visible = asDefault;
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                Cursor.lockState = CursorLockMode.None;
            } else if (asDefault == false) {
                if (Game.s) {
                    Cursor.SetCursor(Game.s.cursorReticle, Vector2.one * 16, CursorMode.Auto);
                }
            } else {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                Cursor.lockState = CursorLockMode.None;
            }
        }
        /// <summary>
        /// Swaps in the hover texture while hovering and goes back to the system cursor otherwise;
        /// it does not consult cursorIsDefault, so leaving hover drops any reticle set by
        /// setCursor.
        /// </summary>
        public static void setCursorHover(bool isHovering) {
            if (isHovering) {
                if (Game.s) {
                    Cursor.SetCursor(Game.s.cursorHover, Vector2.zero, CursorMode.Auto);
                }
            } else {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }
        #endregion static

        /// <summary>
        /// Splits on '\n' and then strips '\r', so files saved with CRLF or LF line endings give
        /// the same lines.
        /// </summary>
        private List<string> getListForTxt(TextAsset txtAsset) {
            List<string> txtList = new List<string>(txtAsset.text.Split('\n'));
            for (int i = 0; i < txtList.Count; i++) {
                txtList[i] = txtList[i].Replace("\r", string.Empty);
            }
            return txtList;
        }
        /// <summary>
        /// Matches the name against each flag's teamNameTxt, blue first; returns null when neither
        /// matches.
        /// </summary>
        public Flag getFlagNamed(string name) {
            if (name == flagBlue.teamNameTxt) return flagBlue;
            else if (name == flagRed.teamNameTxt) return flagRed;
            else return null;
        }
        /// <summary>
        /// clearInfoTxt is invoked by its name as a string, so renaming that method stops the text
        /// from clearing.
        /// </summary>
        public void showInfoTxt(string txt, float dur) {
            infoTxt.text = txt;
            Invoke("clearInfoTxt", dur);
        }
        public void clearInfoTxt() {
            infoTxt.text = string.Empty;
        }
        public void updateQualityLevel(int newLevel) {
            qualityLevel = newLevel;
        }
        /// <summary>
        /// Level is floor(sqrt(xp) / calcLevelDivider): with divider 100, 40000 XP gives sqrt 200,
        /// so level 2; any XP of 0 or less gives level 0.
        /// </summary>
        public static int calcLevel(int _xp) {
            if (_xp <= 0) return 0;
            else return Mathf.FloorToInt(Mathf.Sqrt(_xp) / calcLevelDivider);
        }
        /// <summary>
        /// Uses the logged-in XP from phpLogin: at 40000 XP the level is 2, so this returns the
        /// threshold for level 3.
        /// </summary>
        public static int calcXPNeededForNextLevel() {
            return (calcXPNeededForLevel(Game.calcLevel(phpLogin.xp) + 1));
        }
        /// <summary>
        /// Inverse of calcLevel: (level * divider) squared, so level 3 with divider 100 needs 90000
        /// XP.
        /// </summary>
        public static int calcXPNeededForLevel(int _level) {
            return Mathf.FloorToInt(Mathf.Pow(_level * calcLevelDivider, 2));
        }
        /// <summary>
        /// Persists the choice under "CarChoiceNum" and then calls phpLogin.updateXPstats.
        /// </summary>
        public void setChosenCarNum(int curChosenNum) {
            print("setChosenCarNum=" + curChosenNum);
            chosenCarNum = curChosenNum;
            PlayerPrefs.SetInt("CarChoiceNum", chosenCarNum);
            phpLogin.updateXPstats();
        }
        /// <summary>
        /// coef * 2^(level + 1) - coef: with coef 10, level 0 costs 10, level 1 costs 30 and level
        /// 2 costs 70.
        /// </summary>
        public static int costForUpgrade(int upgradeLevel) {
            return (costForUpgradeCoef * Mathf.FloorToInt(Mathf.Pow(2, upgradeLevel + 1))) - costForUpgradeCoef;
        }
        /// <summary>
        /// Shows one floating message: clones a text template, holds it, then shrinks and fades it
        /// before destroying it. It quits at once during FinishRace or when the same text is
        /// already showing, and any earlier inform text tagged "informTxt" is destroyed first.
        /// </summary>
        [Obsolete]
        public IEnumerator inform(string txt, float dur, Color clr, bool informBottom) {
            print("inform: " + txt + ":" + dur);
            // setGameState calls informBottom with an empty string; if lastInformMsg is already
            // empty, that call ends at the duplicate check below, otherwise it removes the shown
            // message and puts up an empty one.
            if (gameState == GameState.FinishRace) {
                yield break;
            }
            if (lastInformMsg == txt) {
                yield break;
            }
            lastInformMsg = txt;
            float ySpacing = 0.3f;
            // Destroying every tagged object keeps only one message on screen at a time.
            foreach (GameObject infoTxtGameObj in GameObject.FindGameObjectsWithTag("informTxt")) {
                Destroy(infoTxtGameObj);
            }
            TextMesh informTxt;
            // The clone is parented under infoTxt's parent even when the bottom template was used,
            // and lowered 0.3 local units from the template.
            if (informBottom) {
                informTxt = Instantiate(infoTxtBottom, infoTxtBottom.transform.position, infoTxtBottom.transform.rotation);
            } else {
                informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation);
            }
            Vector3 localPos_informTxt = informTxt.transform.localPosition;
            localPos_informTxt.y -= ySpacing;
            informTxt.transform.localPosition = localPos_informTxt;
            informTxt.transform.parent = infoTxt.transform.parent;
            informTxt.gameObject.SetActive(true);
            Color matColor = informTxt.GetComponent<Renderer>().material.color;
            matColor.a = 100;
            informTxt.GetComponent<Renderer>().material.color = matColor;
            informTxt.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            informTxt.text = txt;
            informTxt.GetComponent<Renderer>().material.color = clr;
            informTxt.tag = "informTxt";
            float timeElapsed = 0f;
            // Hold phase: each resume adds five times the frame's deltaTime rather than the 0.1 s
            // waited, and a switch to FinishRace ends it early.
            while (true) {
                timeElapsed += Time.deltaTime * 5f;
                if (timeElapsed > dur) {
                    break;
                }
                if (gameState == GameState.FinishRace) {
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            // Shrink phase: scale and alpha are multiplied by 0.9 every 0.02 s; from the starting
            // scale of 0.5 on each axis (magnitude about 0.87) it takes about 21 steps to drop
            // under 0.1.
            while (true) {
                if (gameState == GameState.FinishRace) {
                    break;
                }
                if (informTxt == null) {
                    yield break;
                }
                if (informTxt.GetComponent<Renderer>().material.color.a > 0) {
                    Color color = informTxt.GetComponent<Renderer>().material.color;
                    color.a *= 0.9f;
                    informTxt.GetComponent<Renderer>().material.color = color;
                }
                // The loop exits only through the scale test, FinishRace or a destroyed text, so
                // the alpha test alone never ends it.
                if (informTxt.transform.localScale.magnitude > 0.1) {
                    informTxt.transform.localScale *= 0.9f;
                } else {
                    break;
                }
                yield return new WaitForSeconds(0.02f);
            }
            if (informTxt) {
                Destroy(informTxt.gameObject);
            }
            // Cleared so the same text can be shown again by a later call.
            lastInformMsg = string.Empty;
        }
        /// <summary>
        /// The three wrappers below start the coroutine in white, using the top template or, for
        /// informBottom, the bottom one; inform(txt) holds for 2.
        /// </summary>
        [Obsolete]
        public void inform(string txt, int dur) {
            StartCoroutine(inform(txt, dur, Color.white, false));
        }
        [Obsolete]
        public void inform(string txt) {
            StartCoroutine(inform(txt, 2, Color.white, false));
        }
        [Obsolete]
        public void informBottom(string txt, float dur = 2) {
            StartCoroutine(inform(txt, dur, Color.white, true));
        }
        /// <summary>
        /// Starts a short-lived damage number above pos that can drift with vel; nothing is shown
        /// when there is no client.
        /// </summary>
        public void informDmg(int dmg, Vector3 pos, Vector3 vel) {
            StartCoroutine(informDmgThread(dmg, pos, vel));
        }
        /// <summary>
        /// The number's size grows with camera distance and with the damage: 5 + 0.03 per unit from
        /// the car camera, times the dmgInfoTxtScale setting, plus 0.01 per damage point, so at 100
        /// units with scale 1 and 50 damage it is 8.5.
        /// </summary>
        public IEnumerator informDmgThread(int dmg, Vector3 pos, Vector3 vel) {
            if (client == null) {
                yield break;
            }
            string txt = "-" + Mathf.Abs(dmg);
            TextMesh informTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation);
            if (vel != Vector3.zero) {
                InheritVelocity inheritVelocity = informTxt.gameObject.AddComponent<InheritVelocity>();
                inheritVelocity.init(vel, .98f);
            }
            informTxt.transform.position = pos + Vector3.up * 2;
            informTxt.transform.rotation = infoTxt.transform.parent.rotation;
            informTxt.gameObject.SetActive(true);
            Color matColor = informTxt.GetComponent<Renderer>().material.color;
            matColor.a = 100;
            informTxt.GetComponent<Renderer>().material.color = matColor;
            informTxt.gameObject.layer = LayerMask.NameToLayer("Default");
            // Reads cam.carTF, so the car camera must already exist when damage is shown.
            float sc = 5f + Vector3.Distance(cam.carTF.position, informTxt.transform.position) * .03f;
            sc *= GameData.s.settings.dmgInfoTxtScale;
            if (client.teamName == "blue") {
                informTxt.GetComponent<Renderer>().material.color = new Color(1f, .7f, .3f);
            } else {
                informTxt.GetComponent<Renderer>().material.color = new Color(.3f, .7f, 1f);
            }
            // The value -999999 shows "(TeamMate)" instead of a number and skips the damage-based
            // growth.
            if (dmg == -999999) {
                txt = "(TeamMate)";
            } else {
                sc += Mathf.Abs(dmg) * .01f;
            }
            informTxt.transform.localScale = new Vector3(sc, sc, sc);
            informTxt.text = txt;
            informTxt.transform.Translate(0, sc * 0.4f, 0);
            // Rises for 0.4 s of frame time, by cTime * sc * 0.25 local units per resume, so the
            // climb slows as cTime nears zero; the text is then destroyed.
            float cTime = .4f;
            while (true) {
                Vector3 localPos_informTxt = informTxt.transform.localPosition;
                localPos_informTxt.y += cTime * sc * 0.25f;
                informTxt.transform.localPosition = localPos_informTxt;
                cTime -= Time.deltaTime;
                if (cTime <= 0) {
                    Destroy(informTxt.gameObject);
                    break;
                }
                yield return new WaitForSeconds(.02f);
            }
        }

        /// <summary>
        /// Counts a kill for the given team on the shared instance, then refreshes the display and,
        /// for the master client, the room properties; any other team value changes no count.
        /// </summary>
        public void addTeamKill(TeamName teamNameEnum) {
            if (teamNameEnum == TeamName.Blue) {
                s.teamBlueKills++;
            } else if (teamNameEnum == TeamName.Red) {
                s.teamRedKills++;
            }
            s.updateTeamStats();
        }
        /// <summary>
        /// Refreshes the team panel, then in online play lets only the master client write the four
        /// counters into the room's property table and push it, so the room has a single writer.
        /// </summary>
        public void updateTeamStats() {
            if (canvasGame) {
                canvasGame.updateStats();
            }
            if (!isSinglePlayer) {
                print("PhotonNetwork.room=" + PhotonNetwork.room);
                if (PhotonNetwork.isMasterClient) {
                    PhotonNetwork.room.CustomProperties["blueKills"] = s.teamBlueKills;
                    PhotonNetwork.room.CustomProperties["redKills"] = s.teamRedKills;
                    PhotonNetwork.room.CustomProperties["blueFlags"] = s.teamBlueFlags;
                    PhotonNetwork.room.CustomProperties["redFlags"] = s.teamRedFlags;
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                }
            }
        }
        /// <summary>
        /// Adds to the winner's flagsWon, starts the FlagCaptured state, and drops the carried
        /// flag, or both flags when flagCapturesDropBothFlags is true; a null winner only changes
        /// the state.
        /// </summary>
        public void flagCaptured(PlayerEntity winPlayerEntity) {
            if (winPlayerEntity != null) winPlayerEntity.player.flagsWon++;
            StartCoroutine(setGameState(GameState.FlagCaptured));
            if (winPlayerEntity != null) {
                if (winPlayerEntity.flagAttached != null) {
                    if (flagCapturesDropBothFlags == false) {
                        winPlayerEntity.flagAttached.drop();
                    } else {
                        dropAllFlags();
                        print("flagCaptured:dropAllFlags()");
                    }
                }
            }
        }
        /// <summary>
        /// Default true: a capture returns both flags, not just the captured one.
        /// </summary>
        public bool flagCapturesDropBothFlags = true;
        public void dropAllFlags() {
            flagBlue.drop();
            flagRed.drop();
        }
        /// <summary>
        /// Coroutine: state, paused and gameActive are reset first, and only the Battle and Racing
        /// cases set gameActive back to true. It must be run with StartCoroutine, or nothing in it
        /// happens.
        /// </summary>
        public IEnumerator setGameState(GameState newGameState) {
            gameState = newGameState;
            paused = false;
            gameActive = false;
            print("<<<<<<<<<<<<<<<<<<<<<< NEW GameState: " + gameState + " >>>>>>>>>>>>>>>>>>>>>>>");
            if (client) {
                client.timeOfLastActivity = Time.time;
            }
            // Online, the new state is published through the client's network player, so a client
            // must exist before any state change in multiplayer.
            if (!isSinglePlayer) {
                client.netPlayer.updateGameStateRoomProp(newGameState);
            }
            s.informBottom(string.Empty);
            switch (gameState) {
                case GameState.Countdown:
                    setCursor(true);
                    if (cam.transform.Find("MGlogo")) {
                        cam.transform.Find("MGlogo").gameObject.SetActive(false);
                    }
                    break;
                // Battle: hides the background screen and the more-games panel, shows the health
                // bar and team panel, switches to the reticle cursor, and starts music if it is
                // not already playing.
                case GameState.Battle:
                    gameActive = true;
                    setCursor(false);
                    showChildren(screen_bg, false);
                    canvasGame.panelMoreGames.SetActive(false);
                    if (cam != null) {
                        if (cam.healthBar) {
                            cam.healthBar.SetActive(true);
                        }
                    } else {
                        print("WARNING: cam does not exist yet!");
                    }
                    if (canvasGame) {
                        canvasGame.showPanelTeamInfo(true);
                    }
                    if (src_music && !src_music.isPlaying) {
                        src_music.volume = musicVol;
                        src_music.loop = loopMusic;
                        src_music.Play();
                    }
                    break;
                // Racing: free-roam clears the clock and hides the rank text; the other phases
                // show rank and health bar, enable the arrow pointer except in kill-all, hide the
                // team panel and start music.
                case GameState.Racing:

                    rankCount = 0;
                    gameActive = true;
                    setCursor(false);
                    showChildren(speedometer, true);
                    canvasGame.panelMoreGames.SetActive(false);
                    if (chosenPhase == kPhaseFreeRoam) {
                        canvasGame.txtClock.text = string.Empty;
                        if (txt_rank) {
                            showChildren(txt_rank.gameObject, false);
                        }

                    } else {
                        if (txt_rank) {
                            showChildren(txt_rank.gameObject, true);
                        }
                        showChildren(screen_bg, false);
                        cam.healthBar.SetActive(true);
                        if (arrowPointerEnabled && chosenPhase != kPhaseKillAll) {
                            if (cam.arrowPointer) {
                                cam.arrowPointer.SetActive(true);
                            }
                        }
                        canvasGame.showPanelTeamInfo(false);
                        if (src_music && !src_music.isPlaying) {
                            src_music.volume = musicVol;
                            src_music.loop = loopMusic;
                            src_music.Play();
                        }
                    }
                    break;
                // Waits 1.5 s, then resets the flag round only if nothing changed the state
                // meanwhile, so a Results arriving during the pause is not overridden.
                case GameState.FlagCaptured:
                    yield return new WaitForSeconds(1.5f);
                    if (gameState == GameState.FlagCaptured) {
                        s.resetFlagRound();
                    } else {
                        print("After the flagCaptured freezeMode, we are now in:"
                            + gameState + " mode, so we abort calling nextRound()");
                    }
                    break;
                // Results freezes the client, restores the cursor and end screens, returns the
                // flags in capture-the-flag, picks a winner, then saves XP, sorts players and
                // shows results in that order.
                case GameState.Results:
                    if (client && client.curEntity) {
                        client.curEntity.startFreezeMode();
                    }
                    setCursor(true);
                    showChildren(screen_bg, true);
                    canvasGame.showPanelTeamInfo(false);
                    canvasGame.panelMoreGames.SetActive(true);
                    cam.healthBar.SetActive(false);
                    string msg = string.Empty;
                    if (arenaMode == ArenaMode.CaptureTheFlag) {
                        dropAllFlags();
                    }
                    // Flags decide first and kills break a flag tie: red 1 flag and blue 0 gives
                    // red even if blue has more kills; equal flags and kills give a tie with no
                    // winning team.
                    if (teamRedFlags > teamBlueFlags) {
                        winningTeam = "red";
                        msg = "Team RED Wins! (x2 XP)";
                    } else if (teamBlueFlags > teamRedFlags) {
                        winningTeam = "blue";
                        msg = "Team BLUE Wins! (x2 XP)";
                    } else if (teamBlueKills > teamRedKills) {
                        winningTeam = "blue";
                        msg = "BLUE Won most Kills! (x2 XP)";
                    } else if (teamRedKills > teamBlueKills) {
                        winningTeam = "red";
                        msg = "RED Won most Kills! (x2 XP)";
                    } else {
                        winningTeam = string.Empty;
                        msg = "It's a TIE!";
                    }
                    // The base is found as "BaseTeam-" + team, the same names Awake uses, and its
                    // "Fireworks" child's FinishBox is activated.
                    if (winningTeam.Length > 0) {
                        winningBase = GameObject.Find("BaseTeam-" + winningTeam);
                    } else {
                        winningBase = null;
                    }
                    if (winningBase) {
                        winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().activate();
                    }
                    gameManager.saveClientXP();
                    gameManager.sortThePlayerList();
                    gameManager.doShowResults(msg);
                    break;
                // FinishRace freezes the client's entity, calls rankWon on its car's network car,
                // hides the health bar and shows the results with no message.
                case GameState.FinishRace:
                    setCursor(true);
                    if (arrowPointerEnabled) {
                        cam.arrowPointer.SetActive(false);
                    }
                    client.curEntity.startFreezeMode();
                    client.drivingCar.netcar.rankWon();
                    cam.healthBar.SetActive(false);
                    canvasGame.panelMoreGames.SetActive(true);
                    gameManager.doShowResults(string.Empty);
                    break;
            }
        }
        /// <summary>
        /// Sets startTime and beganTimeLeft, and shows the arrow pointer when enabled, before the
        /// Battle guard, so these also happen when the call is refused.
        /// </summary>
        public void startFirstRound() {
            startTime = Time.time;
            beganTimeLeft = totalTimePerRound;
            if (arrowPointerEnabled && cam != null) {
                if (cam.arrowPointer) {
                    cam.arrowPointer.SetActive(true);
                }
            }
            if (gameState == GameState.Battle) {
                print("WARNING: startBattle() called while battle is current mode!  ABORTing");
                return;
            }
            print("setGameState>battle");
            StartCoroutine(setGameState(GameState.Battle));
        }
        /// <summary>
        /// Refuses when Results is already current, so repeated calls do not save XP or show
        /// results twice.
        /// </summary>
        public void endRound() {
            if (gameState == GameState.Results) {
                print("WARNING:resetRound() called while round is already current mode!  ABORTing");
                return;
            }
            StartCoroutine(setGameState(GameState.Results));
        }

        /// <summary>
        /// Unfreezes the client; Defend mode stops there. Other modes return the flags in
        /// capture-the-flag, clear the sorted player list and all four counters, push them, reset
        /// player battle stats and start the clock.
        /// </summary>
        public void beginNextRound() {
            print("NEXT ROUND!!! beginNextRound() ");
            winningTeam = string.Empty;
            if (client) {
                client.curEntity.stopFreezeMode();
            }
            if (playMode == PlayMode.Defend) {
                print("Defend game: beginNextRound!");
                return;
            }
            if (arenaMode == ArenaMode.CaptureTheFlag) {
                s.dropAllFlags();
            }
            if (arenaMode == ArenaMode.TeamDeathMatch) {
                canvasGame.showPanelTeamInfo(true);
            }

            // Counters are zeroed both locally and in the room property table before
            // updateTeamStats, so the master client pushes zeros rather than the old scores.
            gameManager.sortedPlayerList = null;
            teamBlueKills = 0;
            teamRedKills = 0;
            teamBlueFlags = 0;
            teamRedFlags = 0;

            PhotonNetwork.room.CustomProperties["blueKills"] = 0;
            PhotonNetwork.room.CustomProperties["redKills"] = 0;
            PhotonNetwork.room.CustomProperties["blueFlags"] = 0;
            PhotonNetwork.room.CustomProperties["redFlags"] = 0;

            updateTeamStats();
            gameManager.resetAllPlayerBattleProps();
            gameManager.startClock();
        }
        /// <summary>
        /// Formats seconds as mm:ss, or mm:ss:cc with hundredths: 125.37 gives 37 hundredths, 2
        /// minutes and 5 seconds, so "02:05:37". Minutes are not capped, and each part is
        /// zero-padded to two digits.
        /// </summary>
        public static string getClockTxt(float secs, bool showMillisecs) {
            float t = secs;
            int millisecs = 0;
            if (showMillisecs) {
                // Hundredths come from floor(t * 100) modulo 100, so they are truncated, not
                // rounded.
                millisecs = Mathf.FloorToInt(t * 100) % 100;
            }
            int secsLeft = Mathf.FloorToInt(t);
            int minsLeft = secsLeft / 60;
            secsLeft %= 60;

            string minFill = string.Empty + Mathf.FloorToInt(minsLeft);
            string secFill = string.Empty + Mathf.FloorToInt(secsLeft);
            if (minFill.Length < 2) {
                minFill = "0" + minFill;
            }
            if (secFill.Length < 2) {
                secFill = "0" + secFill;
            }
            if (!showMillisecs) {
                return minFill + ":" + secFill;
            } else {
                string milliFill = string.Empty + Mathf.FloorToInt(millisecs);
                if (milliFill.Length < 2) {
                    milliFill = "0" + milliFill;
                }
                return minFill + ":" + secFill + ":" + milliFill;
            }
        }

        /// <summary>
        /// Checks the local client first, then non-bot entries of otherPlayers; bots never match,
        /// and null is returned when no one has the ID.
        /// </summary>
        public Player getPlayerWithPhotonID(int _photonID) {
            if (client != null) {
                if (_photonID == Game.s.client.photonID) {
                    return client;
                }
            }
            foreach (Player p in otherPlayers) {
                // Bots are skipped, so these lookups return only human players.
                if (p.isBot) {
                    continue;
                }
                if (p.photonID == _photonID) {
                    return p;
                }
            }
            return null;
        }
        public Player getPlayerWithActorID(int _actorID) {
            if (client != null) {
                if (_actorID == Game.s.client.actorID) {
                    return client;
                }
            }
            foreach (Player p in otherPlayers) {
                if (p.isBot) {
                    continue;
                }
                if (p.actorID == _actorID) {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list of otherPlayers with the client, if any, appended last.
        /// </summary>
        public List<Player> getAllPlayers() {
            List<Player> allPlayers = getOtherPlayersAndBots();
            if (client) {
                allPlayers.Add(client);
                print("ADDING CLIENT");
            }
            print("allPlayers.Count=" + allPlayers.Count);
            return allPlayers;
        }

        /// <summary>
        /// Builds a new list, so adding to or removing from the result leaves otherPlayers
        /// unchanged; the Player objects themselves are shared.
        /// </summary>
        public List<Player> getOtherPlayersAndBots() {
            var copy = new List<Player>();
            return copy.Concat(otherPlayers.AsEnumerable()).ToList();
        }
        public void addOtherPlayer(Player addPlayer) {
            otherPlayers.Add(addPlayer);
        }

        public void removeOtherPlayer(Player removePlayer) {
            otherPlayers.Remove(removePlayer);
        }

        /// <summary>
        /// Refuses when Battle is already current; otherwise returns the flags in capture-the-flag,
        /// pushes team stats and starts Battle again.
        /// </summary>
        public void resetFlagRound() {
            if (gameState == GameState.Battle) {
                print("WARNING:resetRound() called while round has already been reset (ABORT)");
                return;
            }
            if (arenaMode == ArenaMode.CaptureTheFlag) {
                s.dropAllFlags();
            }
            updateTeamStats();
            StartCoroutine(setGameState(GameState.Battle));
        }
        /// <summary>
        /// Wrapper that forwards the transform's GameObject and does nothing for a null transform.
        /// </summary>
        public void showChildren(Transform t, bool _bool) {
            if (t && t.gameObject) {
                showChildren(t.gameObject, _bool);
            }
        }
        /// <summary>
        /// Sets the Renderer and Collider on the object itself, then the Renderer only on its
        /// children and grandchildren; deeper levels and child colliders are not touched.
        /// </summary>
        public void showChildren(GameObject obj, bool _bool) {
            if (obj == null) {
                return;
            }
            if (obj.GetComponent<Renderer>()) {
                obj.GetComponent<Renderer>().enabled = _bool;
            }
            if (obj.GetComponent<Collider>()) {
                obj.GetComponent<Collider>().enabled = _bool;
            }
            // Each child and grandchild is expected to carry a Renderer, since the result of
            // GetComponent is used directly.
            for (int i = 0; i < obj.transform.childCount; i++) {
                Transform t = obj.transform.GetChild(i);
                t.GetComponent<Renderer>().enabled = _bool;
                for (int j = 0; j < t.transform.childCount; j++) {
                    Transform tt = t.transform.GetChild(j);
                    tt.GetComponent<Renderer>().enabled = _bool;
                }
            }
        }
        /// <summary>
        /// Compares team names over otherPlayers only, so bots are included and the client is never
        /// returned.
        /// </summary>
        public Player[] getTeamEnemies(Player _player) {
            List<Player> ret = new List<Player>();
            foreach (Player p in otherPlayers) {
                if (p.teamName != _player.teamName) {
                    ret.Add(p);
                }
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Finds the team's flag by its "flag-" + team object name and returns the entity holding
        /// it, which may be null.
        /// </summary>
        public PlayerEntity getTeamFlagger(string teamName) {
            Flag flag = GameObject.Find("flag-" + teamName).GetComponent<Flag>();
            return flag.ownerCar;
        }
        /// <summary>
        /// Needs a car being driven and canExitCar set; it ejects the player, tells the network
        /// car, places the player beside the car, hides the speedometer and clears drivingCar.
        /// </summary>
        public void exitCar() {
            print("exitCar");
            if (client.drivingCar == null) {
                print("NOT drivingCar, ABORT");
                return;
            }
            if (client.canExitCar == false) {
                print("NOT player.canExitCar, ABORT");
                return;
            }
            if (weaponCam) {
                weaponCam.enabled = true;
            }
            client.drivingCar.ejectPlayer();
            client.drivingCar.netcar.exitCar(client.drivingCar);
            // Four units to the car's left and two up; only yaw is kept, so the player stands
            // upright whatever the car's tilt.
            client.tf.position = client.drivingCar.tf.position - client.drivingCar.tf.right * 4 + Vector3.up * 2;
            client.tf.localEulerAngles = new Vector3(0, client.tf.localEulerAngles.y, 0);
            showChildren(speedometer, false);
            // Cleared last because ejectPlayer and the network exit above still read drivingCar.
            client.drivingCar = null;
            Screen.lockCursor = true;
        }
        /// <summary>
        /// Puts the client in the car, tells the network car, shows the speedometer and switches to
        /// the reticle cursor.
        /// </summary>
        public void enterCar(PlayerEntity newDrivingCar) {
            print(">>>>>>>>>>>>>>>>>>>>>. enterCar <<<<<<<<<<<<<<<<<<<<<<<<");
            // Colliders on objects tagged "DisableInCar" become triggers, so cars pass through
            // them.
            if (GameObject.FindGameObjectsWithTag("DisableInCar").Length > 0) {
                foreach (GameObject obj in GameObject.FindGameObjectsWithTag("DisableInCar")) {
                    obj.gameObject.GetComponent<Collider>().isTrigger = true;
                }
            }
            if (weaponCam) {
                weaponCam.enabled = false;
            }
            // The next line reads client.drivingCar, so it must be filled by this point.
            newDrivingCar.insertPlayer(client);
            client.drivingCar.netcar.enterCar(client.drivingCar);
            showChildren(speedometer, true);
            Screen.lockCursor = false;
            setCursor(false);
            print("HIDE CURSOR");
        }
        /// <summary>
        /// Stores the volume under the key Awake reads back and applies it to the music source when
        /// one exists.
        /// </summary>
        public void setMusicVol(float newVol) {
            musicVol = newVol;
            PlayerPrefs.SetFloat("musicVol", musicVol);
            if (src_music) {
                src_music.GetComponent<AudioSource>().volume = musicVol;
            }
        }
        /// <summary>
        /// Same pattern for effects volume, applied to the ambient source only when one exists.
        /// </summary>
        public void setSfxVol(float newVol) {
            sfxVol = newVol;
            PlayerPrefs.SetFloat("sfxVol", sfxVol);
            if (src_ambient) {
                src_ambient.GetComponent<AudioSource>().volume = sfxVol;
            }
        }
        /// <summary>
        /// Each axis is drawn independently from -sc to sc, so results fill a cube, not a sphere.
        /// </summary>
        public static Vector3 getRndVector(float sc) {
            return new Vector3(UnityEngine.Random.Range(-sc, sc),
                               UnityEngine.Random.Range(-sc, sc),
                               UnityEngine.Random.Range(-sc, sc));
        }
        /// <summary>
        /// The vertical range is scaled by yCoef: sc 10 and yCoef 0.2 give y between -2 and 2.
        /// </summary>
        public static Vector3 getRndVector(float sc, float yCoef) {
            return new Vector3(UnityEngine.Random.Range(-sc, sc),
                               UnityEngine.Random.Range(-sc * yCoef, sc * yCoef),
                               UnityEngine.Random.Range(-sc, sc));
        }
        /// <summary>
        /// Creates a new root GameObject with the same world position and rotation but default
        /// scale; the caller owns it and must destroy it.
        /// </summary>
        public static Transform dupTrans(Transform origTF) {
            Transform newTrans = new GameObject("dupTrans").transform;
            newTrans.position = origTF.position;
            newTrans.rotation = origTF.rotation;
            return newTrans;
        }
        /// <summary>
        /// A hit blast plays one random clip at full volume plus a random mix clip at a quarter
        /// volume; other sound types play nothing.
        /// </summary>
        public void playRandomSoundtype(SoundType type, AudioSource audioSrc) {
            if (type == SoundType.HitBlast) {
                audioSrc.PlayOneShot(sndHitBlasts[UnityEngine.Random.Range(0, sndHitBlasts.Length)]);
                audioSrc.PlayOneShot(sndHitBlastMix[UnityEngine.Random.Range(0, sndHitBlastMix.Length)], 0.25f);
            }
        }
        /// <summary>
        /// Counts frames in cframe, refreshes screenCenter, updates the FPS average, and handles
        /// Esc and the mute key when chat is not focused.
        /// </summary>
        private void Update() {
            cframe++;
            // Recomputed every frame so it follows window resizes.
            screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
            if (displayFps) {
                fpsFrames++;
                float timeNow = Time.realtimeSinceStartup;
                // fps is frames divided by the real seconds elapsed: 63 frames over 1.05 s gives
                // 60.
                if (timeNow > fpsLastInterval + updateInterval) {
                    fps = Mathf.FloorToInt(fpsFrames / (timeNow - fpsLastInterval));
                    fpsFrames = 0;
                    fpsLastInterval = timeNow;

                    // Wraps the ring buffer write position once it reaches the end of the 20
                    // slots.
                    if (cfpsHistory >= _fpsHistory.Length) {
                        cfpsHistory = 0;
                    }
                    _fpsHistory[cfpsHistory] = fps;
                    cfpsHistory++;
                    fpsAvg = _fpsHistory.Average();
                }
            }
            // Keys are ignored while typing in chat, so Esc or M in a message does not trigger
            // them.
            if (mgChat.s.isFocused == false) {
                if (Input.GetKeyDown(KeyCode.Escape) && canvasUI) {
                    canvasUI.SendMessage("userPressedEsc", SendMessageOptions.DontRequireReceiver);
                }
                if (isPlayLevel) {
                    // M toggles the global listener volume between 0 and 1; any value other than 0
                    // counts as on and is muted.
                    if (Input.GetKeyDown(KeyCode.M)) {
                        if (AudioListener.volume == 0) {
                            AudioListener.volume = 1;
                            s.inform("Audio On");
                        } else {
                            AudioListener.volume = 0;
                            s.inform("Audio Off");
                        }
                    }
                }
            }
        }

        public static int curMapLevelNum;
        public static bool showMenu;
        public static bool isSinglePlayer;
        public static bool carPickupEnabled;

        public bool skidmarksEnabled = true;
        public bool arrowPointerEnabled = true;
        [Space(10)]
        public bool isSoccerGame;
        public bool hasSculptableTerrain = false;

        /// <summary>
        /// Upgrade stat IDs run from 1 to 6.
        /// </summary>
        public static int totalUpgrades = 7;
        public static int kGunDamage = 1;
        public static int kGunRecharge = 2;
        public static int kShield = 3;
        public static int kShieldRecharge = 4;
        public static int kTurbo = 5;
        public static int kTurboRecharge = 6;
        public float rechargeGunUpgradeInfluence = .15f;
        public float damageUpgradeInfluence = .15f;
        public float armorUpgradeInfluence = .025f;
        public float speedUpgradeInfluence = .025f;

        /// <summary>
        /// Values for chosenPhase; its default of 1 is kPhaseFinishFirst. setGameState tests for
        /// free-roam and kill-all.
        /// </summary>
        public static int kPhaseFinishFirst = 1;
        public static int kPhaseKillAll = 2;
        public static int kPhaseKillBoss = 3;
        public static int kPhaseFreeRoam = 4;

        public bool alwaysShowNicknames;
        public bool playerResetEnabled;
        public float nametagYPos = 4;
        public float nametagDistYcoef = 0.03f;

        /// <summary>
        /// Last frame rate applied; OnValidate compares the inspector value against it to spot
        /// edits.
        /// </summary>
        private int prevTargetFrameRate;
        public int _targetFrameRate = 60;
        /// <summary>
        /// Setting it applies the new cap at once and syncs prevTargetFrameRate, so OnValidate does
        /// not reapply it.
        /// </summary>
        public int targetFrameRate {
            get { return _targetFrameRate; }
            set {
                _targetFrameRate = value;
                prevTargetFrameRate = value;
                Application.targetFrameRate = _targetFrameRate;
            }
        }
        /// <summary>
        /// Runs on inspector edits; a changed _targetFrameRate is applied through the property, so
        /// edits during play take effect immediately.
        /// </summary>
        private void OnValidate() {
            if (_targetFrameRate != prevTargetFrameRate) {
                targetFrameRate = _targetFrameRate;
                prevTargetFrameRate = targetFrameRate;
            }
        }
    }
}
