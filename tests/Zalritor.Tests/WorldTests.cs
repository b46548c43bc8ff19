using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using Zalritor;

// J19 procedural world and J22 day and night: the host's procedural maps on the MapMagic stand-in, and the sky's time.
public class WorldTests {
	static GameObject[] named(string name) { return Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).ToArray(); }
	static Transform car { get { return GameObject.Find("PlayerCar").transform; } }

	// runs frames until the condition holds (the web server's replies come in real time)
	static void until(World w, System.Func<bool> done, int frames = 1500) {
		for (int i = 0; i < frames && !done(); i += 10) w.run("frames 10");
		Assert.True(done(), w.run("show"));
	}

	static void toLobby(World w, string login) {
		w.run("frames 60", "click New Account", "frames 2", "type Login " + login, "type Pass secret1", "type Nickname " + login, "click Create Account");
		until(w, () => GameObject.Find("RoomBtn(Clone)") != null); // the lobby lists its rooms
	}

	[Fact]
	public void infiniteTilesGetRoadsEveryThirdColumnAreStitchedAndTheCarDrivesTheRoad() {
		using (var w = new World("WorldInfinite")) {
			int logFrom = EngineHost.log.Count;
			string shown = w.run("frames 300", "show");
			TerrainManager[] tiles = Object.FindObjectsOfType<TerrainManager>();
			Assert.True(tiles.Length >= 4, shown);
			foreach (TerrainManager tm in tiles) {
				// each tile is keyed by its own place on the grid, and only every third column has a road
				Assert.Equal(new Vector2(tm.transform.position.x / 512, tm.transform.position.z / 512), tm.tilePos.v());
				Assert.Equal(tm.tilePos.x % 3 == 0, tm.containsRoad);
				if (!tm.containsRoad) Assert.Equal(LayerMask.NameToLayer("Ground"), tm.gameObject.layer); // ready at once, so shown
			}
			Assert.Equal(tiles.Length, tiles.Select(t => t.tilePos.v()).Distinct().Count());
			GameObject[] roads = named("Road");
			Assert.Equal(tiles.Count(t => t.containsRoad), roads.Length);
			foreach (GameObject r in roads) { // the visible road runs the whole spline, across the tile
				Assert.Equal(16 * 7, r.GetComponent<MeshFilter>().sharedMesh.vertexCount);
				Assert.InRange(r.GetComponent<Renderer>().bounds.size.z, 500, 530);
			}
			GameObject[] lamps = named("Lamp(Clone)");
			Assert.NotEmpty(lamps);
			Assert.Equal(lamps.Length, lamps.Select(l => l.transform.position).Distinct().Count()); // one lamp a spot
			GameObject[] houses = named("House(Clone)").Where(h => h.activeInHierarchy && h.GetComponentInParent<TerrainManager>() != null).ToArray();
			Assert.NotEmpty(houses);
			Assert.Contains(houses, h => !h.transform.Find("Body").GetComponent<Renderer>().enabled); // mgLOD hides the far ones
			foreach (GameObject h in houses) { // each on its own tile's ground
				TerrainManager tm = h.GetComponentInParent<TerrainManager>();
				Assert.Equal(tm.tilePos.v(), MapManager.s.getTilePosAtWorldPos(h.transform.position).v());
				Assert.Equal(tm.getHeightAt(h.transform.position), h.transform.position.y, 0);
			}
			Assert.Equal(2, EngineHost.log.Skip(logFrom).Count(l => l == "GameManager:StartGame")); // at start and at the centre tile, not per tile
			Assert.Equal(new[] { "Optimizer: Assigned Terrain: (0.0, 0.0)" }, EngineHost.log.Skip(logFrom).Where(l => l.StartsWith("Optimizer")));

			// neighbouring road tiles share their edge heights
			TerrainManager a = tiles.First(t => t.containsRoad && tiles.Any(n => n.containsRoad && n.tilePos.v() == t.tilePos.v() + Vector2.up));
			TerrainManager b = tiles.First(n => n.tilePos.v() == a.tilePos.v() + Vector2.up);
			float[,] ha = a.terrain.terrainData.GetHeights(0, 0, 65, 65), hb = b.terrain.terrainData.GetHeights(0, 0, 65, 65);
			for (int x = 0; x < 65; x++) Assert.Equal(ha[64, x], hb[0, x], 4);

			// the car was set on the road and drives along it
			Vector3 start = car.position;
			Assert.Equal(256, start.x, 0);
			w.run("axis Vertical 1", "frames 180");
			Assert.True(car.position.z > start.z + 30, start + " -> " + car.position + " " + Game.s.client.drivingCar.curSpeed);
			Assert.InRange(car.position.x, 248, 264);
		}
	}

	[Fact]
	public void circuitAndCityPaveTheirRoadsOnStitchedTilesAndSetTheCarOnThem() {
		using (var w = new World("WorldCircuit")) {
			w.run("set MapManager MapManager randomSeed 2", "frames 300"); // a seed that set the car on the loop's last stretch, beside the old closing chord
			BezierSpline circuit = GameObject.Find("(0.0, 0.0)").GetComponent<BezierSpline>();
			Assert.True(circuit.Loop);
			Assert.Single(named("Road"));
			Assert.All(Object.FindObjectsOfType<SuperWheel>(), s => Assert.True(s.onRoad, car.position.ToString()));
			Assert.InRange(named("Lamp(Clone)").Length, 1, 30);
			// the tile's eight flat extensions are stitched to it
			Terrain center = GameObject.Find("(0.0, 0.0)").GetComponent<Terrain>();
			Terrain north = Object.FindObjectsOfType<Terrain>().First(t => t.transform.position == new Vector3(0, 0, 512));
			float[,] hc = center.terrainData.GetHeights(0, 0, 65, 65), hn = north.terrainData.GetHeights(0, 0, 65, 65);
			for (int x = 0; x < 65; x++) Assert.Equal(hc[64, x], hn[0, x], 4);
		}
		using (var w = new World("WorldCity")) {
			w.run("frames 200");
			GameObject[] isects = named("Road-Intersection");
			Assert.Equal(9, isects.Length);
			Assert.Equal(8, named("Road").Length);
			Assert.Contains(isects, i => Vector3.Distance(i.transform.position, car.position) < 8);
			Assert.NotEmpty(named("Tree(Clone)")); // the tile is finished
			Assert.Contains(named("Tower(Clone)"), t => t.GetComponentInParent<TerrainManager>() != null); // both kinds of building
			// the blocks get their houses, beside the roads and not on them
			GameObject[] houses = named("House(Clone)");
			string where = string.Join(" ", houses.Select(h => h.transform.position));
			Assert.True(houses.Length >= 4, where);
			foreach (GameObject h in houses) {
				Vector3 p = h.transform.position;
				Assert.False(isects.Concat(named("Road")).Any(r => { Bounds b = r.GetComponent<Renderer>().bounds; return Mathf.Abs(p.x - b.center.x) < b.extents.x + 8 && Mathf.Abs(p.z - b.center.z) < b.extents.z + 8; }), p + " on a road; houses: " + where);
			}
		}
	}

	[Fact]
	public void planetModeBendsEveryTileOntoThePlanetWithCircuitsAlike() {
		using (var w = new World("WorldPlanet")) {
			w.run("set Zone Zone centerBuildings Tower", "frames 500");
			Assert.True(Game.s.hasPlanet);
			foreach (TerrainManager tm in Object.FindObjectsOfType<TerrainManager>()) // each tile's centre building stands at its own centre
				Assert.Contains(tm.GetComponentsInChildren<Building>(), b => b.transform.position.x == tm.transform.position.x + 256 && b.transform.position.z == tm.transform.position.z + 256);
			Assert.Equal(6, GameObject.Find("Planet 0,0").GetComponent<PlanetManager>().terrainManagers.Count);
			Assert.Equal(6, Object.FindObjectsOfType<MeshRenderer>().Count(m => m.name.EndsWith("(planet)")));
			int[] points = Object.FindObjectsOfType<BezierSpline>().Select(s => s.keyPoints.Length).Distinct().ToArray();
			Assert.Equal(new[] { 25 }, points);
			foreach (BezierSpline s in Object.FindObjectsOfType<BezierSpline>()) // each circuit round its own tile's centre
				Assert.All(s.keyPoints, k => Assert.InRange(new Vector2(k.x - 256, k.z - 256).magnitude, 25, 256));
		}
	}

	[Fact]
	public void skyTimeRunsFasterAtNightSwapsNightTexturesDarkensTheFogAndTheSliderTurnsTheSun() {
		using (var w = new World("WorldCircuit")) {
			Material windows = Zalritor.Host.Scenes.windowsMat;
			uSkyManager sky = GameObject.Find("uSky").GetComponent<uSkyManager>();
			w.run("set uSky uSkyManager Timeline 17", "frames 10");
			Color dayFog = RenderSettings.fogColor;
			Assert.Equal("windows-day", windows.GetTexture("_EmissionMap").name);
			Assert.Null(windows.mainTexture);
			float t0 = sky.Timeline;
			w.run("frames 30");
			float dayStep = sky.Timeline - t0;
			Assert.True(dayStep > 0);
			w.run("set uSky uSkyManager Timeline 20", "frames 1");
			t0 = sky.Timeline;
			w.run("frames 30");
			Assert.Equal(2 * dayStep, sky.Timeline - t0, 3);
			w.run("frames 60");
			Assert.Equal("windows-night", windows.GetTexture("_EmissionMap").name);
			Assert.True(RenderSettings.fogColor.r < dayFog.r && RenderSettings.fogColor.b < dayFog.b);
			Assert.True(windows.GetColor("_EmissionColor").r > 0.4f);

			Assert.Contains("gui slider: SUN rotation: = 50", w.run("show"));
			w.run("type slider#0 -20", "frames 2");
			Assert.Equal(340, GameObject.Find("Sun").transform.rotation.eulerAngles.x, 1);
		}
	}

	// from the lobby: the master publishes the time of day in the room and keeps it up; a client that joins takes it
	[Fact]
	public void theRoomSharesTheTimeOfDay() {
		using (var w = new World("Splash")) {
			toLobby(w, "dawn");
			w.run("frames 30", "click [ CREATE NEW ]", "frames 2", "click bMap4", "frames 30", "click btn_garage_Go");
			until(w, () => PhotonNetwork.inRoom && Game.s.client != null);
			w.run("frames 200");
			Assert.True(PhotonNetwork.isMasterClient);
			float time = uSky.uSkyTimeManager.s.getTime();
			Assert.True(time > 17.5f);
			Assert.InRange((float)PhotonNetwork.room.CustomProperties["timeOfDay"], time - 1, time);
			Assert.NotEmpty(Object.FindObjectsOfType<TerrainManager>());
		}
		using (var w = new World("Splash")) {
			toLobby(w, "dusk");
			PhotonNetwork.addLobbyRoom("Dusk", new Hashtable { { "levelName", "World" }, { "timeOfDay", 21.5f }, { "curGameState", (int)GameState.Battle },
				{ "curTimeLeft", 100.0 }, { "blueKills", 0 }, { "redKills", 0 }, { "blueFlags", 0 }, { "redFlags", 0 }, { "netVersion", Game.netVersion } }, 1, Game.maxPlayers);
			string shown = w.run("frames 70", "show");
			string entry = shown.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("button") && l.Contains("Dusk"));
			w.run("click " + entry.Substring(entry.IndexOf(": ") + 2), "frames 5", "click btn_garage_Go", "frames 30");
			Assert.True(!PhotonNetwork.isMasterClient, entry + "\n" + shown + w.run("show"));
			Assert.InRange(uSky.uSkyTimeManager.s.getTime(), 21.5f, 22.5f);
		}
	}
}
