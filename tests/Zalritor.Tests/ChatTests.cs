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
}
