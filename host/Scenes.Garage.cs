// The Garage (car choice, colours, upgrades) and Profile (avatar editor) scenes, and the Splash parts of the
// garage, map-purchase and settings jobs: the Garage and Profile tabs, the single-player canvas where the maps are
// bought, the volume sliders and the resolution caption.
using UnityEngine;
using UnityEngine.UI;
using Zalritor.UI;

namespace Zalritor.Host {
	public static partial class Scenes {
		public static void registerGarage() {
			// the car prefabs (the map's, see registerMap) as the garage shows them: a cosmetic name and a body to colour
			foreach (GameObject car in settings.carPrefabs) {
				if (car.GetComponent<Cosmetic>() == null) car.AddComponent<Cosmetic>().typeName = car.name;
				Transform body = car.transform.Find("Body");
				mgCar m = car.GetComponent<mgCar>();
				if (body == null || m == null) continue;
				MeshRenderer r = body.GetComponent<MeshRenderer>() ?? body.gameObject.AddComponent<MeshRenderer>();
				r.material = new Material((Shader)null) { name = "ColorMe" };
				setField(m, "colorRenderers", new[] { r });
			}
			EngineHost.registerScene("Profile", buildProfile);
		}

		// Splash: the Garage and Profile tabs, the single-player canvas with the map purchase, the settings controls.
		public static void buildSplashGarage(SplashUI ui, Game game) {
			Transform root = ui.transform;
			button("bGarage", ui.panel_Tabs.transform, "Garage").onClick.AddListener(() => MainMenu.s.setTab("Garage"));
			button("bProfile", ui.panel_Tabs.transform, "Profile").onClick.AddListener(() => MainMenu.s.setTab("Profile"));

			ui.bMultiplayer = button("bMultiplayer", root, "Single Player");
			ui.bSingleplayer = button("bSingleplayer", root, "Multiplayer");
			ui.bSingleplayer.gameObject.SetActive(false);
			ui.canvasSingleplayer = obj("canvasSingleplayer", root);
			Transform sp = ui.canvasSingleplayer.transform;
			BuyMapsPanel buy = obj("BuyMapsPanel", sp).AddComponent<BuyMapsPanel>();
			buy.mapSceneName = defendMap; // the acres bought are the Defend map's size (GameManagerDefend reads chosenMapID)
			buy.playerBucksTxt = text("playerBucksTxt", sp);
			buy.playerNetWorthTxt = text("playerNetWorthTxt", sp);
			buy.purchasedPanel = obj("purchasedPanel", sp);
			text("Text", buy.purchasedPanel.transform);
			buy.purchasedPanel.SetActive(false);
			int[,] maps = { { 5, 0 }, { 10, 500 }, { 15, 2000 } }; // acres, price
			for (int i = 0; i < maps.GetLength(0); i++) {
				Button b = button("bBuyMap" + maps[i, 0], buy.transform, "");
				b.gameObject.AddComponent<ButtonTextPointer>();
				BuyMapBtn m = b.gameObject.AddComponent<BuyMapBtn>();
				m.size = maps[i, 0];
				m.price = maps[i, 1];
			}
			LoadScene load = obj("LoadScene").AddComponent<LoadScene>();
			load.loadingObj = ui.loadingObj;
			load.hideObj = ui.canvasSingleplayer;
			ui.canvasSingleplayer.SetActive(false);

			ui.ResolutionD.captionText = text("Label", ui.ResolutionD.transform);
			MainMenuControler menu = Object.FindObjectOfType<MainMenuControler>(); // the main menu's settings panel
			Transform panel = menu != null && menu.settingsPanel != null ? menu.settingsPanel : root;
			Slider music = obj("musicVolume", panel).AddComponent<Slider>();
			music.value = 1;
			music.onValueChanged.AddListener(game.setMusicVol);
			Slider sfx = obj("sfxVolume", panel).AddComponent<Slider>();
			sfx.value = 1;
			sfx.onValueChanged.AddListener(game.setSfxVol);
			game.snd_music = new AudioClip { name = "music" };
		}

		// Garage: the arrows step through the cars shown at carpos, Go starts the chosen map; MainMenu (beside Game,
		// which Go calls through Game.mainMenu) draws the upgrades; the colour buttons recolour the car.
		public static void buildGarage() {
			obj("GameData").AddComponent<GameData>().settings = settings;
			GameObject cam = camera(new Vector3(0, 3, -12));
			GameObject carpos = obj("carpos");
			carpos.transform.position = new Vector3(0, 0.5f, 0);
			GameObject camTarget = obj("camTarget");
			camTarget.transform.position = new Vector3(0, 2.5f, -9);
			GarageCam gc = cam.AddComponent<GarageCam>();
			gc.targetTF = camTarget.transform;
			gc.aimAt = carpos.transform;
			GameObject floor = obj("GarageFloor");
			floor.layer = LayerMask.NameToLayer("Ground");
			BoxCollider box = floor.AddComponent<BoxCollider>();
			box.size = new Vector3(40, 1, 40);
			box.center = new Vector3(0, -0.5f, 0);

			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			GarageUI ui = canvas.AddComponent<GarageUI>();
			ui.loadingObj = obj("loadingObj", canvas.transform);
			text("Text", ui.loadingObj.transform, "Loading...");
			ui.loadingObj.SetActive(false);
			button("bBack", canvas.transform, "Back").onClick.AddListener(ui.exitToLobby);
			GameObject colors = obj("panel_colors", canvas.transform);
			Color[] choices = { Color.red, Color.blue, Color.green, Color.yellow, Color.white, Color.black };
			for (int i = 1; i <= choices.Length; i++) button("uiColorBtn" + i, colors.transform, "Colour " + i).gameObject.AddComponent<uiColorBtn>().colorID = i;

			GameObject photon = obj("Photon");
			Game game = photon.AddComponent<Game>();
			game.canvasUI = canvas;
			MainMenu menu = photon.AddComponent<MainMenu>();
			menu._carColorChoices = choices;
			menu.statsDots = new Texture[Game.maxUpgradeLevelPerStat + 1];
			for (int i = 0; i < menu.statsDots.Length; i++) menu.statsDots[i] = texture("statsDots" + i);
			menu.statsBtnMinusNorm = menu.statsBtnMinusOV = texture("minus");
			menu.statsBtnPlusNorm = menu.statsBtnPlusOV = texture("plus");
			menu.statsDotsDim = new Vector2(200, 20);
			menu.statsDotsYspace = 30;
			menu.minusBtnPos = new Vector2(40, 0);

			GameObject left = clickable("btn_garage_ArrowLeft", new Vector3(-3, 1, 0));
			GameObject right = clickable("btn_garage_ArrowRight", new Vector3(3, 1, 0));
			foreach (GameObject arrow in new[] { left, right }) {
				Component a = add(arrow, "btn_garage_Arrow2");
				setField(a, "arrowDir", arrow == left ? -1 : 1);
				setField(a, "arrayOrder", new int[0]); // the cars in their prefab order
				setField(a, "btnTexture", texture("arrow"));
				setField(a, "btnTextureOV", texture("arrowOver"));
			}
			goButton(left, right, colors, ui.loadingObj);
		}

		// Profile: the avatar editor (MTAvatar) and Go back to Splash.
		public static void buildProfile() {
			obj("GameData").AddComponent<GameData>().settings = settings;
			camera(new Vector3(0, 1.5f, -4));
			obj("Photon").AddComponent<Game>();
			GameObject avatar = obj("Avatar");
			avatar.AddComponent<MTAvatar>().bgPanel = texture("bgPanel");
			GameObject img = obj("LoadingImg");
			img.AddComponent<MeshRenderer>().enabled = false;
			goButton(clickable("arrowLeft", new Vector3(-3, 1, 0)), clickable("arrowRight", new Vector3(3, 1, 0)), avatar, null);
		}

		static void goButton(GameObject left, GameObject right, GameObject hide, GameObject loading) {
			Component go = add(clickable("btn_garage_Go", new Vector3(0, -1, 0)), "btn_garage_Go");
			setField(go, "customSkin", new GUISkin());
			setField(go, "btnTexture", texture("go"));
			setField(go, "btnTextureOV", texture("goOver"));
			setField(go, "btnTextureLocked", texture("goLocked"));
			setField(go, "leftArrow", left);
			setField(go, "rightArrow", right);
			setField(go, "hideOnClick", hide);
			setField(go, "loadingObj", loading);
		}

		// a 3D button: clicked through OnMouseUp on its collider, its texture swapped on its renderer
		static GameObject clickable(string name, Vector3 pos) {
			GameObject g = obj(name);
			g.transform.position = pos;
			g.AddComponent<MeshRenderer>().material = new Material((Shader)null) { name = name };
			g.AddComponent<BoxCollider>();
			return g;
		}

		static Texture2D texture(string name) {
			return new Texture2D(32, 32) { name = name };
		}
	}
}
