/*
 * Exercises the store end to end through a Game harness: direct StoreManager purchases read back
 * through a callback, scripted clicks on store rows found by label and item name, coin balances
 * checked against item prices, real-money purchases driven by a scriptable Billing stub, and the
 * routes into the store from home, results and offers. Every test creates its Game in a using
 * block, and events such as IapProcessing and BoughtItem are captured by subscribing a list or
 * local before acting.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Returns whatever result the callback set before StoreManager.Buy returned.
	/// </summary>
	static StoreManager.BuyResult Buy(StoreItemData item, int quantity = 1)
	{
		// If Buy never calls back before returning, the helper reports FailedIAPError, so the
		// assertions depend on a synchronous callback.
		StoreManager.BuyResult result = StoreManager.BuyResult.FailedIAPError;
		StoreManager.Instance.Buy(item, (r, i) => result = r, quantity);
		return result;
	}

	static string Text(Game game, string label, string item)
	{
		// Finds the element named by label inside the row of the named item and reads its UILabel
		// text.
		return Host.Find(label, item).GetComponent<UILabel>().text;
	}

	[Fact]
	public void OwnedItemsAndItemsNeedingFriendsAreRefused()
	{
		using (var game = new Game())
		{
			game.Profile.SoftCurrency = 10000;
			// Category 2 is the characters list; its first entry starts owned and its third needs
			// friends.
			StoreItemData[] characters = game.Data.Store.Categories[2].Items.ToArray();
			Assert.Equal(StoreManager.BuyResult.FailedAlreadyOwned, Buy(characters[0]));
			Assert.Equal(StoreManager.BuyResult.Succeeded, Buy(characters[1]));
			Assert.Equal(StoreManager.BuyResult.FailedAlreadyOwned, Buy(characters[1]));
			Assert.Equal(StoreManager.BuyResult.FailedFriendsNeeded, Buy(characters[2]));
			// Only characters[1] was paid for: 10000 - 3000 = 7000, so the refused purchases cost
			// nothing.
			Assert.Equal(7000, game.Profile.SoftCurrency);
		}
	}

	[Fact]
	public void TheStoreOpensFromHomeWithItsListAndGoesBack()
	{
		using (var game = new Game())
		{
			game.Profile.SoftCurrency = 1234;
			game.Play("click HomeStoreButton", "wait 1");
			Assert.Equal("ShopHome", game.State);
			// The coin label shows the balance set before the store opened.
			Assert.Equal("1234", game.Find<UILabel>("StoreCoins").text);
			string[] categories = Object.FindObjectsOfType<StoreListCategory>().Select(c => c.GetComponentInChildren<UILabel>().text).ToArray();
			Assert.Equal(new[] { "Upgrades", "Power-ups", "Characters", "Extras", "Coins" }, categories);
			Assert.Equal("1500", Text(game, "Price", "Head start"));
			Assert.Equal("Owned: 0", Text(game, "InventoryCount", "Head start"));
			Assert.Equal("Invite 3 friends", Text(game, "FriendsNeeded", "Sprinter"));
			Assert.NotNull(Host.Find("IapBuyButton", "Master"));
			game.Play("click StoreBackButton", "wait 1");
			Assert.Equal("Home", game.State);
			Assert.False(game.Active("StoreUI"));
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void EveryKindOfItemIsBoughtWithCoinsInTheStore()
	{
		using (var game = new Game())
		{
			StoreItemData bought = null;
			// Records the last item reported by MissionsController, so the store purchase can be
			// checked as reaching missions.
			MissionsController.Instance.BoughtItem += item => bought = item;
			game.Profile.SoftCurrency = 50000;
			game.Play("click HomeStoreButton", "wait 1");

			game.Play("click BuyButton in Head start");
			Assert.Equal("Owned: 1", Text(game, "InventoryCount", "Head start"));
			// Head start costs 1500: 50000 - 1500 = 48500, reflected in both the profile and the
			// coin label.
			Assert.Equal(48500, game.Profile.SoftCurrency);
			Assert.Equal("48500", game.Find<UILabel>("StoreCoins").text);
			Assert.True(SoundManager.Instance.IsPlaying(game.Data.Sounds["Purchase"]));
			Assert.Equal("HeadStart", bought.name);

			// One click per upgrade level takes Magnet from 0 to its maximum.
			for (int level = 1; level <= PlayerProfile.MaxPowerUpUpgradeLevel; level++)
				game.Play("click BuyButton in Magnet");
			Assert.Equal(PlayerProfile.MaxPowerUpUpgradeLevel, game.Profile.GetPowerUpUpgradeLevel(game.Data.Magnet));
			// The full upgrade path costs 15500 in total, leaving 33000.
			Assert.Equal(48500 - 15500, game.Profile.SoftCurrency);
			// At the maximum level the buy button is removed from the row.
			Assert.Null(Host.Find("BuyButton", "Magnet"));

			game.Play("click BuyButton in Jumper", "click BuyButton in Double coins", "click BuyButton in Skip mission");
			Assert.True(game.Profile.IsCharacterOwned(game.Data.Characters[1]));
			Assert.True(game.Profile.DoubleCoins);
			Assert.True(game.Profile.CurrentMissionSet.Missions[1].IsCompleted);
			// Jumper 3000, Double coins 10000 and Skip mission 500 leave 33000 - 13500 = 19500.
			Assert.Equal(33000 - 3000 - 10000 - 500, game.Profile.SoftCurrency);

			game.Play("click BuyButton in Mystery box", "wait 0.5");
			Assert.True(game.Active("MisteryBoxUI"));
			// The mystery box costs 1200, so 19500 - 1200 = 18300, and it opens its own UI.
			Assert.Equal(33000 - 13500 - 1200, game.Profile.SoftCurrency);

			// After a restart the double-coins flag and the skipped mission are still set.
			game.Restart();
			Assert.True(game.Profile.DoubleCoins);
			Assert.True(game.Profile.CurrentMissionSet.Missions[1].IsCompleted);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void NotEnoughCoinsOffersTheSmallestPackWhichGoesToBilling()
	{
		using (var game = new Game())
		{
			game.Profile.SoftCurrency = 100;
			var processing = new System.Collections.Generic.List<bool>();
			StoreManager.Instance.IapProcessing += processing.Add;
			game.Play("click HomeStoreButton", "wait 1", "click BuyButton in Head start");
			// Head start costs 1500 against 100 coins, so the popup asks for 1400 more and offers
			// the smallest coin pack.
			Assert.Equal("You need 1400 more coins. Buy the A bag of coins pack?", game.Find<UILabel>("PopupText").text);
			game.Play("click PopupRightButton", "wait 0.5");
			// IapProcessing is raised true when the billing request starts and false when it ends,
			// and the wait message is hidden again.
			Assert.Equal(new[] { true, false }, processing);
			Assert.False(game.Active("WaitMessage"));
			Assert.Contains("Billing: purchase com.example.ninjarun.coins5000 -> cancelled", game.Log);
			// The billing stub cancels the pack purchase, so the balance stays at 100.
			Assert.Equal(100, game.Profile.SoftCurrency);
		}
	}

	[Fact]
	public void RealMoneyItemsAreUnpaidUnlessTheBillingSaysPaidAndRestoreAnswers()
	{
		using (var game = new Game())
		{
			game.Play("click HomeStoreButton", "wait 1", "click IapBuyButton in Master", "wait 0.5");
			// With no result scripted, the real-money purchase grants nothing and shows no popup.
			Assert.False(game.Profile.IsCharacterOwned(game.Data.Characters[3]));
			Assert.False(game.Active("Popup"));

			// The next billing purchase fails with this reason, which surfaces as a failure popup.
			Billing.SetNextPurchaseResult("no network");
			game.Play("click IapBuyButton in Master", "wait 0.5");
			Assert.Equal("Purchase failed", game.Find<UILabel>("PopupTitle").text);
			game.Play("click PopupMiddleButton", "wait 0.5");

			// A null result makes the next purchase succeed, granting the character and a
			// thank-you popup.
			Billing.SetNextPurchaseResult(null);
			game.Play("click IapBuyButton in Master", "wait 0.5");
			Assert.True(game.Profile.IsCharacterOwned(game.Data.Characters[3]));
			Assert.Equal("Thank you", game.Find<UILabel>("PopupTitle").text);
			game.Play("click PopupMiddleButton", "wait 0.5", "click StoreBackButton", "wait 1");

			var processing = new System.Collections.Generic.List<bool>();
			StoreManager.Instance.IapProcessing += processing.Add;
			// Restore from settings goes through the same processing events and ends with a
			// Restore popup.
			game.Play("click SettingsButton", "click RestorePurchasesButton", "wait 0.5");
			Assert.Equal(new[] { true, false }, processing);
			Assert.False(game.Active("WaitMessage"));
			Assert.Equal("Restore", game.Find<UILabel>("PopupTitle").text);
		}
	}

	[Fact]
	public void AnEquippedCharacterIsSpawnedWithItsAbilityOnLeavingTheStore()
	{
		using (var game = new Game())
		{
			game.Profile.SoftCurrency = 3000;
			game.Play("click HomeStoreButton", "wait 1", "click BuyButton in Jumper");
			// Buying a character also equips it.
			Assert.True(game.Profile.IsCharacterEquipped(game.Data.Characters[1]));
			game.Play("click EquipButton in The ninja");
			Assert.True(game.Profile.IsCharacterEquipped(game.Data.Characters[0]));
			game.Play("click EquipButton in Double jump");
			Assert.True(game.Profile.IsCharacterEquipped(game.Data.Characters[1]));
			game.Play("click StoreBackButton", "wait 1");
			Assert.NotNull(game.Player.transform.Find("Jumper"));
			Assert.Null(game.Player.transform.Find("Ninja"));
			// Leaving the store spawns the equipped character's model on the player and applies
			// its ability, here two jumps.
			Assert.Equal(2, game.Player.MaxJumps);
		}
	}

	[Fact]
	public void AnItemShowsItsPreviewOrItsDescription()
	{
		using (var game = new Game())
		{
			game.Play("click HomeStoreButton", "wait 1", "click PreviewAnchor in Sprinter");
			Assert.Equal("Sprinter", game.Find<UILabel>("PreviewTitle").text);
			// The preview instantiates the item's UI model under the preview anchor.
			Assert.NotNull(game.Find<Transform>("PreviewModel").Find("SprinterUI(Clone)"));
			game.Play("click PreviewCloseButton", "click InfoButton in Head start");
			Assert.Equal("Start the run flying", game.Find<UILabel>("PopupText").text);
		}
	}
}

public class StoreFlowTests
{
	[Fact]
	public void TheStoreOpensFromTheResultsAndGoesBackToThem()
	{
		// Limits generated chunks to JumpObstacle for the crash-and-continue step.
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			game.Profile.SoftCurrency = 600;
			game.Play("tap");
			game.CrashAndContinue();
			Assert.Equal("Result", game.State);
			// The banner ad shows on the results screen and is hidden while the store is open from
			// there.
			Assert.True(AdNetwork.BannerVisible);
			game.Play("click EndStoreButton", "wait 1", "click BuyButton in Magnet");
			Assert.Equal("ShopResult", game.State);
			Assert.False(AdNetwork.BannerVisible);
			game.Play("click StoreBackButton", "wait 1");
			Assert.Equal("Result", game.State);
			Assert.True(game.Active("EndUI"));
			// Back on the results, the total coins label reflects the balance after buying Magnet.
			Assert.Equal(game.Profile.SoftCurrency.ToString(), game.Find<UILabel>("EndTotalCoins").text);
			// The results upgrades button opens the same ShopResult state.
			game.Play("click UpgradesButton", "wait 1");
			Assert.Equal("ShopResult", game.State);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void AnItemNeedingFriendsAsksToSignInAndInvite()
	{
		// The social profile has one friend and two invitable ids, which the invite below targets.
		using (var game = new Game("{\"id\":\"1001\",\"name\":\"Player\",\"friends\":[{\"id\":\"1002\",\"name\":\"Ana\"}],\"invitable\":[\"2001\",\"2002\"]}"))
		{
			game.Play("click HomeStoreButton", "wait 1", "click FreeButton in Sprinter", "wait 1");
			Assert.True(RunnerSocialManager.Instance.IsAuthenticated());
			// The free button signs in and sends one request to both invitable ids.
			Assert.Contains("FB.AppRequest 'Lets Play ninja' to 2", game.Log);
			Assert.Contains("Analytics: UserSocialFriendsInvited(2, Store)", game.Log);
			Assert.Equal("Friends invited", game.Find<UILabel>("PopupTitle").text);
			// Inviting does not grant the character; it still needs the friends to join.
			Assert.False(game.Profile.IsCharacterOwned(game.Data.Characters[2]));
		}
	}

	[Fact]
	public void AnOfferShowsAtTheResultsAfterTheConfiguredRunsAndIsBoughtAsInTheStore()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			PlayerPrefs.SetInt("RateMeSaveKey", 1);
			game.Profile.SoftCurrency = 2000;
			// The offer already shows at home on start, before any run.
			Assert.Equal("Start flying: a head start for a special price", game.Find<UILabel>("OfferDescription").text);
			game.Play("click OfferCloseButton", "tap");
			for (int run = 1; run <= 3; run++)
			{
				game.CrashAndContinue();
				// The offer appears at the results only after the third run.
				Assert.Equal(run == 3, game.Active("OfferUI"));
				if (run < 3)
					game.Play("click EndRestartButton", "wait 1");
			}
			Assert.Equal("Start flying: a head start for a special price", game.Find<UILabel>("OfferDescription").text);
			Assert.Equal("1500", game.Find<UILabel>("OfferPrice").text);
			// Buying the offer charges 1500 from 2000, leaving 500, and adds one UltraSpeed
			// power-up.
			game.Play("click OfferBuyButton", "wait 0.5");
			Assert.Equal(1, game.Profile.GetPowerUpQuantity(game.Data.UltraSpeed));
			Assert.Equal(500, game.Profile.SoftCurrency);
			Assert.Equal("500", game.Find<UILabel>("EndTotalCoins").text);
			Assert.Empty(game.Errors);
			game.Restart();
			// Once bought, the offer does not show again after a restart.
			Assert.False(game.Active("OfferUI"));
		}
	}
}
