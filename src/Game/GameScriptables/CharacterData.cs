using UnityEngine;

/// <summary>
/// A playable character: its model in the run, its model in the menus and its ability.
/// </summary>
public class CharacterData : ScriptableObject
{
	public enum CharacterAbility
	{
		None,
		DoubleJump,
		Faster,
		Slower,
		Resistent,
		FasterAndDoubleJump,
		FasterDoubleCoinsDoubleJump
	}

	[SerializeField] private GameObject _characterPrefab;
	[SerializeField] private GameObject _characterUIPrefab;
	[SerializeField] private CharacterAbility _ability;

	public GameObject CharacterPrefab { get { return _characterPrefab; } }
	public GameObject CharacterUIPrefab { get { return _characterUIPrefab; } }
	public CharacterAbility Ability { get { return _ability; } }
}
