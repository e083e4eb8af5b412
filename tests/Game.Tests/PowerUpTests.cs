/*
 * Plays through pickups from the PowerUps, Specials and MisteryBoxes chunks and through the
 * power-up buttons. It checks each effect's controller state, timer box, sounds and profile
 * counts. The timing checks combine Time.time with the Host's fixed waits, so the durations
 * asserted depend on the upgrade level set before the run. A second class follows mystery boxes
 * from collection through the box screen to the results.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PowerUpTests
{
	[Fact]
	public void TheMagnetPullsCoinsForItsTimeWhichGrowsWithItsLevelWithATimerBoxAndSounds()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "CoinLine")))
		{
			// With upgrade level 2, the test expects the magnet still on 13 seconds after pickup
			// and off within 1.5 seconds after that.
			game.Profile.SetPowerUpUpgradeLevel(game.Data.Magnet, 2);
			MagnetController magnet = Object.FindObjectOfType<MagnetController>();
			game.Play("tap");
			game.RunTo(46f);
			float picked = Time.time;
			Assert.True(magnet.enabled);
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Magnet.StartSound));
			PowerUpTimerBox box = game.Find<PowerUpTimerBox>("PowerUpTimer0");
			string screen = game.Screen;
			Assert.Contains("PowerUpTimer0: Magnet ", screen);
			Assert.Contains("PowerUpStart", screen);
			game.Play("swipe left", "wait 1");
			// The timer box's progress is sampled one second after the pickup and must have
			// dropped by z 100.
			float progress = box.GetProgress();
			int pickups = 0;
			game.Player.EventCollectCoin += amount => pickups++;
			game.RunTo(100f);
			Assert.True(pickups > 5);
			Assert.True(box.GetProgress() < progress);

			// Subtracting the current Time.time turns the 13-second deadline into a wait length.
			// Picked at 20.4 and now at 23.1, for example, the wait is 10.3.
			game.Host.Wait(picked + 13f - Time.time);
			Assert.True(magnet.enabled);
			// Polls in 1/30-second steps for at most 45 frames, which is 1.5 seconds, so the
			// magnet's end is caught close to the frame it happens on.
			for (int i = 0; i < 45 && magnet.enabled; i++)
				game.Host.Wait(1f / 30f);
			Assert.False(magnet.enabled);
			Assert.False(game.Active("PowerUpTimer0"));
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Magnet.EndSound));
			// The extra second before the counter is zeroed keeps pickups from the magnet's last
			// moments out of the three-second check.
			game.Play("wait 1");
			pickups = 0;
			game.Play("wait 3");
			Assert.Equal(0, pickups);
		}
	}

	[Fact]
	public void InvincibilityTurnsACrashIntoARespawnThatEndsTheMagnet()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "JumpObstacle")))
		{
			MagnetController magnet = Object.FindObjectOfType<MagnetController>();
			game.Play("tap");
			game.RunTo(46f);
			// The right-lane pickup makes the player invincible. Hitting the JumpObstacle then
			// keeps the state at Game and all 3 lives, and turns the magnet off while
			// invincibility stays on.
			game.Play("swipe right");
			game.RunTo(56f);
			Assert.True(game.Player.Invencible);
			Assert.True(magnet.enabled);
			game.RunTo(100f);
			Assert.Equal("Game", game.State);
			Assert.Equal(3, game.Player.Lifes);
			Assert.False(magnet.enabled);
			Assert.True(game.Player.Invencible);
		}
	}

	[Fact]
	public void SuperJumpJumpsHigherAndMultiJumpJumpsAgainInTheAir()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("Specials", "CoinLine")))
		{
			game.Play("tap");
			game.RunTo(42f);
			game.Play("swipe left");
			game.RunTo(51f);
			// Each swipe up is measured 0.3 seconds later. The first jump, after the left-lane
			// pickup, goes above 2.5, and the jump in the air adds more than 1 on top of that.
			game.Play("swipe up", "wait 0.3");
			float first = game.Player.transform.position.y;
			Assert.True(first > 2.5f);
			game.Play("swipe up", "wait 0.3");
			Assert.True(game.Player.transform.position.y > first + 1f);
		}
	}

	[Fact]
	public void ADoubleJumpCharacterKeepsItsDoubleJumpWhenTheMultiJumpEnds()
	{
		using (var game = new Game(setup: g =>
		{
			g.OnlyChunks("Specials", "CoinLine");
			// Setup equips the character at index 1 before the Game scene starts. When the
			// multi-jump pickup ends 12 seconds later, MaxJumps falls back to that character's 2.
			g.Profile.SetCharacterOwned(g.Data.Characters[1], true);
			g.Profile.SetCharacterEquipped(g.Data.Characters[1], true);
		}))
		{
			game.Play("tap");
			game.RunTo(42f);
			Assert.Contains(Object.FindObjectsOfType<PowerUpTimerBox>(), box => box.IsProcessingPowerUp(game.Data.MultiJump));
			game.Play("wait 12");
			Assert.DoesNotContain(Object.FindObjectsOfType<PowerUpTimerBox>(), box => box.IsProcessingPowerUp(game.Data.MultiJump));
			Assert.Equal(2, game.Player.MaxJumps);
		}
	}

	[Fact]
	public void TheScoreMultiplierShowsOnTheHudAndMakesTheScoreGrowFaster()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "CoinLine")))
		{
			game.Play("tap", "wait 1", "swipe left");
			game.RunTo(50f);
			float before = game.Player.Score;
			game.RunTo(54f);
			// Compares the score gained over the same 4 units before and after the multiplier, at
			// zero decimals. If the first gain is 12, the second must be 24.
			float single = game.Player.Score - before;
			game.RunTo(60f);
			Assert.Equal("x2", game.Find<UILabel>("Multiplier").text);
			before = game.Player.Score;
			game.RunTo(64f);
			Assert.Equal(2 * single, game.Player.Score - before, 0);
		}
	}

	[Fact]
	public void UltraSpeedFliesOverFlyingChunksThenLandsOnALandZone()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("Specials", "CoinLine")))
		{
			game.Play("tap", "wait 1", "swipe right");
			game.RunTo(62f);
			game.Play("wait 1");
			// One second after the ultra speed pickup the player is above y 10 and flying chunks
			// are queued. 16 seconds later it is on the ground (y 0 to one decimal) and
			// pass-through is off.
			Assert.True(game.Player.transform.position.y > 10f);
			Assert.Contains(Object.FindObjectOfType<LevelController>().NextVisibleChunks(), c => c.name.StartsWith("Flying"));
			game.Play("wait 16");
			Assert.Equal(0f, game.Player.transform.position.y, 1);
			Assert.Equal("Game", game.State);
			Assert.False(game.Player.PassThruEnabled);
		}
	}

	[Fact]
	public void OwnedPowerUpsShowAsButtonsThatUseOneEach()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine")))
		{
			// Two of each are owned. Button two and the fixed button appear at the run's start,
			// and button one stays hidden.
			game.Profile.SetPowerUpQuantity(game.Data.ScoreMultiplier, 2);
			game.Profile.SetPowerUpQuantity(game.Data.Invencible, 2);
			game.Play("tap", "wait 1");
			Assert.False(game.Active("PowerUpButtonOne"));
			Assert.True(game.Active("PowerUpButtonTwo"));
			Assert.True(game.Active("PowerUpButtonFixed"));
			game.Play("click PowerUpButtonFixed");
			Assert.True(game.Player.Invencible);
			Assert.Equal(1, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
			// A second click while invincibility is still active doesn't spend another one.
			game.Play("click PowerUpButtonFixed");
			Assert.Equal(1, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
			game.Play("wait 6");
			// Button two disappears after six seconds without being used, so the multiplier count
			// stays at 2.
			Assert.False(game.Active("PowerUpButtonTwo"));
			Assert.Equal(2, game.Profile.GetPowerUpQuantity(game.Data.ScoreMultiplier));
			game.Play("wait 6");
			Assert.Equal(Vector3.one, game.Find<Transform>("PowerUpButtonFixed").Find("IconAnchor").localScale);
			// Twelve seconds in, the icon scale is back to one. This click spends the last
			// invincibility and hides the button, and the zero survives a restart.
			game.Play("click PowerUpButtonFixed");
			Assert.Equal(0, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
			Assert.False(game.Active("PowerUpButtonFixed"));
			game.Restart();
			Assert.Equal(0, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
		}
	}
}

public class MisteryBoxTests
{
	[Fact]
	public void CollectedBoxesOpenOneATapAfterTheRunWithPrizesSavedThenTheResultsShow()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("MisteryBoxes", "JumpObstacle")))
		{
			game.Play("tap");
			game.RunTo(50f);
			game.Play("swipe left");
			game.RunUntilCrash(600);
			// Two boxes were collected. After the revive is declined, the box screen opens before
			// the results.
			Assert.Equal(2, game.Player.CollectedMisteryBoxes);
			game.Play("wait 2.5", "click ReviveContinueButton", "wait 1");
			Assert.True(game.Active("MisteryBoxUI"));
			var prizes = new System.Collections.Generic.List<StoreItemData>();
			// Records each prize the box screen hands out.
			game.Find<MisteryBoxUIController>("MisteryBoxUI").EventReceiveItem += prizes.Add;

			int coins = game.Profile.SoftCurrency, revives = game.Profile.ExtralLifes;
			game.Play("click MisteryBoxUI");
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Sounds["BoxOpen"]));
			game.Play("wait 1.5");
			Assert.Single(prizes);
			Assert.True(game.Active("PrizeName"));
			// Each box takes one tap to open and one to move on. After the second box opens, two
			// prizes are recorded and the box coins label matches the profile's coins.
			game.Play("click MisteryBoxUI", "wait 0.5", "click MisteryBoxUI", "wait 1.5");
			Assert.Equal(2, prizes.Count);
			Assert.Equal(game.Profile.SoftCurrency.ToString(), game.Find<UILabel>("BoxCoins").text);
			// At least one effect must show: more coins, more extra lives, or a power-up prize.
			Assert.True(game.Profile.SoftCurrency > coins || game.Profile.ExtralLifes > revives || prizes.Any(p => p is StoreItemPowerUp));
			// A last tap closes the box screen and the Result screen follows.
			game.Play("click MisteryBoxUI", "wait 1");
			Assert.False(game.Active("MisteryBoxUI"));
			Assert.Equal("Result", game.State);
			Assert.True(game.Active("EndUI"));
			Assert.Empty(game.Errors);
		}
	}
}
