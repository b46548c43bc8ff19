// The race map (Race): the circuit's path points (Paths), the stoplight, the start and finish prefabs with the finish box,
// the race HUD (CanvasRace), the shared results panel and the pause menu; Game runs GameManagerRace. Cars, bots and debris come from Scenes.Map.
using System;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Object = UnityEngine.Object;

namespace Zalritor.Host {
	public static partial class Scenes {
		public const string raceMap = "Race";
		internal const float trackRadius = 60;
		internal const int trackPoints = 32, trackOverrun = 4;
		static GameObject raceStart, raceFinish, raceResultRow, racePlayer;

		public static void registerRace() {
			raceStart = EngineHost.prefab("RaceStart", null);
			raceFinish = EngineHost.prefab("RaceFinish", g => {
				GameObject box = obj("FinishBox", g.transform);
				BoxCollider trig = box.AddComponent<BoxCollider>();
				trig.isTrigger = true;
				trig.size = new Vector3(40, 10, 4);
				put<FinishBox>(box);
			});
			raceResultRow = EngineHost.prefab("RaceResultRow", g => {
				g.AddComponent<Image>();
				obj("Image_Flag", g.transform).AddComponent<Image>();
				foreach (string n in new[] { "Text_Rank", "Text_Name", "Text_Kills", "Text_XP", "Text_XPTotal", "Text_Level" }) text(n, g.transform);
			});
			// the room's player object: PhotonNetwork.Instantiate makes it, and its Player brings the chosen car
			racePlayer = EngineHost.prefab("RacePlayer", g => {
				g.AddComponent<Player>();
				put<mgNetPlayer>(g);
			});
			EngineHost.registerScene(raceMap, buildRace);
		}

		// A circuit point: the oval's points in driving order, a few past the line so that bots drive through the finish box.
		public static Vector3 trackPoint(int i) {
			double a = 2 * Math.PI * i / trackPoints;
			return new Vector3((float)(trackRadius * Math.Sin(a)), 0, (float)(-trackRadius * Math.Cos(a)));
		}

		public static void buildRace() {
			mapViewAndGround(new Vector3(0, 10, -90));

			GameObject canvas = raceHud();
			CanvasRace hud = canvas.GetComponent<CanvasRace>();

			GameObject gameObj = obj("Game");
			Game game = put<Game>(gameObj);
			game.isPlayLevel = true;
			game.assignPlayMode = PlayMode.Race;
			game.assignArenaMode = ArenaMode.TeamDeathMatch; // no flags on the team panels
			game.canvasUI = canvas;
			game.nameTextPrefab = mapPrefabs.nameText;
			game.playerResetEnabled = true;
			GameManagerRace gm = put<GameManagerRace>(gameObj);
			gameObj.AddComponent<PhotonView>(); // its RPCs (roomNicknames_updateForLobby)
			gm.customSkin = new GUISkin();
			gm.playerPrefab = racePlayer;
			gm.raceStartObj = raceStart;
			gm.raceFinishObj = raceFinish;
			gm.lineUpDistSep = 6;
			gm.numBotLookAheadPathPoints = 3;
			gm.baseBotSpeedCoef = 0.2f;   // BotBrain makes a race bot's throttleCoef 1.2 x speedCoef (this car's own is 0.1)
			gm.botSpeedSeparation = 0.04f;
			gm.playerResultPrefab = raceResultRow;
			gm.panelResults = hud.panelResults;
			gm.playerResultsParentTF = obj("playerResults", hud.panelResults.transform).transform;
			gm.countdownTxt = text("countdownTxt", hud.panelResults.transform);
			gm.resultsMsgTxt = text("resultsMsgTxt", hud.panelResults.transform);
			put<CarManager>(gameObj).carPrefabs = vacantCars;
			BotManager bots = put<BotManager>(gameObj);
			bots.botSpawnDelay = 0;
			bots.forceCarChoiceNum = 1;
			debrisAndChat(gameObj, canvas);
			pauseMenu(); // the race's MENU opens it

			// the road generator lays the path points when the map wakes (RoadPave); here the oval does
			GameObject paths = obj("Paths");
			put<Paths>(paths);
			paths.AddComponent<RaceTrack>();

			GameObject light = obj("Stoplight");
			light.transform.position = trackPoint(0) + new Vector3(0, 6, 0);
			Stoplight sl = put<Stoplight>(light);
			sl.countTime = 1;
			sl.redLight = obj("red", light.transform).AddComponent<Light>();
			sl.yellowLight = obj("yellow", light.transform).AddComponent<Light>();
			sl.greenLight = obj("green", light.transform).AddComponent<Light>();
			foreach (string s in new[] { "snd_ignition", "snd_Count", "snd_Go", "snd_Gunshot" }) setField(sl, s, s);
			gm.stoplight = sl;

			// single player: the garage's car waits one row behind the line (online, the room's player brings it)
			if (Game.isSinglePlayer || !PhotonNetwork.connected) {
				int n = Mathf.Clamp(Game.chosenCarNum, 1, settings.carPrefabs.Length);
				Quaternion facing = Quaternion.LookRotation(Vector3.right);
				GameObject player = Object.Instantiate(settings.carPrefabs[n - 1], trackPoint(0) - Vector3.right * gm.lineUpDistSep + Vector3.up * 0.2f, facing);
				player.name = "PlayerCar";
				player.tag = "Player";
			}
		}

		// CanvasRace: CanvasGame's HUD (fillGameHud), the race's info and bucks texts, and the results panel with its rows
		// and the MENU button back to Splash.
		static GameObject raceHud() {
			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			CanvasRace cr = put<CanvasRace>(canvas);
			cr.panelDash = fillGameHud(cr);
			Transform root = canvas.transform;
			cr.infoTxt = text("infoTxt", root);
			cr.bucksTxt = text("bucksTxt", root);
			cr.panelStats = obj("panelStats", root);
			cr.numBucksTxt = text("numBucksTxt", cr.panelStats.transform);

			cr.panelResults = obj("panelResults", root);
			button("bMenu", cr.panelResults.transform, "MENU").onClick.AddListener(cr.doResultsContinueBtn);
			cr.panelResults.SetActive(false);
			return canvas;
		}
	}

	// Stands in for the road generator's path markers (RoadPave adds them to Paths as the map is made): the oval's points.
	public class RaceTrack : MonoBehaviour {
		void Awake() {
			for (int i = 0; i <= Scenes.trackPoints + Scenes.trackOverrun; i++) {
				Vector3 p = Scenes.trackPoint(i);
				Paths.s.addPoint(p, Quaternion.LookRotation(Scenes.trackPoint(i + 1) - p));
			}
		}
	}
}
