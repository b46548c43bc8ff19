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

	[Fact]
	public void aCowCarriedIntoTheEscapeZoneIsRescuedByTheJetAndPaysBucks() {
		using (var w = new World("Defend")) {
			string shown = w.run("frames 5", "show");
			Assert.Contains("text numVictimsTxt: 6", shown);
			Assert.Contains("text numBucksTxt: $0", shown);
			mgCar car = Game.s.client.drivingCar;
			for (int i = 0; i < 30 && car.passengers.Count == 0; i++) w.run("frames 60"); // a cow runs to the car and jumps in
			Assert.Single(car.passengers);
			w.run("axis Vertical 1"); // drive north, past the barns, into the VictimEscapeZone
			for (int i = 0; i < 20 && GameManagerDefend.s.numVictimsRescued == 0; i++) w.run("frames 30");
			shown = w.run("show");
			Assert.Contains("text numRescuedTxt: 1", shown);
			Assert.Contains("text numBucksTxt: $100", shown); // 50 + 1 rescued x 50
			Assert.Equal(100, PlayerPrefs.GetInt("bucks"));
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
