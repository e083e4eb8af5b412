/*
 * Covers the core run in four classes: lane changes, jumps and slides, coins, collisions and
 * lives, revives and results, jump-path coins and double jumps. X reads the player's lane
 * position, and the assertions use lanes 3 units apart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
	static float X(Game game) { return game.Player.transform.position.x; }

	[Fact]
	public void SwipesChangeLaneUpToTheOuterLaneJumpAndSlide()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			// With the default track count, two left swipes reach x -3 and no further, so the lane
			// change stops at the outer lane.
			game.Play("tap", "wait 1", "swipe left", "wait 0.5", "swipe left", "wait 0.5");
			Assert.Equal(-3f, X(game), 2);
			game.Play("swipe right", "wait 0.5");
			Assert.Equal(0f, X(game), 2);
			game.Play("swipe up", "wait 0.2");
			Assert.True(game.Player.transform.position.y > 1f);
			game.Play("wait 1.5", "swipe down", "wait 0.2");
			// Sliding shrinks the CharacterController below its height of 2, and 1.5 seconds later
			// it is back at 2.
			Assert.True(game.Player.GetComponent<CharacterController>().height < 2f);
			game.Play("wait 1.5");
			Assert.Equal(2f, game.Player.GetComponent<CharacterController>().height);
			// Setting the private track count to 5 adds a lane on each side, so three left swipes
			// from x 0 end at -6.
			Build.Set(game.Player, "_trackCount", 5);
			game.Play("swipe left", "wait 0.5", "swipe left", "wait 0.5", "swipe left", "wait 0.5");
			Assert.Equal(-6f, X(game), 2);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void CoinsAddToTheHudAndTheProfileTwiceWithDoubleCoins()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			int before = game.Profile.SoftCurrency;
			game.Play("tap");
			game.RunTo(120f);
			int collected = game.Profile.SoftCurrency - before;
			Assert.True(collected >= 10);
			// The HUD coin label counts only this run's coins, which matches the profile's gain
			// since the start.
			Assert.Equal(collected.ToString(), game.Find<UILabel>("Coins").text);
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Sounds["Coin"]));

			game.Profile.DoubleCoins = true;
			int pickups = 0;
			game.Player.EventCollectCoin += amount => pickups++;
			game.RunTo(160f);
			Assert.True(pickups > 5);
			// With DoubleCoins each pickup adds 2. For example, 12 coins earlier plus 7 pickups
			// gives 12 + 14 = 26.
			Assert.Equal(collected + 2 * pickups, game.Profile.SoftCurrency - before);
			Assert.Equal((collected + 2 * pickups).ToString(), game.Find<UILabel>("Coins").text);
		}
	}
}

public class CollisionTests
{
	[Fact]
	public void ASideHitCostsALifeAndSendsBackToTheLaneLivesComeBackAndAFrontCrashEndsTheRun()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("DodgeObstacle")))
		{
			game.Play("tap");
			game.RunTo(40f);
			// The player dodges into the left lane, then swipes right into the obstacle's side.
			// That costs one life and puts the player back at x -3.
			game.Play("swipe left");
			game.RunTo(54f);
			game.Play("swipe right", "wait 0.5");
			Assert.Equal(2, game.Player.Lifes);
			Assert.Equal(-3f, game.Player.transform.position.x, 2);
			Assert.Equal("2/3", game.Find<UILabel>("Lifes").text);
			// Lives come back over time: eleven seconds restores the third.
			game.Play("wait 11");
			Assert.Equal(3, game.Player.Lifes);
			Assert.Equal("Game", game.State);

			// Finds the first z of the form 30 + 40k past the player and adds 22. At z 100, (100 -
			// 30) % 40 is 30, so the wall is at 100 + 40 - 30 + 22 = 132, and the swipe comes 8
			// units earlier, at 124.
			float wall = game.Player.transform.position.z + 40f - (game.Player.transform.position.z - 30f) % 40f + 22f;
			game.RunTo(wall - 8f);
			game.Play("swipe right", "wait 1");
			Assert.Equal("Revive", game.State);
			Assert.Empty(game.Errors);
		}
	}
}

public class EndOfRunTests
{
	static void CrashAndWait(Game game)
	{
		game.RunUntilCrash(600);
		game.Play("wait 2.5");
	}

	[Fact]
	public void RevivesCostDoubleEachTimeThenContinueShowsTheSavedResults()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			// Three extra lives cover two revives at a doubling cost: the first takes 1 and leaves
			// 2, the second takes 2 and leaves 0.
			game.Profile.ExtralLifes = 3;
			game.Play("tap");
			CrashAndWait(game);
			Assert.Equal("Revive", game.State);
			float crashedAt = game.Player.transform.position.z;
			game.Play("click ReviveButton", "wait 1");
			Assert.Equal("Game", game.State);
			Assert.Equal(2, game.Profile.ExtralLifes);
			// Reviving puts the player more than 10 units past where the crash happened.
			Assert.True(game.Player.transform.position.z > crashedAt + 10f);

			CrashAndWait(game);
			game.Play("click ReviveButton", "wait 0.5");
			Assert.Equal(0, game.Profile.ExtralLifes);

			CrashAndWait(game);
			game.Play("click ReviveContinueButton", "wait 1.5");
			Assert.Equal("Result", game.State);
			int score = int.Parse(game.Find<UILabel>("EndScore").text);
			Assert.True(score > 100);
			// The run's score becomes the best score, and after a restart the profile still holds
			// it from the save.
			Assert.Equal(score.ToString(), game.Find<UILabel>("EndBestScore").text);
			game.Restart();
			Assert.Equal(score, game.Profile.Score);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void WithNoReviveLeftTheReviveButtonGoesToBillingNotToTheCoins()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			game.Profile.SoftCurrency = 600;
			game.Play("tap");
			CrashAndWait(game);
			// With no extra lives, the revive button starts a purchase that is cancelled. The
			// coins stay at 600 and the state stays at Revive.
			game.Play("click ReviveButton", "wait 0.5");
			Assert.Contains("Billing: purchase com.example.ninjarun.revive1 -> cancelled", game.Log);
			Assert.Equal("Revive", game.State);
			Assert.Equal(600, game.Profile.SoftCurrency);
			game.Play("click ReviveContinueButton", "wait 1.5");
			Assert.Equal("0", game.Find<UILabel>("EndCoins").text);
		}
	}
}

public class JumpTests
{
	[Fact]
	public void JumpPathCoinsFollowTheJumpArcAndAreCollectedByJumping()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpPathCoins")))
		{
			game.Play("tap", "wait 1");
			// Max speed is pinned at 11. The coin heights are read relative to the spawner: at
			// least 4 coins, a peak above 1.5, and both ends lower than the peak.
			game.Player.MaxSpeed = 11f;
			game.Play("wait 1");
			PlayerPathSpawner spawner = Object.FindObjectsOfType<PlayerPathSpawner>().OrderBy(p => p.transform.position.z).First();
			float[] heights = spawner.GetComponentsInChildren<Coin>().Select(c => c.transform.position.y - spawner.transform.position.y).ToArray();
			Assert.True(heights.Length >= 4);
			Assert.True(heights.Max() > 1.5f);
			Assert.True(heights.First() < heights.Max() && heights.Last() < heights.Max());

			int pickups = 0;
			game.Player.EventCollectCoin += amount => pickups++;
			game.RunTo(spawner.transform.position.z - 0.5f);
			game.Play("swipe up");
			game.RunTo(spawner.transform.position.z + 25f);
			// Jumping half a unit before the spawner follows the arc closely enough to collect all
			// but at most one coin.
			Assert.True(pickups >= heights.Length - 1);
			Assert.Equal("Game", game.State);
		}
	}

	[Fact]
	public void ADoubleJumpCharacterJumpsAgainInTheAir()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			CharacterData jumper = game.Data.Characters[1];
			game.Profile.SetCharacterOwned(jumper, true);
			game.Profile.SetCharacterEquipped(jumper, true);
			// Saving and then restarting loads the equipped character from the save, which shows
			// as a Jumper child under the player.
			RunnerApp.Instance.SaveGame();
			game.Restart();
			Assert.NotNull(game.Player.transform.Find("Jumper"));
			game.Play("tap", "wait 2", "swipe up", "wait 0.3");
			float single = game.Player.transform.position.y;
			game.Play("swipe up", "wait 0.3");
			Assert.True(game.Player.transform.position.y > single + 0.5f);
		}
	}
}
