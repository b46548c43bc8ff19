// The single-player map (Farm) and the prefabs every map shares: the car and the jet with wheels and gun, the vacant
// cars, projectile, explosions, debris and orbs. buildMapBase builds what every mode's map holds, for the modes to extend.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;
using Object = UnityEngine.Object;

namespace Zalritor.Host {
	public static partial class Scenes {
		public const string singlePlayerMap = "Farm";

		public static void registerMap() {
			GameObject skidChunk = EngineHost.prefab("SkidChunk", g => {
				g.layer = LayerMask.NameToLayer("Debri");
				g.AddComponent<Rigidbody>();
				g.AddComponent<BoxCollider>();
			});
			GameObject smoke = EngineHost.prefab("SkidSmoke", g => g.AddComponent<ParticleSystem>());
			GameObject blastFX = EngineHost.prefab("HitBlast", g => put<Explosion>(g).debriScale = 1);
			GameObject carBlast = EngineHost.prefab("CarExplosion", g => {
				Explosion e = put<Explosion>(g);
				e.radius = 15;
				e.force = 30000;
			});
			GameObject orb = EngineHost.prefab("DeathOrb", g => {
				put<Orb>(g);
				g.AddComponent<SphereCollider>().isTrigger = true; // a car that reaches it sucks it in
			});
			GameObject nameText = EngineHost.prefab("NameText", g => g.AddComponent<Text>());
			GameObject[] teamBlasts = { EngineHost.prefab("DamageBlastBlue", null), EngineHost.prefab("DamageBlastRed", null) };
			GameObject bullet = EngineHost.prefab("Bullet", g => {
				mgProjectile p = put<mgProjectile>(g);
				p.speed = 300;
				p.life = 3;
				p.damage = 2;
				p.explodeDistThresh = 1;
				p.areaDmgDist = 2;
				projectileFX(p, blastFX, teamBlasts);
			});
			// the catapult's mine: a bot Player of the client's team on its own entity, that blows up near an enemy
			GameObject mine = EngineHost.prefab("Mine", g => {
				g.AddComponent<Rigidbody>().mass = 2;
				g.AddComponent<SphereCollider>().radius = 0.5f;
				put<PlayerEntity>(g);
				put<Player>(g);
				put<BotBrain>(g).enabled = false; // mgProjectile.fire reads a bot's bulletVelocityCoef
				mgProjectile p = put<mgProjectile>(g);
				p.speed = 0;
				p.life = 20;
				p.explodeDistThresh = 10;
				projectileFX(p, blastFX, teamBlasts);
				put<ExplosiveMine>(g).explosionObj = carBlast;
			});
			VehicleParts parts = new VehicleParts { bullet = bullet, explosion = carBlast, orb = orb, smoke = smoke, mine = mine };
			settings.carPrefabs = new[] {
				EngineHost.prefab("Car", g => buildVehicle(g, parts, false, false)),
				EngineHost.prefab("Jet", g => buildVehicle(g, parts, true, false))
			};
			vacantCars = new[] {
				EngineHost.prefab("PickupCar", g => buildVehicle(g, parts, false, true)),
				EngineHost.prefab("PickupJet", g => buildVehicle(g, parts, true, true))
			};
			mapPrefabs = new MapPrefabs { skidChunk = skidChunk, nameText = nameText, player = EngineHost.prefab("NetPlayer", buildNetPlayer) };
			EngineHost.registerScene(singlePlayerMap, buildFarm);
		}

		public class VehicleParts { public GameObject bullet, explosion, orb, smoke, mine; }
		public class MapPrefabs { public GameObject skidChunk, nameText, player; }
		public static GameObject[] vacantCars;
		public static MapPrefabs mapPrefabs;

		// The single-player test map: Game.Start finds the vehicle tagged Player (the garage's choice) and starts the match;
		// the bots come in from the red spawn, two vacant cars wait beside the road.
		public static void buildFarm() {
			buildMapBase(singlePlayerMap).GetComponent<Game>().startInEditorTestMapMode = true;
			int n = Mathf.Clamp(Game.chosenCarNum, 1, settings.carPrefabs.Length);
			GameObject player = Object.Instantiate(settings.carPrefabs[n - 1], new Vector3(0, 0.2f, -60), Quaternion.identity);
			player.name = "PlayerCar";
			player.tag = "Player";
			spawnCar(1, "car", new Vector3(-20, 0.2f, -60));
			spawnCar(2, "jet", new Vector3(20, 0.2f, -60));
			hazard(put<DeathCol>(obj("DeathZone")), new Vector3(-100, 1.5f, 0));
			hazard(put<KillOnContact>(obj("KillZone")), new Vector3(-140, 1.5f, 0));
		}

		// a wall across the road that acts on what touches it
		static void hazard(Component zone, Vector3 pos) {
			zone.transform.position = pos;
			zone.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 3, 2);
		}

		// a projectile's hit blast, its blasts by team and its team trails
		static void projectileFX(mgProjectile p, GameObject blastFX, GameObject[] teamBlasts) {
			p.hitBlastFX = blastFX;
			p.damageBlasts = teamBlasts;
			p.blueFX = trail("blueFX", p.transform);
			p.redFX = trail("redFX", p.transform);
		}

		// GameData, the main camera with the children CarCam and Game find, and the ground of a map
		static void mapViewAndGround(Vector3 camPos) {
			obj("GameData").AddComponent<GameData>().settings = settings;
			GameObject cam = camera(camPos);
			obj("farcam", cam.transform).AddComponent<Camera>().enabled = false;
			obj("arrowPointer", cam.transform);
			obj("eventCam", cam.transform).AddComponent<Camera>();
			obj("HealthGreen", obj("HealthBar", cam.transform).transform).AddComponent<MeshRenderer>();
			foreach (string t in new[] { "infoTxt", "infoTxtBottom" }) {
				GameObject info = obj(t, cam.transform);
				info.transform.localPosition = new Vector3(0, t == "infoTxt" ? 1 : -1, 5);
				info.AddComponent<TextMesh>();
				info.AddComponent<MeshRenderer>().material = new Material((Shader)null); // Game.inform colours the copies' material
				info.SetActive(false);
			}

			GameObject ground = obj("Ground");
			ground.layer = LayerMask.NameToLayer("Ground");
			BoxCollider box = ground.AddComponent<BoxCollider>();
			box.size = new Vector3(4000, 2, 4000);
			box.center = new Vector3(0, -1, 0);
		}

		// the debris pool and the chat on the map's HUD
		static void debrisAndChat(GameObject gameObj, GameObject canvas) {
			DebriManager debri = put<DebriManager>(gameObj);
			debri.skidChunkPrefab = mapPrefabs.skidChunk;
			debri.totalSkidChunks = 16;
			mgChat chat = put<mgChat>(gameObj);
			chat.chatText = text("chatText", canvas.transform);
			chat.scrollRect = obj("chatScroll", canvas.transform).AddComponent<ScrollRect>();
			chat.scrollRect.verticalScrollbar = obj("chatScrollbar", chat.scrollRect.transform).AddComponent<Scrollbar>();
			chat.inputField = obj("chatInput", canvas.transform).AddComponent<InputField>();
		}

		// Game with its managers, the HUD, the main camera, the ground, the team bases and the bot spawns.
		// The caller adds the player's vehicle (or leaves it to the room) and the vacant car spots.
		public static GameObject buildMapBase(string name) {
			mapViewAndGround(new Vector3(0, 10, -80));
			GameObject canvas = buildHud();

			GameObject gameObj = obj("Game");
			Game game = put<Game>(gameObj);
			game.isPlayLevel = true;
			game.assignPlayMode = PlayMode.Arena;
			game.assignArenaMode = ArenaMode.TeamDeathMatch;
			game.canvasUI = canvas;
			game.nameTextPrefab = mapPrefabs.nameText;
			game.playerResetEnabled = true;
			GameManager gm = put<GameManager>(gameObj);
			gameObj.AddComponent<PhotonView>(); // its RPCs (roomNicknames_updateForLobby)
			gm.customSkin = new GUISkin();
			gm.playerPrefab = mapPrefabs.player; // online: the room's player (Scenes.Arena)
			put<CarManager>(gameObj).carPrefabs = vacantCars;
			BotManager bots = put<BotManager>(gameObj);
			bots.totalBots = 2;
			debrisAndChat(gameObj, canvas);

			Vector3 blueBase = name == defendMap ? new Vector3(400, 0, 0) : new Vector3(0, 0, 400); // Defend's rescue jets fly away north: its bases stand east and west
			bots.blueSpawnTF = baseTeam("blue", blueBase, bots);
			bots.redSpawnTF = baseTeam("red", -blueBase, bots);
			return gameObj;
		}

		// A team base: its trigger, fireworks, team spawn, the aircraft carrier with its runway spawn, and the spot where
		// BotManager brings in the bots that fight this team's enemies (the client's enemies spawn at the client's team spot).
		static Transform baseTeam(string team, Vector3 pos, BotManager bots) {
			GameObject b = obj("BaseTeam-" + team);
			b.transform.position = pos;
			Quaternion facing = Quaternion.LookRotation(-pos.normalized);
			b.transform.rotation = facing;
			BoxCollider trig = obj("baseTrig-" + team, b.transform).AddComponent<BoxCollider>();
			trig.isTrigger = true;
			trig.size = new Vector3(20, 10, 20);
			put<FinishBox>(obj("Fireworks", b.transform));
			GameObject sp = obj("spawnPos_" + team);
			sp.transform.position = pos * 0.9f + Vector3.up * 0.3f;
			sp.transform.rotation = facing;
			GameObject carrier = obj("AirCraftCarrier", b.transform);
			carrier.transform.localPosition = new Vector3(60, 0, 0);
			put<AircraftCarrier>(carrier).teamName = team == "blue" ? TeamName.Blue : TeamName.Red;
			BoxCollider deck = carrier.AddComponent<BoxCollider>();
			deck.isTrigger = true;
			deck.size = new Vector3(20, 10, 120);
			obj("spawnPos", b.transform).transform.localPosition = new Vector3(60, 0.3f, -50);
			// the client's team spot: 200 units ahead of the client's start, facing it
			GameObject botSpawn = obj("BotSpawn-" + team);
			botSpawn.transform.position = new Vector3(0, 0.3f, team == "red" ? 140 : -260);
			botSpawn.transform.rotation = Quaternion.LookRotation(team == "red" ? Vector3.back : Vector3.forward);
			return botSpawn.transform;
		}

		// A vacant car spot SpawnCarN (CarManager), for a car or a jet.
		public static void spawnCar(int n, string type, Vector3 pos) {
			GameObject s = obj("SpawnCar" + n);
			s.tag = "SpawnCar";
			s.transform.position = pos;
			put<TypeTag>(s).ttag = type;
		}

		// The in-match HUD of the arena maps.
		static GameObject buildHud() {
			GameObject canvas = obj("Canvas");
			canvas.AddComponent<Canvas>();
			fillGameHud(put<CanvasGame>(canvas));
			return canvas;
		}

		// CanvasGame's part of a match HUD, on cg's canvas (the race's and defend's HUDs derive from it): the name tags' team
		// panels, counters, clock, version and fps, and CarDash's speedometer and turbo; returns the CarDash.
		static GameObject fillGameHud(CanvasGame cg) {
			Infotags tags = put<Infotags>(cg.gameObject);
			Transform root = cg.transform;
			cg.panelMoreGames = obj("panelMoreGames", root);
			cg.panelMoreGames.SetActive(false);
			cg.panelTeamInfo = obj("panelTeamInfo", root);
			tags.panelRedTeam = obj("panelRedTeam", cg.panelTeamInfo.transform).transform;
			tags.panelBlueTeam = obj("panelBlueTeam", cg.panelTeamInfo.transform).transform;
			for (int i = 1; i <= 4; i++) {
				text("redPlayer" + i, tags.panelRedTeam);
				text("bluePlayer" + i, tags.panelBlueTeam);
			}
			cg.bFullscreen = button("bFullscreen", root, "Fullscreen");
			cg.txtKillsRed = text("txtKillsRed", root);
			cg.txtFlagsRed = text("txtFlagsRed", root);
			cg.txtKillsBlue = text("txtKillsBlue", root);
			cg.txtFlagsBlue = text("txtFlagsBlue", root);
			cg.txtClock = text("txtClock", root);
			cg.tVersion = text("tVersion", root);
			cg.tFPS = text("tFPS", root);

			GameObject dash = obj("CarDash", root);
			CarDash cd = put<CarDash>(dash);
			Transform speedo = obj("Speedometer", dash.transform).transform;
			text("CurSpeedTxt", speedo);
			text("RecordSpeedTxt", speedo);
			text("TurboJuiceTxt", dash.transform);
			obj("TurboBubbles", dash.transform).AddComponent<RectTransform>();
			obj("TurboBubblesOV", dash.transform).AddComponent<Image>();
			cd.turboSlider = obj("turboSlider", dash.transform).AddComponent<Slider>();
			return dash;
		}

		// A car or jet: body, centre of mass, health bar, four wheels (SuperWheel graphics over root WheelColliders),
		// the gun (a turret on the car, a nose gun on the jet). A vacant (pick-up) one has no camera, brain or gun.
		static void buildVehicle(GameObject g, VehicleParts parts, bool jet, bool pickUp) {
			Transform t = g.transform;
			Rigidbody rb = g.AddComponent<Rigidbody>();
			rb.mass = 1000;
			BoxCollider body = g.AddComponent<BoxCollider>();
			body.size = jet ? new Vector3(6, 1, 6) : new Vector3(2, 0.8f, 4);
			body.center = new Vector3(0, 0.9f, 0);

			mgCar car = put<mgCar>(g);
			car.carType = jet ? CarType.Jet : CarType.Car;
			car.typeNum = jet ? 2 : 1;
			car.isPickUp = pickUp;
			car.throttleCoef = jet ? 40 : 0.4f;
			car.turboThrottleCoef = jet ? 30 : 0.3f;
			car.rotSpeedToVelCoef = 0.005f;
			car.groundFrict = 0.98f;
			car.fx_explode = parts.explosion;
			car.deathOrbPrefab = parts.orb;
			if (!jet) car.jumpForce = 0.02f; // a 10 m/s hop
			GameObject com = obj("CenterOfMass", t);
			com.transform.localPosition = new Vector3(0, 0.3f, 0);
			GameObject bodyObj = obj("Body", t);
			bodyObj.AddComponent<MeshRenderer>();
			obj("CockpitCamPos", obj("Cockpit", bodyObj.transform).transform).transform.localPosition = new Vector3(0, 1.4f, 0.5f);
			GameObject bar = obj("HealthBar", t);
			put<Healthbar>(bar);
			obj("HealthGreen", bar.transform).AddComponent<MeshRenderer>();

			put<CarSound>(g);
			put<SuspensionOffroadCar>(g);
			put<NetCar>(g);
			OffroadCarController ctl = put<OffroadCarController>(g);
			ctl.CenterOfMass = com.transform;
			List<Offroad_Wheel> wheels = new List<Offroad_Wheel>();
			foreach (string w in new[] { "FL", "FR", "RL", "RR" }) {
				Vector3 p = new Vector3(w[1] == 'L' ? -0.9f : 0.9f, 0.4f, w[0] == 'F' ? 1.3f : -1.3f);
				GameObject colObj = obj("Collider_Wheel" + w, t);
				colObj.transform.localPosition = p;
				WheelCollider wc = colObj.AddComponent<WheelCollider>();
				wc.radius = 0.4f;
				wc.suspensionDistance = 0.3f;
				GameObject wheel = obj("Wheel" + w, t);
				wheel.transform.localPosition = p;
				put<SuperWheel>(wheel);
				put<Skidsmoke>(wheel).smokePrefab = parts.smoke;
				obj("Graphic", wheel.transform).AddComponent<MeshRenderer>();
				wheels.Add(new Offroad_Wheel { wheelCollider = wc, Steering = w[0] == 'F' });
			}
			ctl.Wheels = wheels.ToArray();

			if (jet) {
				JetParams jp = put<JetParams>(g);
				car.jetParams = jp;
				jp.blueClrGrad = new Gradient();
				jp.redClrGrad = new Gradient();
				SphereCollider net = obj("NetSphere", t).AddComponent<SphereCollider>();
				net.isTrigger = true;
				net.radius = 3;
				car.netSphereCol = net;
			}
			if (pickUp) return;

			CarCam cc = put<CarCam>(g);
			cc.dist = jet ? 20 : 10;
			cc.height = jet ? 6 : 4;
			cc.deathCam = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			BotBrain brain = put<BotBrain>(g);
			brain.minAnger = 1;
			brain.steerCoef = 1; // a steer of at most 1, as the player's axis: past that the front wheels turn beyond tireAngle and fight the turn

			GameObject gunObj = obj("Gun", t);
			mgGun gun = put<mgGun>(gunObj);
			WeaponLauncher launcher = put<WeaponLauncher>(gunObj);
			launcher.projectilePrefab = parts.bullet;
			launcher.InfinityAmmo = true;
			gun.weapons = new[] { launcher };
			if (jet) {
				gunObj.transform.localPosition = new Vector3(0, 1, 3.5f);
				gun.firePoint = obj("GunTip", gunObj.transform).transform;
			} else {
				GameObject turret = obj("Turret", t);
				turret.transform.localPosition = new Vector3(0, 1.5f, 0.2f);
				GameObject tip = obj("GunTip", obj("Shaft", turret.transform).transform);
				tip.transform.localPosition = new Vector3(0, 0, 1.5f);
				gun.firePoint = tip.transform;
				GameObject aim = obj("AimDummy", t);
				aim.transform.localPosition = new Vector3(0, 1.6f, 0.2f);
				setField(put(gunObj, "GunTurret"), "aimDummyTF", aim.transform);
				GameObject ram = obj("DmgZone", t); // ram damage at the bumper
				ram.transform.localPosition = new Vector3(0, 0.9f, 2.3f);
				BoxCollider ramCol = ram.AddComponent<BoxCollider>();
				ramCol.isTrigger = true;
				ramCol.size = new Vector3(2, 0.8f, 0.6f);
				put(ram, "CarDmgZone");
				GameObject cat = obj("Catapult", t); // the right mouse button launches a mine
				cat.transform.localPosition = new Vector3(0, 2.2f, -1);
				Catapult c = put<Catapult>(cat);
				c.anim = cat.AddComponent<Animation>();
				c.launchPos = obj("LaunchPos", cat.transform).transform;
				c.projectileObj = parts.mine;
				c.releaseTimeProjectile = 0.8f;
				c.launchForce = 1500;
				c.launchForceDirect = Vector3.up;
			}
		}

		static GameObject trail(string name, Transform parent) {
			GameObject fx = obj(name, parent);
			fx.AddComponent<TrailRenderer>();
			fx.AddComponent<Light>();
			fx.SetActive(false);
			return fx;
		}

		// ---- Unity's serialized defaults: a component's public (or [SerializeField]) arrays, lists, strings and
		// serializable classes are never null in a scene or prefab ----

		public static T put<T>(GameObject g) where T : Component {
			T c = g.AddComponent<T>();
			serialized(c);
			return c;
		}

		public static Component put(GameObject g, string typeName) {
			Component c = add(g, typeName);
			serialized(c);
			return c;
		}

		static void serialized(object o) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = o.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(flags)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (ft == typeof(AnimationCurve) || ft == typeof(Gradient)) f.SetValue(o, Activator.CreateInstance(ft));
				}
		}
	}
}
