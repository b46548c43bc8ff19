/*
 * Checks chat filtering: Clean swaps a listed word for the given mark and leaves an ordinary line
 * unchanged. It also checks that a chat-banned account, driven from Splash into an Arena room,
 * adds nothing to the chat manager's messages.
 */
using Xunit;
using Zalritor;

public class ChatTests {
	[Fact]
	public void cleanRemovesABadWordFromAChatLine() {
		string cleaned = "you are a b1tch ok".Clean("♥");
		Assert.DoesNotContain("bitch", cleaned.ToLower());
		Assert.Contains("♥", cleaned);
		Assert.Equal("good race everyone", "good race everyone".Clean("♥"));
	}

	// a chat-banned player's line in a game room is not sent
	[Fact]
	public void aChatBannedPlayerSendsNothingInAGameRoom() {
		using (var w = new World("Splash")) {
			w.server.accounts["cat"] = new PhpServerStandIn.Account { login = "cat", password = "secret1", nickname = "Cat", status = 1 };
			string shown = w.run("frames 5", "type Login cat", "type Pass secret1", "click Sign In", "frames 150", "click bOnline", "frames 2",
				"click bMPRight", "click bMPRight", "frames 2", "click bMPGo", "frames 80", "click btn_garage_Go", "frames 200", "show");
			Assert.Contains("scene Arena", shown);
			// Return is pressed and released on separate frames, so the send sees both the down
			// and the up.
			w.run("type chatInput gg", "key Return down", "frames 1", "key Return up", "frames 3");
			Assert.Empty(mgChat.s.messages);
		}
	}
}
