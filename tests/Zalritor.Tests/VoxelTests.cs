using System.Collections.Generic;
using System.Linq;
using Renvofen;
using UnityEngine;
using Xunit;
using Zalritor;

// The UniCraft scene from the host's start: building with blocks (J20) and the marching-cubes terrain (J21), on typed input.
public class VoxelTests {
	static IEnumerable<string> press(string key) { return new[] { "key " + key + " down", "frames 1", "key " + key + " up", "frames 1" }; }
	// the host's cursor is off the centre (top right): locked by the first click, it stays at the screen's centre, as in Unity
	static IEnumerable<string> click(int button = 0) { return new[] { "mouse 1200 700 " + button + " down", "frames 1", "mouse 1200 700 " + button + " up", "frames 2" }; }
	static IEnumerable<string> look(float x, float y) { return new[] { "axis Mouse X " + x, "axis Mouse Y " + y, "frames 1", "axis Mouse X 0", "axis Mouse Y 0", "frames 2" }; }

	// From the start at (8,2,2) facing +z: lock the mouse, look 18.8 degrees down, three cubes in a row (z 7, 6, 5).
	static readonly string[] cubes = new[] { "frames 10" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha2"))
		.Concat(click()).Concat(click()).Concat(click()).ToArray();

	// Turns the player and tilts the camera (Mouse X / Mouse Y, 2 degrees a unit) so that the aim ray passes through target.
	static string[] aimAt(Vector3 target) {
		Transform cam = Camera.main.transform, player = GameObject.Find("UniPlayer").transform;
		Vector3 d = target - cam.position;
		float yaw = delta(player.rotation.eulerAngles.y, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
		float pitch = Mathf.Atan2(-d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg - delta(0, cam.localRotation.eulerAngles.x);
		return look(yaw / 2, -pitch / 2).ToArray();
	}

	// walks toward target (W held) and lets go 5.5 m before it: the ground's friction stops the player about there
	static void walkTo(World w, Vector3 target) {
		Transform player = GameObject.Find("UniPlayer").transform;
		w.run(aimAt(new Vector3(target.x, Camera.main.transform.position.y, target.z)));
		w.run("key W down");
		for (int i = 0; i < 300 && new Vector2(target.x - player.position.x, target.z - player.position.z).magnitude > 5.5f; i++) w.run("frames 1");
		w.run("key W up", "frames 60");
	}

	static float delta(float from, float to) { float d = (to - from) % 360f; return d > 180 ? d - 360 : d < -180 ? d + 360 : d; }

	// cubes at (8,1,5..7), the driver seat on (8,1,5), wheels on both sides of the end cubes, then into the seat's entry sphere
	static void buildCraft(World w) {
		w.run(cubes.Concat(press("Alpha4")).Concat(click()).Concat(press("Alpha5")).ToArray());
		w.run("key D down", "frames 30", "key D up", "frames 90");
		foreach (float z in new[] { 5f, 7f }) { w.run(aimAt(new Vector3(8.5f, 1.2f, z))); w.run(click().ToArray()); }
		w.run("key A down", "frames 60", "key A up", "frames 90");
		foreach (float z in new[] { 5f, 7f }) { w.run(aimAt(new Vector3(7.5f, 1.2f, z))); w.run(click().ToArray()); }
		walkTo(w, new Vector3(8, 0, 5));
	}

	static int vertexCount(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().mesh.vertices.Length; }
	static float groundHeight(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().mesh.vertices.Sum(v => v.y); }

	[Fact]
	public void blocksArePlacedRotatedRemovedAndSavedAsABlueprintThatLoadsAfterARestart() {
		string prefs;
		using (World w = new World("UniCraft")) {
			prefs = w.prefs;
			w.run(cubes);
			UniCraft uc = UniCraft.s;
			for (int z = 5; z <= 7; z++) Assert.Equal(BlockType.cube, uc.getSolidBlock(new Vector3(8, 1, z)).type);
			Assert.True(vertexCount("0:0:0 Chunk") > 0);
			Mesh drawn = GameObject.Find("0:0:0 Chunk").GetComponent<MeshFilter>().sharedMesh;

			// a corner on the first cube, turned one step with the wheel
			w.run(press("Alpha3").Concat(new[] { "axis Mouse ScrollWheel 1", "frames 1", "axis Mouse ScrollWheel 0" }).Concat(click()).ToArray());
			Block corner = uc.getSolidBlock(new Vector3(8, 2, 5));
			Assert.Equal(BlockType.corner, corner.type);
			Assert.Equal(1, corner.rot);
			Assert.True(drawn == null, "a redraw destroys the chunk's previous mesh");

			// the heat ray (right button) vaporises it
			w.run(press("Alpha2").Concat(new[] { "mouse 640 360 1 down", "frames 20", "mouse 640 360 1 up", "frames 2" }).ToArray());
			Assert.Null(uc.getSolidBlock(new Vector3(8, 2, 5)));

			string shown = w.run(press("B").Concat(new[] { "show" }).ToArray());
			Assert.Contains("text tool7: 7 Blueprint 1", shown);
			Assert.Null(uc.getSolidBlock(new Vector3(8, 1, 6)));

			// three cubes away from the origin (z 24-26), then B: their blueprint's body stands where they stood, whole
			w.run(aimAt(new Vector3(8, 1, 25.5f)));
			w.run(click().Concat(click()).Concat(click()).Concat(press("B")).ToArray());
			Assert.Null(uc.getSolidBlock(new Vector3(8, 1, 25)));
			Chunk body = Object.FindObjectsOfType<Chunk>().Single(c => c.isChunkfab && c.transform.position == new Vector3(8, 1, 24));
			Assert.True(body.GetComponent<MeshFilter>().mesh.vertices.Length > 0);
		}
		using (World w = new World("UniCraft", prefs)) {
			// a cube to build on (a blueprint needs a block to attach to), then Blueprint 1 against its face: 1 + 3 cubes
			string shown = w.run(new[] { "frames 10", "show" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha2")).Concat(click())
				.Concat(press("Alpha7")).Concat(click()).ToArray());
			Assert.Contains("text tool7: 7 Blueprint 1", shown);
			for (int z = 4; z <= 7; z++) Assert.Equal(BlockType.cube, UniCraft.s.getSolidBlock(new Vector3(8, 1, z)).type);

			// slot 1 holds the wedge (sculpting is off): a wedge against the cubes' near face, the terrain left as it was
			float ground = groundHeight("Chunk0,0,0");
			w.run(aimAt(new Vector3(8, 1.1f, 3.5f)));
			w.run(press("Alpha1").Concat(click()).ToArray());
			Assert.Equal(BlockType.wedge, UniCraft.s.getSolidBlock(new Vector3(8, 1, 3)).type);
			Assert.Equal(ground, groundHeight("Chunk0,0,0"));
		}
	}

	[Fact]
	public void aDriverSeatAndFourWheelsMakeACarThatIsEnteredAndDriven() {
		string prefs;
		using (World w = new World("UniCraft")) {
			prefs = w.prefs;
			buildCraft(w);
			for (int z = 5; z <= 7; z += 2) {
				Assert.Equal(BlockType.wheel, UniCraft.s.getBlockAt(new Vector3(6, 1, z)).type);
				Assert.Equal(BlockType.wheel, UniCraft.s.getBlockAt(new Vector3(10, 1, z)).type);
			}
			string shown = w.run("show");
			Assert.True(shown.Contains("Press 'B' to Build Vehicle"), w.run("find UniPlayer"));
			// built, the craft drops 3 m onto the terrain: its wheels land hard enough to dig it (SuperWheel.pushTerrain)
			float ground = groundHeight("Chunk0,0,0");
			// built once: a second B leaves it as it is (no second blueprint) and the prompt offers to enter it
			shown = w.run(press("B").Concat(new[] { "frames 60" }).Concat(press("B")).Concat(new[] { "show" }).Concat(press("E")).ToArray());
			Assert.Contains("Press 'E' to Enter Vehicle", shown);
			Assert.DoesNotContain("Blueprint 2", shown);
			Assert.NotEqual(ground, groundHeight("Chunk0,0,0"));
			mgCar car = GameObject.Find("Car").GetComponent<mgCar>();
			Assert.True(car.isBuilt);
			Assert.Same(car, Game.s.client.drivingCar);
			Assert.Equal(4, car.GetComponentsInChildren<SuperWheel>().Length);
			Vector3 p0 = car.transform.position;

			// straight ahead (+z) on its four wheels, then a right turn
			w.run("key W down", "frames 90");
			Vector3 p1 = car.transform.position;
			Assert.True(car.engineThrottle > 0);
			Assert.True(p1.z > p0.z + 10 && Mathf.Abs(p1.x - p0.x) < 1, "the car drove forward: " + p0 + " -> " + p1);
			Assert.True(Mathf.Abs(delta(0, car.transform.rotation.eulerAngles.y)) < 2, "heading " + car.transform.rotation.eulerAngles);
			w.run("key D down", "frames 60", "key D up", "key W up");
			float turned = delta(0, car.transform.rotation.eulerAngles.y);
			Assert.True(turned > 10 && turned < 120, "turned right by " + turned);
			Assert.True(car.transform.position.x > p1.x + 1, "and went right: " + car.transform.position);
			Assert.True(car.transform.up.y > 0.95f && car.transform.position.y > 0.5f, "upright on the ground: " + car.transform.up + " " + car.transform.position);
		}
		// a new session: a seat at (8,1,7), cubes at the origin and beside the seat, then the craft's blueprint (a seat on three
		// cubes) on that cube: choosing it leaves the origin's cube alone, and its seat takes the place of the old one
		using (World w = new World("UniCraft", prefs)) {
			w.run(new[] { "frames 10" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha4")).Concat(click()).Concat(press("Alpha2")).ToArray());
			foreach (Vector3 v in new[] { new Vector3(0, 1, 0.3f), new Vector3(10, 1, 7.3f) }) { w.run(aimAt(v)); w.run(click().ToArray()); }
			w.run(press("Alpha7").ToArray());
			Assert.Equal(BlockType.cube, UniCraft.s.getSolidBlock(Vector3.up).type);
			w.run(aimAt(new Vector3(10, 1.5f, 7.2f)));
			w.run(click().ToArray());
			Assert.Single(UniCraft.s.blocks.Values, b => b.type == BlockType.driver);
			Assert.Equal(new Vector3(10, 3, 7), UniCraft.s.uniPlayer.curDriverBlock.position);
			Assert.Equal(BlockType.cube, UniCraft.s.getSolidBlock(new Vector3(10, 2, 9)).type);
		}
	}

	[Fact]
	public void aBlockLeftWithoutSupportFallsAndRejoinsTheGrid() {
		using (World w = new World("UniCraft")) {
			// a fourth cube on (8,1,5), then one jutting out from its -z face over empty ground: held only by its neighbour
			w.run(cubes.Concat(click()).ToArray());
			UniCraft uc = UniCraft.s;
			Assert.Equal(BlockType.cube, uc.getSolidBlock(new Vector3(8, 2, 5)).type);
			w.run(aimAt(new Vector3(8, 2, 4.4f)));
			w.run(click().ToArray());
			Assert.Equal(BlockType.cube, uc.getSolidBlock(new Vector3(8, 2, 4)).type);

			// the heat ray vaporises the holder: the jutting block drops as a body and settles back into the grid below
			// water on the holder: it falls with it (and its water objects with it), and lands on the cube below
			w.run(press("Alpha6").ToArray());
			w.run(aimAt(new Vector3(8, 2.5f, 5f)));
			w.run(click().ToArray());
			Assert.Equal(BlockType.water, uc.getSolidBlock(new Vector3(8, 3, 5)).type);
			w.run(aimAt(new Vector3(8, 2.5f, 5.2f)));
			w.run("mouse 640 360 1 down", "frames 20", "mouse 640 360 1 up", "frames 2");
			Assert.Null(uc.getSolidBlock(new Vector3(8, 2, 5)));
			Assert.Null(uc.getSolidBlock(new Vector3(8, 2, 4)));
			FallingBlock falling = Object.FindObjectsOfType<FallingBlock>().Single(f => f.type == BlockType.cube);
			FallingBlock water = Object.FindObjectsOfType<FallingBlock>().Single(f => f.type == BlockType.water);
			Vector3 rest = falling.transform.position;
			for (int i = 0; i < 120 && falling != null; i++) { rest = falling.transform.position; w.run("frames 1"); }
			Assert.True(falling == null, "still falling at " + rest);
			Assert.True(water == null || water.transform.position.y < 2.6f, "the water fell");
			Assert.DoesNotContain(Object.FindObjectsOfType<BlockObj>(), o => o.type == BlockType.water && o.transform.position == new Vector3(8, 3, 5));
			Assert.True(rest.y < 1.8f, "it fell: " + rest);
			Block landed = uc.getSolidBlock(new int3(rest).v());
			Assert.True(landed != null && landed.type == BlockType.cube, "back in the grid at " + new int3(rest).v());
		}
	}

	[Fact]
	public void aBlueprintIsBuiltWhereNoChunkIsBuiltYetAndItsBlocksLeaveTheirChunk() {
		using (World w = new World("UniCraft")) {
			// the player moved where the chunk updater has built no chunk yet, then B
			w.run(cubes);
			w.run(new[] { "set UniPlayer Transform position 8,2.2,40", "frames 1" }.Concat(press("B")).ToArray());
			Assert.Contains("text tool7: 7 Blueprint 1", w.run("show"));
			Assert.Null(UniCraft.s.getSolidBlock(new Vector3(8, 1, 6)));
			Assert.False(GameObject.Find("0:0:0 Chunk").GetComponent<MeshRenderer>().enabled, "the cubes' chunk shows them no more");
		}
	}

	[Fact]
	public void theTwoByTwoGridPlacesFourBlocksAsItsGhostShows() {
		using (World w = new World("UniCraft")) {
			// a cube on the 2x2 grid (quantizeGrid 2, its ghost scaled 2x2): four cubes, not nine
			w.run(new[] { "set UniPlayer UniPlayer quantizeGrid 2", "frames 10" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha2")).Concat(click()).ToArray());
			Assert.Equal(4, UniCraft.s.blocks.Values.Count(b => b.type == BlockType.cube));
		}
	}

	[Fact]
	public void chunksBuiltWithoutMeshesKeepTheirGroundBlocks() {
		using (World w = new World("UniCraft")) {
			// ground on and meshes off (editor settings): the chunk's grid keeps the ground blocks it was built with
			w.run("set ChunkManager ChunkManager buildGround true", "set UniCraft UniCraft buildMeshes false", "frames 5");
			Assert.Same(UniCraft.s.getBlockAt(new Vector3(3, 0, 3)), GameObject.Find("0:0:0 Chunk").GetComponent<Chunk>().blocks[3, 0, 3]);
		}
	}

	[Fact]
	public void theTerrainBuildsAroundTheCameraIsDugAndScrolls() {
		using (World w = new World("UniCraft")) {
			w.run("frames 5");
			Assert.Equal(36, Object.FindObjectsOfType<DynamicChunk>().Length);
			Assert.True(vertexCount("Chunk0,0,0") > 0);
			float before = groundHeight("Chunk0,0,0");

			// look down at the ground 4 m ahead and dig a crater there with G
			w.run(click().Concat(look(0, -11.5f)).Concat(press("G")).Concat(new[] { "frames 2" }).ToArray());
			Assert.NotEqual(before, groundHeight("Chunk0,0,0"));
			Assert.True(GameObject.Find("Chunk0,0,0").GetComponent<DynamicChunk>().isPlayerInfluenced);

			// walking 20 m along +x moves the chunk window along: the chunks left behind go with their meshes
			float x0 = TerraGen.s.worldStartPosition.x;
			Mesh left = GameObject.Find("Chunk-48,0,0").GetComponent<MeshFilter>().sharedMesh;
			w.run(look(0, 11.5f).Concat(new[] { "key D down", "frames 150", "key D up", "frames 10" }).ToArray());
			Assert.True(TerraGen.s.worldStartPosition.x > x0);
			Assert.True(left == null, "the disposed chunk's mesh is destroyed");
			Assert.Equal(36, Object.FindObjectsOfType<DynamicChunk>().Length);
			Assert.All(Object.FindObjectsOfType<DynamicChunk>(), c => Assert.True(c.isDrawn, c.name + " has no mesh"));
		}
	}

	[Fact]
	public void theCraftsShellsDigTheTerrain() {
		using (World w = new World("UniCraft")) {
			buildCraft(w);
			w.run(press("B").Concat(new[] { "frames 60" }).Concat(press("E")).Concat(new[] { "frames 30" }).ToArray());
			float before = groundHeight("Chunk0,0,16");
			// the locked cursor stays at the screen's centre (the sky): the right button aims the gun, the mouse pulled down
			// lowers it onto the ground some 15 m ahead of the craft, and the left button fires
			w.run("mouse 640 360 1 down", "axis Mouse Y -0.7", "mouse 640 360 0 down", "frames 10", "mouse 640 360 0 up", "axis Mouse Y 0", "mouse 640 360 1 up", "frames 30");
			Assert.True(GameObject.Find("Chunk0,0,16").GetComponent<DynamicChunk>().isPlayerInfluenced);
			Assert.NotEqual(before, groundHeight("Chunk0,0,16"));
		}
	}
}
