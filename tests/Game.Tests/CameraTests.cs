using UnityEngine;
using Xunit;

public class CameraTests
{
	[Fact]
	public void TheCameraFollowsAndPullsBackAtOneLifeTheShadowAndLightFollow()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("DodgeObstacle")))
		{
			Transform camera = Camera.main.transform, player = game.Player.transform;
			game.Play("tap");
			game.RunTo(40f);
			game.Play("swipe left");
			float distance = player.position.z - camera.position.z;
			Assert.InRange(distance, 5f, 9f);
			Transform shadow = Object.FindObjectOfType<BlobShadow>().transform;
			Assert.Equal(player.position.x, shadow.position.x, 1);
			Assert.Equal(player.position.z, shadow.position.z, 1);
			Assert.Equal(Quaternion.Euler(50f, -30f, 0f), Object.FindObjectOfType<CharacterLight>().transform.rotation);

			for (int hits = 0; hits < 2; hits++)
			{
				game.RunTo(54f + 40f * hits);
				game.Play("swipe right", "wait 0.5");
			}
			Assert.Equal(1, game.Player.Lifes);
			game.Play("wait 1");
			Assert.Equal(distance + 3f, player.position.z - camera.position.z, 0);
		}
	}
}
