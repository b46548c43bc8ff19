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
			w.run("set Game BotManager totalBots 0", "frames 30", "axis Vertical 1", "frames 90");
			Assert.Matches(@"text CurSpeedTxt: ([2-9]\d|\d{3})", w.run("show"));
			Transform car = GameObject.Find("PlayerCar").transform;
			Assert.True(car.position.z > -40);
			w.run("axis Horizontal 1", "frames 60");
			Assert.InRange(car.rotation.eulerAngles.y, 15f, 180f);
			Assert.True(car.position.x > 2);
		}
	}

	[Fact]
	public void shotsKillABotThatRespawnsAndTheKillGoesToTheShooter() {
		using (var w = farm()) {
			w.run("frames 150");
			Player bot = BotManager.s.bots[0];
			bool died = false;
			for (int i = 0; i < 600 && !died; i++) {
				Vector3 p = Camera.main.WorldToScreenPoint(bot.tf.position + Vector3.up);
				w.run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} 0 down", p.x, p.y), "frames 1");
				died = !bot.isActive;
			}
			Assert.True(died);
			w.run("mouse 640 360 0 up");
			Assert.Equal(1, Game.s.client.killsWon);
			Assert.True(Game.s.client.xpEarned > 0);
			Assert.Contains("text txtKillsRed: Kills: 1", w.run("show"));
			w.run("frames " + Mathf.CeilToInt(bot.curEntity.botBrain.respawnDelay * 60 + 5));
			Assert.True(bot.isActive);
			Assert.Equal(100f, bot.curEntity.health);
		}
	}

	[Fact]
	public void botsSpawnAndDrive() {
		using (var w = farm()) {
			w.run("frames 300");
			Assert.Equal(BotManager.s.totalBots, BotManager.s.bots.Count);
			foreach (Player bot in BotManager.s.bots)
				Assert.True(bot.curEntity.rb.velocity.magnitude > 5);
		}
	}
}
