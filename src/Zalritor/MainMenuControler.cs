/*
 * Drives the main menu by showing one panel at a time and by starting single-player or online
 * play. Start either resumes the lobby state stored in Game when the player is already logged in,
 * or restores a saved login and parks the side panels off-screen. Every screen change goes through
 * setCPanel, which activates the target, slides the old panel out and deactivates it, and tracks
 * the shown panel in cPanel. Online play may first start a login on the Photon object, then poll
 * phpLogin.logged from a coroutine before opening the online map panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor
{
	public class MainMenuControler : MonoBehaviour
	{
		public RectTransform mainPanel;
		public RectTransform mapPanel;			//mp panel for offline
		public RectTransform mapPanelMP;		//multiplayer online panel
		public RectTransform msgPanel;			//OK message box
		public RectTransform loadingMsgPanel;
		public RectTransform settingsPanel;
		public RectTransform loadPanel;
		public RectTransform namePanel;

		public RectTransform cPanel;			//current UI panel

		RectTransform fromPanel;
		RectTransform toPanel;

		bool _isAnimating;
		public bool isAnimating {
			get{		
				return _isAnimating;
			}
		}

		public MainMenu mainMenu;


		public void Start()
		{
			bool showMainPanel = false;
			// When already logged in, this reopens the panel matching the returnToLobbyState left
			// by the last session and returns early. On that path, panel positions and cPanel are
			// not set here.
			if (phpLogin.logged) {
				if (Game.returnToLobbyState == "offline")		{
					startSingleplayerGame();
				}
				else if (Game.returnToLobbyState == "online")	{startOnlineGame();}
				else {mainPanel.gameObject.SetActive(true);}
				showMainPanel = true;
				return;
			}
			
			if (PlayerPrefs.GetString("name", string.Empty) != string.Empty && phpLogin.formNickname != string.Empty) {
				print("HURRAY!  YOU HAVE ALREADY CREATED AN ACCOUNT!");
				phpLogin.assignLogin(PlayerPrefs.GetString("name"), phpLogin.formNickname);
				showMainPanel = true;
			}


			Game.returnToLobbyState = string.Empty;

			//assign rect trans to certain position
			loadPanel.localPosition     = new Vector3(-loadPanel.rect.width, 0, 0f);
            settingsPanel.localPosition = new Vector3(-settingsPanel.rect.width, 0, 0f);
            namePanel.localPosition     = new Vector3(-namePanel.rect.width, 0, 0f);

			cPanel = mainPanel;

			if (!showMainPanel) {
				print("DEPRECATED:  InteropEventDispatcher > dispatchShowNameInputEvent()");
			}
			else {
				mainPanel.gameObject.SetActive(true);
			}
		}

		public void startSingleplayerGame()
		{
			print("startSingleplayerGame");
			Game.returnToLobbyState = "offline";
			Game.isSinglePlayer = true;
            Game.upgradesEnabled = true;

			setCPanel (mapPanel);
		}

		public void startOnlineGame()
		{
			print("startOnlineGame");
			Game.returnToLobbyState = "online";
			Game.isSinglePlayer = false;
			Game.upgradesEnabled = false;
			Game.chosenPhase = 1;
			if (phpLogin.logged) {
				setCPanel(mapPanelMP);
			} else {
				setCPanel(loadingMsgPanel);
				// The password is set to the nickname before login starts; the coroutine then
				// waits for phpLogin.logged.
				phpLogin.formPassword = phpLogin.formNickname;
				GameObject.Find ("Photon").GetComponent<phpLogin> ().startLogin ();
				StartCoroutine (openMapPanelAfterLogin ());
			}
		}

		IEnumerator openMapPanelAfterLogin()
		{
			float timeWaited = 0;
			while (!phpLogin.logged) {
				// timeWaited counts 0.1 s steps rather than measured time, so about fifty polls
				// (roughly five seconds) pass before the menu falls back to the main panel.
				timeWaited += 0.1f;
				if (timeWaited > 5) {
					setCPanel (mainPanel);
					yield break;
				} 
				yield return new WaitForSeconds (0.1f);
			}

			setCPanel(mapPanelMP);

		}

		void backToMenuButtonClicked()
		{
			setCPanel(mainPanel);
		}

		/// <summary>
		/// Prints the message passed in argument and shows the message panel
		/// </summary>
		/// <param name="msg">Message.</param>
		public void showConnectError (string msg)
		{
			print ("TODO showConnectError:" + msg);
			setCPanel(msgPanel);
		}

		void doShowNameInput()
		{
			setCPanel(namePanel);
		}

		public void queueLoadLevel(string levelName,float _delay)
		{
			StartCoroutine(startLoadLevel(levelName,_delay));
		}

		IEnumerator startLoadLevel(string levelName,float _delay)
		{
			yield return new WaitForSeconds(_delay);
			SceneManager.LoadScene(levelName);
		}

		/// <summary>
		/// Sets the C panel. Ignored while animating or when the panel is null
		/// </summary>
		/// <param name="panel">Panel.</param>
		public void setCPanel(RectTransform panel)
		{
			if (_isAnimating) {		//if isAnimating return;
				return;
			}

			if (panel == null) {
				print("WARNING: panel is null> " + panel);
				return;
			}
			if (!cPanel) cPanel = mainPanel;	// Start returns before setting it when already logged in
			if (panel == cPanel) return;
			fromPanel = cPanel;
			toPanel = panel;
			// _isAnimating is only true inside this call, since doneAnim runs synchronously and
			// clears it before returning.
			_isAnimating = true;
			toPanel.gameObject.SetActive(true);
			setMainXValue(fromPanel.rect.width);	// the current panel moves out,
			setSettingsXValue(0);					// the new one takes its place
			doneAnim();
		}
		void setMainXValue(float val)
		{
			fromPanel.localPosition = new Vector3(val, 0, 0);
		}

		void setSettingsXValue(float val)
		{
			toPanel.localPosition = new Vector3(val, 0, 0);
		}

		void doneAnim()
		{
			_isAnimating = false;

			// The old panel is hidden here and cPanel becomes the target, which stays active.
			cPanel.gameObject.SetActive(false);
			cPanel = toPanel;
		}
	}
}
