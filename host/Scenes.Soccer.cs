// The soccer title's splash (the lobby with SplashCanvasSoccerCow's start button) and the SoccerCow map: the ball, two
// goals and the gun-carrying cows, on the single-player map base.
using UnityEngine;
using Zalritor;
using Object = UnityEngine.Object;

namespace Zalritor.Host {
	public static partial class Scenes {
		public static void registerSoccer() {
			// the mark a shot leaves on the ball: mgProjectile stops on colliders whose tag names one of its impactObjects
			GameObject mark = EngineHost.prefab("SoccerBall", g => put<DeadTime>(g).LifeTime = 2);
			EngineHost.prefabs["Bullet"].GetComponent<mgProjectile>().impactObjects.Add(mark);
			EngineHost.registerScene("SplashSoccerCow", buildSplashSoccerCow);
			EngineHost.registerScene("SoccerCow", buildSoccerCow);
		}

		public static void buildSplashSoccerCow() {
			buildSplash();
			GameObject canvas = obj("SplashCanvasSoccerCow");
			canvas.AddComponent<Canvas>();
			put<SplashCanvasSoccerCow>(canvas).startBtn = button("startBtn", canvas.transform, "Play Soccer");
		}

		// The pitch: the player's car faces the blue goal across the centre spot, the red goal lies behind it, the cows
		// (the player's red team) start behind the ball.
		public static void buildSoccerCow() {
			GameObject gameObj = buildMapBase("SoccerCow");
			Game game = gameObj.GetComponent<Game>();
			game.startInEditorTestMapMode = true;
			game.isSoccerGame = true;
			gameObj.GetComponent<BotManager>().totalBots = 0;
			Camera.main.transform.Find("infoTxt").gameObject.SetActive(true); // Game.showInfoTxt writes this text itself

			int n = Mathf.Clamp(Game.chosenCarNum, 1, settings.carPrefabs.Length);
			GameObject player = Object.Instantiate(settings.carPrefabs[n - 1], new Vector3(0, 0.2f, -30), Quaternion.identity);
			player.name = "PlayerCar";
			player.tag = "Player";

			GameObject ball = obj("SoccerBall");
			ball.tag = "SoccerBall";
			ball.transform.position = new Vector3(0, 1.5f, 0);
			ball.AddComponent<Rigidbody>().mass = 100;
			ball.AddComponent<SphereCollider>().radius = 1.5f;
			put<mgNetBall>(ball);
			GameObject centre = obj("CentreSpot");
			centre.transform.position = ball.transform.position;

			goal("blue", 60, ball, centre.transform);
			goal("red", -90, ball, centre.transform);
			cow(new Vector3(-40, 0.05f, -50));
			cow(new Vector3(40, 0.05f, -50));
		}

		static void goal(string team, float z, GameObject ball, Transform centre) {
			GameObject g = obj("SoccerGoal-" + team);
			g.transform.position = new Vector3(0, 5, z);
			BoxCollider box = g.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(24, 10, 6);
			GameObject fireworks = obj("Fireworks-" + team, g.transform);
			fireworks.SetActive(false);
			SoccerGoalTrigger t = put<SoccerGoalTrigger>(g);
			t.soccerBallObj = ball;
			t.fireworksObj = fireworks;
			t.resetSoccerBallPos = centre;
		}

		// A cow: SoccerCow makes it a bot that runs at the ball or the player; its BotBrain holds the bullet speed its shots
		// take; mgGunCow on its head shoots at the ball or the player.
		static void cow(Vector3 pos) {
			GameObject c = obj("SoccerCow");
			c.transform.position = pos;
			Rigidbody rb = c.AddComponent<Rigidbody>();
			rb.mass = 300;
			rb.drag = 1;
			rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation; // it glides; SoccerCow turns it
			BoxCollider body = c.AddComponent<BoxCollider>();
			body.size = new Vector3(1.2f, 1.6f, 2.4f);
			body.center = new Vector3(0, 0.8f, 0);
			put<PlayerEntity>(c).deathOrbPrefab = EngineHost.prefabs["DeathOrb"];
			put<BotBrain>(c);
			put<SoccerCow>(c);
			GameObject gunObj = obj("Gun", c.transform);
			gunObj.transform.localPosition = new Vector3(0, 1.8f, 1);
			mgGunCow gun = put<mgGunCow>(gunObj);
			WeaponLauncher launcher = put<WeaponLauncher>(gunObj);
			launcher.projectilePrefab = EngineHost.prefabs["Bullet"];
			launcher.InfinityAmmo = true;
			gun.weapons = new[] { launcher };
			GameObject tip = obj("GunTip", gunObj.transform);
			tip.transform.localPosition = new Vector3(0, 0, 1);
			gun.firePoint = tip.transform;
		}
	}
}
