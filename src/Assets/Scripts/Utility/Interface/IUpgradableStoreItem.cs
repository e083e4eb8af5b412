/// <summary>
/// IUpgradable.
/// </summary>
public interface IUpgradableStoreItem
{
    int GetUpgradeLevel(PlayerProfile profile);
}
