/*
 * Store entry that adds a fixed quantity of one power-up to the profile's stock; GetQuantity
 * reports the player's current stock, not the pack size.
 */
using UnityEngine;

public class StoreItemPowerUp : StoreItemData, IQuantityStoreItem
{
	[SerializeField] private PowerUp _powerUp;
	[SerializeField] private int _quantity = 1;

	public override bool Apply(PlayerProfile profile)
	{
		int amount = profile.GetPowerUpQuantity(_powerUp);
		amount += _quantity;		
		profile.SetPowerUpQuantity(_powerUp, amount);		
		return true;
	}

	public int GetQuantity(PlayerProfile profile)
	{
		return profile.GetPowerUpQuantity(_powerUp);
	}
}
