/*
 * Runs the splash-scene lobby. Start launches a once-per-second updateGUI loop that shows or hides
 * the room listing, leaders and news panels to match menuMode, and rebuilds the room buttons from
 * the network room list by reusing buttons whose labels match and destroying the rest. Clicking a
 * room or the create button stores the chosen room and map in static fields and loads a scene
 * through loadLevel, which only acts on the first call. setTab switches menus and starts the
 * leaderboard and news downloads as coroutines. OnGUI draws the immediate-mode garage upgrade
 * screen, which keeps upgrade levels in PlayerPrefs, along with the connection status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking; //required for UnityWebRequest


namespace Zalritor {

	public class MainMenu : MonoBehaviour {
		/// <summary>
		/// Set in Awake, so it refers to the most recently awakened instance.
		/// </summary>
		public static MainMenu s;
		Game g;
		SplashUI splashUI; //for splash screen

		public Text[] roomTxts;
		public Color[] _carColorChoices;
		/// <summary>
		/// Static copy of the inspector array _carColorChoices, filled in Awake so other code can
		/// read it without an instance.
		/// </summary>
		public static Color[] carColorChoices;
		public static Color carColorChoice;
		public GameObject newRoomBtn;
		public GameObject loadingCanvas;

		public float lobbyWidth = 800;
		public float lobbyHeight = 380;
		/// <summary>
		/// Multiplied by Screen.width in OnGUI, so it is a fraction, not a percentage. For example,
		/// 0.25 puts the lobby area a quarter of the way across the screen.
		/// </summary>
		public float lobbyX = 0f; //percentage
		public float scrollPosWidth = 528;
		public int leftColWidth = 110;
		string levelReqStr = "0";
		public static string chosenRoomName;
		public static string chosenMapName;
		public static bool chosenRoomIsPrivate;
		public static int pLevelReq; //required player level in order to join
		public static bool pIsHost;
		public static bool pIsAdmin;
		Vector2 scrollPos = Vector2.zero;
		string menuMode = "Lobby"; //the current menu
		string curTab = "Lobby";
		string findName = string.Empty;
		int prevRoomCount = 999;
		int prevAvailableRoomCount = 999;
		public string carName = string.Empty;
		string newRoomName = string.Empty;

		bool attemptingToConnect;
		bool loadingLevel;
		bool mapLockEnabled; //should we check for level required?
		public GUISkin customSkin; //normal
		public GUISkin customSkin_Locked; //when locked chosen map is pressed
		public GUIStyle activeStyle;
		public GUIStyle scrollViewStyle;
		public Texture2D btnActiveTex;
		public Texture2D btnActiveHoverTex;
		public Texture2D curStatsBG;
		public Rect curStatsBGRect = new Rect();
		/// <summary>
		/// Raw leaderboard entries from the last successful ShowLeaders download. Each entry holds
		/// comma-separated name, XP and an optional country code.
		/// </summary>
		string[] leaders;

		//garage + upgrades
		public Texture garageComingSoonImg;
		public Texture statsBG;
		public Texture2D statsBtnPlusOV;
		public Texture2D statsBtnMinusOV;
		public Texture2D statsBtnPlusNorm;
		public Texture2D statsBtnMinusNorm;
		public Texture[] statsDots; //index 0 for no dot, index 1 for 1 dot, etc.
		public Vector2 offsetAll;
		public Vector2 statsDotsPosStart;
		public Vector2 motorBucksLabelPos;
		public Vector2 statsDotsDim;
		public float statsDotsYspace; //y space between each dot row
		public Vector2 minusBtnPos; //applied to each statsDots
		CountryDetection countryDetection;
		phpLogin _phpLogin;
		bool playerHasUpgradedBefore;



		bool holdingShiftDown; //for editor testing only
		/// <summary>
		/// Counts updateGUI ticks that got past its early return. updateRoomListing only adds the
		/// create button once this is above 3.
		/// </summary>
		int cGUIupdate;

		void Awake () {
			s = this;
			g = Game.s;
			menuMode = "Lobby";
			_phpLogin = GetComponent<phpLogin> ();
			carColorChoices = _carColorChoices;
			Cursor.lockState = CursorLockMode.None;
			Game.setCursor (true);
			if (Screen.width == 800) { //size adjust for ipod
				lobbyWidth = 714;
				lobbyHeight = 355;
			}
			countryDetection = FindObjectOfType<CountryDetection> ();

			//splash screen only
			if (SceneManager.GetActiveScene ().name == "Splash") {
				pIsHost = false;
				// Random.Range with ints excludes the upper bound, so names run from "Room 1000"
				// to "Room 9998".
				chosenRoomName = "Room " + UnityEngine.Random.Range (1000, 9999);
				pLevelReq = 0;
				if (newRoomBtn != null)
					newRoomBtn.SetActive (false);
				
			}
		}
		//finds this player's XP and Motor Bucks from server and saves it in game memory
		public void updateXPstats () {
			phpLogin.updateXPstats ();
		}

		void Start () {
			if (SceneManager.GetActiveScene ().name == "Splash") { //splash screen only
				splashUI = SplashUI.s;
				Game.chosenMapName = GameData.s.settings.mapNames [0];
				// updateGUI then runs every second. It returns straight away in single player or
				// while logged out, so cGUIupdate does not advance then.
				InvokeRepeating ("updateGUI", 0.0f, 1.0f); //repeat loop for lobby screens
			}
		}
		void Update () {
			if (g.isInLobby) {

				//extra rooms shown while shift is down on the keyboard
				bool b = Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
				// Edge detection: the listing is rebuilt only on the frame shift is pressed or
				// released, not on every frame it is held.
				if (!holdingShiftDown && b) {
					holdingShiftDown = true;
					updateRoomListing ();
				} else if (!b && holdingShiftDown) {
					holdingShiftDown = false;
					updateRoomListing ();
				}
			}
		}
		/// <summary>
		/// Totals from the last updateRoomListing pass, shown by updateGUI. showTotalRooms counts
		/// rooms that passed the countdown, version and state filters.
		/// </summary>
		int showTotalRooms;
		int showTotalPlayers;
		List<GameObject> roomBtnsNotAccountedFor; //for cleanup

		//currently viewing this menu
		public void updateGUI () {
			if (Game.isSinglePlayer || !phpLogin.logged)
				return;
			cGUIupdate ++;
			if (g.isInLobby)
				splashUI.bBack.gameObject.SetActive (PhotonNetwork.connected); //back button

			//room listing btns one by one
			if (g.isInLobby && (menuMode == "Lobby" || menuMode == "Find")) {
				if (!splashUI.panel_RoomListing.activeInHierarchy)
					splashUI.panel_RoomListing.SetActive (true);
					// Runs on every tick in Lobby or Find mode, whether or not the panel was just
					// activated.
					updateRoomListing ();
			} else if (splashUI.panel_RoomListing.activeInHierarchy)
					splashUI.panel_RoomListing.SetActive (false);
			
			//show leaders panel
			if (g.isInLobby && menuMode == "Leaders") {
				if (!splashUI.panel_leaders.activeInHierarchy)
					splashUI.panel_leaders.SetActive (true);
			} else if (splashUI.panel_leaders.activeInHierarchy)
					splashUI.panel_leaders.SetActive (false);

			//show news panel
			if (g.isInLobby && menuMode == "News") {
				if (!splashUI.panel_news.activeInHierarchy)
					splashUI.panel_news.SetActive (true);
			} else if (splashUI.panel_news.activeInHierarchy)
					splashUI.panel_news.SetActive (false);

			//show total players + rooms
			if (g.isInLobby) {
				// Pluralises each word on its own. For example, 1 player in 3 rooms shows "1
				// Player" and "3 Rooms". With no players the text is cleared even if rooms exist.
				if (showTotalPlayers > 0) {
					var pWord = "Players";
					if (showTotalPlayers == 1)
						pWord = "Player";
					var rWord = "Rooms";
					if (showTotalRooms == 1)
						rWord = "Room";
					splashUI.playersRoomsTxt.text = showTotalPlayers + " " + pWord + "\n" + showTotalRooms + " " + rWord;
				} else
					splashUI.playersRoomsTxt.text = string.Empty;
			}
		}

		//update the leader btn prefabs from a string array of '~' seperated values
		void updateLeadersPanel () {
			// Clears every previous leader button first, so each download rebuilds the whole list.
			mgExtensions.DestroyChildren (splashUI.leaderBtnsParentTF);
			if (leaders != null && leaders.Length > 0) {
				int curRank = 0;
				foreach (var s in leaders) {
					// Stops once 199 entries have been ranked. Entries with fewer than two fields
					// still use up a rank number.
					if (++curRank > 199)
						break; //not too many needed
					if (s.Split (","[0]).Length > 1) { //at least two vars
						var lPlayerName = s.Split (","[0]) [0];
						var _country = s.Split (","[0]).Length > 2 ? s.Split (","[0]) [2] : string.Empty; //no country: the unknown flag below
						Sprite flagSpr = null;
						if (countryDetection != null) {
							flagSpr = countryDetection.LoadFlagSprite (_country);
							if (flagSpr == null) // COULD NOT LOAD COUNTRY
							    flagSpr = countryDetection.LoadFlagSprite ("XX"); //fallback to an unknown flag
						}

						var btn = Instantiate (splashUI.leaderBtnPrefab);
						if (flagSpr != null)
							btn.transform.Find ("Image_Flag").GetComponent<Image> ().sprite = flagSpr;
						btn.transform.Find ("Text_Rank").GetComponent<Text> ().text = string.Empty + curRank;
						btn.transform.Find ("Text_Name").GetComponent<Text> ().text = lPlayerName;
						// The XP column shows the raw value scaled by Game.xpCoef and floored. The
						// level is computed from the unscaled value.
						var lPoints = Mathf.FloorToInt (Game.xpCoef*int.Parse(s.Split (","[0]) [1]));
						btn.transform.Find ("Text_XP").GetComponent<Text> ().text = mgExtensions.commas (lPoints);
						btn.transform.Find ("Text_Level").GetComponent<Text> ().text = string.Empty + Game.calcLevel (int.Parse(s.Split (","[0]) [1]));
						btn.transform.SetParent (splashUI.leaderBtnsParentTF, false);
					}
				}
			}
		}

		//update list of big-room buttons (instead of one giant GUI scrollview with buttons)
		void updateRoomListing () {
			int totalRooms = PhotonNetwork.GetRoomList ().Length;
			int curRooms = 0;
			int curAvailableRooms = 0;
			showTotalPlayers = 0;
			// Every existing room button starts out marked for destruction. getRoomBtn removes the
			// ones it reuses or creates, and cleanRoomBtns destroys whatever is left, so this list
			// must be filled before any getRoomBtn call.
			roomBtnsNotAccountedFor = mgExtensions.GetAllChildren (splashUI.roomBtnsParentTF.gameObject);


			foreach (RoomInfo room in PhotonNetwork.GetRoomList()) {
				showTotalPlayers += room.PlayerCount;
				string roomName = room.Name;

				//check the countdown to the race
				int race = 0; //0 is lobbying still
				// Rooms without countdownToRace are kept. Rooms whose countdown is below 11, for
				// example 10, are left out of the list.
				if (room.CustomProperties ["countdownToRace"] != null) {
					double r = Convert.ToDouble (room.CustomProperties ["countdownToRace"]); //published as an int
					race = (int)r;
					if (race < 11) //too close to the race start
						continue; //don't add it
				}
				
				//check net version
				int nw = 0;
				// A room without netVersion is treated as matching this client. Only rooms with a
				// newer version are hidden.
				if (room.CustomProperties ["netVersion"] != null)
					nw = (int)room.CustomProperties ["netVersion"];
				else
					nw = Game.netVersion;
				if (nw > Game.netVersion)
					continue;// is a higher net version on server so skip

				//check if for lobby or in a race
				GameState curGameState = (GameState)(room.CustomProperties ["curGameState"] ?? GameState.Zero); //race rooms publish none
				if (curGameState == GameState.None) {
					continue; //sanity check: skip since false gamestate
				}

				//abort for levelReq panel
				int lReq = 0;
				if (lReq == -1 || lReq > phpLogin.curLevel) {// :: abort room listing if player's level is too low	
					curRooms ++;
				} else {
					curRooms ++;
					curAvailableRooms ++;

					var roomMapName = (string)room.CustomProperties ["levelName"];

					// In Find mode, a room gets one button per non-empty nickname in its
					// roomNicknames list. getRoomBtn matches these on both room name and nickname,
					// so several buttons can share one room name.
					if (menuMode == "Find") {
						var inviteNicknames = room.CustomProperties ["roomNicknames"] as string;
						if (inviteNicknames != null) {
							var strs = inviteNicknames.Split (",".ToCharArray ());
							foreach (var s in strs) {
								if (s == string.Empty)
									continue;
								var btn1 = getRoomBtn(room.Name, roomMapName, "CTF", s).GetComponent<Button> ();
								btn1.onClick.RemoveAllListeners ();
								var sTxt = btn1.transform.Find ("Text_Mode").GetComponent<Text> ();
								if (room.PlayerCount >= room.MaxPlayers - 1) {
									sTxt.text = "[FULL]";
									btn1.interactable = false;
								} else {
									btn1.interactable = true;
									// roomName and roomMapName are declared inside the loop, so
									// each listener keeps its own room's values.
									btn1.onClick.AddListener (delegate { joinRoom (roomName, roomMapName); });
								}
							}
						}
					} else {


						var btn = getRoomBtn (room.Name, roomMapName, "CTF").GetComponent<Button> ();
						btn.onClick.RemoveAllListeners ();
						var sTxt = btn.transform.Find ("Text_Players").GetComponent<Text> ();
						// Two slots are held back from the displayed capacity. For example, with
						// MaxPlayers 10 a room shows "5 / 8" at 5 players and turns into a
						// disabled [FULL] button at 8.
						if (room.PlayerCount >= room.MaxPlayers - 2) {
							sTxt.text = "[FULL]";
							btn.interactable = false;
						} else {
							sTxt.text = room.PlayerCount + " / " + (room.MaxPlayers - 2);
							btn.interactable = true;
							btn.onClick.AddListener (delegate { joinRoom (roomName, roomMapName); });
						}
					}				
				}
			}
			// prevRoomCount and prevAvailableRoomCount are only written here. showTotalRooms is
			// what updateGUI displays.
			prevRoomCount = curRooms;
			prevAvailableRoomCount = curAvailableRooms;
			showTotalRooms = curRooms;

			//create new room button if appropriate
			if (menuMode == "Lobby" && cGUIupdate > 3) {
				GameObject createBtn;
				// Holding shift in the editor swaps in a differently labelled create button. The
				// button with the other label is not accounted for, so cleanRoomBtns destroys it.
				if (Application.isEditor && holdingShiftDown) {
					chosenRoomIsPrivate = true;
					createBtn = getRoomBtn ("[ CREATE PRIVATE ]", string.Empty, string.Empty);
				} else {
					chosenRoomIsPrivate = false;
					createBtn = getRoomBtn ("[ CREATE NEW ]", string.Empty, string.Empty);
				}
				// Keeps the create button below all room buttons, even after new room buttons are
				// added.
				createBtn.transform.SetAsLastSibling ();
				createBtn.transform.Find ("Text_Players").GetComponent<Text> ().text = string.Empty;
				createBtn.GetComponent<Button>().onClick.RemoveAllListeners ();
				createBtn.GetComponent<Button>().onClick.AddListener (() => {
					setTab ("CreateRoom");
				});
			}
			cleanRoomBtns ();
		}


		public void createRoom (int mapIndex) {
			SplashUI.s.panel_createRoom.SetActive (false);
			var mapName = GameData.s.settings.mapNames [mapIndex];
			// newRoomName is a field, so a generated name is kept and reused on later calls.
			if (newRoomName.Length == 0)
				newRoomName = "Room " + UnityEngine.Random.Range (1000, 9999);
			chosenRoomName = newRoomName;
			Game.chosenMapName = mapName;
			chosenMapName = mapName;
			pIsHost = true;

			// Goes through the Garage scene first when g.hasGarage is set. Otherwise it loads the
			// chosen map directly.
			if (g.hasGarage) 
				loadLevel ("Garage");
			else
				loadLevel (chosenMapName);
		}

		void cleanRoomBtns () {
			foreach (var g in roomBtnsNotAccountedFor)
				Destroy (g);
		}

		//remove from schedule for destroying
		GameObject accountRoomBtn (GameObject roomBtnObj) {
			// Removing the button here keeps it from being destroyed by cleanRoomBtns at the end
			// of the current listing pass.
			if (roomBtnsNotAccountedFor.Contains (roomBtnObj))
				roomBtnsNotAccountedFor.Remove (roomBtnObj);
			return roomBtnObj;
		}

		//create new or return existing room btn for updateRoomListing
		GameObject getRoomBtn (string roomName, string levelName, string mode, string playerName = "") {
			// Buttons are identified only by their Text_Room label. With a playerName,
			// Text_Players must match as well.
			foreach (Transform t in splashUI.roomBtnsParentTF) { //see if exists
				if (t.Find ("Text_Room").GetComponent<Text> ().text == roomName) {
					if (playerName.Length == 0)
						return accountRoomBtn (t.gameObject);
					else if (t.Find ("Text_Players").GetComponent<Text> ().text == playerName)
						return accountRoomBtn (t.gameObject);
				}
			}

			//create new
			GameObject newBtn = Instantiate (splashUI.roomBtnPrefab);
			newBtn.transform.Find ("Text_Room").GetComponent<Text> ().text = roomName;
			if (playerName.Length > 0)
				newBtn.transform.Find ("Text_Players").GetComponent<Text> ().text = playerName;
			newBtn.transform.Find ("Text_Map").GetComponent<Text> ().text = levelName;
			newBtn.transform.Find ("Text_Mode").GetComponent<Text> ().text = mode;
			newBtn.transform.SetParent (splashUI.roomBtnsParentTF, false);
			if (newBtn.gameObject.GetComponent<PointerEventsController> () == null) //required for EventTrigger onClick stuff
				newBtn.gameObject.AddComponent<PointerEventsController> ();
			return accountRoomBtn(newBtn);
		}

		//called when player clicks a room btn
		void joinRoom (string _roomName, string _chosenMapName) {
			// Joining always clears pIsHost. createRoom sets it, so the last click decides the
			// role.
			pIsHost = false;
			chosenRoomName = _roomName;
			Game.chosenMapName = _chosenMapName;
			if (g.hasGarage) 
				loadLevel ("Garage");
			else
				loadChosenMap ();

		}


		public void setTab (string newTab) {
			curTab = newTab;
			menuMode = newTab;
			// setTab can run before Start has stored splashUI, so it is fetched here when missing.
			if (!splashUI)
				splashUI = SplashUI.s;
			// Both panels are hidden first, so only the one picked by the switch ends up visible.
			splashUI.panel_RoomListing.SetActive (false);
			splashUI.panel_createRoom.SetActive (false);

			switch (newTab) {
			case "CreateRoom" : 
				splashUI.panel_createRoom.SetActive (true);
				break;
			case "Lobby" : 
				splashUI.panel_RoomListing.SetActive (true);
				// Lobby and Find clear all room buttons, so the next updateRoomListing builds the
				// list from scratch in the new mode.
				mgExtensions.DestroyChildren (splashUI.roomBtnsParentTF);
				break;
			case "Garage" :
				// Garage and Profile set the map name to "Splash" before loading their scene.
				Game.chosenMapName = "Splash";
				chosenMapName = Game.chosenMapName;
				loadLevel ("Garage");
				break;
			case "Profile" :
				Game.chosenMapName = "Splash";
				chosenMapName = Game.chosenMapName;
				// An empty avatar preference is replaced with a random configuration before the
				// Profile scene loads.
				if (PlayerPrefs.GetString (MTAvatar.prefName).Length == 0) //generate if does not exist
					PlayerPrefs.SetString (MTAvatar.prefName, mgNetPlayer.getRndAvatarConfig());
				loadLevel ("Profile");
				break;
			case "Find" :
				mgExtensions.DestroyChildren (splashUI.roomBtnsParentTF);
				break;
			case "Leaders" :
				StartCoroutine (ShowLeaders ());
				break;
			case "News" : 
				StartCoroutine (ShowNews ());
				break;
			}
			splashUI.updateUI ();
			// Re-evaluates panel visibility at once instead of waiting for the next one-second
			// tick.
			updateGUI ();
		}

		void OnGUI () {
			GUI.skin = customSkin;
			
			if (g.isInLobby && !phpLogin.logged)
				return;

			int leftColW = 110;
			GUIStyle textStyle = GUI.skin.textArea;
			textStyle.alignment = TextAnchor.UpperLeft;
			GUI.skin.verticalScrollbar.fixedWidth = 15; //need for Find panel
			GUI.skin.label.fixedHeight = 0;

			activeStyle = new GUIStyle (GUI.skin.button);
			activeStyle.normal.background = btnActiveTex;
			activeStyle.hover.background = btnActiveHoverTex;


			//garage sequence instead of any other guis
			if (Game.upgradesEnabled && !loadingLevel && g.isInGarage) {
				if (!Game.curChoiceLocked) {

					GUIStyle bigBucks = GUI.skin.GetStyle ("bigBucks");
					GUIStyle smallBucks = GUI.skin.GetStyle ("smallBucks");


					GUIStyle minusBtn = new GUIStyle ();
					minusBtn.normal.background = statsBtnMinusNorm;
					minusBtn.onActive.background = null;
					minusBtn.onFocused.background = null;
					minusBtn.hover.background = statsBtnMinusOV;
					
					GUIStyle plusBtn = new GUIStyle ();
					plusBtn.normal.background = statsBtnPlusNorm;
					plusBtn.onActive.background = null;
					plusBtn.onFocused.background = null;
					plusBtn.hover.background = statsBtnPlusOV;

					//background
					GUI.Label (new Rect (0, 0, 1060, 600), statsBG);
					GUI.Label (new Rect (motorBucksLabelPos.x + 20, motorBucksLabelPos.y - 35, 300, 100), carName);
					
					GUI.Label (new Rect (motorBucksLabelPos.x, motorBucksLabelPos.y, 300, 100), "$" + phpLogin.curMotorBucks, bigBucks);

					int aLvl = 0; int sLvl = 0; int bLvl = 0; int jLvl = 0;
					Texture statDotTexture;
					string _lvl;
					int[] lvls = new int[Game.totalUpgrades];
					//load levels from game
					for (int i = 1; i <= Game.totalUpgrades; i++) {
						_lvl = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;;
						lvls [i - 1] = PlayerPrefs.GetInt (_lvl);
						if (lvls [i - 1] > 0)
							playerHasUpgradedBefore = true;
					}

					Rect btnRect;
					for (int i = 1; i <= Game.totalUpgrades; i++) {
						_lvl = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
						var curLvl = lvls [i - 1];
						aLvl = curLvl; //for now they're the same
					
						// Indexes statsDots by level, so the array needs an entry for every level
						// up to Game.maxUpgradeLevelPerStat.
						statDotTexture = statsDots [aLvl];
						
						//stat dots BG
						btnRect = new Rect (statsDotsPosStart.x, statsDotsPosStart.y + (i - 1) * statsDotsYspace, statsDotsDim.x, statsDotsDim.y);

						GUI.Label (btnRect, statDotTexture);

						//$X label
						btnRect.y -= 10;
						btnRect.x += (statsDotsDim.x - 10);
						// Price of the next step from the current level. The refund uses the
						// previous level's price, so going from level 2 down to 1 returns
						// costForUpgrade(1), which is what the step from 1 to 2 cost.
						int curCost = Game.costForUpgrade (aLvl);
						int refundCost = 0;
						if (aLvl > 0)
							refundCost = Game.costForUpgrade (aLvl - 1);
						string costStr = "$" + curCost;
						if (aLvl >= Game.maxUpgradeLevelPerStat)
							costStr = "Maxed";
						GUI.Label (btnRect, costStr, smallBucks);
						
						
						
						//minus btn
						var minusRect = new Rect (btnRect.x + minusBtnPos.x, btnRect.y + minusBtnPos.y, statsBtnMinusOV.width, statsBtnMinusOV.height);
						if (curLvl > 0)
							if (GUI.Button (minusRect, string.Empty, minusBtn)) {
								// Level and balance change only in PlayerPrefs and in memory, and
								// the next OnGUI pass redraws from them.
								PlayerPrefs.SetInt (_lvl, curLvl - 1); //update locally
								phpLogin.curMotorBucks += refundCost;
							}
						
						//plus btn
						Rect plusRect = new Rect (minusRect.x + minusRect.width, minusRect.y, statsBtnPlusOV.width, statsBtnPlusOV.height);
						// The plus button is drawn only when the player can afford the next step
						// and the stat is below the maximum level.
						if ((phpLogin.curMotorBucks >= curCost) && aLvl < Game.maxUpgradeLevelPerStat)
							if (GUI.Button (plusRect, string.Empty, plusBtn)) {
								PlayerPrefs.SetInt (_lvl, curLvl + 1);
								phpLogin.curMotorBucks -= curCost;
							}
					}


				}
				return;
			} //ends garage


			//DEVELOPMENT
			if (!Game.isSinglePlayer) {
				// The connecting label is drawn on every pass while disconnected, even during the
				// two-second attemptingToConnect window that returns just below.
				if (!PhotonNetwork.connected)
					GUI.Label (new Rect (Screen.width / 2 - 100, Screen.height / 2, 300, 40), "... Connecting To Network ...");
				if (attemptingToConnect)
					return;
				if (!PhotonNetwork.connected) {
					ShowConnectingGUI ();
					return;
				} else if (PhotonNetwork.room != null)
					return;
			}



			if (loadingLevel)
				return; //don't draw anything. already changing levels


			if (!g.isInLobby)
				return;

			// Vertically centred, then shifted down 50 pixels. For example, with a screen height
			// of 600 and lobbyHeight 380, the top is 300 - 190 + 50 = 160.
			Rect newGP = new Rect (lobbyX * Screen.width, Screen.height / 2 - lobbyHeight / 2 + 50, lobbyWidth, lobbyHeight);
			GUILayout.BeginArea (newGP);
			GUILayout.Space (5);
			GUILayout.BeginHorizontal (); //lobby panel
			GUILayout.Label (string.Empty, GUILayout.Width (leftColW));
			GUILayout.EndHorizontal ();
			GUILayout.EndArea ();


		}

		void getRaceRoom () {
			RoomInfo r = null;
			int totalRooms = PhotonNetwork.GetRoomList ().Length;
			if (totalRooms == 0) {
				print ("..no races available..");
				pIsHost = true;
			} else {
				foreach (var room in PhotonNetwork.GetRoomList()) {
					int l = 0;
					if (room.PlayerCount >= room.MaxPlayers)
						continue; //is full
					if (l == -1 || l > phpLogin.curLevel)
						continue; //is too high level
					if (Convert.ToDouble (room.CustomProperties ["countdownToRace"]) != 0) {
						r = room;
						Game.chosenMapName = r.CustomProperties ["levelName"] as string;
						break;
					}
				}
				if (r == null) {
					pIsHost = true;
				} else {
					pIsHost = false;
					chosenRoomName = r.Name;
				}
			}
		}

		void ShowConnectingGUI () {
			GUILayout.BeginArea (new Rect ((Screen.width - 400) / 2, (Screen.height - 300) / 2, 400, 300));
			GUILayout.Label ("Connecting to server...");
			// waitForConnect sets attemptingToConnect before its first yield, so later OnGUI
			// passes return early for about two seconds instead of starting more coroutines.
			StartCoroutine (waitForConnect ());
			GUILayout.EndArea ();
		}

		public void loadChosenMap () {
			// An empty map name falls back to the first configured map.
			if (Game.chosenMapName.Length == 0)
				Game.chosenMapName = GameData.s.settings.mapNames [0];
			print ("loadChosenMap: Game.chosenMapName=" + Game.chosenMapName);
			loadLevel (Game.chosenMapName);
		}

		public void loadLevel (string mapName) {
			// Once loadingLevel is set, later calls on this instance return without loading. OnGUI
			// also stops drawing the lobby.
			if (loadingLevel)
				return;
			chosenMapName = mapName;
			loadingLevel = true;
			if (SplashUI.s) {
				if (SplashUI.s.panel_RoomListing)
					SplashUI.s.panel_RoomListing.SetActive (false);
				SplashUI.s.loadingObj.SetActive (true);
			}
			SceneManager.LoadScene (mapName);
		}

		//leaderboard code

		bool wwwBusy_ShowLeaders;

		IEnumerator ShowLeaders () {

			// The busy flag lets only one leaderboard download run at a time. Repeated Leaders
			// clicks while one is running do nothing.
			if (!wwwBusy_ShowLeaders) {
				wwwBusy_ShowLeaders = true;
				
				var api = phpLogin.URL_getLeaders;

				WWW www = new UnityEngine.WWW (api);
				// Polls every 0.2 s, so completion is noticed up to 0.2 s late.
				while (!www.isDone)
					yield return new WaitForSeconds (0.2f);
				// On error, leaders is left as it was and the panel is not rebuilt.
				if (www.error != null) {
					print ("www error: " + www.error + ":" + www.text);
				} else {
					string wwwStr = www.text;
					leaders = wwwStr.Split ("~" [0]);
					updateLeadersPanel ();
				}
				www.Dispose ();
				wwwBusy_ShowLeaders = false;
			}
		}

		//news sheet
		IEnumerator ShowNews () {
			splashUI.newsText.text = "\n...Connecting...";
			// Posts the session hash with callback name getNews. The response body, or the error
			// text, replaces the news panel text.
			WWWForm form = new WWWForm ();
			form.AddField ("hash", phpLogin.hash);
			form.AddField ("callback", "getNews");

			UnityWebRequest www = UnityWebRequest.Post (phpLogin.phpPath + "callback.php", form); 

			www.chunkedTransfer = false; //fix for ios 13.x
			www.useHttpContinue = false;
			yield return www.SendWebRequest ();
			if (mgExtensions.hasError(www)) {
				splashUI.newsText.text = www.error + "\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
				www.Dispose ();
			} else {
				splashUI.newsText.text = mgExtensions.text(www); 
				www.Dispose ();
				yield break;
			}
		}

		/// <summary>
		/// Holds attemptingToConnect true for about two seconds. OnGUI checks this flag before it
		/// calls ShowConnectingGUI again.
		/// </summary>
		IEnumerator waitForConnect () {
			attemptingToConnect = true;
			yield return StartCoroutine (wait (2));
			attemptingToConnect = false;
		}
		/// <summary>
		/// Checks every 0.1 s, so the real wait is the delay rounded up to roughly the next 0.1 s
		/// step.
		/// </summary>
		IEnumerator wait (float delay) {
			float timer = Time.time + delay;
			while (Time.time < timer)
				yield return new WaitForSeconds (.1f);
		}
	}
}
