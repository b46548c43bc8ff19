/*
 * Starts each test on Splash and checks the menu flows: the single-player picker and its locks,
 * the online lobby's room list, leaderboard and news pages, and lobby and in-room chat. It reaches
 * these through World commands and through its w.server and PhotonNetwork.addLobbyRoom hooks,
 * which preset accounts, news and rooms. Rows appear in the dumped text as "name | players | map |
 * mode", and the tests click those strings directly.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// J4 main-menu panels, J5 lobby rooms, J6 leaders and news, J7 chat: on the host's Splash, the Photon and PHP stand-ins.
public class MenuTests {
	/// <summary>
	/// Only 5 frames are waited before the click because the World starts on Splash, not on
	/// Preload.
	/// </summary>
	static string asGuest(World w) { return w.run("frames 5", "click Play as Guest", "frames 150", "show"); }

	[Fact]
	public void mainMenuPanelsSwitchThePickerHonoursLocksAndGoLoadsTheGarage() {
		using (var w = new World("Splash")) {
			// Clicking OK with both fields empty must show the name error.
			string shown = w.run("frames 5", "click bName", "frames 2", "click bNameOK", "frames 2", "show");
			Assert.Contains("text tNameError:", shown); // both fields empty
			// A valid name lets New Game replace the menu with the map picker, which opens on Race
			// with Go enabled.
			shown = w.run("type nameField Ann", "type nickField Annie", "click bNameOK", "frames 2", "click bNewGame", "frames 3", "show");
			Assert.DoesNotContain("button bNewGame", shown);
			Assert.Contains("text bSPMapName: Race", shown);
			Assert.Contains("button bSPGo: Go\n", shown.Replace("\r", ""));
			// Phase 2 is still locked, so Go turns disabled.
			shown = w.run("click bSPPhase2", "frames 2", "show");
			Assert.Contains("text bSPPhaseLocked:", shown);
			Assert.Contains("button bSPGo: Go (disabled)", shown);
			shown = w.run("click bSPRight", "frames 2", "show");
			Assert.Contains("text bSPMapName: Farm", shown);
			Assert.Contains("text bSPMapLocked:", shown);
			// Returning to Race phase 1 makes Go valid, and it loads the Garage in single-player
			// mode.
			shown = w.run("click bSPLeft", "frames 2", "click bSPPhase1", "frames 2", "click bSPGo", "frames 80", "show");
			Assert.Contains("scene Garage", shown);
			Assert.Equal("Race", Game.chosenMapName);
			Assert.True(Game.isSinglePlayer);
		}
	}

	[Fact]
	public void lobbyListsRoomsRaceRoomsTooAndJoiningGoesToTheGarage() {
		using (var w = new World("Splash")) {
			Assert.Contains("Status: ", w.run("frames 5", "click bOnline", "frames 2", "show")); // connecting shows its status
			w.run("frames 300"); // that login (no name) fails; the next may start 5 s later
			asGuest(w);
			// A room holding Game.maxPlayers players lists as [FULL] and is disabled.
			PhotonNetwork.addLobbyRoom("Full", new Hashtable { { "levelName", "Arena" }, { "curGameState", 0 } }, 16, Game.maxPlayers);
			// a race room publishes its countdown as an int and no game state
			PhotonNetwork.addLobbyRoom("Racing", new Hashtable { { "levelName", "Race" }, { "countdownToRace", 30 }, { "netVersion", 2 } }, 1, Game.maxPlayers);
			string shown = w.run("room Alpha Farm", "frames 70", "show");
			Assert.Contains("Alpha | 1 / 16 | Farm | CTF", shown);
			// A room without curGameState still gets a row with a mode, and building the list must
			// throw nothing.
			Assert.Contains("Racing | 1 / 16 | Race | CTF", shown);
			Assert.Contains("Full | [FULL] | Arena | CTF (disabled)", shown);
			Assert.DoesNotContain("Exception", shown);
			Assert.Contains("Alpha | Alpha host  [1] | Farm", w.run("click bFind", "frames 70", "show"));
			// Clicking the full room's row keeps the player on Splash.
			shown = w.run("click bLobby", "frames 70", "click Full | [FULL] | Arena | CTF", "frames 5", "show");
			Assert.Contains("scene Splash", shown);
			shown = w.run("click Alpha | 1 / 16 | Farm | CTF", "frames 5", "show");
			Assert.Contains("scene Garage", shown);
			// Joining someone else's room leaves pIsHost false and takes the room's map.
			Assert.Equal("Alpha", MainMenu.chosenRoomName);
			Assert.False(MainMenu.pIsHost);
			Assert.Equal("Farm", Game.chosenMapName);
		}
	}

	[Fact]
	public void leadersListServerRowsWithLevelAndFlagAndNewsShows() {
		using (var w = new World("Splash")) {
			// The two accounts differ in xp and in whether a country code is set, so ranking and
			// the missing-flag case can both be checked.
			w.server.accounts["ann"] = new PhpServerStandIn.Account { login = "ann", password = "x", nickname = "Ann", xp = 5000, countryCode = "RO" };
			w.server.accounts["cy"] = new PhpServerStandIn.Account { login = "cy", password = "x", nickname = "Cy", xp = 10, countryCode = null };
			asGuest(w);
			w.run("click bLeaders", "frames 70");
			var rows = SplashUI.s.leaderBtnsParentTF.Cast<Transform>().ToList();
			Assert.Equal(3, rows.Count); // Cy's row has two fields (no country): listed with the unknown flag
			Assert.Equal("XX", rows[1].Find("Image_Flag").GetComponent<Image>().sprite.name);
			// Rows are ordered by xp: the 5000-xp account is first with rank 1, and the level is
			// computed with Game.calcLevel rather than written out.
			Assert.Equal("Ann", rows[0].Find("Text_Name").GetComponent<Text>().text);
			Assert.Equal("1", rows[0].Find("Text_Rank").GetComponent<Text>().text);
			Assert.Equal("" + Game.calcLevel(5000), rows[0].Find("Text_Level").GetComponent<Text>().text);
			Assert.Equal("RO", rows[0].Find("Image_Flag").GetComponent<Image>().sprite.name);
			Assert.Equal("Guest1", rows[2].Find("Text_Name").GetComponent<Text>().text);
			// News is set after login and is fetched only when bNews is clicked.
			w.server.news = "Season two starts Friday";
			Assert.Contains("text newsText: Season two starts Friday", w.run("click bNews", "frames 70", "show"));
		}
	}

	[Fact]
	public void lobbyChatSendsACleanedLineAndListsLobbyNicknames() {
		using (var w = new World("Splash")) {
			asGuest(w);
			// Return is pressed and released in separate frames so the key's down and up edges are
			// both seen, and the filtered word must not reach the server's lobby chat.
			string shown = w.run("type chatInput hello you b1tch", "key Return down", "frames 1", "key Return up", "frames 30", "show");
			Assert.Single(w.server.lobbyChat);
			Assert.StartsWith("[0] [Guest1] ", w.server.lobbyChat[0]);
			Assert.DoesNotContain("b1tch", w.server.lobbyChat[0]);
			Assert.Contains("text chatText: " + w.server.lobbyChat[0], shown);
			Assert.Contains("text tLobbyNicknames: Guest1", shown);
			w.run("key Return down", "frames 1", "key Return up", "frames 30"); // an empty field sends nothing
			Assert.Single(w.server.lobbyChat);
		}
	}

	// the machine's region is kept as the country, sent to the server and flagged; the new account joins the lobby's nicknames
	[Fact]
	public void aNewAccountSendsItsCountryShowsItsFlagAndJoinsTheLobbyNicknames() {
		using (var w = new World("Splash")) {
			string shown = w.run("frames 5", "click New Account", "frames 2", "type Login bea", "type Pass secret1", "type Nickname Bea",
				"click Create Account", "frames 200", "show");
			// The expected code comes from the test machine's region, so the test holds in any
			// locale.
			string country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			Assert.Equal(country, w.server.accounts["bea"].countryCode);
			Assert.Equal(country, SplashUI.s.countryFlagDisplay.GetComponent<Image>().sprite.name);
			Assert.Contains("text tLobbyNicknames: Bea", shown);
		}
	}

	[Fact]
	public void roomChatGoesThroughTheRpcAndAFocusedFieldBlocksDriving() {
		using (var w = new World("Splash")) {
			asGuest(w);
			// Two clicks on bMPRight select the Arena map before Go.
			string shown = w.run("click bOnline", "frames 2", "click bMPRight", "click bMPRight", "frames 2", "click bMPGo", "frames 80",
				"click btn_garage_Go", "frames 200", "show");
			Assert.Contains("scene Arena", shown);
			mgCar car = Game.s.client.drivingCar;
			w.run("key Return down", "frames 1", "key Return up", "key W down", "frames 30"); // focus the field, then drive
			Assert.True(mgChat.s.isFocused);
			// With the chat field focused, holding W leaves the car's throttle at 0.
			Assert.Equal(0f, car.throttle);
			shown = w.run("key W up", "type chatInput gg you b1tch", "key Return down", "frames 1", "key Return up", "frames 3", "show");
			Assert.Contains("text chatText: [Guest1] ", shown);
			Assert.Single(mgChat.s.messages);
			Assert.DoesNotContain("b1tch", mgChat.s.messages[0]);
			Assert.False(mgChat.s.isFocused);
			// A message sent in a room goes through the room chat only and adds nothing to the
			// server's lobby chat.
			Assert.Empty(w.server.lobbyChat);
		}
	}
}
