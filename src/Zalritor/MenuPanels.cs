/*
 * Defines the menu panels that sit under MainMenuControler and forward their button clicks to it.
 * MainPanel chooses between New Game and Continue from the saved race count and routes to the
 * settings, load, single-player and online flows. MapPanel is a map carousel with phase tabs: it
 * restores the last map and phase from PlayerPrefs keyed by phpLogin.formLogin, writes the chosen
 * map and phase into Game, and locks maps and phases based on saved progress. Starting a game from
 * MapPanel picks a random room name and loads the Garage scene after a one-second delay.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalritor
{
	public class MenuPanelBase : MonoBehaviour
	{
		public virtual void Init() {}
	}

	public class MainPanel : MenuPanelBase
	{
		public Button settingsButton;
		public Button loadButton;
		public Button newGame;
		public Button continueButton;
		public Button multiPlayerButton;
		public Button exitButton;

		public MainMenuControler mainRef;	//ref to MainMenuControler script


		void Start()
		{
			newGame.onClick.AddListener(newGameClicked);
			settingsButton.onClick.AddListener(doSettingsClick);
			multiPlayerButton.onClick.AddListener(onlineGameClicked);
			loadButton.onClick.AddListener(doLoadClick);
			exitButton.onClick.AddListener(exitButtonClicked);
			// Any finished race for this login swaps New Game for Continue; both buttons end in
			// startSingleplayerGame.
			if (PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone") > 0) {
				newGame.gameObject.SetActive(false);
				continueButton.gameObject.SetActive(true);
				continueButton.onClick.AddListener (continueClicked);
			} else {
				continueButton.gameObject.SetActive(false);
				newGame.gameObject.SetActive(true);
			}
		}
			
		void continueClicked()
		{
			mainRef.startSingleplayerGame();
		}

		void newGameClicked()
		{
			mainRef.startSingleplayerGame();
		}

		void onlineGameClicked()
		{
			mainRef.startOnlineGame();
		}

		void exitButtonClicked()
		{
			Application.Quit();
		}

		void doSettingsClick()
		{
			mainRef.setCPanel(mainRef.settingsPanel);
		}

		void doLoadClick()
		{
			mainRef.setCPanel(mainRef.loadPanel);
		}
	}

	public class MapPanel : MenuPanelBase
	{
		public Button newRoomBtn;
		public Button exitButton;
		public Button arrowL;
		public Button arrowR;
		public GameObject lockTxt;
		public GameObject lockTxtPhase;
		public GameObject phaseDescriptionTxt;
		public GameObject[] roomBtns;
		public GameObject[] phaseBtns;

		public MainMenuControler mainRef;	//ref to MainMenuControler script

		public GameObject[] mapScreens;

		int totalMaps;
		bool curMapLocked;
		public int curMap = 1;
		int prevMapSelected = 1;
		public int curPhase = 1;
		int prevPhaseSelected = 1;


		void Start()
		{
			totalMaps = mapScreens.Length;
			prevMapSelected = PlayerPrefs.GetInt(phpLogin.formLogin + "-prevMapSelected", 1);
			// The saved map is restored by stepping forward from map 1, so shiftMap also sets
			// Game.chosenMapName and rechecks locks along the way.
			while (curMap != prevMapSelected) {
				shiftMap(1);
			}

			// When phase buttons exist, at least three are expected; a fourth is wired only if
			// present.
			if (phaseBtns.Length > 0) {
				phaseBtns[0].GetComponent<Button>().onClick.AddListener(() => setPhase(1));
				phaseBtns[1].GetComponent<Button>().onClick.AddListener(() => setPhase(2));
				phaseBtns[2].GetComponent<Button>().onClick.AddListener(() => setPhase(3));
				if (phaseBtns.Length > 3) {
					phaseBtns[3].GetComponent<Button>().onClick.AddListener(() => setPhase(4));
				}
				setPrevPhase();
			}

			exitButton.onClick.AddListener(exitButtonClicked);
			newRoomBtn.onClick.AddListener(goClicked);
			arrowL.onClick.AddListener(shiftMapL);
			arrowR.onClick.AddListener(shiftMapR);

			foreach (GameObject screen in mapScreens) {
				screen.SetActive(false);
			}
			mapScreens[curMap - 1].SetActive(true);
			checkLock();

			if (roomBtns.Length > 0) {
				foreach (GameObject roomBtn in roomBtns) {
					roomBtn.SetActive(false);
				}
			}
		}

		void setPrevPhase()
		{
			// The key joins the login and the map number directly, so each map remembers its own
			// last phase per login.
			prevPhaseSelected = PlayerPrefs.GetInt(phpLogin.formLogin + curMap + "-prevPhaseSelected", 1);
			setPhase(prevPhaseSelected);
		}

		void setPhase(int newPhase)
		{
			foreach (GameObject phaseBtn in phaseBtns) {
				phaseBtn.transform.Find("selectedBG").gameObject.SetActive(false);
			}

			curPhase = newPhase;
			// A stored phase beyond the button count resets to 1; for example, a saved 4 with
			// three buttons selects phase 1.
			if (curPhase > phaseBtns.Length) {
				curPhase = 1;
			}
			phaseBtns[curPhase - 1].transform.Find("selectedBG").gameObject.SetActive(true);
			Game.chosenPhase = curPhase;
			PlayerPrefs.SetInt(phpLogin.formLogin + curMap + "-prevPhaseSelected", curPhase);

			// The objective text appears only for an unlocked phase; a locked map or phase leaves
			// it empty.
			if (checkLockPhase()) {
				phaseDescriptionTxt.GetComponent<Text>().text = string.Empty;
			} else {
				string description = string.Empty;
				switch (curPhase) {
				case 1:
					description = "Finish primul!";
					break;
				case 2:
					description = "Distruge toate masinile inainte linia de sosire!";
					break;
				case 3:
					description = "Distruge seful Înainte de linia de sosire!";
					break;
				case 4:
					description = "Roam gratuit!";
					break;
				}
				phaseDescriptionTxt.GetComponent<Text>().text = description;
			}
		}

		bool checkLockPhase()
		{
			// On a locked map the phase is reported as locked without showing the phase lock text.
			if (curMapLocked) {
				lockTxtPhase.SetActive(false);
				return true;
			}

			bool phaseLocked = false;
			int phasesCompleted = PlayerPrefs.GetInt(phpLogin.formLogin + curMap + "-phasesCompleted", 0);
			// Phase N needs N-1 completed phases on this map: with one completed, phases 1 and 2
			// are open and phase 3 is locked.
			if (phasesCompleted < curPhase - 1) {
				phaseLocked = true;
			}
			newRoomBtn.interactable = !phaseLocked;
			lockTxtPhase.SetActive(phaseLocked);
			return phaseLocked;
		}

		void Update()
		{
			// Once any room button is active the new-room button is hidden, and it returns when
			// none are; SetActive only runs when the state changes.
			if (roomBtns.Length > 0) {
				int activeRooms = 0;
				foreach (GameObject roomBtn in roomBtns) {
					if (roomBtn.GetActive()) {
						activeRooms++;
					}
				}

				if (activeRooms > 0) {
					if (newRoomBtn.gameObject.GetActive()) {
						newRoomBtn.gameObject.SetActive(false);
					}
				} else if (!newRoomBtn.gameObject.GetActive()) {
					newRoomBtn.gameObject.SetActive(true);
				}
			}
		}

		void shiftMapR()
		{
			shiftMap(1);
		}

		void shiftMapL()
		{
			shiftMap(-1);
		}

		void shiftMap(int dir)
		{
			mapScreens[curMap - 1].SetActive(false);
			curMap += dir;
			// The index wraps around at both ends: with three maps, going left from map 1 lands on
			// map 3, and going right from map 3 lands on map 1.
			if (curMap < 1) {
				curMap = totalMaps;
			}
			if (curMap > totalMaps) {
				curMap = 1;
			}
			mapScreens[curMap - 1].SetActive(true);
			// This uses the same zero-based index as mapScreens.
			Game.chosenMapName = GameData.s.settings.mapNames[curMap - 1];
			PlayerPrefs.SetInt(phpLogin.formLogin + "-prevMapSelected", curMap);
			checkLock();
			if (phaseBtns.Length > 0) {
				setPrevPhase();
			}
		}

		void checkLock()
		{
			// Map locks apply only in single-player, where map N needs N-1 finished races, so
			// after one race maps 1 and 2 are open. Otherwise curMapLocked keeps its last value.
			if (Game.isSinglePlayer) {
				curMapLocked = false;
				if (PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone", 0) < curMap - 1) {
					curMapLocked = true;
				}
				foreach (GameObject phaseBtn in phaseBtns) {
					phaseBtn.SetActive(!curMapLocked);
					transform.Find("lineBG").gameObject.SetActive(!curMapLocked);
				}
				newRoomBtn.interactable = !curMapLocked;
				lockTxt.SetActive(curMapLocked);
			}
		}

		void goClicked()
		{
			MainMenu.pIsHost = true;
			// Range with integer bounds excludes the upper one, giving room numbers 1000 to 9998.
			MainMenu.chosenRoomName = "Room " + UnityEngine.Random.Range(1000, 9999);
			print("goClicked() ASSIGN MainMenu.pRoomName:" + MainMenu.chosenRoomName);
			Game.chosenMapName = GameData.s.settings.mapNames[curMap - 1];
			mainRef.setCPanel(mainRef.loadingMsgPanel);
			mainRef.queueLoadLevel("Garage", 1f);
		}

		void exitButtonClicked()
		{
			mainRef.setCPanel(mainRef.mainPanel);
		}
	}
}
