/*
 * Drives the pause flow on a level made only of CoinLine chunks. It runs the Game helper's
 * scripted commands and checks the controller's screen state, the pause UI and the music. It also
 * checks that the player holds still while paused and moves on after the countdown.
 */
using UnityEngine;
using Xunit;

public class FlowTests
{
	[Fact]
	public void PauseFreezesTheRunAndResumeCountsDownThreeSeconds()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			game.Play("tap", "wait 2", "click PauseButton", "wait 0.5");
			Assert.Equal("Pause", game.State);
			Assert.True(game.Active("PauseUI"));
			Assert.False(SoundManager.Instance.IsPlayingBGM());
			Vector3 position = game.Player.transform.position;
			game.Play("wait 2");
			Assert.Equal(position, game.Player.transform.position);

			game.Play("click ResumeButton", "wait 0.5");
			// Half a second after resume, the countdown label reads 3 and the state is still
			// Pause. Only after the full three seconds does it switch to Game.
			Assert.Equal("3", game.Find<UILabel>("CountDown").text);
			Assert.Equal("Pause", game.State);
			game.Play("wait 3");
			Assert.Equal("Game", game.State);
			Assert.True(game.Player.transform.position.z > position.z);

			// One second into a resume countdown the state is still Pause. Pressing escape there
			// still ends in Game four seconds later, while escape during the run pauses it.
			game.Play("pause", "resume", "wait 1");
			Assert.Equal("Pause", game.State);
			game.Play("key escape", "wait 4");
			Assert.Equal("Game", game.State);
			game.Play("key escape", "wait 0.5");
			Assert.Equal("Pause", game.State);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void HomeReloadsToTheHomeScreenAndRestartStartsARunAtOnce()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			game.Play("tap", "wait 2", "click PauseButton", "wait 0.5", "click PauseRestartButton", "wait 1");
			Assert.Equal("Game", game.State);
			Assert.True(game.Player.transform.position.z > 5f);
			game.Play("click PauseButton", "wait 0.5", "click PauseHomeButton", "wait 2");
			Assert.Equal("Home", game.State);
			Assert.Equal(0f, game.Player.transform.position.z);
			Assert.True(game.Active("TapToStart"));
			Assert.Empty(game.Errors);
		}
	}
}
