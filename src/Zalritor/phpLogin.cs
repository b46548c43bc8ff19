/*
 * Runs the multiplayer login screen. It keeps retrying the Photon connection, draws IMGUI login or
 * new-account fields, and posts them to the server's playerLogin.php script. A '~'-separated reply
 * is parsed into static session state: login, guest flag, XP, level, rank and bucks. Awake must
 * run first, because it builds every endpoint URL and the static instance references that the
 * static helpers use. A successful Login flows through readSavedPlayerData and updateXPstats,
 * which may start UpdateRank; it then sends the country code, joins lobby chat and refreshes the
 * splash UI. Upgrade levels live in PlayerPrefs under keys "login.car.index", so spending and
 * resets are tracked per login and per car.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Text;

namespace Zalritor{
	using System;
	using UnityEngine;
	using System.Collections;
	using System.Text.RegularExpressions;



	public class phpLogin : MonoBehaviour
	{
		/// <summary>
		/// Selects the flow where the login fields are hidden and a "noAccount" reply turns
		/// straight into account creation; Awake resets it to false.
		/// </summary>
		public static bool useIdNet = false;
		[HideInInspector]
		public bool newIdNetAccount = false;
		public bool playAsGuestEnabled = true;
		/// <summary>
		/// Position for the guest button, which is drawn with GUI.Button rather than by layout.
		/// </summary>
		public Rect playasguestBtnRect = new Rect( 0, 135, 300, 28 );
		public Rect quitBtnRect = new Rect( 0, 145, 300, 28 ); 
		public bool countryDataEnabled = true;

		// settings
		public static string loggedWithIP = string.Empty;
		/// <summary>
		/// XP for which a rank was last requested; -1 makes the next updateXPstats call fetch the
		/// rank, because no XP value equals it.
		/// </summary>
		public static int updateXPstats_prevXP = -1;

		/// <summary>
		/// Shared by the static helpers; formLogin is also the prefix of every upgrade key in
		/// PlayerPrefs.
		/// </summary>
		public static string formLogin = string.Empty;
		public static string formNickname = string.Empty;
		public static string formPassword = string.Empty;

		public static bool logged = false;
		public static bool isGuest = false;
		/// <summary>
		/// While true, OnGUI draws only the status box, so no field can change during a request or
		/// after a ban.
		/// </summary>
		public static bool lockForms = false;


		public int width = 250;
		public int formTextWidth = 300;
		/// <summary>
		/// Panel size in pixels; a third of height (integer division, 170 / 3 = 56) is the status
		/// box height.
		/// </summary>
		public int height = 170;

		/// <summary>
		/// Screen-width multiplier used before centring the status box; 1 centres it on the screen.
		/// </summary>
		public float statusBoxX = 1f;
		public float statusBoxXidnet = 1.14f;
		/// <summary>
		/// Fraction of screen height at which the panel's top edge sits.
		/// </summary>
		public float statusBoxY = 0.5f;
		private Game g;

		public float PanelX;
		public float PanelY;

		public MainMenuControler mainRef;

		public GUISkin customSkin;


		public static int curXP = 0;
		public static int initXP = 0; 

		/// <summary>
		/// Any value other than "login" or "newAccount" falls into the empty default case and draws
		/// no fields.
		/// </summary>
		public string guiMode = "login"; // login, newAccount
		/// <summary>
		/// Third reply field; a value of 1 marks the player as chat-banned.
		/// </summary>
		public static int accountStatusNum = 0;
		public static bool chatBanned = false;
		[HideInInspector]
		public string formText = string.Empty;



		// local variables
		private WWW www;

		// id.net code - begin
		public static string phpPath;
		public static string phpChatPath;
		public static string URL_reportPlayer; // player reports a player
		public static string URL_playerUpdate; // get and update player
		public static string URL_getLeaders; // get high scores
		public static string URL_getRank; // get high scores
		public static string URL_playerSetCountryCode; // set the country code for a player
		public static int curLevel = 0;
		public static int curRank = 0;
		public static int xp = 0;
		public static int xpNeeded = 0;
		public static int curMotorBucks = 0;
		public static int totalMotorBucks = 0;
		public static int curTecsiBucks = 0;
		public static int playerIDnum = 0; // integer from 100000 to 999999
		public static string savedLogin = string.Empty;
		/// <summary>
		/// Applies only to Create Account; Sign In accepts any password longer than three
		/// characters.
		/// </summary>
		private int minPasswordLength = 5;
		private string assignNickname = string.Empty;
		/// <summary>
		/// Counts FixedUpdate ticks spent disconnected; it drives both the retry spacing and the
		/// give-up point.
		/// </summary>
		int cPhotonConnectAttempt = 0;

		/// <summary>
		/// Static members such as logout and updateXPstats reach the instance through this
		/// reference, so it must be set before they run.
		/// </summary>
		public static phpLogin _phpLogin;
		public static SplashUI splashUI;
		public static phpLogin s;

		// id.net code - end



		// PUBLIC METHODS
		private void Awake()
		{
			s = this;

			// id.net code - begin
			phpLogin.useIdNet = false; // always use the standard login

			// Every endpoint below appends a script name to this base, so a request made before
			// Awake would use an unset path.
			phpPath = GameData.s.settings.host + "/games/" + Game.title + "/" + Game.phpFolder + "/";
			phpChatPath = phpPath;
			URL_reportPlayer = phpPath + "reportPlayer.php";
			URL_playerUpdate = phpPath + "playerUpdate.php";
			URL_getLeaders = phpPath + "getLeaders.php";
			URL_getRank = phpPath + "getRank.php";
			URL_playerSetCountryCode = phpPath + "playerSetCountryCode.php";
			guiMode = "login";
			newIdNetAccount = false;
			_phpLogin = FindObjectOfType<phpLogin>();
			splashUI = FindObjectOfType<SplashUI>();
			if( useIdNet ) {
				guiMode = "loginIDNET";
			}
			// id.net code - end
			g = Game.s;
		}
		private void Start()
		{
			init();
		}
		/// <summary>
		/// Also called by logout to reset the screen. Single-player is marked logged-in as a guest
		/// without any network call.
		/// </summary>
		public void init() {
			print("useIdNet=" + useIdNet);
			if( Game.isSinglePlayer ) {
				phpLogin.logged = true;
				print("logged=" + phpLogin.logged );
				phpLogin.isGuest = true;

			} else {
				showWelcome();
			}

			if( !phpLogin.useIdNet ) {
				// Reloads the last login stored after a successful sign-in, so the field is
				// pre-filled.
				phpLogin.formLogin = PlayerPrefs.GetString( "savedLogin" );
			} 
			// Random.Range with ints excludes the maximum, so the suffix runs from 1 to 9998.
			assignNickname = "Noob " + UnityEngine.Random.Range( 1, 9999 );
			PhotonNetwork.playerName = assignNickname;
			// True here only in single-player or after a prior login, which then joins lobby chat
			// at once.
			if (logged) {
				mgChat.s.startAddLobbyPlayer();
			}
		}
		void showWelcome() {
			formText = "\nWelcome to " + Game.title + " !";
		}
		void FixedUpdate() {
			if(Game.isSinglePlayer) {
				return;
			}
			// Counts ticks while disconnected. At tick 700 (14 s with a 0.02 s fixed step) it
			// gives up and reloads the Splash scene.
			if (!PhotonNetwork.connected) {
				cPhotonConnectAttempt++;
				if(cPhotonConnectAttempt == 700) {
					if( PhotonNetwork.connectionState != ConnectionState.Disconnecting ) {
						PhotonNetwork.Disconnect();
					}
					SceneManager.LoadScene ("Splash");
					return;
				}
				if( PhotonNetwork.connectionState != ConnectionState.Connecting &&
					PhotonNetwork.connectionState != ConnectionState.InitializingApplication &&
					PhotonNetwork.connectionState != ConnectionState.Disconnecting ) {
					// A reconnect is tried on the first tick and then on every 30th tick (30, 60,
					// …); ticks 2–29 return early.
					if( cPhotonConnectAttempt > 1 && cPhotonConnectAttempt % 30 != 0 ) {
						return;
					}
					// Connects only from a fully Disconnected state, so no second connect starts
					// over one already in progress.
					if( PhotonNetwork.connectionState == ConnectionState.Disconnected ) {
						PhotonNetwork.ConnectUsingSettings( Game.gameVersion );
					}
				}
			} else {
				cPhotonConnectAttempt = 0;
			}

		}
		/// <summary>
		/// Fills the form from the supplied email and nickname and submits it without showing any
		/// fields.
		/// </summary>
		public void initializeIDnetUser( string _email, string _nickname ) {
			formText = "\n...Connecting...";
			formLogin = _email;
			formPassword = _email;
			formNickname = _nickname;
			PlayerPrefs.SetString( "nickname", _nickname );
			StartCoroutine(Login());
		}

		void OnGUI()
		{

			// The whole panel disappears once logged in or in single-player.
			if (logged) {
				return;
			}
			if (Game.isSinglePlayer) {
				return;
			}

			// the Enter key submits the login
			bool runTheEnter_function = ( Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return );
			GUI.depth = 1;
			GUI.skin = customSkin;

			// STATUS BOX
			Rect r = new Rect( (Screen.width*statusBoxX-this.formTextWidth)/ 2, Screen.height*statusBoxY+this.height, formTextWidth, this.height/3 );
			// The status box is centred horizontally: with a 1280 px screen, statusBoxX 1 and
			// width 300, x = (1280 − 300) / 2 = 490. It sits this.height pixels below the panel's
			// top.
			GUILayout.BeginArea( r );
			GUI.skin.textArea.alignment = TextAnchor.UpperCenter;
			GUILayout.TextArea( formText, GUILayout.Width(this.formTextWidth), GUILayout.Height(this.height/3) );
			GUILayout.EndArea();

			// While disconnected, the status shows the raw connection state. The flag restores the
			// welcome text on the first frame after connecting.
			if(!PhotonNetwork.connected ) {
				waitingForPhotonConnect = true;
				formText = "\n"+ PhotonNetwork.connectionState;
				return;
			} else {
				cPhotonConnectAttempt = 0; // disable Photon retry
				if( waitingForPhotonConnect ) {
					waitingForPhotonConnect = false;
					showWelcome();
				}
			}
			// Placed after the status box so messages still show while the form is locked.
			if( phpLogin.lockForms ) {
				return;
			}

			GUI.skin.textArea.alignment = TextAnchor.UpperLeft;

			GUILayout.BeginArea(new Rect(PanelX+(Screen.width-this.width)/2, PanelY+Screen.height*statusBoxY, this.width, this.height));
			GUILayout.BeginVertical();

			switch( guiMode ) {
			case "login":
				GUILayout.Space( 20 );

				if( phpLogin.useIdNet ) {
					GUILayout.Space( 100 );

					if( playAsGuestEnabled ) {

						formText = "\nPlease Login or Play As Guest";
					} else {
						formText = "\nPlease Login";
					}
				} else {
					GUILayout.BeginHorizontal();
					GUILayout.Label( "Login:", GUILayout.Width(this.width/2) );
					// The field caps input at 24 characters. The regex then strips everything
					// except ASCII letters, digits and spaces on every frame, so disallowed
					// characters disappear as they are typed.
					formLogin = GUILayout.TextArea(formLogin, 24);
					formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", string.Empty);
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Label( "Pass:", GUILayout.Width(this.width/2) );
					// "*"[0] is the char '*' used as the password mask.
					formPassword = GUILayout.PasswordField(formPassword, "*"[0], 24, GUILayout.Height(25));
					formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					if( GUILayout.Button("New Account", GUILayout.Width( width/2 ))){
						guiMode = "newAccount";
						formText = "\nEnter a new Login and Password.";
					} 
					// Enter submits even without a click. A password of three characters or fewer
					// is rejected locally, without a request.
					if( runTheEnter_function || GUILayout.Button("Sign In")){
						if(formPassword.ToCharArray().Length <= 3) {
							formText = "\nPlease enter your Password!";
						} else {
							StartCoroutine(Login());
						}
					} 
					GUILayout.EndHorizontal();					
				}




				// The guest option is offered only while the password field is empty.
				if( playAsGuestEnabled && formPassword.ToCharArray().Length == 0 ) {
					GUILayout.Space( 20 );
					GUIStyle playasguestBtn = GUI.skin.button;
					if( !phpLogin.useIdNet ) {
						if( GUI.Button(playasguestBtnRect, "Play as Guest")) {
							playAsGuest();
						}
					}
				}

				break;
			case "newAccount":
				GUILayout.Space( 10 );
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Login:", GUILayout.Width(this.width/3) );
				formLogin = GUILayout.TextArea(formLogin, 24);
				formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", string.Empty);
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Pass:", GUILayout.Width(this.width/3) );
				// The new-account password is shown in plain text, unlike the masked sign-in
				// field.
				formPassword = GUILayout.TextArea(formPassword, 24, GUILayout.Height(25));
				formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Nickname:", GUILayout.Width(this.width/3) );
				assignNickname = GUILayout.TextArea( assignNickname, g.nicknameMaxChars );
				// Cleaning runs only on a GUI change with more than one character. An empty result
				// clears the field. A trimmed name under three characters is wrapped in dashes, so
				// "ab" becomes "-ab-". Only this path copies the nickname into formNickname and
				// PlayerPrefs.
				if( GUI.changed && assignNickname.Length > 1 ) {
					assignNickname = Badwords.CleanNickname( assignNickname );
					if( assignNickname.Length == 0 ) {
						assignNickname = string.Empty;
					} else {
						string _nick = assignNickname.Trim();
						if( _nick.Length < 3 ) {
							_nick = "-" + assignNickname + "-";
						}
						formNickname = _nick;
						PlayerPrefs.SetString( "nickname", _nick );
					}
				}
				GUILayout.EndHorizontal();

				GUILayout.Space( 20 );
				GUILayout.BeginHorizontal();
				if( GUILayout.Button("Cancel") ) {
					formText = "\nPlease Login or Create an Account";
					guiMode = "login";
				}

				if( GUILayout.Button("Create Account") ) {
					// Length is checked locally; the server's replies are handled in Login.
					if(formPassword.ToCharArray().Length < minPasswordLength) {
						formText = "PROBLEM!\nPassword must be at least "+minPasswordLength+" characters!";
					} else {
						StartCoroutine(Login());
					}
				}
				GUILayout.EndHorizontal();

				break;
			default:
				break;
			}

			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
		/// <summary>
		/// Clears the form so Login sends the fixed "Guest" credentials and asks the server for a
		/// nickname.
		/// </summary>
		public void playAsGuest() {
			curXP = 0;
			formLogin = string.Empty;
			formPassword = string.Empty;
			phpLogin.lockForms = true;
			isGuest = true;
			StartCoroutine(Login());
		}

		// Login Details
		public static string hash = "YOUR_LOGIN_HASH";
		bool waitingForPhotonConnect = false;
		/// <summary>
		/// Zero means no throttled attempt is pending; the guest success path resets it.
		/// </summary>
		private float timeOfLastLoginAttempt;

		public void startLogin() {
			StartCoroutine(Login());
		}

		/// <summary>
		/// Posts the form to playerLogin.php. Replies containing '~' are player data; other replies
		/// are status words handled by the switch below. Several outcomes restart this coroutine.
		/// </summary>
		IEnumerator Login(){
			print( "Login()" );
			formText = "\n...Connecting...";
			// A repeat call only refreshes the splash UI and shows the lobby.
			if (logged) {
				print( "WARNING:  Already logged in!  (ABORT)" );
				splashUI.updateUI();
				splashUI.showLobby();
				yield break;
			}
			// Locks the form for the request; it is unlocked when the response arrives.
			phpLogin.lockForms = true;

			if( guiMode != "newAccount" ) {
				// Throttles to one attempt per 5 s, checking once a second. After an attempt at t
				// = 10, a call at t = 12 waits through 13 and 14 and proceeds at 15. Account
				// creation skips the wait.
				while( timeOfLastLoginAttempt > 0 && ( Time.time - timeOfLastLoginAttempt < 5f ) ) {
					print( "WAITING FOR 5 SECONDS BEFORE CALLING ANOTHER LOGIN()..." );
					formText = "\n...Connecting...";
					yield return new WaitForSeconds( 1f );
				}
			}

			timeOfLastLoginAttempt = Time.time;
			WWWForm form = new WWWForm();
			form.AddField("hash", phpLogin.hash);


			if( phpLogin.isGuest ) {
				form.AddField("formLogin", "Guest");
				form.AddField("formPassword", "Guest");
				form.AddField("requestNickname", "1");
			} else {
				form.AddField("formLogin", phpLogin.formLogin);
				form.AddField("formPassword", phpLogin.formPassword);
				form.AddField("formNickname", phpLogin.formNickname);
				print( "AddField:formNickname=" + phpLogin.formNickname );
			}
			// The one-shot newIdNetAccount flag overrides the current guiMode.
			if( newIdNetAccount ) {
				form.AddField("guiMode", "newAccount");
				newIdNetAccount = false;
			} else {
				form.AddField("guiMode", guiMode);
			}
			print( phpPath + "playerLogin.php" );
			UnityWebRequest www = UnityWebRequest.Post( phpPath + "playerLogin.php", form);
			// Sends the form as a single non-chunked body, without an Expect: 100-continue
			// handshake.
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			print( "www.downloadHandler.text=" + www.downloadHandler.text );
			phpLogin.lockForms = false;
			// On a transport error the form is already unlocked, so the player can retry.
			if( mgExtensions.hasError( www ) ) {
				print( "www.error=" + www.error + "   :   www.text()=" + mgExtensions.text(www) );
				formText = "Cannot Connect! (Sorry)\nEmail support at: support@racing.example\n";
				www.Dispose();
				yield break;
			}

			// A parsed reply counts as success. The login is saved only when it is not an IP-based
			// guest login.
			if( readSavedPlayerData( mgExtensions.text(www) ) == true ) {
				if( loggedWithIP.Length == 0 ) {
					PlayerPrefs.SetString( "savedLogin", phpLogin.formLogin );
				}
				if (formNickname.Length > 0) {
					formText = "Welcome Back, " + formNickname + "!";
				} else {
					formText = string.Empty;
				}
				formText += "\n\n...Connecting...";
				lockForms = true;
				// The one-second pause keeps the welcome text visible before the lobby appears.
				yield return new WaitForSeconds(1);


				if( phpLogin.isGuest ) {
					// A guest reply of at least seven characters converts the guest into a regular
					// login. The server-given IP login serves as both login and password, and the
					// throttle is cleared.
					if( mgExtensions.text(www).Length >= 7 ) { // IP should be returned
						www.Dispose();
						phpLogin.formLogin = loggedWithIP;
						phpLogin.formPassword = loggedWithIP;
						Game.login = loggedWithIP;
						phpLogin.logged = true;
						phpLogin.isGuest = false;
						timeOfLastLoginAttempt = 0;
					} else {
						if( mgExtensions.text(www) == "banned" ) {
							formText = "PROBLEM!\nYou have been banned!\nContact: support@racing.example";
							isGuest = false;
							logged = false;
							loggedWithIP = string.Empty;
							// Leaving the form locked keeps a banned player from resubmitting.
							phpLogin.lockForms = true;
							yield break;
						} else {
							print( "WARNING: www.text()==" + mgExtensions.text(www) );
						}
						loggedWithIP = string.Empty;
					}
				} else {
					phpLogin.logged = true;
					phpLogin.isGuest = false;
					Game.login = phpLogin.formLogin;
				}
				// Recomputes level and bucks from the XP just read, then reports the country code
				// and joins lobby chat.
				updateXPstats();
				StartCoroutine( savePlayerCountryCode() );

				mgChat.s.startAddLobbyPlayer();
				if(splashUI) {
					splashUI.updateUI();
					splashUI.showLobby();
				}
				yield break;
			} else {
				print( "readSavedPlayerData returned false!" );
				print( "formNickname=" + phpLogin.formNickname );
				string loginResult = mgExtensions.text(www);
				if(loginResult != null)
				{
					switch (loginResult)
					{
					case "banned":
						formText = "PROBLEM!\nYou have been banned!\nContact: support@racing.example";
						isGuest = false;
						logged = false;
						loggedWithIP = string.Empty;
						phpLogin.lockForms = true;
						yield break;
					case "missingLoginOrPass":
						formText = "PROBLEM!\nYou must enter your Login and Password!";
						break;
					case "wrongPassword":
						formText = "PROBLEM!\nYour Login or Password is wrong!";
						formPassword = string.Empty;
						break;
					case "noAccount":
						// In that flow, a missing account becomes an immediate creation request;
						// guiMode "newAccount" skips the 5 s throttle.
						if (phpLogin.useIdNet) {
							print( "noAccount, so Create new account:" + phpLogin.formLogin + ":" + phpLogin.formNickname );
							guiMode = "newAccount";
							startLogin();
							yield break;
						}
						phpLogin.formPassword = string.Empty;
						formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
						break;
					case "createdIPAccount":
						// The next attempt runs as a login, not as account creation.
						guiMode = "login";
						phpLogin.isGuest = true; // the retry is the guest's login again, now that its account exists
						www.Dispose();
						StartCoroutine(Login());
						yield break;
					case "createdAccount":
						formText = "\nWelcome To " + Game.title + "!";
						// Stores the new login and trimmed nickname. After a one-second pause it
						// marks the player logged in with zero XP.
						PlayerPrefs.SetString( "savedLogin", phpLogin.formLogin );
						PlayerPrefs.SetString ("nickname", phpLogin.formNickname.Trim () );
						curXP = 0;
						if (formLogin != null && formLogin.Length > 0) {
							PhotonNetwork.playerName = phpLogin.formLogin;
						}
						phpLogin.lockForms = true;
						yield return new WaitForSeconds(1);
						phpLogin.logged = true;
						phpLogin.isGuest = false;
						updateXPstats();
						StartCoroutine( savePlayerCountryCode() );
						mgChat.s.startAddLobbyPlayer();
						break;
					case "accountAlreadyExists":
						formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";
						break;
					case "nicknameTaken":
						formText = "PROBLEM!\nNickname \"" + phpLogin.formNickname + "\" already exists!\n(Please choose another)";
						// Clears the rejected nickname in memory and in PlayerPrefs so it is not
						// resent.
						formNickname = string.Empty;
						PlayerPrefs.SetString( "nickname", string.Empty );
						break;
					default:
						break;
					}
				}
			}
			// Disposes the request on the paths that fall out of the switch.
			www.Dispose();
		}


		/// <summary>
		/// Resets all XP and rank state, then parses "nickname~xp~status". For example,
		/// "Racer~1200~1" gives nickname Racer, initXP 1200 and accountStatusNum 1 (chat-banned).
		/// It returns false when the reply has no '~', such as "wrongPassword".
		/// </summary>
		bool readSavedPlayerData(string webdata)
		{
			curXP = 0;
			xp = 0;
			xpNeeded = 0;
			initXP = 0;
			curRank = 0;
			Game.curRank = phpLogin.curRank;
			curLevel = 0;
			Game.curPlayerLevel = phpLogin.curLevel;
			updateXPstats_prevXP = -1;

			// The Photon name defaults to the login before any nickname is read.
			PhotonNetwork.playerName = formLogin;
			string[] values = webdata.Split('~');
			if (values.Length > 1) {
				if( values[0] != null && values[0].Length > 0 ) {
					if (phpLogin.isGuest) {
						// For a guest, the first field is the IP-based login, and an optional
						// third field is a server-assigned nickname. That field is blanked so it
						// is not parsed as a status.
						loggedWithIP = values[0];
						if( values.Length >= 3 && values[2].Length > 0 ) {
							assignNickname = values[2];
							values[2] = string.Empty;
						}
						formNickname = assignNickname;
						PlayerPrefs.SetString( "nickname", assignNickname );

					} else {
						if ( phpLogin.useIdNet ) {
							values[0] = phpLogin.formNickname;
						}
						PlayerPrefs.SetString( "nickname", values[0] );
						phpLogin.formNickname = values[0];
						print("values[0]=" + values[0] );
					}
				} else {
					print( "WARNING!  nickname data is missing!" );
				}
				if( values.Length > 1 && values[1].Length > 0 ) {
					// int.Parse throws on a non-numeric field, which ends the calling coroutine.
					initXP = int.Parse(values[1]);
					print( "FOUND initXP:" + initXP );
					curXP = initXP;
					updateXPstats();
					if( values.Length > 2 && values[2].Length > 0 ) {
						accountStatusNum = int.Parse(values[2]);
						chatBanned = ( accountStatusNum == 1 );
						print( "accountStatusNum=" + accountStatusNum );
						print( "chatBanned=" + chatBanned );
					}
				} else {
					initXP = 0;
					print( "xp data is missing! RESET initXP=" + initXP );
				}
				return true;
				}
			print( "No Values found for:" + loggedWithIP );
			print( "webdata=" + webdata );
			print( "values.Length=" + values.Length );
			return false;
		}

		/// <summary>
		/// Posts the IP-based login when there is no typed login, otherwise formLogin. It parses
		/// the reply as an integer rank and copies it into Game.
		/// </summary>
		public static IEnumerator UpdateRank() {
			int rank = 0;
			WWWForm form = new WWWForm();
			if( phpLogin.formLogin.Length == 0 && phpLogin.loggedWithIP.Length > 0 ) {
				form.AddField("loginName", phpLogin.loggedWithIP);
			} else {
				form.AddField("loginName", phpLogin.formLogin);
				print( "getRank for: " + formLogin );
			}
			UnityWebRequest www = UnityWebRequest.Post( URL_getRank, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if( mgExtensions.hasError( www ) ) {
				print( www.error );
			} else {
				string data = mgExtensions.text(www);
				rank = int.Parse( data );
				www.Dispose();
				phpLogin.curRank = rank;
				Game.curRank = phpLogin.curRank;
				if(splashUI) {
					splashUI.updateUI();
				}
			}
		}

		/// <summary>
		/// Ends the session and clears an IP-based login entirely. init then reloads the saved
		/// login and picks a new random nickname. Both static instance references must already be
		/// set.
		/// </summary>
		static public void logout () {
			phpLogin.formPassword = string.Empty;
			phpLogin.isGuest = false;
			phpLogin.logged = false;
			phpLogin.lockForms = false;
			phpLogin.initXP = 0;
			phpLogin.chatBanned = false; // the next player's login is not chat-banned by this one's
			if( phpLogin.loggedWithIP.Length > 0 ) {
				phpLogin.loggedWithIP = string.Empty;
				phpLogin.formLogin = string.Empty;
				phpLogin.savedLogin = null;
			}
			Game.login = string.Empty;
			phpLogin._phpLogin.init();
			splashUI.init();
			phpLogin._phpLogin.guiMode = "login";
		}

		static public void updateXPstats() {
			// Skipped while the guest placeholder login is still active, so no rank is requested
			// for it.
			if( phpLogin.formLogin == "Guest" ) {
				print( "ABORT updateXPstats, waiting for formLogin..." );
				return;
			}
			phpLogin.xp = phpLogin.curXP;
			phpLogin.xpNeeded = Game.calcXPNeededForNextLevel();
			phpLogin.curLevel = Game.calcLevel( phpLogin.xp );
			// A rank request goes out only in multiplayer, and only when XP has changed since the
			// last request.
			if( !Game.isSinglePlayer && phpLogin.curXP != updateXPstats_prevXP && phpLogin._phpLogin != null ) {
				phpLogin._phpLogin.StartCoroutine( UpdateRank() );
			}

			updateXPstats_prevXP = phpLogin.xp;

			// Bucks grow with the triangular number of the level: level 4 gives 4 × 5 / 2 = 10, so
			// the total is startCash + 10 × bucksPerLevel. The product of consecutive integers is
			// even, so the integer division is exact.
			phpLogin.totalMotorBucks = Game.startCash + Mathf.FloorToInt( ( phpLogin.curLevel * (phpLogin.curLevel+1)/2) ) * Game.bucksPerLevel;


			phpLogin.curMotorBucks = 0;
			if( Game.chosenCarNum > 0 ) { // a car is free, upgrades purchased are free.
				phpLogin.curMotorBucks = phpLogin.totalMotorBucks - getTotalBucksSpent();
				// Spending more than the total earned zeroes every upgrade of the chosen car.
				if( phpLogin.curMotorBucks < 0 ) {
					print( "RESETTING UPGRADES!" );
					resetCurUpgrades();
				}
			}


			Game.curPlayerLevel = phpLogin.curLevel;

			Game g = Game.s;
			if (g != null && g.client != null) {
				g.client.assignLevel(phpLogin.xp);
			}
			if(splashUI) {
				splashUI.updateUI();
			}
		}
		/// <summary>
		/// For each upgrade slot, sums the cost of every level bought so far. A slot at level 3
		/// adds costForUpgrade(2) + costForUpgrade(1) + costForUpgrade(0).
		/// </summary>
		static public int getTotalBucksSpent() {
			int bucksDrained = 0;
			for( int i = 1; i <= Game.totalUpgrades; i++ ) {
				string upgiTxt = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
				int basePrice = 0;
				int curUpgradeNum = PlayerPrefs.GetInt( upgiTxt, 0 );
				for( int v = basePrice + curUpgradeNum ; v > basePrice ; v-- ) {
					bucksDrained += Game.costForUpgrade(v-1);
				}
			}
			return bucksDrained;
		}
		/// <summary>
		/// Zeroes the same per-login, per-car keys that getTotalBucksSpent reads.
		/// </summary>
		static public void resetCurUpgrades() {
			for( int i = 1; i <= Game.totalUpgrades; i++ ) {
				string upgiTxt = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
				PlayerPrefs.SetInt( upgiTxt, 0 );
			}
		}
		/// <summary>
		/// Builds a dot-terminated list such as "2.0.1." for three slots. It runs updateXPstats
		/// first, which may reset an overspent car before the levels are read.
		/// </summary>
		static public string getUpgradesTxt( ) {
			string upgradesTxt = string.Empty;
			phpLogin.updateXPstats();
			for( int i = 1; i <= Game.totalUpgrades; i++ ) {
				string upgiTxt = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
				upgradesTxt += PlayerPrefs.GetInt( upgiTxt, 0 ) + ".";
			}
			return upgradesTxt;
		}
		static public int[] getUpgradesList( string upgradesTxt ) {
			int[] upgradesList = new int[Game.totalUpgrades];
			for( int u = 1 ; u <= Game.totalUpgrades ; u++ ) {
				// The trailing dot yields an empty last element that the loop never reaches. A
				// string with fewer than totalUpgrades fields throws an out-of-range index.
				string upgradeValue = upgradesTxt.Split( '.' )[u-1];
				upgradesList[u-1] = int.Parse( upgradeValue );
			}
			return upgradesList;
		}

		private IEnumerator savePlayerCountryCode() {
			if( !countryDataEnabled ) {
				yield break;
			}
			string countryCodeTxt = PlayerPrefs.GetString( "CountryCode" ).Trim();
			// Only a trimmed two-character code is sent; anything else skips the request.
			if( countryCodeTxt.Length != 2 ) {
				print( "WARNING: countryCodeTxt:" + countryCodeTxt + " is missing.  (ABORT)" );
				yield break;
			}
			WWWForm form = new WWWForm();
			// Prefers the IP-based login when present so the code attaches to the account the
			// server issued. Errors are only logged.
			if( loggedWithIP.Length > 0 ) {
				form.AddField( "login", loggedWithIP );
			} else {
				form.AddField( "login", formLogin );
			}
			form.AddField( "countryCode", countryCodeTxt );
			UnityWebRequest www = UnityWebRequest.Post( URL_playerSetCountryCode, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if( mgExtensions.hasError( www ) ) {
				print( "countryCode DB ERROR:" + www.error + ":" + mgExtensions.text(www) );
			}
			yield break;
		}
		/// <summary>
		/// Builds a device-local identity. A six-digit ID is created once per name+nick pair and
		/// stored under name + nick + "-ID". The login becomes name + nick + ID; name "p", nick "q"
		/// and ID 123456 give "pq123456".
		/// </summary>
		public static void assignLogin( string name, string nick ) {
			print( "assignLogin> name=" + name + "  nick=" + nick );
			formNickname = nick;
			formPassword = nick;
			playerIDnum = PlayerPrefs.GetInt( name + nick + "-ID", 0 );
			if(playerIDnum == 0) {
				playerIDnum = UnityEngine.Random.Range(100000, 999999);
				PlayerPrefs.SetInt( name + nick + "-ID", playerIDnum );
			}
			PlayerPrefs.SetString( "name", name );
			PlayerPrefs.SetString( "nickname", nick );
			PhotonNetwork.playerName = nick;
			phpLogin.formLogin = string.Empty + name + nick + playerIDnum;
		}
	}
}
