using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zalritor;

// J15 Defend: the Defend map from the host's builder, played on typed input.
public class DefendTests : System.IDisposable {
	// the map leaves Game's statics single player; the next test starts from the lobby again
	public void Dispose() {
		Game.netOff = false;
		Game.isSinglePlayer = false;
	}

	// Two cows, each carried into the escape zone, each flown away by its own jet: the truck is back to its empty weight
	// after each delivery, the cow count drops as each jet leaves, and the last rescue ends the round with its results.
	[Fact]
	public void twoCowsCarriedIntoTheEscapeZoneAreFlownAwayByTwoJetsAndTheRoundEndsWithResults() {
		using (var w = new World("Defend")) {
			w.run("set Game GameManagerDefend totalVictims 2", "set Game BotManager totalBots 0"); // no UFO: the round ends by the rescues
			string shown = w.run("frames 5", "show");
			Assert.Contains("text numVictimsTxt: 2", shown);
			Assert.Contains("text numBucksTxt: $0", shown);
			mgCar car = Game.s.client.drivingCar;
			float emptyMass = car.rb.mass;
			for (int rescued = 1; rescued <= 2; rescued++) {
				for (int i = 0; i < 30 && car.passengers.Count == 0; i++) w.run("frames 60"); // a cow runs to the car and jumps in
				Assert.Single(car.passengers);
				w.run("axis Vertical 1"); // drive north, past the barns, into the VictimEscapeZone
				for (int i = 0; i < 60 && car.passengers.Count > 0; i++) w.run("frames 5");
				Assert.Equal(emptyMass, car.rb.mass);
				for (int i = 0; i < 20 && GameManagerDefend.s.numVictimsRescued < rescued; i++) w.run("axis Vertical 0", "frames 30"); // the cow runs to the jet
				Assert.Contains("text numRescuedTxt: " + rescued, w.run("show"));
				w.run("axis Vertical -1");
				for (int i = 0; i < 60 && car.tf.position.z > 40; i++) w.run("frames 5"); // back toward the barns
				w.run("axis Vertical 0", "frames 800"); // the jet flies away
				Assert.Equal("" + (2 - rescued), Object.FindObjectOfType<CanvasDefender>().numVictimsTxt.text); // the HUD count (the results then cover it)
				Assert.Single(GameManagerDefend.s.escapeVehicles); // gone, and the next jet waits at the airport
			}
			shown = w.run("show");
			Assert.Contains("text resultTxt: All your cows are rescued!", shown);
			Assert.Contains("text resultRescuedTxt: 2 Rescued = $250", shown); // 50 + 1 x 50, then 50 + 2 x 50
			Assert.DoesNotContain(EngineHost.log, l => l.StartsWith("Exception"));
		}
	}

	// One UFO, one cow strayed far from home and a car with no room in its hold (the cow stays on its feet), barns that
	// fall at the first shot: the UFO then hunts the cow, which is set down under it; its beam lifts it away and, the last cow gone,
	// the round ends with the results.
	[Fact]
	public void aUfoAbductsTheLastCowAndTheRoundEndsWithResultsAndContinueToSplash() {
		using (var w = new World("Defend")) {
			w.run("set Game GameManagerDefend totalVictims 1", "set Game BotManager totalBots 1", "set PlayerCar mgCar maxPassengers 0",
				"set Barn1 Building health 1", "set Barn2 Building health 1");
			Assert.Contains("text numVictimsTxt: 1", w.run("frames 5", "show"));
			string ufo = "";
			for (int i = 0; i < 20 && !(ufo.Contains("intent=AttackVictims") && y(ufo) < 30); i++) ufo = w.run("set Cow(Clone) Transform position 120,1,120", "frames 60", "find UFO(Clone)"); // a barn falls: it comes down to hunt the cow strayed far from home
			Assert.True(y(ufo) < 30, ufo);
			Match at = Regex.Match(ufo, @"position=\(([-\d.]+),[-\d.]+,([-\d.]+)\)");
			w.run("set Cow(Clone) Transform position " + at.Groups[1].Value + ",1," + at.Groups[2].Value);
			for (int i = 0; i < 10 && GameManagerDefend.s.totalVictimsAbducted == 0; i++) w.run("frames 30"); // the beam lifts it
			string shown = w.run("show");
			Assert.Contains("text numVictimsTxt: 0", shown);
			Assert.Contains("text numHomesTxt: 1", shown);
			Assert.Empty(GameManagerDefend.s.victims); // the cow is gone with the UFO, its beam burst showing
			Assert.Contains("AbductBeamBurst active=True", w.run("find AbductBeamBurst"));
			shown = w.run("frames 450", "show"); // the results 7 s after the last cow (the UFO meanwhile downs the other barn)
			Assert.Contains("text resultVictimsTxt: 0 Rescued = $0", shown); // the round is lost: no cow left
			Assert.DoesNotContain(EngineHost.log, l => l.StartsWith("Exception"));
			shown = w.run("click Continue", "frames 5", "show");
			Assert.Contains("scene Splash", shown);
		}
	}

	// the height in a `find` line's position
	static float y(string found) {
		Match m = Regex.Match(found, @"position=\([-\d.]+,([-\d.]+),");
		return m.Success ? float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : float.MaxValue;
	}
}
