// The online arena maps: "Arena" (capture the flag, with the pause menu) and "Deathmatch" (team deathmatch, with the pause
// screen). Both are Scenes.Map's base (Game, managers, HUD, bases, bot spawns) with the bases' slots, the flags, the results
// panel and the room's player prefab (NetPlayer: Player, mgNetPlayer, HackOff, HackOffSpeed) that GameManager instantiates.
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Zalritor.Host {
	public static partial class Scenes {
		public const string arenaMap = "Arena", deathmatchMap = "Deathmatch";
		static GameObject arenaResultRow, flagIconBlue, flagIconRed;

		public static void registerArena() {
			arenaResultRow = EngineHost.prefab("ArenaResultRow", g => {
				g.AddComponent<Image>();
				obj("Image_Flag", g.transform).AddComponent<Image>();
				foreach (string n in new[] { "Text_Rank", "Text_Name", "Text_Kills", "Text_XP", "Text_XPTotal", "Text_Level" }) text(n, g.transform);
			});
			flagIconBlue = EngineHost.prefab("FlagIconBlue", g => g.AddComponent<Image>());
			flagIconRed = EngineHost.prefab("FlagIconRed", g => g.AddComponent<Image>());
			EngineHost.registerScene(arenaMap, () => buildArena(arenaMap, ArenaMode.CaptureTheFlag));
			EngineHost.registerScene(deathmatchMap, () => buildArena(deathmatchMap, ArenaMode.TeamDeathMatch));
		}

		// The room's player: GameManager.startClient instantiates it through PhotonNetwork; Player.init brings in its vehicle.
		static void buildNetPlayer(GameObject g) {
			put<Player>(g);
			put<mgNetPlayer>(g);
			put<HackOff>(g);
			put<HackOffSpeed>(g);
		}

		public static void buildArena(string name, ArenaMode mode) {
			GameObject gameObj = buildMapBase(name);
			Game game = gameObj.GetComponent<Game>();
			game.assignArenaMode = mode;
			game.hasGarage = false; // without a garage visit the team picks the vehicle (blue: car, red: jet)
			GameManager gm = gameObj.GetComponent<GameManager>();
			GameObject canvas = game.canvasUI;
			CanvasGame cg = canvas.GetComponent<CanvasGame>();
			cg.flagIconBluePrefab = flagIconBlue;
			cg.flagIconRedPrefab = flagIconRed;

			// the bases' slots: the master draws a slot number per team into the room (GameManager.doStart), every client
			// moves the bases there (startGame); the team spawns travel with their bases
			GameObject slots = obj("basePos");
			Vector3[] blue = { new Vector3(0, 0, 60), new Vector3(0, 0, 80) };
			foreach (string team in new[] { "blue", "red" }) {
				GameObject b = GameObject.Find("BaseTeam-" + team);
				for (int i = 0; i < blue.Length; i++) {
					GameObject slot = obj("BaseTeam-" + team + "-pos" + (i + 1), slots.transform);
					slot.transform.position = team == "blue" ? blue[i] : -blue[i];
					slot.transform.rotation = Quaternion.LookRotation(-slot.transform.position.normalized);
				}
				b.transform.position = team == "blue" ? blue[0] : -blue[0];
				b.transform.rotation = Quaternion.LookRotation(-b.transform.position.normalized);
				b.transform.Find("AirCraftCarrier").localPosition = new Vector3(0, 0, -150);
				Transform spawn = GameObject.Find("spawnPos_" + team).transform;
				spawn.SetParent(b.transform, false);
				spawn.localPosition = new Vector3(0, 0.3f, 12);
				spawn.localRotation = Quaternion.identity;
				setField(put(obj("Basetag", b.transform), "Basetag"), "icon", tex("base-" + team, 22, 22));
				if (mode == ArenaMode.CaptureTheFlag) flag(b.transform, team);
			}

			// results: a row per player, the round's message and the countdown to the next round
			gm.panelResults = obj("panelResults", canvas.transform);
			gm.playerResultsParentTF = obj("playerResults", gm.panelResults.transform).transform;
			gm.countdownTxt = text("countdownTxt", gm.panelResults.transform);
			gm.resultsMsgTxt = text("resultsMsgTxt", gm.panelResults.transform);
			gm.playerResultPrefab = arenaResultRow;
			gm.panelResults.SetActive(false);
			GameObject instructions = obj("InstructionsPanel", canvas.transform);
			instructions.AddComponent<RectTransform>();
			text("Text", instructions.transform, mode == ArenaMode.CaptureTheFlag ? "Bring the enemy flag to your base!" : "Destroy the enemy team!");
			put<InstructionsPanel>(instructions);

			if (mode == ArenaMode.CaptureTheFlag) pauseMenu();
			else pauseScreen(canvas.transform);
		}

		// A team's flag at its base: the trigger a car grabs, the cloth (its renderer's colour), the trail, the far-away icon.
		static void flag(Transform teamBase, string team) {
			GameObject f = obj("flag-" + team, teamBase);
			f.transform.localPosition = new Vector3(0, 2, 0);
			Flag fl = put<Flag>(f);
			fl.teamName = team == "blue" ? TeamName.Blue : TeamName.Red;
			BoxCollider trig = f.AddComponent<BoxCollider>();
			trig.isTrigger = true;
			trig.size = new Vector3(4, 6, 4);
			GameObject cloth = obj("Cloth", f.transform);
			cloth.AddComponent<Cloth>();
			cloth.AddComponent<MeshRenderer>().material = new Material((Shader)null) { name = "flag-" + team, color = team == "blue" ? Color.blue : Color.red };
			obj("Trail", f.transform).AddComponent<TrailRenderer>();
			setField(put(f, "Flagtag"), "icon", tex("flag-" + team, 22, 22));
		}

		// The IMGUI pause menu (Esc): textures for its items, laid out from their sizes at 3/4 scale; on the 1920x1080 screen
		// resume is at mouse (150,695), graphics (the chat toggle) at (150,650), to lobby at (150,605), report at (150,541).
		static void pauseMenu() {
			GameObject g = obj("PauseMenu");
			g.AddComponent<AudioSource>();
			Component pm = put(g, "PauseMenu"); // internal to the game
			setField(pm, "hudSkin", new GUISkin());
			setField(pm, "menuBackground", tex("menuBackground", 300, 400));
			setField(pm, "windowBackground", tex("windowBackground", 500, 400));
			foreach (string item in new[] { "playGame", "resume", "toLobby", "report", "options", "graphics" }) {
				setField(pm, item, tex(item, 200, 40));
				setField(pm, item + "Over", tex(item + "Over", 200, 40));
			}
			foreach (string t in new[] { "greenBar", "checkOn", "checkOff", "whiteMarker" }) setField(pm, t, tex(t, 14, 14));
		}

		// The uGUI pause screen (Esc): its panel with Resume and Lobby, wired as the scene's persistent listeners were.
		static void pauseScreen(Transform canvas) {
			PauseScreen ps = put<PauseScreen>(obj("PauseScreen", canvas));
			ps.bgImg = ps.gameObject.AddComponent<Image>();
			ps.bgImg.enabled = false;
			ps.pausePanel = obj("pausePanel", canvas);
			button("bResume", ps.pausePanel.transform, "Resume").onClick.AddListener(() => ps.setVisible(false));
			button("bLobby", ps.pausePanel.transform, "Lobby").onClick.AddListener(ps.gotoLobby);
			ps.pausePanel.SetActive(false);
		}

		// `remote NICK TEAM`: another player's client joins the room, sets its properties as GameManager.startClient does
		// and instantiates its player at its team's spawn (its vehicle by team, as without a garage)
		public static void remotePlayer(string nick, string team) {
			ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
			props.Add("teamName", team);
			foreach (string k in new[] { "xpEarned", "killsWon", "flagsWon", "xp", "drivingCarID", "isBot" }) props.Add(k, "0");
			props.Add("login", nick.ToLowerInvariant());
			props.Add("nickname", nick);
			props.Add("upgrades", "0.0.0.0.0.0.0.");
			props.Add("chosenCarNum", team == "blue" ? "1" : "2");
			GameObject spawn = GameObject.Find("spawnPos_" + team);
			Transform at = spawn ? spawn.transform : Camera.main.transform;
			PhotonNetwork.addRemotePlayer(nick, props, Game.s.gameManager.playerPrefab.name, at.position, at.rotation);
		}

		static Texture2D tex(string name, int w, int h) { return new Texture2D(w, h) { name = name }; }
	}
}
