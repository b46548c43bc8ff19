using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Zalritor;

// J13 arena rounds online and J18 pause, report and anti-cheat: from the lobby through the garage into an arena room
// on the Photon stand-in, against the PHP server stand-in.
public class ArenaTests {
	// the save server gone, the leave still reaches Splash: the failed save is shown, and its XP kept for the next save
	[Fact]
	public void aLeaveWhoseSaveFailsStillReachesSplash() {
		using (World w = toArena("bMap2")) {
			w.run("axis Vertical 1");
			for (int i = 0; i < 40 && Game.s.flagRed.ownerCar == null; i++) w.run("frames 10");
			w.run("axis Vertical -1");
			for (int i = 0; i < 60 && Game.s.teamBlueFlags == 0; i++) w.run("frames 10");
			Assert.True(Game.s.client.getXPearned() > 0);
			w.server.Dispose();
			string shown = w.run("axis Vertical 0", "key Escape down", "frames 1", "key Escape up", "mouse 150 605", "frames 1", "mouse 150 605 0 down", "frames 1", "mouse 150 605 0 up", "frames 600", "show");
			Assert.Contains("scene Splash", shown);
			Assert.Contains("** ERROR: Save Failed! **", shown);
			Assert.DoesNotContain("Data Saved", shown);
			Assert.True(phpLogin.curXP > phpLogin.initXP);
		}
	}

	// logs in as a new account and waits in the lobby for its room list
	static World lobby() {
		World w = new World("Splash");
		Game.totalTimePerRound = 30;
		w.run("frames 60", "click New Account", "frames 2", "type Login alice", "type Pass secret1", "type Nickname Alice",
			"click Create Account");
		for (int i = 0; i < 40 && !w.run("frames 30", "show").Contains("button RoomBtn(Clone): [ CREATE NEW ]"); i++) { }
		return w;
	}

	// clicks a room button (or creates a room for a map: bMap2 Arena, bMap3 Deathmatch) and drives out of the garage
	static World toArena(World w, string[] roomClicks, int bots, params string[] placed) {
		w.run(roomClicks);
		w.run("frames 30", "click btn_garage_Go", "frames 1", "set Game BotManager totalBots " + bots);
		w.run(placed);
		w.run("frames 30");
		Assert.True(Game.s.client != null, w.run("show"));
		return w;
	}

	static World toArena(string mapButton, int bots = 0, params string[] placed) {
		return toArena(lobby(), new[] { "click [ CREATE NEW ]", "frames 2", "click " + mapButton }, bots, placed);
	}

	static Transform clientCar { get { return Game.s.client.drivingCar.tf; } }

	[Fact]
	public void aCaptureTheFlagRoundIsWonScoredSavedAndLeftToSplash() {
		using (World w = toArena("bMap2")) {
			Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
			Assert.Equal("blue", Game.s.client.teamName);
			// the red flag waits at the red base ahead: drive through it, then back into the blue base
			w.run("axis Vertical 1");
			for (int i = 0; i < 40 && Game.s.flagRed.ownerCar == null; i++) w.run("frames 10");
			Assert.Equal(Game.s.client.curEntity, Game.s.flagRed.ownerCar);
			Assert.Equal("" + Game.s.client.photonID, PhotonNetwork.room.CustomProperties["flagOwner_red"]);
			w.run("axis Vertical -1");
			for (int i = 0; i < 60 && Game.s.teamBlueFlags == 0; i++) w.run("frames 10");
			w.run("axis Vertical 0");
			Assert.Equal(1, Game.s.client.flagsWon);
			Assert.True(Game.s.flagRed.attachedToBase);
			string shown = w.run("frames 130", "show"); // the name tags and the team panels refresh once a second each
			Assert.True(shown.Contains("text txtFlagsBlue: Flags: 1"), shown);
			Assert.True(shown.Contains("text bluePlayer1: Alice\\nK: 0  F: 1"), shown);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["blueFlags"]);

			// the master's clock ends the round: blue wins, the results list the players, the XP goes to playerUpdate.php
			for (int i = 0; i < 60 && Game.s.gameState != GameState.Results; i++) w.run("frames 60");
			shown = w.run("frames 30", "show");
			Assert.True(shown.Contains("text resultsMsgTxt: Team BLUE Wins! (x2 XP)"), shown);
			Assert.True(shown.Contains("text Text_Name: Alice"), shown);
			Assert.True(Game.s.client.getXPearned() > 0);
			Assert.Equal(2 * Game.s.client.getXPearned(), w.server.accounts["alice"].xp); // the winners' x2
			Assert.Equal(w.server.accounts["alice"].xp, phpLogin.curXP);

			// Esc, then "to lobby" in the pause menu: the room is left and Splash comes back
			w.run("key Escape down", "frames 1", "key Escape up", "mouse 150 605", "frames 1", "mouse 150 605 0 down", "frames 1", "mouse 150 605 0 up", "frames 60");
			Assert.False(PhotonNetwork.inRoom);
			Assert.Contains("scene Splash", w.run("show"));
		}
	}

	[Fact]
	public void eachBaseStandsAtTheSlotTheRoomDrewForItsTeam() {
		World w = lobby();
		ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
		foreach (string k in new[] { "blueKills", "redKills", "blueFlags", "redFlags" }) props.Add(k, 0);
		props.Add("levelName", "Arena");
		props.Add("netVersion", Game.netVersion);
		props.Add("curGameState", (int)GameState.Battle);
		props.Add("basePosNum_red", 1);
		props.Add("basePosNum_blue", 2);
		PhotonNetwork.addLobbyRoom("Duel", props, 1, Game.maxPlayers);
		using (toArena(w, new[] { "frames 60", "click Duel | 1 / 16 | Arena | CTF" }, 0)) {
			Assert.Equal("Duel", PhotonNetwork.room.Name);
			Assert.Equal(GameObject.Find("BaseTeam-red-pos1").transform.position, Game.s.baseRed.transform.position);
			Assert.Equal(GameObject.Find("BaseTeam-blue-pos2").transform.position, Game.s.baseBlue.transform.position);
		}
	}

	// a room another player hosts is in its round: it plays with the bots and the flags, and is left to Splash
	[Fact]
	public void aListedRoomPlaysInItsRoundAndIsLeftToSplash() {
		using (World w = toArena(lobby(), new[] { "room Bravo Arena", "frames 70", "click Bravo | 1 / 16 | Arena | CTF" }, 2)) {
			string shown = w.run("frames 120", "show");
			Assert.Equal(GameState.Battle, Game.s.gameState);
			Assert.NotEmpty(BotManager.s.bots);
			Assert.Contains("text Text: Bring the enemy flag to your base!", shown);
			w.run("key Escape down", "frames 1", "key Escape up", "mouse 150 605", "frames 1", "mouse 150 605 0 down", "frames 1", "mouse 150 605 0 up");
			for (int i = 0; i < 20 && !shown.Contains("scene Splash"); i++) shown = w.run("frames 30", "show");
			Assert.Contains("scene Splash", shown);
			Assert.DoesNotContain("Exception", w.output.ToString());
		}
	}

	[Fact]
	public void aTeamDeathmatchKillCountsAndThePauseScreenFreezesTimeAndLeavesTheRoom() {
		using (World w = toArena("bMap3", 1, "set BotSpawn-blue Transform position 0,0.3,-60")) { // the bot starts in the gun's range
			w.run("frames 120");
			Player bot = BotManager.s.bots[0];
			for (int i = 0; i < 3000 && bot.isActive; i++) {
				Vector3 p = Camera.main.WorldToScreenPoint(bot.tf.position + Vector3.up);
				w.run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1} 0 down", p.x, p.y), "frames 1");
			}
			w.run("mouse 960 540 0 up");
			Assert.False(bot.isActive, w.run("show") + bot.tf.position + " client " + clientCar.position + " " + Game.s.client.isActive);
			Assert.Equal(1, Game.s.client.killsWon);
			string shown = w.run("frames 130", "show");
			Assert.True(shown.Contains("text txtKillsBlue: Kills: 1"), shown);
			Assert.False(shown.Contains("txtFlagsBlue"), shown);
			Assert.Equal(1, PhotonNetwork.room.CustomProperties["blueKills"]);

			float t = Time.time;
			w.run("key Escape down", "frames 1", "key Escape up", "frames 30");
			Assert.Equal(0f, Time.timeScale);
			Assert.InRange(Time.time - t, 0f, 0.05f);
			w.run("click bResume", "frames 1");
			Assert.Equal(1f, Time.timeScale);
			w.run("key Escape down", "frames 1", "key Escape up", "click bLobby", "frames 30");
			Assert.False(PhotonNetwork.inRoom);
			for (int i = 0; i < 20 && !w.run("frames 30", "show").Contains("scene Splash"); i++) { } // Splash once the XP is saved
			Assert.Contains("scene Splash", w.run("show"));
			Assert.Equal(w.server.accounts["alice"].xp, phpLogin.curXP);
			Assert.True(phpLogin.curXP > 0);
		}
	}

	[Fact]
	public void aCheatReportFromThePauseMenuNamesTheRemotePlayerOnce() {
		using (World w = toArena("bMap2")) {
			w.run("remote Bob red", "frames 30", "key Escape down", "frames 1", "key Escape up", "mouse 150 541", "frames 1",
				"mouse 150 541 0 down", "frames 1", "mouse 150 541 0 up", "frames 2", "click Bob - 0", "frames 2", "click Is Cheating");
			for (int i = 0; i < 30 && w.server.reports.Count == 0; i++) w.run("frames 10");
			string shown = w.run("frames 30", "show");
			Dictionary<string, string> report = w.server.reports.Single();
			Assert.Equal("cheating", report["type"]);
			Assert.Equal("bob", report["reportLogin"]);
			Assert.Equal("alice", report["login"]);
			Assert.True(shown.Contains("text3d infoTxt(Clone): Thank You!"), shown);
		}
	}

	[Fact]
	public void speedingAndASpeedHackAreReportedToTheServer() {
		using (World w = toArena("bMap2", 0, "set Game Game autoReportHackOff true")) {
			w.run("set " + Game.s.client.name + " HackOff maxSpeed 10", "axis Vertical 1", "frames 660");
			Dictionary<string, string> speeding = w.server.reports.Single(r => r["type"] == "Speeding");
			Assert.Equal("alice", speeding["reportLogin"]);
			Assert.True(int.Parse(speeding["reportSpeed"]) > 10);
			CodeStage.AntiCheat.Detectors.SpeedHackDetector.signalSpeedHack();
			w.run("frames 30");
			Dictionary<string, string> hack = w.server.reports.Single(r => r["type"] == "SpeedHack");
			Assert.Equal("alice", hack["login"]);
			Assert.Equal(PhotonNetwork.room.Name, hack["room"]);
		}
	}
}
