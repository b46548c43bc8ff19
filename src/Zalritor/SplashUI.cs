/*
 * Drives the main menu. Start wires the buttons, fills the resolution dropdown from Game's list,
 * gives every child Button hover handling, and shows either the logged-out layout or the lobby,
 * depending on phpLogin.logged. setTab highlights one tab's sprite and text, passes the tab name
 * to MainMenu and asks it to redraw. updateUI fills the player bar from phpLogin's level, rank and
 * XP. A one-second slowUpdate brings the fullscreen button back, and Update turns the tab panel on
 * once login completes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Zalritor {
	public class SplashUI : MonoBehaviour {

		public GameObject canvasSingleplayer;

	

		public GameObject panel_PlayerInfo,panel_Tabs,countryFlagDisplay;

		public GameObject panel_login;

		public GameObject[] idnetActiveOnStartObjs;

		public GameObject bZalritorGamesLogo;
		public GameObject inputField_NewNickname;
		public Button bEditNickname;
		public Slider slider_XP;

		public GameObject panel_RoomListing,panel_leaders, panel_news;
		public GameObject panel_createRoom;

		public GameObject roomBtnPrefab;
		public Transform roomBtnsParentTF;

		public GameObject leaderBtnPrefab;
		public Transform leaderBtnsParentTF;

		public Sprite btnActiveSprite;
		public Sprite btnOffSprite;


		public Button bLobby,bFind,bLeaders,bNews,bSingleplayer,bMultiplayer,bFullscreen,bBack,bQuit; 
		public Button bRegisterIDNET,bLoginIDNET,bPlayAsGuest;
		public GameObject imgInstructions;

		public GameObject loadingObj;

		public Text tProg,tNickname,tLevel,tXP,tNeed,tRank,tLobbyNicknames;
		public Text tabTextColor;
		public Text newNicknameField;
		public Text tVersion;
		public Text playersRoomsTxt;
		public Text newsText;

		private Color origTxtColor;

		private string assignNickname = string.Empty;

		public Text dbText;
		private Game g;
		public static SplashUI s;

		#region RESOLUTION  DROPDOWN
		public Dropdown ResolutionD; // Set this in the inspector.
		/// <summary>
		/// A 1920 by 1080 resolution becomes the label "1920x1080".
		/// </summary>
		string ResToString(Resolution res){
			return res.width+"x"+res.height;
		}
		#endregion

		/// <summary>
		/// Set in Awake, which runs before any Start in the scene, so other scripts can use
		/// SplashUI.s from their own Start.
		/// </summary>
		void Awake(){s = this;}

		void Start(){
			// Game.s must already be set when this Start runs.
			g = Game.s;
			// Taken before any tab is tinted; setTab uses it to reset every tab label.
			origTxtColor = tabTextColor.color;
			tVersion.text = "v"+Game.displayVersion;
			bBack.onClick.AddListener(() => {phpLogin.logout();});
			bQuit.onClick.AddListener(() => {Application.Quit();});
			bLobby.onClick.AddListener(() => {setTab("Lobby");});
			bFind.onClick.AddListener(() => {setTab("Find");});
			bLeaders.onClick.AddListener(() => {setTab("Leaders");});
			if(bNews){
				bNews.onClick.AddListener(() => {setTab("News");});
			}
			// Both mode buttons are wired only when bMultiplayer is assigned, and bSingleplayer is
			// then expected to be assigned as well.
			if(bMultiplayer){
				bMultiplayer.onClick.AddListener(() => {setTab("Singleplayer");});
				bSingleplayer.onClick.AddListener(() => {setTab("Multiplayer");});
			}

			bFullscreen.onClick.AddListener(() =>{ // also for the button slowUpdate shows later
				g.applyPlayerPreferredScreenResolutionToFullScreen();
				// After switching to fullscreen the button hides itself; slowUpdate shows it again
				// only once Screen.fullScreen is false.
				bFullscreen.gameObject.SetActive(false);
			});
			// Starts hidden when the feature is off or the game is already fullscreen.
			if(!Game.fullscreenBtnEnabled || Screen.fullScreen){
				bFullscreen.gameObject.SetActive(false);
			}
		
			//POPULATE RESOLUTION LIST
			for(int i=0 ; i < g.screenResolutions.Length ; i++){
				ResolutionD.options.Add(new Dropdown.OptionData(ResToString(g.screenResolutions[i])));
				// Setting the value on each pass leaves the dropdown on the last resolution until
				// the preference is applied below.
				ResolutionD.value = i;
			}
			// The listener is added after the loop, so filling the list does not write a
			// preference.
			ResolutionD.onValueChanged.AddListener (delegate {
				updateResolutionPref ();
			});
			// The stored index is one-based, so zero means unset. A stored 3 selects entry 2. The
			// Dropdown.value setter fires onValueChanged when the value changes, so this can call
			// updateResolutionPref, which stores the same index back.
			if(g.playerPreferredScreenResolutionIndexPlusOne > 0){
				ResolutionD.value = g.playerPreferredScreenResolutionIndexPlusOne - 1; // Set the dropdown menu item to the player's preferred choice
			}else{
				Debug.LogError("OOPS! playerPreferredScreenResolutionIndexPlusOne is ZERO!");
			}

			//SET ALL BUTTONS TO CHANGE THE SPRITE/COLOR ON ROLLOVER
			foreach(Button uiBtn in gameObject.GetComponentsInChildren<Button>(true)){
				// Passing true includes inactive children, so buttons on hidden panels also get
				// hover handling.
				uiBtn.gameObject.AddComponent<PointerEventsController>();
			}

			inputField_NewNickname.GetComponent<InputField>().characterLimit = g.nicknameMaxChars;

			// A player who is already logged in skips the logged-out reset and goes straight to
			// the lobby.
			if(!phpLogin.logged){
				init();
			}else{
				showLobby();
			}

			// Runs right away and then once per second.
			InvokeRepeating("slowUpdate",0,1);
			updateUI();
		}

		#region RESOLUTION PREFERENCE
		void updateResolutionPref(){
			
			// The clamp keeps the index inside screenResolutions. One is added before storing
			// because zero means no preference, so entry 0 is stored as 1.
			int rI = Mathf.Clamp(ResolutionD.value,0,g.screenResolutions.Length - 1);
			g.setPlayerPreferredScreenResolutionIndex(rI + 1);
			if(Screen.fullScreen){
				g.applyPlayerPreferredScreenResolutionToFullScreen();
			}
		}
		#endregion

		/// <summary>
		/// Appends a line to dbText only when it is assigned, but always prints to the console.
		/// </summary>
		public void showdbTxt(string txt){
			if(dbText){
				dbText.text += "\n"+txt;
			}
			print(txt);
		}
			
		void slowUpdate(){
			// Make sure that if the fullscreen button is enabled and we're not in fullscreen that it's visible, in case the user
			// has resized the window manually
			if(Game.fullscreenBtnEnabled && !Screen.fullScreen){
				bFullscreen.gameObject.SetActive(true);
			}
		}

		public void userPressedEsc(){
			Cursor.lockState = CursorLockMode.None;
			Game.setCursor(true);
		}

		/// <summary>
		/// Resets the logged-out layout. It hides all panels, clears the player texts and restores
		/// the nickname edit button with an empty field.
		/// </summary>
		public void init(){
			
			panel_PlayerInfo.SetActive (false);
			panel_Tabs.SetActive(false);
			panel_RoomListing.SetActive(false);
			panel_leaders.SetActive(false);
			panel_news.SetActive(false);
			panel_createRoom.SetActive(false);
			tNickname.text = string.Empty;
			tLevel.text = string.Empty;
			tRank.text = string.Empty;
			tXP.text = string.Empty;
			inputField_NewNickname.SetActive(false);
			bEditNickname.gameObject.SetActive(true);
			inputField_NewNickname.GetComponent<InputField>().text = string.Empty;

			// init is public, so it checks login again before clearing the lobby names and showing
			// Quit.
			if(!phpLogin.logged){
				tLobbyNicknames.text = string.Empty;
				bQuit.gameObject.SetActive(true);
			}
		}

		void Update(){

			// Checked every frame, so the tabs appear as soon as phpLogin reports a login.
			if(phpLogin.logged && !panel_Tabs.GetActive()){
				panel_Tabs.SetActive(true);
			}
		}

		public void restoreCursor(){
			Game.setCursor(true);
		}

		/// <summary>
		/// Runs on each edit. The text is cleaned first, and if nothing is left, the field is
		/// emptied and the label falls back to the current formNickname.
		/// </summary>
		public void newNicknameFieldOnChange(){
			assignNickname = inputField_NewNickname.GetComponent<InputField>().text; //assign new nickname
		assignNickname = Badwords.CleanNickname(assignNickname);

		if(assignNickname.Length == 0){
				inputField_NewNickname.GetComponent<InputField>().text = string.Empty;
				tNickname.text = phpLogin.formNickname;
				return;
			}


			string checkWhiteSpace = assignNickname.Trim(); 
			// The length is tested after trimming, but the untrimmed name is what gets wrapped in
			// dashes: "Al" becomes "-Al-". The wrapped form is stored and displayed, while the
			// field keeps the cleaned text.
			if(checkWhiteSpace.Length < 3){
				checkWhiteSpace = "-"+assignNickname+"-";
			}
		phpLogin.formNickname = checkWhiteSpace;

		PlayerPrefs.SetString("nickname",checkWhiteSpace);
		inputField_NewNickname.GetComponent<InputField>().text = assignNickname;
		tNickname.text = checkWhiteSpace;
		}

		/// <summary>
		/// Only closes the field, because newNicknameFieldOnChange has already stored the nickname
		/// on each edit.
		/// </summary>
		public void submitNickname(){
		inputField_NewNickname.SetActive(false);
		bEditNickname.gameObject.SetActive(true);
		}

		public void showLoginPanel(){
			if(panel_login){
			panel_login.SetActive(true);
			}
		}

		public void hideLoginPanel(){
			if(panel_login){
				panel_login.SetActive (false);
			}
		}

		public void showLobby(){
			if(phpLogin.logged){
				panel_PlayerInfo.SetActive (true);
				panel_Tabs.SetActive(true);
				countryFlagDisplay.SetActive(true);

				// Random.Range on ints excludes its upper bound, so the fallback number is between
				// 1 and 9998.
				if(phpLogin.formNickname.Length <= 1){
					print("WARNING: Nickname is missing! ");
					phpLogin.formNickname = "Noob "+Random.Range(1,9999);
				}
			}else{
				panel_PlayerInfo.SetActive (false);
				panel_Tabs.SetActive(false);
				panel_RoomListing.SetActive(false);
				panel_leaders.SetActive(false);
				panel_news.SetActive(false);
				countryFlagDisplay.SetActive(false);
			}


			// SET ALL BUTTONS TO NOT BE HILIGHTED
			EventSystem curES = FindObjectOfType<EventSystem>();
			// An EventSystem must exist in the scene. Selecting bLobby moves the UI selection to
			// it, and the Lobby tab is set whether or not the player is logged in.
			curES.SetSelectedGameObject(bLobby.gameObject);
			setTab ("Lobby");

		}

		public void openURL(string url){
			Application.OpenURL(url);
		}

		void setTab(string tabName){
			print("setTab:"+tabName);

			// TURN OFF ALL BUTTONS
			if(btnOffSprite){
				bLobby.GetComponent<Image>().sprite = btnOffSprite;
				bFind.GetComponent<Image>().sprite = btnOffSprite;
				bLeaders.GetComponent<Image>().sprite = btnOffSprite;
				if(bNews){
					bNews.GetComponent<Image>().sprite = btnOffSprite;
				}
			}

			// MainMenu gets the tab name before the local switch runs, and updateGUI is called
			// only after the tinting.
			MainMenu.s.setTab(tabName);
			// The default is bLobby, so an unknown name or "PlayAsGuest" highlights the Lobby tab.
			Button curTab = bLobby;
			switch(tabName){
			case "Lobby":
				curTab = bLobby;
				break;
			case "Find":
				curTab = bFind;
				break;
			case "Leaders":
				curTab = bLeaders;
				break;
			case "News":
				curTab = bNews;
				break;
			case "Singleplayer":
				curTab = bSingleplayer;
				bSingleplayer.gameObject.SetActive(true);
				bMultiplayer.gameObject.SetActive(false);
				canvasSingleplayer.SetActive(true);
				break;
			case "Multiplayer":
				curTab = bMultiplayer;
				bSingleplayer.gameObject.SetActive(false);
				bMultiplayer.gameObject.SetActive(true);
				canvasSingleplayer.SetActive(false);
				break;
			case "PlayAsGuest":
				// Starts guest play and closes the login panel without changing the highlighted
				// tab.
				phpLogin.s.playAsGuest(); // Here is a case where switching tabs happens automatically without user input
				panel_login.SetActive(false);
				break;
			}

			if(btnActiveSprite){
				curTab.GetComponent<Image>().sprite = btnActiveSprite;
			}
		
			// SET ALL TEXT TO THE STANDARD COLOR
			Text[] allTxt = panel_Tabs.transform.GetComponentsInChildren<Text>();
			foreach(Text txt in allTxt){
				txt.color = origTxtColor;
			}

			// TINT THE ACTIVE BUTTON TEXT WHITE
			curTab.transform.Find("Text").GetComponent<Text>().color = new Color(1,1,1);
			MainMenu.s.updateGUI();
		}

		public void createRoom(int mapIndex){
			MainMenu.s.createRoom(mapIndex);
		}

		public void updateUI(){
			// When logged out, only the Quit button is shown and the player bar is left as it is.
			if(!phpLogin.logged){
				bQuit.gameObject.SetActive(true);
				return;
			}
			bQuit.gameObject.SetActive(false);
			// SHOW THE PLAYER INFO BAR
			panel_PlayerInfo.SetActive (true);
			panel_Tabs.SetActive(true);
				hideLoginPanel();
			
			tNickname.text = phpLogin.formNickname;

			// The "#,#" format prints nothing for 0, which is why zero is set by hand. 1234 prints
			// as "1,234".
			string lvl = phpLogin.curLevel.ToString("#,#");
			if(phpLogin.curLevel == 0){lvl = "0";}
			tLevel.text = "Level: "+lvl;
			tRank.text = "Rank: "+phpLogin.curRank.commas();

			// Displayed XP is floored and then scaled by Game.xpCoef. Zero or negative XP shows
			// "0".
			int intXP = Mathf.FloorToInt(phpLogin.xp);
			string xpStr = "0";
			if(intXP > 0){
				xpStr = Mathf.FloorToInt(intXP*Game.xpCoef).commas();
			}
			tXP.text = "XP: "+xpStr;

			int neededXP = Mathf.FloorToInt(phpLogin.xpNeeded - phpLogin.xp);
			tNeed.text = "Need: "+(Mathf.FloorToInt(neededXP * Game.xpCoef)).commas();

			// UPDATE THE XP SLIDER
			int xpForCurLvl = Game.calcXPNeededForLevel(phpLogin.curLevel);
			int curXP = (phpLogin.xp - xpForCurLvl);
			int toNextLvl = phpLogin.xpNeeded - xpForCurLvl;
			if(slider_XP){
				slider_XP.gameObject.SetActive(true);
				slider_XP.value = (float)curXP / (float)toNextLvl;
			}
		}
	}
}
