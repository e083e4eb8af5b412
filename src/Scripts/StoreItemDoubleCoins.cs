/// <summary>
/// Non-consumable item that sets the profile's double-coins flag and counts as owned once that flag
/// is set.
/// </summary>
public class StoreItemDoubleCoins : StoreItemData, INonConsumableStoreItem 
{
	public override bool Apply(PlayerProfile profile)
	{
		profile.DoubleCoins = true;
		return true;
	}

	public bool Owned(PlayerProfile profile)
	{
		bool b = true;
		return (profile.DoubleCoins == b);
	}
}
