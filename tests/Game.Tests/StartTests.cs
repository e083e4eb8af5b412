/*
 * Drives a fresh Game from Home with a tap, then checks the run starts, shows the HUD and its
 * score keeps growing.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void TapAtHomeStartsARunWhoseScoreRises()
	{
		using (var game = new Game())
		{
			Assert.Equal("Home", game.State);
			Assert.True(game.Active("TapToStart"));
			Assert.True(SoundManager.Instance.IsPlayingBGM());
			// A bare click with no target returns its usage text.
			Assert.Equal("click <name> [in <text>]", game.Host.Run("click"));
			game.Play("tap", "wait 2");
			Assert.Equal("Game", game.State);
			Assert.True(game.Active("HUD"));
			float score = game.Player.Score;
			game.Play("wait 1");
			Assert.True(score > 0 && game.Player.Score > score);
			Assert.Empty(game.Errors);
		}
	}
}
