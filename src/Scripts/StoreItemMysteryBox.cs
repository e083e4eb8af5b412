/// <summary>
/// Mystery box entry whose Apply reports success without changing the profile.
/// </summary>
public class StoreItemMysteryBox : StoreItemData
{
	public override bool Apply(PlayerProfile profile)
	{
		return true;
	}
}
