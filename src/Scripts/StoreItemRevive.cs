/*
 * Store entry that adds _quantity extra lives per purchase; Amount is the pack size, while
 * GetQuantity returns the profile's current extra-life count.
 */
using UnityEngine;

public class StoreItemRevive : StoreItemData, IQuantityStoreItem
{
	[SerializeField] int _quantity = 1;

	public int Amount
	{
		get { return _quantity; }
	}
	
	public override bool Apply(PlayerProfile profile)
	{
		int revives = profile.ExtralLifes;
		revives += _quantity;
		profile.ExtralLifes = revives;
		return true;
	}

	public int GetQuantity(PlayerProfile profile)
	{
		return profile.ExtralLifes;
	}
}
