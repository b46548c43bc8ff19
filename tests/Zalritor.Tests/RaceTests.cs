using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zalritor;

public class RaceTests {
	// a car that cuts back to the line a third of the way round has not done its lap: each path point counts once
	[Fact]
	public void aCarCuttingBackToTheLineAThirdOfTheWayRoundRacesOn() {
		using (var w = new World("Splash")) {
			w.run("frames 5", "click bNewGame", "frames 2", "click bSPGo", "frames 80", "click btn_garage_Go", "frames 350");
			Assert.Equal(GameState.Racing, Game.s.gameState);
			mgCar car = Game.s.client.drivingCar;
			for (int i = 0; i < 300 && car.curPathNum < 11; i++) drive(w);
			for (int i = 0; i < 300 && Game.s.gameState == GameState.Racing && car.tf.position.z > -60; i++) drive(w, Paths.s.points[0].position, 0.3f);
			Assert.Equal(GameState.Racing, Game.s.gameState);
			Assert.True(Mathf.Abs(car.tf.position.x) < 2, "not in the finish box: " + car.tf.position);
			Assert.Equal(1, car.curLap);
		}
	}

	// the driver's typed input: throttle, and steering toward the path point just ahead (or toward the point given)
	static void drive(World w, Vector3? to = null, float throttle = 0.7f) {
		mgCar car = Game.s.client.drivingCar;
		Vector3 goal = (to ?? Paths.s.points[Mathf.Min(car.curPathNum + 2, Paths.s.points.Count - 1)].position) - car.tf.position;
		float angle = (Mathf.Atan2(goal.x, goal.z) - Mathf.Atan2(car.tf.forward.x, car.tf.forward.z)) * Mathf.Rad2Deg;
		angle = (angle + 540) % 360 - 180;
		w.run(string.Format(CultureInfo.InvariantCulture, "axis Vertical {0}", throttle), string.Format(CultureInfo.InvariantCulture, "axis Horizontal {0}", Mathf.Clamp(angle / 20, -1, 1)), "frames 5");
	}

	// drives the client's car over the line; the results list every racer in finishing order, the client at its rank
	static void raceToTheResults(World w, string me) {
		List<string> finished = new List<string>();
		for (int i = 0; i < 500 && Game.s.gameState != GameState.FinishRace; i++) {
			drive(w);
			foreach (Player p in Game.s.getAllPlayers().OrderBy(x => x.drivingCar.rankWon)) // two may cross the line in the same 5 frames
				if (p.drivingCar.rankWon != 999 && !finished.Contains(p.nickname)) finished.Add(p.nickname);
		}
		Assert.Equal(GameState.FinishRace, Game.s.gameState);
		Assert.Contains(me, finished);
		Assert.True(finished.Count > 1, "no bot finished ahead");
		string results = w.run("frames 700", "show"); // past the arena's 10 s to a next round: the results wait for the player
		List<string> names = Regex.Matches(results, @"text Text_Name: (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
		Assert.Equal(finished, names.Take(finished.Count));
		Assert.Equal(Game.totalRacers, names.Count);
		Assert.Contains("text Text_Rank: " + finished.Count + ".", results);
		Assert.Contains("button bMenu: MENU", results);
		w.run("click bMenu", "frames 2");
		Assert.Equal("Splash", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	// single player, from New Game: the first map is a race; finished, it opens the next map and phase 2, and the
	// menu offers Continue
	[Fact]
	public void aRaceRunsThroughTheCountdownToResultsRankedInFinishingOrderAndOpensTheNextMapAndPhase() {
		using (var w = new World("Splash")) {
			Assert.Contains("text bSPMapName: Race", w.run("frames 5", "click bNewGame", "frames 2", "show"));
			string shown = w.run("click bSPGo", "frames 80", "click btn_garage_Go", "frames 100", "show");
			Assert.Contains("gui label: GET READY!", shown);
			w.run("frames 250");
			Assert.Equal(GameState.Racing, Game.s.gameState);
			raceToTheResults(w, "You");
			shown = w.run("frames 5", "click bSPPhase2", "frames 2", "show");
			Assert.Contains("text bSPMapName: Race", shown);
			Assert.DoesNotContain("bSPPhaseLocked", shown);
			Assert.DoesNotContain("button bSPGo: Go (disabled)", shown);
			shown = w.run("click bSPPhase3", "frames 2", "show");
			Assert.Contains("text bSPPhaseLocked:", shown);
			shown = w.run("click bSPRight", "frames 2", "show");
			Assert.Contains("text bSPMapName: Farm", shown);
			Assert.DoesNotContain("bSPMapLocked", shown);
			shown = w.run("click bSPBack", "frames 2", "show");
			Assert.Contains("button bContinue: Continue", shown);
			Assert.DoesNotContain("button bNewGame", shown);
		}
	}

	// online: a room another player hosts in its countdown is listed, and the garage's Go joins the countdown
	[Fact]
	public void aListedRaceRoomIsJoinedInItsCountdown() {
		using (var w = new World("Splash")) {
			w.run("frames 5", "click Play as Guest", "room Rally Race");
			for (int i = 0; i < 100 && !w.run("frames 10", "show").Contains("Rally | 1 / 16 | Race"); i++) { }
			w.run("click Rally | 1 / 16 | Race | CTF", "frames 80", "click btn_garage_Go", "frames 100");
			Assert.Equal("Rally", PhotonNetwork.room.Name);
			Assert.Equal(GameState.Countdown, Game.s.gameState);
			Assert.DoesNotContain("Exception", w.output.ToString());
		}
	}

	// online: the lobby's CREATE NEW makes a race room that the garage's Go enters; the client hosts it; the race's MENU
	// opens the pause menu; back from the results the room is left and a new one is raced
	[Fact]
	public void aRaceRoomCreatedInTheLobbyRunsFromTheGarageToTheClientsRank() {
		using (var w = new World("Splash")) {
			w.run("frames 5", "click Play as Guest");
			for (int i = 0; i < 100 && !w.run("frames 10", "show").Contains("[ CREATE NEW ]"); i++) { } // logged in, in the lobby
			for (int round = 0; round < 2; round++) {
				w.run("click [ CREATE NEW ]", "frames 2", "click bMap0", "frames 80");
				Assert.Contains("scene Race", w.run("click btn_garage_Go", "frames 60", "show"));
				Assert.True(PhotonNetwork.isMasterClient);
				Assert.Equal("Race", PhotonNetwork.room.CustomProperties["levelName"]);
				w.run("frames 320");
				Assert.Equal(GameState.Racing, Game.s.gameState);
				string menu = w.run("click MENU", "frames 2", "show");
				Assert.Contains("gui texture: toLobby", menu);
				Assert.DoesNotContain("has no receiver", menu);
				w.run("click MENU", "frames 2");
				raceToTheResults(w, "Guest1");
				Assert.False(PhotonNetwork.inRoom);
				w.run("frames 200");
			}
		}
	}
}
