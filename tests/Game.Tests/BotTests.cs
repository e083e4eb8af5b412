using UnityEngine;
using Xunit;

public class BotTests
{
	[Fact]
	public void TheBotSteersAroundWallsThroughTheInputController()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("DodgeObstacle")))
		{
			int gestures = 0;
			Object.FindObjectOfType<InputController>().EventHandleGesture += data => gestures++;
			game.Host.StartBot();
			game.Play("tap");
			game.RunTo(300f);
			Assert.Equal("Game", game.State);
			Assert.True(gestures > 0);
			Assert.True(game.Player.transform.position.x < -2f);
		}
	}

	[Fact]
	public void TheBotPassesTheTutorialAndJumpsTheJumpBars()
	{
		using (var game = new Game())
		{
			game.Host.StartBot();
			game.Play("tap");
			game.RunTo(250f);
			Assert.True(game.Profile.TutorialDone);
			Assert.DoesNotContain(game.Log, line => line.Contains("TutorialRetry"));
		}
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			game.Host.StartBot();
			game.Play("tap");
			game.RunTo(300f);
			Assert.Equal("Game", game.State);
		}
	}
}
