/*
 * Store entry that raises a power-up's upgrade level by one per purchase, and prices each step
 * from a per-level cost list.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreItemPowerUpUpgrade : StoreItemData, IUpgradableStoreItem
{
	[SerializeField] private PowerUp _powerUp;
	[SerializeField] private List<int> _costPerLevel;

	public int GetUpgradeLevel(PlayerProfile profile)
	{
		return profile.GetPowerUpUpgradeLevel(_powerUp);
	}

	public override int GetSoftCurrencyCost(PlayerProfile profile)
	{
		// Past the end of the list the last cost repeats; with costs [100,200,400], level 5 pays
		// 400.
		return _costPerLevel[Mathf.Min(GetUpgradeLevel(profile), _costPerLevel.Count - 1)];
	}

	public override bool Apply(PlayerProfile profile)
	{
		int level = profile.GetPowerUpUpgradeLevel(_powerUp);
		level++;
		profile.SetPowerUpUpgradeLevel(_powerUp, level);
		return true;
	}
}
