using UnityEngine;
using Xunit;
using Zalritor;

public class SoccerTests {
	// the soccer map keeps Game's statics single player; the next test starts from the lobby again
	static World soccer(string scene) {
		Game.netOff = false;
		Game.isSinglePlayer = false;
		return new World(scene);
	}

	[Fact]
	public void drivingTheBallIntoTheGoalScoresAndStartsTheNextRound() {
		using (var w = soccer("SplashSoccerCow")) {
			w.run("frames 5", "click startBtn", "frames 30");
			Assert.Contains("TextMesh: text=\"\"", w.run("find infoTxt"));
			w.run("axis Vertical 1");
			bool scored = false;
			for (int i = 0; i < 40 && !scored; i++)
				scored = w.run("frames 10", "find infoTxt").Contains("TextMesh: text=\"You Scored!\\n+1\"");
			Assert.True(scored);
			w.run("axis Vertical 0");
			Assert.Contains("TextMesh: text=\"Next Round!\"", w.run("frames 300", "find infoTxt"));
		}
	}

	[Fact]
	public void cowsShootNoFasterThanTheirShotDelay() {
		using (var w = soccer("SoccerCow")) {
			w.run("frames 60");
			Assert.InRange(Object.FindObjectsOfType<mgProjectile>().Length, 1, 2 * Mathf.CeilToInt(1 / 0.13f));
		}
	}

	// the cows' counter runs on over reloads of the pitch: the tenth cow and later still run at their targets
	[Fact]
	public void cowsOfAPitchLoadedAgainStillRunForward() {
		using (var w = soccer("SoccerCow")) {
			for (int i = 0; i < 5; i++) w.run("load SoccerCow", "frames 1");
			Assert.All(Object.FindObjectsOfType<SoccerCow>(), c => Assert.True(c.speed > 0, "speed " + c.speed));
		}
	}
}
