/*
 * Checks how the level's chunks are chosen and what chunk triggers do, reading the names of the
 * LevelController's upcoming visible chunks and the player's position as runs go forward. Tests
 * without setup play the real sequences, which open with the tutorial. The others use OnlyChunks
 * so one chunk repeats.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
	static string[] Chunks(Game game)
	{
		// Instantiated chunks carry a (Clone) suffix, so it is stripped before comparing with
		// prefab names: CoinLine(Clone) becomes CoinLine.
		return LevelControllerChunks(game).Select(c => c.name.Replace("(Clone)", "")).ToArray();
	}

	static System.Collections.Generic.List<LevelChunk> LevelControllerChunks(Game game)
	{
		return Object.FindObjectOfType<LevelController>().NextVisibleChunks();
	}

	[Fact]
	public void TheTutorialComesFirstAndTriesAgainUntilPassedThenTheEndlessChunksOnly()
	{
		using (var game = new Game())
		{
			game.Play("tap");
			Assert.Equal(new[] { "Empty", "CoinLine", "TutorialJump", "TutorialSlide" }, Chunks(game));
			game.RunTo(93f);
			Assert.Equal(new[] { "TutorialJump", "TutorialSlide", "TutorialDodge" }, Chunks(game).Take(3));
			// Running straight on fails the jump section. 1.5 seconds later the try-again message
			// is up and the player has been set back before z 70.
			game.Play("wait 1.5");
			Assert.True(game.Active("TryAgainMessage"));
			Assert.True(game.Player.transform.position.z < 70f);
			// Each RunTo stops just before a tutorial section and the swipe it needs follows:
			// jump, slide, then dodge left, which ends left of x -2.
			game.RunTo(89f);
			game.Play("swipe up");
			game.RunTo(128f);
			game.Play("swipe down");
			game.RunTo(162f);
			game.Play("swipe left");
			game.RunTo(200f);
			Assert.True(game.Player.transform.position.x < -2f);
			Assert.True(game.Profile.TutorialDone);
			Assert.DoesNotContain(Chunks(game), name => name.StartsWith("Tutorial"));

			// After ten more seconds, a tutorial chunk is still a child of the LevelController but
			// inactive, rather than destroyed.
			game.Play("wait 10");
			GameObject pooled = Object.FindObjectOfType<LevelController>().transform.Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith("Tutorial"));
			Assert.NotNull(pooled);
			Assert.False(pooled.activeSelf);
		}
	}

	[Fact]
	public void ARunLeftBeforeTheTutorialsEndShowsTheTutorialAgain()
	{
		using (var game = new Game())
		{
			game.Play("tap");
			game.RunTo(45f);
			// Leaving for home mid-tutorial doesn't mark it done, so the next run's chunks include
			// TutorialJump again.
			game.Play("click PauseButton", "click PauseHomeButton", "wait 2", "tap");
			Assert.False(game.Profile.TutorialDone);
			Assert.Contains("TutorialJump", Chunks(game));
		}
	}

	[Fact]
	public void SpeedTriggersRaiseTheMaxSpeed()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("SpeedUp")))
		{
			float maxSpeed = game.Player.MaxSpeed;
			game.Play("tap");
			game.RunTo(100f);
			// The SpeedUp chunk's triggers must have raised the max speed by exactly 2, compared
			// to two decimals, by z 100.
			Assert.Equal(maxSpeed + 2f, game.Player.MaxSpeed, 2);
		}
	}

	[Fact]
	public void TheAutoMaxSpeedStartsAtTheMaxSpeedAndRisesSlowly()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("AutoSpeed")))
		{
			float maxSpeed = game.Player.MaxSpeed;
			game.Play("tap");
			game.RunTo(100f);
			Assert.True(game.Player.AutoMaxSpeed);
			Assert.InRange(game.Player.MaxSpeed, maxSpeed, maxSpeed + 0.5f);
		}
	}

	[Fact]
	public void ACurvatureTriggerPlaysItsClip()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("Curve")))
		{
			game.Play("tap");
			game.RunTo(42f);
			Assert.True(Object.FindObjectOfType<CurvatureController>().animation.IsPlaying("CurveLeft"));
		}
	}

	[Fact]
	public void AMovingCartMeetsThePlayerInItsLane()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("MovingObstacle")))
		{
			game.Play("tap");
			game.RunTo(40f);
			// At z 40 the nearest Moveable is still beyond z 75. The crash then comes between z 65
			// and 71, so the cart has come toward the player, and the state becomes Revive.
			Transform cart = Object.FindObjectsOfType<Moveable>().OrderBy(m => m.transform.position.z).First().transform;
			Assert.True(cart.position.z > 75f);
			game.RunUntilCrash(300);
			Assert.Equal("Revive", game.State);
			Assert.InRange(game.Player.transform.position.z, 65f, 71f);
		}
	}
}
