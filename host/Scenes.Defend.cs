// The Defend map: the single-player map base with the victim homes (barns with their Goal and entrances), the airport
// where the escape jets wait (EscapeVehicleSpawn) beside the VictimEscapeZone, UFO bots that drop minions, the cows
// GameManagerDefend spawns, and the CanvasDefender HUD with its stats, results and continue button.
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Object = UnityEngine.Object;

namespace Zalritor.Host {
	public static partial class Scenes {
		public const string defendMap = "Defend";
		static GameObject escapeJet, ufoBot, cowVictim;

		public static void registerDefend() {
			VehicleParts parts = new VehicleParts {
				bullet = EngineHost.prefabs["Bullet"], explosion = EngineHost.prefabs["CarExplosion"],
				orb = EngineHost.prefabs["DeathOrb"], smoke = EngineHost.prefabs["SkidSmoke"]
			};
			// the rescue jet (bot type 3): a pick-up that flies away once its hold is full
			escapeJet = EngineHost.prefab("EscapeJet", g => {
				buildVehicle(g, parts, true, false);
				mgCar car = g.GetComponent<mgCar>();
				car.isPickUp = true;
				car.passengerHoldZone = obj("PassengerHoldZone", g.transform).transform;
				car.passengerHoldZone.localPosition = new Vector3(0, 1.5f, -2);
			});
			GameObject minion = EngineHost.prefab("Minion", buildMinion);
			GameObject dummy = EngineHost.prefab("TrackPlayerDummy", g => g.AddComponent<Rigidbody>());
			ufoBot = EngineHost.prefab("UFO", g => {
				buildVehicle(g, parts, true, false);
				UFO u = put<UFO>(g);
				u.useHeadlight = false;
				u.minAltitude = 30; // over a cow only this lift holds it up against the map's gravity (20): it hovers ~10 m up
				u.abductSpeed = 2; // the beam lifts a cow against the map's gravity (20)
				g.GetComponent<mgCar>().throttleCoef = 0.5f;
				u.orbyPrefab = minion;
				u.trackPlayerDummyPrefab = dummy;
				u.engineAudio = g.AddComponent<AudioSource>();
				u.beamObj = obj("Beam", g.transform);
				GameObject light = obj("BeamLight", u.beamObj.transform);
				light.AddComponent<Light>();
				light.AddComponent<VolumetricLight>();
				obj("BeamCone", u.beamObj.transform).AddComponent<MeshRenderer>();
				u.abductBeamBurst = obj("AbductBeamBurst", g.transform);
				u.abductBeamBurst.SetActive(false);
			});
			cowVictim = EngineHost.prefab("Cow", g => {
				creature(g, 100, new Vector3(1, 1.4f, 2));
				g.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation; // Victim turns it itself
				// it slides on its pushes: a frictionless material (its push comes one frame in ten, under ground friction)
				g.GetComponent<BoxCollider>().sharedMaterial = new PhysicMaterial { name = "NoFriction", dynamicFriction = 0, frictionCombine = PhysicMaterialCombine.Minimum };
				Victim v = put<Victim>(g);
				v.nickname = "Cow";
				v.speed = 30;
				v.ouchClips = new[] { new AudioClip { name = "moo" } };
			});
			// the mark a shot leaves on a barn: mgProjectile stops (and hurts the Building) only on a tag naming an impactObject
			EngineHost.prefabs["Bullet"].GetComponent<mgProjectile>().impactObjects.Add(EngineHost.prefab("BarnRoof", g => put<DeadTime>(g).LifeTime = 2));
			EngineHost.registerScene(defendMap, buildDefend);
		}

		// A body that PlayerEntity drives as an NPC: rigidbody, box, health, death orb and a voice.
		static void creature(GameObject g, float mass, Vector3 size) {
			g.AddComponent<Rigidbody>().mass = mass;
			BoxCollider box = g.AddComponent<BoxCollider>();
			box.size = size;
			box.center = new Vector3(0, size.y / 2, 0);
			put<PlayerEntity>(g).deathOrbPrefab = EngineHost.prefabs["DeathOrb"];
			g.AddComponent<AudioSource>();
		}

		static void buildMinion(GameObject g) {
			creature(g, 50, Vector3.one);
			g.GetComponent<Rigidbody>().useGravity = false; // it hovers after the player
			g.GetComponent<Rigidbody>().drag = 1;
			put<Minion>(g).ouchClips = new[] { new AudioClip { name = "squeak" } };
		}

		// The map: the player's car faces north, to the two barns, the escape zone beyond them and the airport beside it;
		// the UFOs come from the north.
		// While the map is loaded the settings' car list holds, after the map's cars, the escape jet and the UFO.
		public static void buildDefend() {
			GameObject gameObj = buildMapBase(defendMap);
			Game game = gameObj.GetComponent<Game>();
			game.assignPlayMode = PlayMode.Defend;
			game.startInEditorTestMapMode = true;
			GameObject[] mapCars = settings.carPrefabs;
			settings.carPrefabs = new[] { mapCars[0], mapCars[1], escapeJet, ufoBot };
			put<DefendCars>(gameObj).mapCars = mapCars;
			BotManager bots = gameObj.GetComponent<BotManager>();
			bots.forceCarChoiceNum = 4;
			bots.botSpawnDelay = 3;
			GameManagerDefend gmd = put<GameManagerDefend>(gameObj);
			gmd.victimPrefab = cowVictim;
			gmd.totalVictims = 6; // five more on each bigger map (ClientData.chosenMapID)
			defendHud(game);

			int n = Mathf.Clamp(Game.chosenCarNum, 1, mapCars.Length);
			GameObject player = Object.Instantiate(mapCars[n - 1], new Vector3(0, 0.2f, 0), Quaternion.identity);
			player.name = "PlayerCar";
			player.tag = "Player";
			mgCar car = player.GetComponent<mgCar>();
			car.passengerHoldZone = obj("PassengerHoldZone", player.transform).transform;
			car.passengerHoldZone.localPosition = new Vector3(0, 1.5f, -1.5f);

			victimHome("Barn1", new Vector3(-20, 0, 25), 4); // the first falls soon: the UFOs then hunt the cows
			victimHome("Barn2", new Vector3(20, 0, 25), 12);
			GameObject airport = obj("EscapeVehicleSpawn");
			airport.transform.position = new Vector3(-60, 0.3f, 90);
			put<EscapeVehicleSpawn>(airport);
			GameObject zone = obj("VictimEscapeZone");
			zone.transform.position = new Vector3(0, 3, 75);
			BoxCollider trig = zone.AddComponent<BoxCollider>();
			trig.isTrigger = true;
			trig.size = new Vector3(40, 6, 20);
			put<EscapeZoneTrigger>(zone);
		}

		// A barn (Building, victim home): its roof takes the UFOs' shots, the Goal trigger inside is where the cows are
		// safe, the Entrance marks the door they head for.
		static void victimHome(string name, Vector3 pos, int health) {
			GameObject b = obj(name);
			b.transform.position = pos;
			Building home = put<Building>(b);
			home.isVictimHome = true;
			home.health = health;
			BoxCollider roof = obj("Roof", b.transform).AddComponent<BoxCollider>();
			roof.tag = "BarnRoof";
			roof.transform.localPosition = new Vector3(0, 9, 0);
			roof.size = new Vector3(24, 2, 24);
			GameObject goal = obj("Goal", b.transform);
			goal.transform.localPosition = new Vector3(0, 2, 0);
			BoxCollider g = goal.AddComponent<BoxCollider>();
			g.isTrigger = true;
			g.size = new Vector3(14, 4, 14);
			GameObject door = obj("Entrance", b.transform);
			door.tag = "Entrance";
			door.transform.localPosition = new Vector3(0, 0, -10);
		}

		// CanvasDefender in the base HUD's place: CanvasGame's HUD (fillGameHud), the base canvas's chat, and the defend
		// texts, the stats panel and the results panel with its continue button.
		static void defendHud(Game game) {
			GameObject old = game.canvasUI;
			old.SetActive(false);
			Object.Destroy(old);
			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			CanvasDefender cd = put<CanvasDefender>(canvas);
			cd.panelDash = fillGameHud(cd);
			foreach (string n in new[] { "chatText", "chatScroll", "chatInput" }) old.transform.Find(n).SetParent(canvas.transform, false); // mgChat's
			game.canvasUI = canvas;
			Transform root = canvas.transform;
			cd.infoTxt = text("infoTxt", root);
			cd.bucksTxt = text("bucksTxt", root);
			cd.panelStats = obj("panelStats", root);
			Transform stats = cd.panelStats.transform;
			cd.numEnemiesDestroyedTxt = text("numEnemiesDestroyedTxt", stats);
			cd.numVictimsTxt = text("numVictimsTxt", stats);
			cd.numRescuedTxt = text("numRescuedTxt", stats);
			cd.numHomesTxt = text("numHomesTxt", stats);
			cd.numLifesTxt = text("numLifesTxt", stats);
			cd.numBucksTxt = text("numBucksTxt", stats);
			cd.panelStats.SetActive(false);
			cd.panelResults = obj("panelResults", root);
			Transform res = cd.panelResults.transform;
			cd.resultTxt = text("resultTxt", res);
			cd.resultEnemiesKilledTxt = text("resultEnemiesKilledTxt", res);
			cd.resultVictimsTxt = text("resultVictimsTxt", res);
			cd.resultRescuedTxt = text("resultRescuedTxt", res);
			cd.resultHomesTxt = text("resultHomesTxt", res);
			cd.resultLifesTxt = text("resultLifesTxt", res);
			cd.scoreTxt = text("scoreTxt", res);
			button("bContinue", res, "Continue").onClick.AddListener(cd.doResultsContinueBtn);
			cd.panelResults.SetActive(false);
			GameManager gm = game.GetComponent<GameManager>(); // Game.endRound shows its player results too
			gm.playerResultPrefab = arenaResultRow;
			gm.panelResults = cd.panelResults;
			gm.playerResultsParentTF = obj("playerResults", res).transform;
			gm.countdownTxt = text("countdownTxt", res);
			gm.resultsMsgTxt = text("resultsMsgTxt", res);
		}
	}

	// Gives the settings back the map's own car list when the Defend map is unloaded (the garage and the other maps
	// offer only those).
	public class DefendCars : MonoBehaviour {
		public GameObject[] mapCars;
		void OnDestroy() { Scenes.settings.carPrefabs = mapCars; }
	}
}
