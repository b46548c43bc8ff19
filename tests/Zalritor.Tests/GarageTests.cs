/*
 * Drives the game from Preload through a World, logs in as a guest with guest(), then scripts
 * clicks and frame waits and searches the dumped UI text, live objects, statics and PlayerPrefs.
 * withPrefs starts a test as a returning player with saved values, while new World() starts with
 * none. Dispose resets Game's two static flags that the map tests leave in single-player mode.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Zalritor;

// J8 garage, J9 buying maps, J10 settings: from Preload, logged in as a guest, on the host's Garage, Profile and Splash.
public class GarageTests : System.IDisposable {
	/// <summary>
	/// The 1000 frames cover loading from Preload to the login form, and the 150 after the click
	/// cover the guest login before the dump.
	/// </summary>
	static string guest(World w) { return w.run("frames 1000", "click Play as Guest", "frames 150", "show"); }

	// a returning player's saved prefs
	static World withPrefs(string lines) {
		// Each call gets its own GUID-named folder, so saved bucks or colours never carry over
		// from one test to another.
		string folder = Path.Combine(Path.GetTempPath(), "zalritor-test-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "prefs.txt"), lines);
		return new World("Preload", folder);
	}

	// the maps leave Game's statics single player; the next test starts from the lobby again
	public void Dispose() {
		// xUnit makes a new instance for each test and calls Dispose after it, so these resets run
		// between every pair of tests.
		Game.netOff = false;
		Game.isSinglePlayer = false;
	}

	[Fact]
	public void lockedCarIsRefusedAndTheUnlockedChoiceDrivesTheChosenMap() {
		using (var w = withPrefs("i\t127.0.0.1-carColor1\t3\n")) { // the guest's kept colour
			guest(w);
			w.run("frames 150", "click [ CREATE NEW ]", "frames 2", "click bMap1", "frames 5");
			// The saved colour 3 is already on the body, as green, before anything in the garage
			// is clicked.
			Assert.Equal(Color.green, Object.FindObjectOfType<mgCar>().transform.Find("Body").GetComponent<MeshRenderer>().material.color);
			string shown = w.run("click btn_garage_ArrowRight", "frames 3", "click btn_garage_Go", "frames 3", "show");
			Assert.Contains("scene Garage", shown);
			Assert.Contains("label: Locked Until Level 2", shown);
			Assert.Equal("Jet(Clone)", Object.FindObjectOfType<mgCar>().name);
			// Go on the locked second car keeps the Garage scene and leaves the chosen car at 1.
			Assert.Equal(1, Game.chosenCarNum);

			shown = w.run("click btn_garage_ArrowLeft", "frames 3", "click uiColorBtn2", "show");
			Assert.Contains("label: Car", shown);
			Assert.Equal(Color.blue, Object.FindObjectOfType<mgCar>().transform.Find("Body").GetComponent<MeshRenderer>().material.color);
			// uiColorBtn2 repaints the body blue and stores 2 under the same login-prefixed key
			// the test seeded.
			Assert.Equal(2, PlayerPrefs.GetInt(phpLogin.formLogin + "-carColor1"));

			shown = w.run("click btn_garage_Go", "frames 30", "show");
			Assert.Contains("scene Farm", shown);
			Assert.Equal("Car", GameObject.Find("PlayerCar").GetComponent<Cosmetic>().typeName);
		}
	}

	[Fact]
	public void upgradesCostMotorBucksAndRefundTheLevelBelow() {
		using (var w = new World()) {
			guest(w);
			w.run("click Garage", "frames 5");
			string key = phpLogin.formLogin + ".1.1";
			// A new guest starts at 500: after level 1 it is 500 - 10 = 490, after level 2 it is
			// 490 - 30 = 460, and the refund of 30 brings it back to 490.
			Assert.Contains("label: $490", w.run("click button#0", "frames 2", "show")); // level 1 costs 10
			Assert.Contains("label: $460", w.run("click button#1", "frames 2", "show")); // level 2 costs 30 (button#0 is now minus)
			Assert.Equal(2, PlayerPrefs.GetInt(key));
			Assert.Contains("label: $490", w.run("click button#0", "frames 2", "show")); // the refund gives back level 2's cost
			Assert.Equal(1, PlayerPrefs.GetInt(key));
		}
	}

	[Fact]
	public void avatarEditorStepsAnElementAndSavesTheConfig() {
		using (var w = new World()) {
			guest(w);
			w.run("click Garage", "frames 5", "click btn_garage_ArrowRight", "frames 3", "click Back", "frames 150"); // a locked car was seen
			w.run("click Profile", "frames 90");
			string before = PlayerPrefs.GetString(MTAvatar.prefName);
			w.run("click button#7", "frames 2"); // Hair >
			string after = PlayerPrefs.GetString(MTAvatar.prefName);
			Assert.NotEqual(before, after);
			// Stepping the hair changes only the fields after the first '|'.
			Assert.Equal(before.Split('|')[0], after.Split('|')[0]);
			Assert.Contains("scene Splash", w.run("click btn_garage_Go", "frames 3", "show"));
		}
	}

	[Fact]
	public void buyingAMapSpendsBucksKeepsNetWorthAndLoadsIt() {
		using (var w = withPrefs("i\tbucks\t600\n")) {
			guest(w);
			string shown = w.run("click Single Player", "frames 2", "show");
			// With 600 bucks the 15-acre map at $2,000 is disabled, so clicking it does nothing,
			// and the 10-acre map at $500 leaves $100.
			Assert.Contains("button bBuyMap15: 15 Acres\n$2,000 (disabled)", shown);
			shown = w.run("click bBuyMap15", "frames 2", "click bBuyMap10", "frames 2", "show");
			Assert.Contains("You Purchased\\n10 Acres!", shown);
			Assert.Contains("You have $100", shown);
			Assert.Contains("Net Worth_\\n$600", shown);
			Assert.Equal(2, ClientData.chosenMapID);
			Assert.True(ClientData.s.isOwned(10));
			Assert.Contains("text numVictimsTxt: 11", w.run("frames 150", "show")); // 10 acres: map 2's bigger Defend round
			Assert.Equal(55, GameManagerDefend.s.difficultyLevel);
		}
	}

	[Fact]
	public void anOwnedMapLoadsWithoutCharging() {
		using (var w = withPrefs("i\tbucks\t100\ni\townedMap10\t1\n")) {
			guest(w);
			string shown = w.run("click Single Player", "frames 2", "show");
			Assert.Contains("button bBuyMap10: 10 Acres", shown);
			// An owned map shows no price, loads Defend at once and leaves the seeded 100 bucks
			// untouched.
			Assert.DoesNotContain("$500", shown);
			Assert.Contains("scene Defend", w.run("click bBuyMap10", "frames 40", "show"));
			Assert.Equal(100, PlayerPrefs.GetInt("bucks"));
		}
	}

	[Fact]
	public void resolutionAndVolumesAreKept() {
		using (var w = new World()) {
			guest(w);
			Assert.Equal(new[] { "1280x720", "1366x768", "1600x900", "1920x1080" }, SplashUI.s.ResolutionD.options.ConvertAll(o => o.text).ToArray());
			// Option index 2 is 1600x900 and the screen takes it at once. The kept field stores
			// index plus one, so 3.
			Assert.Contains("text Label: 1600x900", w.run("set ResolutionD Dropdown value 2", "show"));
			Assert.Equal(1600, Screen.width);

			w.run("click Settings", "frames 60", "set musicVolume Slider value 0.25", "set sfxVolume Slider value 0.5", "frames 1");
			w.run("click Garage", "frames 5");
			Assert.Equal(0.25f, Game.s.musicVol);
			Assert.Equal(0.5f, Game.s.sfxVol);
			Assert.Equal(3, Game.s.playerPreferredScreenResolutionIndexPlusOne);
		}
	}

	[Fact]
	public void optimizerLowersQualityWhileTheFrameRateIsBelowTarget() {
		using (var w = new World()) {
			guest(w);
			// The guest starts at quality 5, and the frame rate stays below a target of 75 for
			// long enough that four steps in 800 frames bring it to 1.
			Assert.Equal(5, QualitySettings.GetQualityLevel());
			w.run("load Farm", "add Game Optimizer", "set Game Optimizer targetFPS 75", "frames 800");
			Assert.Equal(1, QualitySettings.GetQualityLevel()); // one step a pass, never below level 1
		}
	}
}
