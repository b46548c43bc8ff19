/*
 * Drives the Farm map, and the carrier jet when chosenCarNum is 2, through World.run's typed axes,
 * keys and mouse presses. It then checks speed, turning and skid sound, shooting and bot respawn,
 * orbs and turbo, jumping and the reset key, mines, death zones, ramming, gun aim and lakes. Each
 * test opens its own World and polls in short frame batches up to a cap, so a slow outcome fails
 * an assertion instead of hanging.
 */
using System.Globalization;
using UnityEngine;
using Xunit;
using Zalritor;

public class DriveTests : System.IDisposable {
	static World farm() { return new World("Farm"); }

	// the single-player map leaves Game's statics single player; the next test starts from the lobby again
	public void Dispose() {
		Game.netOff = false;
		Game.isSinglePlayer = false;
	}

	[Fact]
	public void throttleSpeedsTheCarUpAndSteeringTurnsIt() {
		using (var w = farm()) {
			const string wheel = "PlayerCar/Collider_WheelFL";
			// Skid effects go on the front-left wheel with m_SlipLimit 0.1, so a hard turn counts
			// as a skid; 30 frames settle before full throttle.
			w.run("set Game BotManager totalBots 0", "add " + wheel + " AudioSource", "add " + wheel + " WheelEffects", "add " + wheel + " Skidmarks",
				"set " + wheel + " Skidmarks m_SlipLimit 0.1", "frames 30", "axis Vertical 1", "frames 90");
			// The shown speed must be 20 to 99 or have three digits.
			Assert.Matches(@"text CurSpeedTxt: ([2-9]\d|\d{3})", w.run("show"));
			Transform car = GameObject.Find("PlayerCar").transform;
			// The car left its spawn near z −60 and crossed z −40.
			Assert.True(car.position.z > -40);
			w.run("axis Horizontal 1", "frames 60");
			// Steering right gives a yaw between 15 and 180 degrees and moves the car to +x.
			Assert.InRange(car.rotation.eulerAngles.y, 15f, 180f);
			Assert.True(car.position.x > 2);
			AudioSource skid = GameObject.Find(wheel).GetComponent<AudioSource>();
			Assert.True(skid.isPlaying); // the turn skids
			// 240 idle frames let the car slow until the skid ends.
			w.run("axis Horizontal 0", "axis Vertical 0", "frames 240");
			Assert.False(skid.isPlaying); // and its sound stops with the skid
		}
	}

	[Fact]
	public void shotsKillABotThatRespawnsAndTheKillGoesToTheShooter() {
		using (var w = farm()) {
			w.run("frames 150");
			Player bot = BotManager.s.bots[0];
			bool died = false, hit = false;
			// For up to 600 frames the left button is held at the bot's screen point, recomputed
			// each frame.
			for (int i = 0; i < 600 && !died; i++) {
				Vector3 p = Camera.main.WorldToScreenPoint(bot.tf.position + Vector3.up);
				w.run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} 0 down", p.x, p.y), "frames 1");
				died = !bot.isActive;
				// hit is assigned inside the test, so this runs only on the first damaging frame.
				// The shown loss is the health lost times ten, e.g. 97.5 left shows -25.
				if (!hit && (hit = bot.curEntity.health < 100)) // the first shell takes the health it shows, once
					Assert.Contains("infoTxt(Clone): -" + Mathf.RoundToInt((100 - bot.curEntity.health) * 10) + "\n", w.run("show").Replace("\r", ""));
			}
			Assert.True(died);
			Orb[] orbs = Object.FindObjectsOfType<Orb>(); // the kill drops orbs; the client's car drives into them
			Vector3 o = orbs[0].transform.position;
			w.run("set PlayerCar mgCar turboJuice 50", string.Format(CultureInfo.InvariantCulture, "set PlayerCar UnityEngine.Transform position {0},{1},{2}", o.x, o.y, o.z), "frames 2");
			Assert.Empty(Object.FindObjectsOfType<Orb>());
			// Each orb adds 10, capped at 100, and the −1 allows for float rounding.
			Assert.InRange(((mgCar)Game.s.client.drivingCar).turboJuice, 50f + 10 * orbs.Length - 1, 100f);
			w.run("mouse 640 360 0 up");
			Assert.Equal(1, Game.s.client.killsWon);
			Assert.True(Game.s.client.xpEarned > 0);
			Assert.Contains("text txtKillsRed: Kills: 1", w.run("show"));
			// respawnDelay seconds as frames plus 5, e.g. a delay of 3 gives 185 frames.
			w.run("frames " + Mathf.CeilToInt(bot.curEntity.botBrain.respawnDelay * 60 + 5));
			Assert.True(bot.isActive);
			Assert.Equal(100f, bot.curEntity.health);
		}
	}

	[Fact]
	public void botsSpawnAndDrive() {
		using (var w = farm()) {
			w.run("frames 150", "mouse 640 360 1 down", "frames 1", "mouse 640 360 1 up", "frames 2");
			// Button 1 is the right click.
			Assert.Single(Object.FindObjectsOfType<ExplosiveMine>()); // the player's right click launches the client's catapult only
			w.run("frames 147");
			Assert.Equal(BotManager.s.totalBots, BotManager.s.bots.Count);
			foreach (Player bot in BotManager.s.bots)
				Assert.True(bot.curEntity.rb.velocity.magnitude > 5);
			w.run("frames 300"); // past their target they turn back to it, not off the map's edge
			foreach (Player bot in BotManager.s.bots)
				Assert.True(Vector3.Angle(bot.tf.forward, Vector3.back) > 30);
		}
	}
	[Fact]
	public void theJetTakesOffFromItsCarrierClimbsAndBanks() {
		using (var w = farm()) {
			Game.chosenCarNum = 2; // the garage's choice
			// Reloading Farm applies chosenCarNum 2, which puts the player on the carrier's
			// runway.
			w.run("load Farm", "set Game BotManager totalBots 0", "frames 30");
			mgCar jet = GameObject.Find("PlayerCar").GetComponent<mgCar>();
			Assert.True(jet.jetParams.isOnRunway);
			Assert.InRange(Vector3.Distance(jet.tf.position, jet.jetParams.aircraftCarrier.transform.position), 0, 60);
			// 420 frames, seven seconds, with the mouse low on the screen, to take off and climb
			// above 15.
			w.run("mouse 640 600", "frames 420");
			Assert.False(jet.jetParams.isOnRunway);
			Assert.True(jet.tf.position.y > 15);
			// With the mouse moved right, the jet banks below −10 and its roll falls between 180
			// and 350.
			w.run("mouse 1100 600", "frames 30");
			Assert.True(jet.bank < -10);
			Assert.InRange(jet.tf.rotation.eulerAngles.z, 180f, 350f);
		}
	}

	[Fact]
	public void turboSpendsJuiceJumpLiftsAndTheResetKeyBringsTheCarBack() {
		using (var w = farm()) {
			w.run("set Game BotManager totalBots 0", "frames 30", "key LeftShift down", "axis Vertical 1", "frames 60");
			mgCar car = (mgCar)Game.s.client.drivingCar;
			// 60 frames of LeftShift must spend juice without emptying it.
			Assert.InRange(car.turboJuice, 1f, 80f);
			w.run("key LeftShift up", "axis Vertical 0", "frames 90", "key Space down", "frames 10");
			Assert.True(car.tf.position.y > 1);
			w.run("key Space up", "frames 90", "key R down", "frames 2", "key R up", "frames 150");
			Assert.Contains("..RESETING..", string.Join("\n", EngineHost.log));
			Assert.True(car.tf.position.z > 0);
			// (1.5 + respawnDelay) seconds as frames plus 10, e.g. a delay of 3 gives 280, after
			// which the car is back at (0,0.2,−60).
			w.run("frames " + Mathf.CeilToInt((1.5f + Game.respawnDelay) * 60 + 10));
			Assert.True(Game.s.client.isActive);
			Assert.InRange(Vector3.Distance(car.tf.position, new Vector3(0, 0.2f, -60)), 0, 3);
		}
	}

	[Fact]
	public void minesDeathAndKillZonesAndRammingActOnWhatTouchesThem() {
		using (var w = farm()) {
			w.run("set Game BotManager totalBots 0", "frames 150", "mouse 640 360 1 down", "frames 1", "mouse 640 360 1 up", "frames 90");
			Player client = Game.s.client;
			ExplosiveMine mine = Object.FindObjectOfType<ExplosiveMine>();
			Vector3 minePos = mine.transform.position;
			Assert.True(minePos.z > -50 && minePos.y > 3); // the catapult threw it forward and up
			// The car is moved to x −100 and driven into the death zone there.
			w.run("set PlayerCar UnityEngine.Transform position -100,0.3,-12", "axis Vertical 1", "frames 90");
			Assert.False(client.isActive);
			Assert.InRange(client.curEntity.health, -1000f, -899f); // DeathCol: -1000
			w.run("axis Vertical 0", "frames " + Mathf.CeilToInt(Game.respawnDelay * 60 + 10));
			Assert.True(client.isActive);
			// After respawning, the car is moved to x −140, into the kill-on-contact zone.
			w.run("frames 60", "set PlayerCar UnityEngine.Transform position -140,0.3,-12", "axis Vertical 1", "frames 90");
			Assert.False(client.isActive);
			Assert.InRange(client.curEntity.health, -50f, 0f); // KillOnContact's self-destruct
			Assert.True(mine == null); // it landed and blew up (mgProjectile's impact)
			// The blast from the mine's impact lies further along z than where the mine was first
			// seen.
			Assert.Contains(Object.FindObjectsOfType<Explosion>(), e => e.name == "HitBlast(Clone)" && e.transform.position.z > minePos.z);
		}
		using (var w = farm()) {
			// A fresh Farm with one bot runs at full throttle and turbo, checked every 10 frames
			// for a CRUSH line for up to 600 frames.
			w.run("set Game BotManager totalBots 1", "frames 150", "axis Vertical 1", "key LeftShift down");
			bool rammed = false;
			for (int i = 0; i < 60 && !rammed; i++) {
				w.run("frames 10");
				rammed = EngineHost.log.Exists(l => l.Contains("CRUSH"));
			}
			Assert.True(rammed);
			Assert.True(BotManager.s.bots[0].curEntity.health < 100);
		}
	}

	// a car left by its player still skids, skid chunks turned off, a vacant car not flagged pick-up: nothing throws
	[Fact]
	public void aCarLeftByItsPlayerSkidChunksOffAndAnUnflaggedVacantCarThrowNothing() {
		using (var w = farm()) {
			// With skid chunks off, the pickup car unflagged and the player able to leave, the car
			// is driven into the x −100 death zone.
			w.run("set Game BotManager totalBots 0", "set Game DebriManager skidChunksEnabled false", "frames 150", "set PickupCar(Clone) mgCar isPickUp false",
				"set PlayerCar Zalritor.Player canExitCar true", "set PlayerCar UnityEngine.Transform position -100,0.3,-12", "axis Vertical 1", "frames 200");
			Assert.Null(Game.s.client.drivingCar); // the death took the player out of the car
			// Only exceptions thrown from those three types fail the test.
			Assert.DoesNotContain(EngineHost.log, l => System.Text.RegularExpressions.Regex.IsMatch(l, "Exception.* at (SuperWheel|DebriManager|CarManager)"));
		}
	}

	// the gun's rotating part turns toward where the mouse points
	[Fact]
	public void theGunTurnsToTheMouse() {
		using (var w = farm()) {
			// With the mouse at x 1200 and speedRot 5, the barrel's yaw must land between 10 and
			// 90 degrees.
			w.run("add AimGun Zalritor.Gun", "add Barrel Transform", "set AimGun Zalritor.Gun rotateObj Barrel", "set AimGun Zalritor.Gun speedRot 5", "mouse 1200 360", "frames 60");
			Assert.InRange(GameObject.Find("Barrel").transform.rotation.eulerAngles.y, 10f, 90f);
		}
	}

	// a lake the jet has left does not lift it while it is in another, lower lake
	[Fact]
	public void onlyTheLakeTheJetIsInActsOnIt() {
		using (var w = farm()) {
			Game.chosenCarNum = 2;
			w.run("load Farm", "set Game BotManager totalBots 0");
			// High stands at x 100 with its surface at y 10, Low at x 200 with its surface at y
			// −10; the 60-wide boxes leave a gap from 130 to 170.
			foreach (string[] l in new[] { new[] { "High", "100", "10" }, new[] { "Low", "200", "-10" } })
				w.run("add " + l[0] + " Zalritor.Lake", "add " + l[0] + " BoxCollider", "set " + l[0] + " BoxCollider isTrigger true", "set " + l[0] + " BoxCollider size 60,40,60",
					"set " + l[0] + " Transform position " + l[1] + ",0,0", "add " + l[0] + "Surface Transform", "set " + l[0] + "Surface Transform position 0," + l[2] + ",0",
					"set " + l[0] + " Zalritor.Lake waterSurfaceTF " + l[0] + "Surface");
			w.run("frames 30", "set PlayerCar Transform position 100,0.3,0", "frames 3");
			Transform jet = GameObject.Find("PlayerCar").transform;
			Assert.InRange(jet.position.y, 6.5f, 8f); // the high lake keeps it at most maxDepth under its surface
			// The jet passes through the gap at 150 before entering Low.
			w.run("set PlayerCar Transform position 150,0.3,0", "frames 2", "set PlayerCar Transform position 200,0.3,0", "frames 3");
			// Low alone now acts, so the jet sits between 0 and 3.
			Assert.InRange(jet.position.y, 0f, 3f);
		}
	}
}
