using System.Collections.Generic;
using System.Linq;
using Renvofen;
using UnityEngine;
using Xunit;
using Zalritor;

// The UniCraft scene from the host's start: building with blocks (J20) and the marching-cubes terrain (J21), on typed input.
public class VoxelTests {
	static IEnumerable<string> press(string key) { return new[] { "key " + key + " down", "frames 1", "key " + key + " up", "frames 1" }; }
	static IEnumerable<string> click(int button = 0) { return new[] { "mouse 640 360 " + button + " down", "frames 1", "mouse 640 360 " + button + " up", "frames 2" }; }
	static IEnumerable<string> look(float x, float y) { return new[] { "axis Mouse X " + x, "axis Mouse Y " + y, "frames 1", "axis Mouse X 0", "axis Mouse Y 0", "frames 2" }; }

	// From the start at (8,2,2) facing +z: lock the mouse, look 18.8 degrees down, three cubes in a row (z 7, 6, 5).
	static readonly string[] cubes = new[] { "frames 10" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha2"))
		.Concat(click()).Concat(click()).Concat(click()).ToArray();

	static string[] craft() {
		return cubes.Concat(press("Alpha4")).Concat(click()) // the driver seat on top of the first cube
			.Concat(new[] { "key D down", "frames 30", "key D up", "frames 90" }) // to x 15.4, then wheels on the +x faces
			.Concat(press("Alpha5")).Concat(look(-33.27f, 3.945f)).Concat(click()).Concat(look(6.235f, 0.625f)).Concat(click())
			.Concat(look(27.035f, 0)).Concat(new[] { "key A down", "frames 60", "key A up", "frames 90" }) // to x 2, the -x faces
			.Concat(look(30.695f, -1.685f)).Concat(click()).Concat(look(-6.83f, 0.995f)).Concat(click())
			.Concat(look(-23.865f, 0)).Concat(new[] { "key D down", "frames 10", "key D up", "frames 60" }) // into the seat's entry sphere
			.ToArray();
	}

	static int vertexCount(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().mesh.vertices.Length; }

	[Fact]
	public void blocksArePlacedRotatedRemovedAndSavedAsABlueprintThatLoadsAfterARestart() {
		string prefs;
		using (World w = new World("UniCraft")) {
			prefs = w.prefs;
			w.run(cubes);
			UniCraft uc = UniCraft.s;
			for (int z = 5; z <= 7; z++) Assert.Equal(BlockType.cube, uc.getSolidBlock(new Vector3(8, 1, z)).type);
			Assert.True(vertexCount("0:0:0 Chunk") > 0);

			// a corner on the first cube, turned one step with the wheel
			w.run(press("Alpha3").Concat(new[] { "axis Mouse ScrollWheel 1", "frames 1", "axis Mouse ScrollWheel 0" }).Concat(click()).ToArray());
			Block corner = uc.getSolidBlock(new Vector3(8, 2, 5));
			Assert.Equal(BlockType.corner, corner.type);
			Assert.Equal(1, corner.rot);

			// the heat ray (right button) vaporises it
			w.run(press("Alpha2").Concat(new[] { "mouse 640 360 1 down", "frames 20", "mouse 640 360 1 up", "frames 2" }).ToArray());
			Assert.Null(uc.getSolidBlock(new Vector3(8, 2, 5)));

			string shown = w.run(press("B").Concat(new[] { "show" }).ToArray());
			Assert.Contains("text tool7: 7 Blueprint 1", shown);
			Assert.Null(uc.getSolidBlock(new Vector3(8, 1, 6)));
		}
		using (World w = new World("UniCraft", prefs)) {
			string shown = w.run(new[] { "frames 10", "show" }.Concat(click()).Concat(look(0, -9.4f)).Concat(press("Alpha7")).Concat(click()).ToArray());
			Assert.Contains("text tool7: 7 Blueprint 1", shown);
			Assert.Equal(3, UniCraft.s.blocks.Values.Count(b => b.type == BlockType.cube));
		}
	}

	[Fact]
	public void aDriverSeatAndFourWheelsMakeACarThatIsEnteredAndDriven() {
		using (World w = new World("UniCraft")) {
			string shown = w.run(craft().Concat(new[] { "show" }).ToArray());
			Assert.Contains("Press 'B' to Build Vehicle", shown);
			w.run(press("B").Concat(new[] { "frames 60" }).Concat(press("E")).ToArray());
			mgCar car = GameObject.Find("Car").GetComponent<mgCar>();
			Assert.True(car.isBuilt);
			Assert.Same(car, Game.s.client.drivingCar);
			Assert.Equal(4, car.GetComponentsInChildren<SuperWheel>().Length);
			float z0 = car.transform.position.z;

			w.run("key W down", "frames 120", "key W up");
			Assert.True(car.transform.position.z > z0 + 3, "the car drove forward: z " + car.transform.position.z);
			Assert.True(car.transform.position.y > 0.5f, "on the ground: y " + car.transform.position.y);
		}
	}

	[Fact]
	public void theTerrainBuildsAroundTheCameraIsDugAndScrolls() {
		using (World w = new World("UniCraft")) {
			w.run("frames 5");
			Assert.Equal(36, Object.FindObjectsOfType<DynamicChunk>().Length);
			int before = vertexCount("Chunk0,0,0");
			Assert.True(before > 0);

			// look down at the ground 4 m ahead and dig a crater there with G
			w.run(click().Concat(look(0, -11.5f)).Concat(press("G")).Concat(new[] { "frames 2" }).ToArray());
			Assert.NotEqual(before, vertexCount("Chunk0,0,0"));
			Assert.True(GameObject.Find("Chunk0,0,0").GetComponent<DynamicChunk>().isPlayerInfluenced);

			// walking 20 m along +x moves the chunk window along
			float x0 = TerraGen.s.worldStartPosition.x;
			w.run(look(0, 11.5f).Concat(new[] { "key D down", "frames 150", "key D up", "frames 10" }).ToArray());
			Assert.True(TerraGen.s.worldStartPosition.x > x0);
			Assert.Equal(36, Object.FindObjectsOfType<DynamicChunk>().Length);
		}
	}
}
