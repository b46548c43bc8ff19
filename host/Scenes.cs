// The scenes and prefabs the game loads, built as Unity's scene files would hold them: only the objects, names,
// tags and inspector fields the game's code finds or uses unchecked, with blank placeholders for art.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalritor.Host {
	public static partial class Scenes {
		/// <summary>
		/// Shared by every scene builder (buildSplash hands it to GameData and reads mapNames from
		/// it), so registerAll must set it before any scene is built.
		/// </summary>
		public static GameSettings settings;

		// The GameSettings asset: its defaults, then the `field = value` lines of GameSettings.data.
		public static GameSettings loadSettings(string path) {
			GameSettings s = new GameSettings(); // the engine stand-in has no ScriptableObject.CreateInstance (the game never calls it)
			s.name = "GameSettings";
			// Each line is trimmed, and blank lines, '#' lines and lines without '=' are skipped.
			// The split is at the first '=', so a value may itself contain '='. For example, "
			// speed = 1.5 " becomes the name "speed" and the text "1.5", which setField converts
			// to the member's type. An unknown name or a bad number throws and stops the load.
			foreach (string raw in File.ReadAllLines(path)) {
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.Length == 0 || line[0] == '#' || eq < 0) continue;
				setField(s, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
			}
			return s;
		}

		public static void registerAll(GameSettings gameSettings) {
			settings = gameSettings;
			// Any carPrefabs value read from the data file is replaced here with an empty array.
			settings.carPrefabs = new GameObject[0];
			EngineHost.registerScene("Preload", buildPreload);
			EngineHost.registerScene("Splash", buildSplash);
			EngineHost.registerScene("Garage", buildGarage); // the game's build order: Preload 0, Splash 1, Garage 2, then the maps
			// Builders look prefabs up by name in EngineHost.prefabs, for example registerSoccer's
			// "Bullet". Moving a register call ahead of the one that adds a prefab it reads can
			// make that lookup fail.
			registerPrefabs();
			registerMap();
			registerWorld();
			registerSoccer();
			registerVoxel();
			registerRace();
			registerArena();
			registerGarage();
			registerDefend();
		}

		public static void registerPrefabs() {
			// Each prefab is built once. The splash's roomBtnPrefab and leaderBtnPrefab point at
			// these two.
			EngineHost.prefab("RoomBtn", g => {
				g.AddComponent<Image>();
				g.AddComponent<Button>();
				foreach (string n in new[] { "Text_Room", "Text_Players", "Text_Map", "Text_Mode" }) text(n, g.transform);
			});
			EngineHost.prefab("LeaderBtn", g => {
				obj("Image_Flag", g.transform).AddComponent<Image>();
				foreach (string n in new[] { "Text_Rank", "Text_Name", "Text_XP", "Text_Level" }) text(n, g.transform);
			});
		}

		// Preload: the camera orbits Mars (mgMarsCamOrbit) until the logo shows, then Preload loads Splash.
		public static void buildPreload() {
			GameObject mars = obj("Mars");
			GameObject logo = obj("LogoIntro");
			GameObject cam = camera(new Vector3(1000, 0, -100));
			// Both components are added by class name and filled by reflection through add and
			// setField, which also reach non-public fields. The "Splash" value must match the
			// scene name registered in registerAll.
			Component orbit = add(cam, "mgMarsCamOrbit");
			setField(orbit, "mars", mars);
			Component preload = add(cam, "Zalritor.Preload");
			setField(preload, "runAutomatically", true);
			setField(preload, "preloadLevelName", "Splash");
			setField(preload, "logoIntro", logo);
			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			text("Text_LoadProg", canvas.transform);
		}

		// Splash: the lobby. Game, GameData, the login form (phpLogin on "Photon"), the player panel, tabs and lobby chat.
		public static void buildSplash() {
			camera(Vector3.zero).AddComponent<ForceNativeScreenRes>();
			// buildSplashSoccerCow also runs this method, so each splash build adds its own
			// GameData carrying the same settings.
			obj("GameData").AddComponent<GameData>().settings = settings;
			GameObject gameObj = obj("Game");
			Game game = gameObj.AddComponent<Game>();
			mgChat chat = gameObj.AddComponent<mgChat>();

			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			SplashUI ui = canvas.AddComponent<SplashUI>();
			game.canvasUI = canvas;
			Transform root = canvas.transform;

			ui.panel_PlayerInfo = obj("panel_PlayerInfo", root);
			Transform info = ui.panel_PlayerInfo.transform;
			ui.tNickname = text("tNickname", info);
			ui.tLevel = text("tLevel", info);
			ui.tXP = text("tXP", info);
			ui.tNeed = text("tNeed", info);
			ui.tRank = text("tRank", info);
			ui.countryFlagDisplay = obj("countryFlagDisplay", info);
			ui.countryFlagDisplay.AddComponent<Image>();
			ui.bEditNickname = button("bEditNickname", info, "Edit");
			ui.inputField_NewNickname = obj("inputField_NewNickname", info);
			ui.inputField_NewNickname.AddComponent<InputField>();

			ui.panel_Tabs = obj("panel_Tabs", root);
			ui.bLobby = button("bLobby", ui.panel_Tabs.transform, "Lobby");
			ui.bFind = button("bFind", ui.panel_Tabs.transform, "Find");
			ui.bLeaders = button("bLeaders", ui.panel_Tabs.transform, "Leaders");
			ui.bNews = button("bNews", ui.panel_Tabs.transform, "News");
			// This relies on button() naming its label child "Text".
			ui.tabTextColor = ui.bLobby.transform.Find("Text").GetComponent<Text>();

			ui.panel_RoomListing = obj("panel_RoomListing", root);
			ui.roomBtnsParentTF = obj("roomBtns", ui.panel_RoomListing.transform).transform;
			ui.roomBtnPrefab = EngineHost.prefabs["RoomBtn"];
			ui.panel_leaders = obj("panel_leaders", root);
			ui.leaderBtnsParentTF = obj("leaderBtns", ui.panel_leaders.transform).transform;
			ui.leaderBtnPrefab = EngineHost.prefabs["LeaderBtn"];
			ui.panel_news = obj("panel_news", root);
			ui.newsText = text("newsText", ui.panel_news.transform);
			ui.panel_createRoom = obj("panel_createRoom", root);
			for (int i = 0; i < settings.mapNames.Count; i++) {
				// The copy gives each listener its own index. With three map names, bMap0..bMap2
				// call createRoom(0), createRoom(1) and createRoom(2). Capturing i instead would
				// make every button see its final value, mapNames.Count.
				int mapIndex = i;
				button("bMap" + i, ui.panel_createRoom.transform, settings.mapNames[i]).onClick.AddListener(() => ui.createRoom(mapIndex));
			}

			ui.tVersion = text("tVersion", root);
			ui.tLobbyNicknames = text("tLobbyNicknames", root);
			ui.playersRoomsTxt = text("playersRoomsTxt", root);
			ui.bBack = button("bBack", root, "Back");
			ui.bQuit = button("bQuit", root, "Quit");
			ui.bFullscreen = button("bFullscreen", root, "Fullscreen");
			ui.ResolutionD = obj("ResolutionD", root).AddComponent<Dropdown>();
			ui.loadingObj = obj("loadingObj", root);
			text("Text", ui.loadingObj.transform, "Loading...");
			// The label child is made first, then the whole object is hidden.
			ui.loadingObj.SetActive(false);

			// the nickname editor, wired as the scene's persistent listeners were
			InputField nickField = ui.inputField_NewNickname.GetComponent<InputField>();
			// The edit button hides itself and shows the input field in its place.
			ui.bEditNickname.onClick.AddListener(() => {
				ui.inputField_NewNickname.SetActive(true);
				ui.bEditNickname.gameObject.SetActive(false);
			});
			nickField.onValueChanged.AddListener(s => ui.newNicknameFieldOnChange());
			nickField.onEndEdit.AddListener(s => ui.submitNickname());

			chat.chatText = text("chatText", root);
			chat.scrollRect = obj("chatScroll", root).AddComponent<ScrollRect>();
			chat.scrollRect.verticalScrollbar = obj("chatScrollbar", chat.scrollRect.transform).AddComponent<Scrollbar>();
			chat.inputField = obj("chatInput", root).AddComponent<InputField>();

			obj("EventSystem").AddComponent<EventSystem>();
			GameObject photon = obj("Photon");
			photon.AddComponent<phpLogin>();
			photon.AddComponent<MainMenu>();
			obj("CountryDetection").AddComponent<CountryDetection>();
			// These run last because they take ui and game after all of the splash's fields are
			// set.
			buildMainMenu();
			buildSplashGarage(ui, game);
		}

		// ---- building blocks ----

		public static GameObject obj(string name, Transform parent = null) {
			GameObject g = new GameObject(name);
			// Passing false keeps the local transform, so a child starts at its parent's origin
			// until its localPosition is set.
			if (parent != null) g.transform.SetParent(parent, false);
			return g;
		}

		static GameObject camera(Vector3 pos) {
			GameObject cam = obj("Main Camera");
			// The MainCamera tag is what Camera.main looks for, and buildSoccerCow reaches its
			// infoTxt child through Camera.main.
			cam.tag = "MainCamera";
			cam.transform.position = pos;
			cam.AddComponent<Camera>();
			return cam;
		}

		public static Text text(string name, Transform parent, string value = "") {
			Text t = obj(name, parent).AddComponent<Text>();
			t.text = value;
			return t;
		}

		public static Button button(string name, Transform parent, string label) {
			GameObject g = obj(name, parent);
			g.AddComponent<Image>();
			Button b = g.AddComponent<Button>();
			// The label lives on a child named "Text", which is the name buildSplash finds for
			// tabTextColor.
			text("Text", g.transform, label);
			return b;
		}

		// A component by class name (the game's internal classes too: Preload, mgMarsCamOrbit).
		public static Component add(GameObject g, string typeName) {
			Type t = findType(typeName);
			// An unknown class fails loudly here rather than leaving the scene without the
			// component.
			if (t == null) throw new ArgumentException("no component class " + typeName);
			return g.AddComponent(t);
		}

		public static Type findType(string name) {
			// First pass: an exact full name, then the same name under "Zalritor.", in three known
			// assemblies. So "mgMarsCamOrbit" is tried as a global type and then as
			// Zalritor.mgMarsCamOrbit. Only Component types are accepted.
			foreach (Assembly a in new[] { typeof(Game).Assembly, typeof(GameObject).Assembly, typeof(PhotonNetwork).Assembly }) {
				Type t = a.GetType(name) ?? a.GetType("Zalritor." + name);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			// Fallback: the first Component in any loaded assembly whose simple name matches wins.
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in safeTypes(a))
					if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
			return null;
		}

		static Type[] safeTypes(Assembly a) {
			// When some types cannot load, GetTypes throws, and the exception's Types array holds
			// nulls for those types. Keeping only the non-null entries lets the scan go on.
			try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
		}

		// Sets a field or property as the inspector would; a string value is converted to the member's type.
		public static void setField(object target, string name, object value) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo f = target.GetType().GetField(name, flags);
			// A field wins over a property of the same name, and a property is used only if it can
			// be written; otherwise the call throws.
			PropertyInfo p = f == null ? target.GetType().GetProperty(name, flags) : null;
			if (f == null && (p == null || !p.CanWrite)) throw new ArgumentException(target.GetType().Name + " has no field " + name);
			Type type = f != null ? f.FieldType : p.PropertyType;
			// Only string values are converted. Any other value is stored as given and must
			// already fit the member's type.
			object v = value is string ? convert((string)value, type) : value;
			if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
		}

		public static object convert(string s, Type type) {
			// Numbers are parsed with the invariant culture, so "1.5" reads the same under any
			// system locale. Enum names are matched case-insensitively.
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) return s;
			if (type == typeof(int)) return int.Parse(s, inv);
			if (type == typeof(float)) return float.Parse(s, inv);
			if (type == typeof(double)) return double.Parse(s, inv);
			if (type == typeof(bool)) return bool.Parse(s);
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type == typeof(Vector3) || type == typeof(Vector2)) {
				float[] c = Array.ConvertAll(s.Split(','), x => float.Parse(x, inv));
				if (type == typeof(Vector2)) return new Vector2(c[0], c[1]);
				// Missing components become zero: "1,2" read as a Vector3 gives (1, 2, 0). A
				// Vector2 takes the first two components.
				return new Vector3(c[0], c[1], c.Length > 2 ? c[2] : 0);
			}
			if (type.IsArray) {
				Type e = type.GetElementType();
				// Each element is converted by a recursive call, so the element type needs its own
				// case. "1,2,3;4,5,6" gives two Vector3 values, and an empty string gives an empty
				// array.
				string[] parts = s.Length == 0 ? new string[0] : s.Split(e == typeof(Vector3) || e == typeof(Vector2) ? ';' : ','); // vectors: "x,y,z;x,y,z"
				Array a = Array.CreateInstance(type.GetElementType(), parts.Length);
				for (int i = 0; i < parts.Length; i++) a.SetValue(convert(parts[i].Trim(), type.GetElementType()), i);
				return a;
			}
			// The string is split on commas and each piece is trimmed. An empty string gives a
			// list holding one empty string.
			if (type == typeof(List<string>)) return new List<string>(Array.ConvertAll(s.Split(','), x => x.Trim()));
			if (typeof(UnityEngine.Object).IsAssignableFrom(type)) {
				// Assets that are neither components nor GameObjects are made fresh and blank,
				// carrying only the given name.
				if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(UnityEngine.Object)) {
					UnityEngine.Object asset = type == typeof(Material) ? new Material((Shader)null) // a blank asset (clip, texture, material) of that name
						: (UnityEngine.Object)Activator.CreateInstance(type, true);
					asset.name = s;
					return asset;
				}
				// Objects in the scene are found first, then prefabs of that name. Any other
				// component type comes from GetComponent, which yields null when the object lacks
				// it.
				GameObject g = Commands.named(s);
				if (g == null) EngineHost.prefabs.TryGetValue(s, out g); // a prefab asset, as the inspector may hold
				if (g == null) throw new ArgumentException("no object named " + s);
				if (type == typeof(GameObject)) return g;
				if (type == typeof(Transform)) return g.transform;
				return g.GetComponent(type);
			}
			// Anything else, such as Color or List<int>, cannot be set from text.
			throw new ArgumentException("cannot set a " + type.Name + " from text");
		}
	}
}
