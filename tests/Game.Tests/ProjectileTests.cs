/*
 * Taps during a run on Barrels to throw a projectile and catches the destroyed obstacle through
 * the MissionsController event. It then checks the disabled collider, both sounds, and that the
 * run goes on.
 */
using Xunit;

public class ProjectileTests
{
	[Fact]
	public void ATapThrowsAProjectileThatDestroysABarrelAndMissionsHearIt()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("Barrels")))
		{
			Destructable destroyed = null;
			MissionsController.Instance.DestroyedObstacle += obstacle => destroyed = obstacle;
			game.Play("tap");
			game.RunTo(42f);
			game.Play("tap", "wait 0.3");
			Assert.NotNull(destroyed);
			Assert.Equal("Barrel", destroyed.name);
			Assert.False(destroyed.collider.enabled);
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Sounds["Throw"]));
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Sounds["Destroy"]));
			game.RunTo(70f);
			Assert.Equal("Game", game.State);
			Assert.Empty(game.Errors);
		}
	}
}
