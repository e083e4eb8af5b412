/*
 * Store entry that unlocks a character and equips it on purchase, and also exposes ownership and
 * equipped checks plus a re-equip action.
 */
using UnityEngine;

public class StoreItemCharacter : StoreItemData, IEquipableStoreItem
{
	[SerializeField] private CharacterData _character;

	public CharacterData Character
	{
		get { return _character; }
	}

	public override bool Apply(PlayerProfile profile)
	{
		// Returns false for a character that is already owned, leaving the equipment and the
		// double-coins flag untouched.
		if (profile.IsCharacterOwned(_character))
		{
			return false;
		}

		profile.SetCharacterOwned(_character, true);
		profile.SetCharacterEquipped(_character, true);

		// This ability also grants double coins.
		if (_character.Ability == CharacterData.CharacterAbility.FasterDoubleCoinsDoubleJump)
		{
			profile.DoubleCoins = true;
		}

		return true;
	}

	public void Equip(PlayerProfile profile)
	{
		profile.SetCharacterEquipped(_character, true);
	}

	public bool Owned(PlayerProfile profile)
	{
		return profile.IsCharacterOwned(_character);
	}

	public bool Equipped(PlayerProfile profile)
	{
		return profile.IsCharacterEquipped(_character);
	}
}
