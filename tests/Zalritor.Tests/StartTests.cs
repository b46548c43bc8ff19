/*
 * Starts from Preload and checks login against the server held in w.server: the login form
 * appears, account creation, a refused password, nickname cleaning, and a guest retry.
 */
using Xunit;

// J1 start, J2 log in, J3 nickname: from Preload, on the host's Splash, against the PHP server stand-in.
public class StartTests {
	/// <summary>
	/// The 1000 frames cover loading from Preload until Splash and its form are showing.
	/// </summary>
	static string toSplash(World w) { return w.run("frames 1000", "show"); }

	[Fact]
	public void preloadLoadsSplashWithTheLoginForm() {
		using (var w = new World()) {
			string shown = toSplash(w);
			Assert.Contains("scene Splash", shown);
			Assert.Contains("button: Sign In", shown);
			Assert.Contains("button: Play as Guest", shown);
		}
	}

	[Fact]
	public void newAccountLogsInAndShowsNicknameAndLevel() {
		using (var w = new World()) {
			toSplash(w);
			string shown = w.run("click New Account", "frames 2", "type Login alice", "type Pass secret1", "type Nickname Alice",
				"click Create Account", "frames 200", "show");
			Assert.Contains("Alice", shown);
			Assert.Contains("Level: 0", shown);
			Assert.Equal("alice", w.server.accounts["alice"].login);
		}
	}

	[Fact]
	public void wrongPasswordIsRefused() {
		using (var w = new World()) {
			w.server.accounts["bob"] = new PhpServerStandIn.Account { login = "bob", password = "right", nickname = "Bob" };
			toSplash(w);
			string shown = w.run("type Login bob", "type Pass wrong", "click Sign In", "frames 120", "show");
			Assert.True(shown.Contains("Your Login or Password is wrong!"), shown);
		}
	}

	[Fact]
	public void nicknameIsCleanedOfBadWordsAndForbiddenCharacters() {
		using (var w = new World()) {
			toSplash(w);
			Assert.Contains("tNickname: Guest1", w.run("click Play as Guest", "frames 150", "show"));
			// Both the filtered word and the characters <, ~ and > are removed, which leaves
			// "Boy".
			string shown = w.run("click bEditNickname", "type inputField_NewNickname <Fuck~Boy>", "frames 2", "show");
			Assert.Contains("tNickname: Boy", shown);
		}
	}

	// the server first answers a new guest with createdIPAccount: the retry is a guest login again and logs in
	[Fact]
	public void aGuestWhoseAccountIsCreatedFirstLogsInOnTheRetry() {
		using (var w = new World()) {
			// The 450 frames, rather than 150, leave time for the first createdIPAccount reply and
			// the guest login retry after it.
			w.server.createdIPAccountReply = true;
			toSplash(w);
			Assert.Contains("tNickname: Guest1", w.run("click Play as Guest", "frames 450", "show"));
		}
	}
}
