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

	[Fact]
	public void theUfosShootBothBarnsDownAndTheRoundEndsWithResultsAndContinueToSplash() {
		using (var w = new World("Defend")) {
			w.run("frames 5"); // the homes are listed as the round starts
			for (int i = 0; i < 30 && GameManagerDefend.s.victimHomes.Count > 0; i++) w.run("frames 300"); // shots on the roofs
			Assert.Empty(GameManagerDefend.s.victimHomes);
			string shown = w.run("frames 300", "show"); // the results come 4 s after the last barn
			Assert.Contains("text resultHomesTxt: 0", shown);
			Assert.DoesNotContain(EngineHost.log, l => l.StartsWith("Exception")); // minions rammed by the car: bots without a BotBrain
			shown = w.run("click Continue", "frames 5", "show");
			Assert.Contains("scene Splash", shown);
		}
	}
}
