using System;
using Xunit;
using Xunit.Abstractions;
using Zalritor;
public class RaceMpScratch {
	readonly ITestOutputHelper log; public RaceMpScratch(ITestOutputHelper l) { log = l; }
	[Fact] public void mp() {
		using (var w = new World()) {
			w.run("frames 1000", "click Play as Guest", "frames 150");
			MainMenu.pIsHost = true; Game.isSinglePlayer = false;
			string s = w.run("load Race", "frames 60", "show", "frames 400", "show", "axis Vertical 1", "frames 300", "show", "axis Vertical 0", "frames 3000", "show");
			foreach (string l in s.Split('\n')) if (!l.Contains("allPlayers") && !l.Contains("ADDING") && !l.Contains("Color") && !l.Contains("assignTeam")) log.WriteLine(l);
			log.WriteLine("room " + PhotonNetwork.room + " " + (PhotonNetwork.room == null ? "" : PhotonNetwork.room.CustomProperties.ToStringFull()));
		}
	}
}
