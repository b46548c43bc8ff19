using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zalritor;

public class RaceTests {
	// the driver's typed input: throttle, and steering toward the path point just ahead
	static void drive(World w) {
		mgCar car = Game.s.client.drivingCar;
		Vector3 goal = Paths.s.points[Mathf.Min(car.curPathNum + 2, Paths.s.points.Count - 1)].position - car.tf.position;
		float angle = (Mathf.Atan2(goal.x, goal.z) - Mathf.Atan2(car.tf.forward.x, car.tf.forward.z)) * Mathf.Rad2Deg;
		angle = (angle + 540) % 360 - 180;
		w.run("axis Vertical 0.7", string.Format(CultureInfo.InvariantCulture, "axis Horizontal {0}", Mathf.Clamp(angle / 20, -1, 1)), "frames 5");
	}

	[Fact]
	public void aRaceRunsFromCountdownToResultsRankedInFinishingOrder() {
		Game.isSinglePlayer = true;
		using (var w = new World("Race")) {
			Assert.Contains("gui label: GET READY!", w.run("frames 120", "show"));
			w.run("frames 200");
			Assert.Equal(GameState.Racing, Game.s.gameState);
			List<string> finished = new List<string>();
			for (int i = 0; i < 500 && Game.s.gameState != GameState.FinishRace; i++) {
				drive(w);
				foreach (Player p in Game.s.getAllPlayers())
					if (p.drivingCar.rankWon != 999 && !finished.Contains(p.nickname)) finished.Add(p.nickname);
			}
			Assert.Equal(GameState.FinishRace, Game.s.gameState);
			Assert.Contains("You", finished);
			Assert.True(finished.Count > 1, "no bot finished ahead");
			string results = w.run("frames 2", "show");
			List<string> names = Regex.Matches(results, @"text Text_Name: (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
			Assert.Equal(finished, names.Take(finished.Count));
			Assert.Equal(Game.totalRacers, names.Count);
			Assert.Contains("text Text_Rank: " + finished.Count + ".", results);
			Assert.Contains("button bMenu: MENU", results);
			w.run("click bMenu", "frames 2");
			Assert.Equal("Splash", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}
}
