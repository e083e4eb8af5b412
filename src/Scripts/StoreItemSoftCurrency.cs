/*
 * Store entry that adds a fixed _quantity of soft currency to the profile; both Amount and
 * GetQuantity return that pack size.
 */
using UnityEngine;

public class StoreItemSoftCurrency : StoreItemData, IQuantityStoreItem
{
	[SerializeField] int _quantity = 1;

	public int Amount
	{
		get { return _quantity; }
	}

	public override bool Apply(PlayerProfile profile)
	{
		int softCurrency = profile.SoftCurrency;
		softCurrency += _quantity;
		profile.SoftCurrency = softCurrency;
		return true;
	}

	public int GetQuantity(PlayerProfile profile)
	{
		return _quantity;
	}
}
