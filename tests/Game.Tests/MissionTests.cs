/*
 * Checks missions through the profile's current mission set, which Mission indexes, as power-ups
 * are used, coins are spent in the store, sets are completed and resets happen. Results show on
 * the HUD, the results screen and the missions popup. Coin balances are set on the profile before
 * a run so that store purchases can go through.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
	static IMission Mission(Game game, int index) { return game.Profile.CurrentMissionSet.Missions[index]; }

	[Fact]
	public void UsedPowerUpsAndSpentCoinsCompleteMissionsShownOnTheHudAndTheResults()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "JumpObstacle")))
		{
			// 600 coins is more than the 500 that mission 0 asks to spend, so the magnet purchase
			// from the results store can complete it.
			game.Profile.SoftCurrency = 600;
			game.Play("tap");
			game.RunTo(46f);
			// By z 46 the PowerUps pickup has completed mission 2 (use the magnet once). Mission 1
			// (use 2 power-ups) is one short, and the HUD shows the magnet mission's message.
			Assert.True(Mission(game, 2).IsCompleted);
			Assert.Equal("1 to go", Mission(game, 1).ProgressText);
			Assert.Equal("Use the magnet 1 times", game.Find<UILabel>("MissionMessage").text);
			game.CrashAndContinue();
			Assert.True(game.Active("MissionCompleted"));

			game.Play("click EndStoreButton", "wait 1", "click BuyButton in Magnet");
			Assert.True(Mission(game, 0).IsCompleted);
			Assert.False(Mission(game, 1).IsCompleted);
			// Missions 0 and 2 are done but mission 1 isn't, so the first set stays current.
			Assert.Equal("MissionSet1", game.Profile.CurrentMissionSet.Data.name);
		}
	}

	[Fact]
	public void ACompletedSetRaisesTheMultiplierAndTheNextSetComesSaved()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "CoinLine")))
		{
			game.Profile.SoftCurrency = 500;
			// The magnet bought in the home store, plus the power-ups picked up after the left
			// swipe, complete the whole first set. So by z 57 the second set is current and the
			// multiplier is 2.
			game.Play("click HomeStoreButton", "wait 1", "click BuyButton in Magnet", "click StoreBackButton", "wait 1", "tap", "wait 1");
			game.RunTo(50f);
			game.Play("swipe left");
			game.RunTo(57f);
			Assert.Equal("MissionSet2", game.Profile.CurrentMissionSet.Data.name);
			Assert.Equal(2f, game.Profile.ScoreMultiplier);
			game.Play("wait 11");
			Assert.Equal("x2", game.Find<UILabel>("Multiplier").text);
			float before = game.Player.Score;
			game.Play("wait 1");
			float perSecond = game.Player.Score - before;
			// With multiplier 2, the score gained in one second is about twice the current speed,
			// and the 3 either way absorbs frame timing. For example, at speed 10 the gain must
			// lie between 17 and 23.
			Assert.InRange(perSecond, 2f * game.Player.CurrentSpeed - 3f, 2f * game.Player.CurrentSpeed + 3f);

			// Restart quits and relaunches over the same save folder, so the second set and the
			// multiplier must come back from the save.
			game.Restart();
			Assert.Equal("MissionSet2", game.Profile.CurrentMissionSet.Data.name);
			Assert.Equal(2f, game.Profile.ScoreMultiplier);
		}
	}

	[Fact]
	public void ResetConditionsResetTheIncompleteMissionsThatCarryThem()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("PowerUps", "CoinLine")))
		{
			// The first set is completed and saved before relaunch, so this run starts on the next
			// set's missions.
			game.Profile.CompleteCurrentMissionSet();
			RunnerApp.Instance.SaveGame();
			game.Restart();
			game.Play("tap", "wait 1", "swipe left");
			game.RunTo(56f);
			Assert.Equal(1, ((MissionUsePowerUps)Mission(game, 1)).UsedAmount);
			Assert.Equal(1, ((MissionUsePowerUps)Mission(game, 2)).UsedAmount);
			// After the right swipe, mission 2's count drops back to 0 while mission 1 keeps its
			// 1. A restart from the pause menu then clears mission 1 too.
			game.Play("swipe right");
			game.RunTo(70f);
			Assert.Equal(1, ((MissionUsePowerUps)Mission(game, 1)).UsedAmount);
			Assert.Equal(0, ((MissionUsePowerUps)Mission(game, 2)).UsedAmount);

			game.Play("click PauseButton", "wait 0.5", "click PauseRestartButton", "wait 1");
			Assert.Equal(0, ((MissionUsePowerUps)Mission(game, 1)).UsedAmount);
		}
	}

	[Fact]
	public void TheMissionsPopupListsTheCurrentSetFromHomeAndResults()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			// Mission 1 is completed directly, so the popup must show exactly one item with its
			// Done marker active.
			Mission(game, 1).Complete();
			game.Play("click HomeMissionsButton", "wait 0.5");
			Assert.True(game.Active("MissionsPopup"));
			Assert.Equal("x1", game.Find<UILabel>("MissionReward").text);
			string[] texts = Object.FindObjectsOfType<MissionListItem>().Select(i => i.GetComponentInChildren<UILabel>().text).ToArray();
			Assert.Equal(new[] { "Spend 500 coins. 500 to go", "Use 2 power-ups", "Use the magnet 1 times. 1 to go" }, texts);
			Assert.Single(Object.FindObjectsOfType<MissionListItem>(), i => i.transform.Find("Done").gameObject.activeSelf);
			game.Play("click MissionsCloseButton", "wait 0.5");
			Assert.False(game.Active("MissionsPopup"));

			game.Play("tap");
			game.CrashAndContinue();
			game.Play("click EndMissionsButton", "wait 0.5");
			Assert.True(game.Active("MissionsPopup"));
		}
	}
}
