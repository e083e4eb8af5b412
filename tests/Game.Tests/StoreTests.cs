using Xunit;

public class StoreTests
{
	static StoreManager.BuyResult Buy(StoreItemData item, int quantity = 1)
	{
		StoreManager.BuyResult result = StoreManager.BuyResult.FailedIAPError;
		StoreManager.Instance.Buy(item, (r, i) => result = r, quantity);
		return result;
	}

	[Fact]
	public void BuyingWithCoinsChargesAppliesAndSaves()
	{
		using (var game = new Game())
		{
			StoreItemData pack = game.Data.Store.Categories[1].Items[2];
			StoreItemData bought = null;
			StoreManager.Instance.BoughtItem += item => bought = item;
			game.Profile.SoftCurrency = 1000;

			Assert.Equal(StoreManager.BuyResult.Succeeded, Buy(pack));
			Assert.Equal(200, game.Profile.SoftCurrency);
			Assert.Equal(3, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
			Assert.Same(pack, bought);

			Assert.Equal(StoreManager.BuyResult.FailedCostSoftCurrency, Buy(pack));
			Assert.Equal(200, game.Profile.SoftCurrency);

			game.Restart();
			Assert.Equal(200, game.Profile.SoftCurrency);
			Assert.Equal(3, game.Profile.GetPowerUpQuantity(game.Data.Invencible));
		}
	}

	[Fact]
	public void OwnedItemsAndItemsNeedingFriendsAreRefused()
	{
		using (var game = new Game())
		{
			game.Profile.SoftCurrency = 10000;
			StoreItemData[] characters = game.Data.Store.Categories[2].Items.ToArray();
			Assert.Equal(StoreManager.BuyResult.FailedAlreadyOwned, Buy(characters[0]));
			Assert.Equal(StoreManager.BuyResult.Succeeded, Buy(characters[1]));
			Assert.Equal(StoreManager.BuyResult.FailedAlreadyOwned, Buy(characters[1]));
			Assert.Equal(StoreManager.BuyResult.FailedFriendsNeeded, Buy(characters[2]));
			Assert.Equal(7000, game.Profile.SoftCurrency);
		}
	}
}
