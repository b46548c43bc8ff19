// The Splash scene's main menu (MainMenuControler): the main panel, the single-player and online map pickers,
// the loading, settings, load and name panels, with the objects and inspector fields their scripts use.
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.Host {
	public static partial class Scenes {
		/// <summary>
		/// Only mainPanel starts active; every other panel is built hidden. buildSplashGarage looks
		/// up this MainMenuControler and puts its volume sliders on settingsPanel, so this must run
		/// first or the sliders land on the Splash root instead.
		/// </summary>
		static void buildMainMenu() {
			GameObject canvas = obj("MainMenuCanvas");
			canvas.AddComponent<Canvas>();
			MainMenuControler menu = canvas.AddComponent<MainMenuControler>();
			Transform root = canvas.transform;

			MainPanel main = panel("mainPanel", root, true).gameObject.AddComponent<MainPanel>();
			menu.mainPanel = (RectTransform)main.transform;
			main.mainRef = menu;
			main.newGame = button("bNewGame", main.transform, "New Game");
			main.continueButton = button("bContinue", main.transform, "Continue");
			main.settingsButton = button("bSettings", main.transform, "Settings");
			main.loadButton = button("bLoad", main.transform, "Load");
			main.multiPlayerButton = button("bOnline", main.transform, "Multiplayer");
			main.exitButton = button("bExit", main.transform, "Exit");
			// the name input, opened as the scene's persistent listener did
			button("bName", main.transform, "Name").onClick.AddListener(() => menu.gameObject.SendMessage("doShowNameInput"));

			// The single-player picker gets four phase buttons (bSPPhase1 to bSPPhase4); the
			// online one gets none, so its phaseBtns is an empty array.
			menu.mapPanel = mapPanel("mapPanel", "bSP", root, menu, 4);
			menu.mapPanelMP = mapPanel("mapPanelMP", "bMP", root, menu, 0);
			uiJoinBtn join = button("bQuickJoin", menu.mapPanelMP, "Join Room").gameObject.AddComponent<uiJoinBtn>();
			join.roomName = string.Empty; // set in the inspector (host: set bQuickJoin uiJoinBtn roomName NAME)

			menu.loadingMsgPanel = panel("loadingMsgPanel", root, false);
			text("tLoadingMsg", menu.loadingMsgPanel, "Loading...");
			menu.loadingMsgPanel.gameObject.AddComponent<ShowStatusWhenConnecting>();

			// The Back button reaches the controller by SendMessage, by method name, so renaming
			// backToMenuButtonClicked breaks it without a compile error.
			menu.settingsPanel = panel("settingsPanel", root, false);
			button("bSettingsBack", menu.settingsPanel, "Back").onClick.AddListener(() => menu.gameObject.SendMessage("backToMenuButtonClicked"));

			LoadPanel load = panel("loadPanel", root, false).gameObject.AddComponent<LoadPanel>();
			menu.loadPanel = (RectTransform)load.transform;
			load.mainRef = menu;
			load.backBtn = button("bLoadBack", load.transform, "Back");
			// Three fixed save slots, named from 1 (bSlot1 to bSlot3), each with a raceField text
			// child.
			load.saveSlots = new Button[3];
			for (int i = 0; i < 3; i++) {
				load.saveSlots[i] = button("bSlot" + (i + 1), load.transform, "Slot " + (i + 1));
				text("raceField", load.saveSlots[i].transform, "Gol");
			}

			NameInputPanel names = panel("namePanel", root, false).gameObject.AddComponent<NameInputPanel>();
			menu.namePanel = (RectTransform)names.transform;
			names.mainRef = menu;
			names.nameField = obj("nameField", names.transform).AddComponent<InputField>();
			names.nickField = obj("nickField", names.transform).AddComponent<InputField>();
			names.okButton = button("bNameOK", names.transform, "OK");
			names.errorText = text("tNameError", names.transform, "Enter your name and a nickname!");
		}

		/// <summary>
		/// Creates a child under parent, sets its active state first, and returns its
		/// RectTransform, which callers store as the panel reference.
		/// </summary>
		static RectTransform panel(string name, Transform parent, bool active) {
			GameObject g = obj(name, parent);
			g.SetActive(active);
			return g.AddComponent<RectTransform>();
		}

		// a map picker: one screen per map of the settings, arrows, Go and Back, lock texts and phase buttons
		static RectTransform mapPanel(string name, string prefix, Transform root, MainMenuControler menu, int phases) {
			// Every object name takes the prefix, so the single-player and online pickers can sit
			// under the same root without clashing.
			RectTransform rt = panel(name, root, false);
			MapPanel p = rt.gameObject.AddComponent<MapPanel>();
			p.mainRef = menu;
			p.newRoomBtn = button(prefix + "Go", rt, "Go");
			p.exitButton = button(prefix + "Back", rt, "Back");
			p.arrowL = button(prefix + "Left", rt, "<");
			p.arrowR = button(prefix + "Right", rt, ">");
			p.lockTxt = text(prefix + "MapLocked", rt, "Locked: finish the races before it").gameObject;
			p.lockTxtPhase = text(prefix + "PhaseLocked", rt, "Phase locked").gameObject;
			p.phaseDescriptionTxt = text(prefix + "PhaseDescription", rt).gameObject;
			// Both lock texts start hidden.
			p.lockTxt.SetActive(false);
			p.lockTxtPhase.SetActive(false);
			obj("lineBG", rt);
			// No room buttons are made, but the field is set to an empty array.
			p.roomBtns = new GameObject[0];
			// One screen per entry in settings.mapNames, in that order: with three names this
			// makes MapScreen1 to MapScreen3, each holding a MapName text with the matching name.
			p.mapScreens = new GameObject[settings.mapNames.Count];
			for (int i = 0; i < p.mapScreens.Length; i++) {
				p.mapScreens[i] = obj(prefix + "MapScreen" + (i + 1), rt);
				text(prefix + "MapName", p.mapScreens[i].transform, settings.mapNames[i]);
			}
			p.phaseBtns = new GameObject[phases];
			for (int i = 0; i < phases; i++) {
				// Each phase button gets a selectedBG child.
				p.phaseBtns[i] = button(prefix + "Phase" + (i + 1), rt, "Phase " + (i + 1)).gameObject;
				obj("selectedBG", p.phaseBtns[i].transform);
			}
			return rt;
		}
	}
}
