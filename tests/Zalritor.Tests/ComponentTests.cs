/*
 * Places components in the Splash scene with World.run's add/set commands, steps frames and reads
 * the results back from `find` text or from the live objects. Expected positions and angles are
 * worked out from the set speeds and one step of 1/60 s per frame. The static helper line narrows
 * a find dump to one object's line, and near compares vectors within a tolerance.
 */
using Spline;
using UnityEngine;
using Xunit;

// Scene components placed with the host's add/set, as the editor places them, then run over frames.
public class ComponentTests {
	/// <summary>
	/// The line must start with the name and " active=", so indented component lines never match,
	/// and Trim drops a trailing carriage return. A missing object gives "not found: " plus the
	/// name, which the callers' Contains checks then report.
	/// </summary>
	static string line(string shown, string name) {
		foreach (string l in shown.Split('\n')) if (l.StartsWith(name + " active=")) return l.Trim();
		return "not found: " + name;
	}

	[Fact]
	public void moversAndRotatorsMoveAndTurn() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Spinner RotateObject", "set Spinner RotateObject axisSpeed 0,90,0",
				"add Eole EoleTurn",
				"add Orbiter Orbit",
				"add From Transform", "add To Transform", "set To Transform position 10,0,0",
				"add Mover MoveTo", "set Mover MoveTo moveFrom From", "set Mover MoveTo moveTo To", "set Mover MoveTo speed 2",
				"add Looker dbLookAt", "set Looker dbLookAt lookAtTF To",
				"add Upward LockOrientation",
				"frames 60", "find Spinner", "find Eole", "find Orbiter", "find Mover", "find Looker", "find Upward");
			// 90 degrees a second on y over 60 frames of 1/60 s is one second, so 90.
			Assert.Contains("rotation=(0,90,0)", line(shown, "Spinner"));
			Assert.Contains("rotation=(15,0,0)", line(shown, "Eole"));
			// 0.841 and 0.54 are sin 1 and cos 1: a point one unit from the origin and one radian
			// round.
			Assert.Contains("position=(0.841,0,0.54)", line(shown, "Orbiter"));
			// Not 2 units a second: 8.692 equals 10·(1−(29/30)^60), a step of speed/60 = 1/30 of
			// the remaining gap on each of 60 frames.
			Assert.Contains("position=(8.692,0,0)", line(shown, "Mover"));
			// Looking from the origin at To on +x is a 90-degree yaw.
			Assert.Contains("rotation=(0,90,0)", line(shown, "Looker"));
			Assert.Contains("rotation=(270,0,0)", line(shown, "Upward"));
		}
	}

	[Fact]
	public void followersFollowAndBlendOverTime() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Lead Transform", "set Lead Transform position 0,0,10",
				"add Cam CamFollow", "set Cam CamFollow target Lead",
				"add Bob Transform", "set Bob Transform position 0,2,0",
				"add Floater FollowYpos", "set Floater FollowYpos followObj Bob", "set Floater FollowYpos yOffset 1",
				"add Drift InheritVelocity", "set Drift InheritVelocity vel 6,0,0", "set Drift InheritVelocity friction 0.95",
				"add Goal Transform", "set Goal Transform localPosition 4,0,0",
				"add Blend LerpTransform", "set Blend LerpTransform goalTF Goal", "set Blend LerpTransform amount 1",
				"add Shrink SlowScale",
				"add Holder Transform", "set Holder Transform position 5,0,0",
				"add Child WorldspaceOnStart", "set Child Transform parent Holder", "set Child Transform localPosition 1,0,0",
				"frames 60", "find Cam", "find Floater", "find Drift", "find Blend", "find Shrink", "find Child");
			// CamFollow goes its `speed` fraction of the way to (0,4,6) each step: 1, there at once
			Assert.Contains("position=(0,4,6)", line(shown, "Cam"));
			Assert.Contains("position=(0,3,0)", line(shown, "Floater")); // followObj without a parent
			// 1.812 equals 0.1·0.95·(1−0.95^60)/0.05. On each of 60 frames the velocity is scaled
			// by 0.95 and then moved for 1/60 s, so the first step covers 6/60·0.95.
			Assert.Contains("position=(1.812,0,0)", line(shown, "Drift"));
			Assert.Contains("position=(2,0,0)", line(shown, "Blend"));
			Assert.Contains("scale=(0.513,0.513,0.513)", line(shown, "Shrink")); // near halfway after 59/60 s of secs = 2
			// Holder's x of 5 plus the local 1 gives 6, and the world position is kept after the
			// unparenting checked below.
			Assert.Contains("position=(6,0,0)", line(shown, "Child"));
			Assert.DoesNotContain("  WorldspaceOnStart:", shown); // it removes itself
			// The path lookup fails because Child no longer sits under Holder.
			Assert.Null(GameObject.Find("Holder/Child"));

			UnityEngine.Object.Destroy(GameObject.Find("Blend"));
			// Destroy takes effect at the end of the frame, so two frames let the object and its
			// cleanup go.
			w.run("frames 2");
			Assert.Null(GameObject.Find("dummy")); // LerpTransform's snapshot goes with it
		}
	}

	[Fact]
	public void timersEnableDisableAndDestroyOnTime() {
		using (var w = new World("Splash")) {
			// Only log lines added after this count are checked for exceptions.
			int logged = EngineHost.log.Count;
			string shown = w.run(
				"add Doomed DeadTime", "set Doomed DeadTime LifeTime 0.5",
				"add Flash DisableTimer", "set Flash DisableTimer time 0.5",
				"add Thing Transform", "add Shower EnableTimer", "set Shower EnableTimer obj Thing", "set Shower EnableTimer time 0.5",
				"add Hidden Transform", "add Hider HideOnAwake", "set Hider HideOnAwake objs Hidden",
				"add Spinner RotateObject", "set Spinner RotateObject axisSpeed 0,90,0", "set Spinner RotateObject enabled false",
				"add Sign MeshRenderer", "set Sign MeshRenderer enabled false",
				"add Starter EnableOnStart", "set Starter EnableOnStart components Spinner", "set Starter EnableOnStart renderers Sign",
				"add Far Light", "add Culler Zalritor.DisableDist", "set Culler DisableDist MaxDist 10",
				"set Culler DisableDist objs Far", "set Culler Transform position 0,0,100",
				"frames 2", "find Doomed", "find Flash", "find Thing", "find Hidden", "find Far", "find Spinner", "find Sign");
			// Two frames are well under the 0.5 s timers, so nothing timed has fired yet. Thing
			// and Hidden are already hidden, and Far is off with Culler moved to z 100 against a
			// MaxDist of 10.
			Assert.Contains("Doomed active=True", shown);
			Assert.Contains("Flash active=True", shown);
			Assert.Contains("Thing active=False", shown);
			Assert.Contains("Hidden active=False", shown);
			Assert.Contains("Far active=False", shown);
			// Spinner started disabled; EnableOnStart turned it on, and two frames at 1.5 degrees
			// each give 3.
			Assert.Contains("rotation=(0,3,0)", line(shown, "Spinner"));
			// Sign's renderer is also switched on by EnableOnStart.
			Assert.Contains("MeshRenderer: enabled=True", shown);

			// 32 frames in all is about 0.53 s, past each 0.5 s timer: Doomed is destroyed, Flash
			// turned off and Thing shown.
			shown = w.run("frames 30", "find Doomed", "find Flash", "find Thing");
			Assert.Contains("not found: Doomed", shown);
			Assert.Contains("Flash active=False", shown);
			Assert.Contains("Thing active=True", shown);
			Assert.DoesNotContain(EngineHost.log.GetRange(logged, EngineHost.log.Count - logged), l => l.StartsWith("Exception"));
		}
	}

	[Fact]
	public void spawnersSpawnWhereTheyShould() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Seed Transform",
				"add Nest InstaFab", "set Nest InstaFab _prefab Seed", "set Nest Transform position 3,0,0",
				"add Bomb SpawnOnDestroy", "set Bomb SpawnOnDestroy spawnPrefab Seed", "set Bomb Transform position 0,5,0",
				"add Bomb DeadTime", "set Bomb DeadTime LifeTime 0.1",
				"add Spark Transform",
				"add Glass Rigidbody", "add Glass BoxCollider", "add Glass SleepRBuntilHit",
				"set Glass SleepRBuntilHit fx Spark", "set Glass SleepRBuntilHit removeAfterSecs 1", "set Glass Transform position 0,-30,20",
				"add Ball Rigidbody", "add Ball SphereCollider", "set Ball Rigidbody useGravity false",
				"set Ball Transform position 0,-27,20", "set Ball Rigidbody velocity 0,-20,0",
				"frames 20", "find Nest/Seed(Clone)", "find Glass", "find Spark(Clone)");
			// InstaFab's copy sits under Nest, so the path lookup reaches it at Nest's (3,0,0).
			Assert.Contains("Seed(Clone) active=True tag=Untagged position=(3,0,0)", shown);
			// The copy that SpawnOnDestroy leaves when DeadTime removes Bomb after 0.1 s is
			// searched for among all transforms, at Bomb's (0,5,0).
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Seed(Clone)" && t.position == new Vector3(0, 5, 0));
			Assert.Contains("constraints=None", shown); // the hit freed the glass
			Assert.Contains("Spark(Clone) active=True", shown);

			// The hit was seen within the first 20 frames, so frame 80 is at least one second
			// after it, past removeAfterSecs 1.
			shown = w.run("frames 60", "find Glass");
			Assert.Contains("not found: Glass", shown);
		}
	}

	[Fact]
	public void forcesAndBoundariesActOnBodies() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Crate Rigidbody", "set Crate Rigidbody useGravity false", "add Crate AddForce", "set Crate AddForce Force 0,0,600",
				"add Pusher Rigidbody", "set Pusher Rigidbody useGravity false", "add Pusher testForce", "set Pusher testForce dir 0,0.1,0",
				"add Wheel Rigidbody", "set Wheel Rigidbody useGravity false", "add Wheel uniMotor",
				"add Body Rigidbody", "set Body Rigidbody isKinematic true", "add COM Transform", "set COM Transform parent Body",
				"set COM Transform localPosition 0,-1,2", "add Shell CenterOfMassBody", "set Shell CenterOfMassBody COM COM",
				"set Shell Transform parent Body", "set Shell Transform localScale 2,2,2",
				"add Spawn Transform", "set Spawn Transform position 0,50,0",
				"add Pit BoxCollider", "set Pit BoxCollider isTrigger true", "set Pit BoxCollider size 20,2,20", "set Pit Transform position 0,-5,0",
				"add Pit ResetBoundary", "set Pit ResetBoundary resetPos Spawn",
				"add Faller Rigidbody", "add Faller SphereCollider",
				"frames 60", "find Crate", "find Pusher", "find Wheel", "find Body", "find Faller");
			Assert.Contains("velocity=(0,0,10)", shown); // 600 N for one step of 1/60 s on 1 kg
			Assert.Contains("velocity=(0,6,0)", shown); // 0.1 N·s each of 60 steps
			Assert.Contains("angularVelocity=(7,0,0)", shown); // up to the body's maxAngularVelocity
			// COM's local (0,-1,2) doubled, matching Shell's localScale of 2.
			Assert.Contains("centerOfMass=(0,-2,4)", shown);
			// Faller drops into Pit's trigger and is put back at Spawn's height of 50, then falls
			// again, so only a height in the forties passes.
			Assert.Matches(@"Faller active=True tag=Untagged position=\(0,4\d\.\d+,0\)", shown);
		}
	}

	[Fact]
	public void effectsFadeDimAndPlay() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Smoke MeshRenderer", "set Smoke MeshRenderer material SmokeMat", "add Smoke FadeShader",
				"add Skin SkinnedMeshRenderer", "set Skin SkinnedMeshRenderer materials Body,Paint",
				"add Skin SkinnedColor", "set Skin SkinnedColor colorTextures BlueSkin,RedSkin",
				"add Box MouseEvents", "set Box MouseEvents onMouseUp Smoke setAlpha 0.9", "set Box MouseEvents onMouseUp Skin setNameColor blue",
				"add Torch Light", "set Torch Light intensity 2", "add Torch FlashLight",
				"add Glow LensFlare", "set Glow LensFlare brightness 1", "set Glow Transform position 0,0,200", "add Glow FlareFade",
				"add Trail TrailRenderer", "set Trail Transform position 0,0,300", "add Trail TrailRenderLOD",
				"add Music AudioSource", "add Music calvetorSound", "set Music calvetorSound sounds Wind",
				"add Screen VideoStream",
				"frames 2", "click Box", "frames 10", "find Smoke", "find Skin");
			// Clicking Box fires both onMouseUp calls, and ten frames later the tint alpha reads
			// 0.664.
			Assert.Contains("SmokeMat{color=(1,1,1,1) tint=(0,0,0,0.664)}", shown);
			// The second material, Paint, takes the first texture, BlueSkin.
			Assert.Contains("Paint{color=(1,1,1,1) texture=BlueSkin}", shown);

			// Sixty more frames let the torch dim, the distant flare and trail adjust, and the
			// audio and video play.
			shown = w.run("frames 60", "find Torch", "find Glow", "find Trail", "find Music", "find Screen");
			Assert.Contains("intensity=0.00101", shown);
			Assert.Contains("brightness=0.125", shown);
			Assert.Contains("minVertexDistance=5", shown);
			Assert.Contains("clip=Wind", shown);
			Assert.Contains("isPlaying=True", shown);
			Assert.Matches("url=\".*air-wars-2.mp4\"  isPlaying=True", shown);
		}
	}

	[Fact]
	public void trackBrushReachesTheDrawingMaterial() {
		using (var w = new World("Splash")) {
			// The mouse is at 960 540 with button 1 held, and Mud's collider stands at z 10.
			w.run("add Mud MeshRenderer", "set Mud MeshRenderer material MudMat", "add Mud DrawTracksWithMouse",
				"set Mud DrawTracksWithMouse drawShader TrackShader", "set Mud DrawTracksWithMouse BrushSize 3", "add Mud BoxCollider",
				"set Mud BoxCollider size 20,20,1", "set Mud Transform position 0,0,10", "frames 1", "mouse 960 540 1 down", "frames 1");
			DrawTracksWithMouse d = GameObject.Find("Mud").GetComponent<DrawTracksWithMouse>();
			// drawMat is private, so it is read by reflection.
			Material draw = (Material)typeof(DrawTracksWithMouse).GetField("drawMat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d);
			Assert.Equal(3f, draw.GetFloat("_BrushSize"));
			Assert.Equal(1f, draw.GetFloat("_Trasparency"));
			Assert.NotNull(GameObject.Find("Mud").GetComponent<Renderer>().material.GetTexture("_Splat"));
			Vector3 at = GameObject.Find("db-cubeFollow 1").transform.position; // the right button's marker follows the mouse
			w.run("mouse 1200 700 1 down", "frames 1");
			// Moving the mouse to 1200 700 must carry the marker more than one unit toward +x.
			Assert.True(GameObject.Find("db-cubeFollow 1").transform.position.x > at.x + 1);
		}
	}

	[Fact]
	public void enemyFinderSkipsDestroyedEnemiesAndPlanetKeepsItsAngle() {
		using (var w = new World("Splash")) {
			string shown = w.run(
				"add Near Transform", "set Near Transform tag Enemy", "set Near Transform position 0,0,5",
				"add Far Transform", "set Far Transform tag Enemy", "set Far Transform position 0,0,50",
				"add Finder EnemyFinder",
				"add Planet RotatePlanet", "set Planet RotatePlanet axisSpeed 30",
				"frames 60", "find Finder");
			// Near at distance 5 beats Far at 50.
			Assert.Contains("closestEnemy=Near", shown);
			int logged = EngineHost.log.Count;
			UnityEngine.Object.Destroy(GameObject.Find("Near"));
			shown = w.run("frames 30", "find Finder");
			Assert.Contains("closestEnemy=Far", shown);
			// The finder must drop the destroyed Near without throwing.
			Assert.DoesNotContain(EngineHost.log.GetRange(logged, EngineHost.log.Count - logged), l => l.StartsWith("Exception"));

			// Leaving the scene stores the planet's angle under planetRotY.
			w.run("load Splash");
			Assert.Equal(45f, PlayerPrefs.GetFloat("planetRotY"), 2); // 90 frames at 30 degrees a second
			shown = w.run("add Planet RotatePlanet", "set Planet RotatePlanet axisSpeed 0", "frames 1", "find Planet");
			// A new RotatePlanet with speed 0 takes the stored 45 as its z angle.
			Assert.Contains("rotation=(0,0,45)", shown);
		}
	}

	[Fact]
	public void linksOpenTheirAddress() {
		using (var w = new World("Splash")) {
			w.run("add Sponsor OpenURL", "set Sponsor OpenURL URL http://sponsor.example/",
				"add SponsorBtn Button", "set SponsorBtn Button onClick Sponsor open",
				"add WebLink Zalritor.UI.LinksWebGL.Link", "set WebLink Link url https://links.example/page",
				"add LinkBtn Button", "set LinkBtn Button onClick WebLink OpenLinkJSPlugin",
				"add Banner MeshRenderer", "set Banner MeshRenderer material Plate", "add Banner Zalritor.BtnSponsorLink",
				"frames 2", "click SponsorBtn", "click LinkBtn", "click Banner");
			// The last three opened addresses must come from the three clicks, in click order.
			Assert.Equal(new[] { "http://sponsor.example/", "https://links.example/page", "http://arcadestudio.example" },
				EngineHost.openedUrls.GetRange(EngineHost.openedUrls.Count - 3, 3).ToArray());
			string[] banner = { "add Banner MeshRenderer", "add Banner Zalritor.BtnSponsorLink", "frames 1" };
			// The same Banner commands run in each newly loaded scene.
			w.run("load Garage"); w.run(banner);
			Assert.NotNull(GameObject.Find("Banner")); // the sponsor button shows in the Garage and goes on the maps
			w.run("load Farm"); w.run(banner);
			Assert.Null(GameObject.Find("Banner"));
		}
	}

	static void near(Vector3 expected, Vector3 actual) {
		// Vectors are compared by the length of their difference, below 1e-4, since float results
		// rarely match exactly.
		Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void bezierPointsAndDirections() {
		Vector3 p0 = Vector3.zero, p1 = new Vector3(0, 2, 0), p2 = new Vector3(2, 2, 0), p3 = new Vector3(2, 0, 0);
		// The quadratic at t 0.5 weights its points 0.25, 0.5 and 0.25: 0.5·(0,2,0) + 0.25·(2,0,0)
		// = (0.5,1,0).
		near(new Vector3(0.5f, 1, 0), Bezier.GetPoint(p0, p1, p3, 0.5f));
		// The cubic at t 0.5 weights its points 0.125, 0.375, 0.375 and 0.125, giving (0.75+0.25,
		// 0.75+0.75, 0) = (1,1.5,0).
		near(new Vector3(1, 1.5f, 0), Bezier.GetPoint(p0, p1, p2, p3, 0.5f));
		// 3·[0.25·(0,2,0) + 0.5·(2,0,0) + 0.25·(0,−2,0)] = (3,0,0).
		near(new Vector3(3, 0, 0), Bezier.GetFirstDerivative(p0, p1, p2, p3, 0.5f));
		// At t 1 the quadratic derivative is 2·(p3−p1) = 2·(2,−2,0).
		near(new Vector3(4, -4, 0), Bezier.GetFirstDerivative(p0, p1, p3, 1f));
		near(new Vector3(4, -4, 0), Bezier.GetFirstDerivative(p0, p1, p3, 3f)); // t clamped as the cubic's is

		using (var w = new World("Splash")) {
			string shown = w.run("add Curve BezierCurve", "set Curve BezierCurve points 0,0,0;0,2,0;2,2,0;2,0,0",
				"set Curve Transform position 10,0,0", "set Curve Transform localScale 2,2,2", "frames 1", "find Curve");
			Assert.Contains("points=[(0,0,0), (0,2,0), (2,2,0), (2,0,0)]", shown);
			BezierCurve c = GameObject.Find("Curve").GetComponent<BezierCurve>();
			// The curve's points are local: 2·(1,1.5,0) plus the position (10,0,0).
			near(new Vector3(12, 3, 0), c.GetPoint(0.5f));
			// Velocity is scaled but not offset: 2·(3,0,0).
			near(new Vector3(6, 0, 0), c.GetVelocity(0.5f));
			// At t 0 the derivative 3·(0,2,0) normalizes to (0,1,0).
			near(new Vector3(0, 1, 0), c.GetDirection(0f));
			c.Reset();
			// After Reset the points give local (2.5,0,0) at t 0.5, which the scale of 2 and
			// offset of 10 turn into (15,0,0).
			near(new Vector3(15, 0, 0), c.GetPoint(0.5f));
		}
	}
}
