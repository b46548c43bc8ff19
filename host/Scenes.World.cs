// The procedural maps (one per road type, and the planet world) on the MapMagic stand-in, and the sky's day and night: MapManager with
// ProcRoad and its zone, the MapMagic graph, the uSky time, the night textures and the sun slider, on the map base.
using UnityEngine;
using MapMagic;
using uSky;
using Object = UnityEngine.Object;

namespace Zalritor.Host {
	public static partial class Scenes {
		public class ZonePrefabs { public GameObject[] buildings, victimHomes, lamps, trees; }
		public static ZonePrefabs zonePrefabs;
		public static Material windowsMat;
		public const string worldMap = "World";

		public static void registerWorld() {
			windowsMat = new Material(null) { name = "windows" };
			zonePrefabs = new ZonePrefabs {
				buildings = new[] { EngineHost.prefab("House", g => building(g, false)), EngineHost.prefab("Tower", g => building(g, false)) },
				victimHomes = new[] { EngineHost.prefab("VictimHome", g => building(g, true)) },
				lamps = new[] { EngineHost.prefab("Lamp", g => {
					g.AddComponent<Light>();
					g.AddComponent<MeshRenderer>().sharedMaterial = windowsMat;
				}) },
				trees = new[] { EngineHost.prefab("Tree", g => g.AddComponent<MeshRenderer>()) }
			};
			EngineHost.registerScene("WorldInfinite", () => buildWorld("WorldInfinite", RoadType.Infinite, false));
			EngineHost.registerScene("WorldCircuit", () => buildWorld("WorldCircuit", RoadType.Circuit, false));
			EngineHost.registerScene("WorldCity", () => buildWorld("WorldCity", RoadType.City, false));
			EngineHost.registerScene("WorldPlanet", () => buildWorld("WorldPlanet", RoadType.Circuit, false, true));
			EngineHost.registerScene(worldMap, () => buildWorld(worldMap, RoadType.Infinite, true));
		}

		// A map building: the Building, its flat foundation (child 0, a MeshCollider the terrain is levelled to) and
		// its body, hidden by mgLOD when far from the camera.
		static void building(GameObject g, bool victimHome) {
			Building b = put<Building>(g);
			b.isVictimHome = victimHome;
			b.distFromRoad = 24;
			b.size = 8;
			obj("Foundation", g.transform).AddComponent<MeshCollider>().sharedMesh = RoadPave.getQuad(6);
			obj("Body", g.transform).AddComponent<MeshRenderer>().sharedMaterial = windowsMat;
			put(g, "mgLOD");
		}

		// The map base (Game with its managers, HUD, camera), the world (MapManager, ProcRoad, the zone, MapMagic) and
		// the sky. Single-player: the player's car waits frozen until MapManager sets it on the first road; online (the
		// lobby's map "World") the room's player brings the car. A planet world bends its tiles round its mgPlanet.
		public static void buildWorld(string name, RoadType roadType, bool online, bool planet = false) {
			GameObject gameObj = buildMapBase(name);
			gameObj.GetComponent<BotManager>().totalBots = 0;
			gameObj.AddComponent<Paths>();
			put<Optimizer>(gameObj); // GameManager starts it on the first tile
			if (!online) {
				gameObj.GetComponent<Game>().startInEditorTestMapMode = true;
				GameObject car = Object.Instantiate(settings.carPrefabs[0], new Vector3(0, 400, 0), Quaternion.identity);
				car.name = "PlayerCar";
				car.tag = "Player";
				car.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
			}

			GameObject world = obj("World");
			GameObject mm = obj("MapManager", world.transform);
			MapManager map = put<MapManager>(mm);
			GameObject ground = GameObject.Find("Ground");
			map.groundPlaneDB = ground;
			ground.SetActive(false);
			map.roadType = roadType;
			map.baseTerrainSize = 512;
			map.increaseTerrainSizeByMapID = false;
			map.terrainHeight = 100;
			map.terrainHeightRange = 40;
			map.extendSingleTerrain = roadType != RoadType.Infinite && !planet;
			map.planetMode = planet;
			if (planet) obj("Planet").AddComponent<mgPlanet>().radius = map.baseTerrainSize / 2; // the tiles' sea level, round the origin
			map.buildingMinElbowRoom = 10;

			ProcRoad road = put<ProcRoad>(mm);
			road.width = 16;
			road.softShoulderWidthCoef = 3;
			road.isectSteps = 3;
			road.lampDist = 60;
			road.roadMat = new Material(null) { name = "road" };
			road.roadMatIntersect = new Material(null) { name = "roadIntersect" };
			// the road's cross-section (the left half: ProcRoad mirrors it), the shoulder blend and the road paint fade
			road.roadShape = new AnimationCurve(new Keyframe(0, -0.1f), new Keyframe(0.1f, 0), new Keyframe(0.3f, 0.05f));
			road.softShoulderBlend = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			road.roadTextureBlend = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

			GameObject sun = obj("Sun");
			sun.transform.rotation = Quaternion.Euler(50, -30, 0);
			sun.AddComponent<SunController>();
			Light sunLight = obj("SunLight", sun.transform).AddComponent<Light>();
			sunLight.type = LightType.Directional;

			Zone zone = put<Zone>(obj("Zone", mm.transform));
			zone.sunLight = sunLight;
			zone.fogColor = new Color(0.6f, 0.7f, 0.8f, 1);
			zone.buildings = zonePrefabs.buildings;
			zone.victimHomes = zonePrefabs.victimHomes;
			zone.lamps = zonePrefabs.lamps;
			zone.trees = zonePrefabs.trees;
			zone.treeDensity = 2;

			GameObject magicObj = obj("MapMagic", world.transform);
			MapMagic.MapMagic magic = magicObj.AddComponent<MapMagic.MapMagic>();
			magic.resolution = 64;
			magic.generateInfinite = roadType == RoadType.Infinite;
			magic.generateRange = 300;
			magic.gens = new GeneratorsAsset();
			MyCustomGenerator invert = new MyCustomGenerator { level = 0.5f };
			RoadGenerator stockRoad = new RoadGenerator();
			stockRoad.input.link = invert.output;
			magic.gens.list.Add(invert);
			magic.gens.list.Add(stockRoad);

			RenderSettings.fog = true; // the scene's lighting: the zone tints the fog, the night darkens it
			GameObject sky = obj("uSky");
			uSkyManager skyManager = sky.AddComponent<uSkyManager>();
			skyManager.Timeline = 17;
			sky.AddComponent<uSkyTimeManager>().PlaySpeed = 0.5f;
			NightTexture night = sky.AddComponent<NightTexture>();
			night.materials = new[] { windowsMat };
			night.dayTextures = new Texture[] { new Texture2D(1, 1) { name = "windows-day" } };
			night.nightTextures = new Texture[] { new Texture2D(1, 1) { name = "windows-night" } };
		}
	}
}
