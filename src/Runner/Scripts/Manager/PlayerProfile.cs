/*
 * Keeps the player's progress in memory and writes it to, or reads it from, a SaveDocument.
 * Power-ups and characters are tracked by their asset name. Missions are tracked through a list of
 * MissionSet built from the given data, with an index of the current set. The score multiplier is
 * derived from how many sets are done. Load expects the same mission sets and characters, in the
 * same order, as Save saw, because mission state is stored by position.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The player's progress: coins, best score, revives, power-ups, characters and missions.
/// </summary>
public class PlayerProfile : ISaveable
{
	public const int MaxPowerUpUpgradeLevel = 5;

	public event Action<int, int> EventSoftCurrencyChanged;
	public event Action<float> EventMultiplierChanged;

	/// <summary>
	/// Index i of this list is mission set i; _currentMissionSet counts how many of them are
	/// completed.
	/// </summary>
	private readonly List<MissionSet> _missionSets = new List<MissionSet>();
	private readonly List<CharacterData> _characters;
	/// <summary>
	/// Keyed by PowerUp.name, so two power-up assets with the same name share one count and one
	/// level.
	/// </summary>
	private readonly Dictionary<string, int> _powerUpQuantities = new Dictionary<string, int>();
	private readonly Dictionary<string, int> _powerUpLevels = new Dictionary<string, int>();
	private readonly HashSet<string> _ownedCharacters = new HashSet<string>();
	private CharacterData _equippedCharacter;
	private int _currentMissionSet;
	private int _softCurrency;

	public PlayerProfile(IEnumerable<MissionSetData> missionSets, IEnumerable<CharacterData> characters)
	{
		foreach (MissionSetData data in missionSets)
			_missionSets.Add(new MissionSet(data));
		_characters = new List<CharacterData>(characters);
	}

	public int SoftCurrency
	{
		get { return _softCurrency; }
		set
		{
			// The event gets the new value and the change. Setting the same value still raises it,
			// with a delta of 0.
			int delta = value - _softCurrency;
			_softCurrency = value;
			if (EventSoftCurrencyChanged != null)
				EventSoftCurrencyChanged(_softCurrency, delta);
		}
	}

	public int Score { get; set; }

	public int ExtralLifes { get; set; }

	public bool DoubleCoins { get; set; }

	public bool TutorialDone { get; set; }

	public int SkippedMissions { get; set; }

	/// <summary>
	/// Base score multiplier: 1 plus the rewards of the completed mission sets.
	/// </summary>
	public float ScoreMultiplier
	{
		get
		{
			// With rewards 0.5 and 1 on the first two sets and two sets completed, this gives 1 +
			// 0.5 + 1 = 2.5. The Count guard keeps the index in range when _currentMissionSet has
			// run past the list.
			float multiplier = 1f;
			for (int i = 0; i < _currentMissionSet && i < _missionSets.Count; i++)
				multiplier += _missionSets[i].Data.MultiplierReward;
			return multiplier;
		}
	}

	public MissionSet CurrentMissionSet
	{
		// Null once every set is completed.
		get { return _currentMissionSet < _missionSets.Count ? _missionSets[_currentMissionSet] : null; }
	}

	public void CompleteCurrentMissionSet()
	{
		// There is no upper bound, so calling this after the last set keeps counting; the
		// multiplier stops growing at that point.
		_currentMissionSet++;
		if (EventMultiplierChanged != null)
			EventMultiplierChanged(ScoreMultiplier);
	}

	public int GetPowerUpQuantity(PowerUp powerUp)
	{
		int quantity;
		return _powerUpQuantities.TryGetValue(powerUp.name, out quantity) ? quantity : 0;
	}

	public void SetPowerUpQuantity(PowerUp powerUp, int quantity)
	{
		_powerUpQuantities[powerUp.name] = quantity;
	}

	public int GetPowerUpUpgradeLevel(PowerUp powerUp)
	{
		int level;
		return _powerUpLevels.TryGetValue(powerUp.name, out level) ? level : 0;
	}

	public void SetPowerUpUpgradeLevel(PowerUp powerUp, int level)
	{
		// Levels above 5 are stored as 5; negative levels pass through unchanged.
		_powerUpLevels[powerUp.name] = Math.Min(level, MaxPowerUpUpgradeLevel);
	}

	public bool IsCharacterOwned(CharacterData character)
	{
		return _ownedCharacters.Contains(character.name);
	}

	public void SetCharacterOwned(CharacterData character, bool owned)
	{
		if (owned)
			_ownedCharacters.Add(character.name);
		else
			_ownedCharacters.Remove(character.name);
	}

	public bool IsCharacterEquipped(CharacterData character)
	{
		// Compared by name, so a different CharacterData object with the same name also counts as
		// equipped.
		return _equippedCharacter != null && _equippedCharacter.name == character.name;
	}

	public void SetCharacterEquipped(CharacterData character, bool equipped)
	{
		// Unequipping does nothing unless this character is the one equipped.
		if (equipped)
			_equippedCharacter = character;
		else if (IsCharacterEquipped(character))
			_equippedCharacter = null;
	}

	public CharacterData GetEquippedCharacter()
	{
		return _equippedCharacter;
	}

	public void Save(SaveObject saveObject, SaveDocument document)
	{
		// Flags are stored as 0 or 1 because SaveObject holds only ints.
		saveObject["SoftCurrency"] = _softCurrency;
		saveObject["Score"] = Score;
		saveObject["ExtralLifes"] = ExtralLifes;
		saveObject["DoubleCoins"] = DoubleCoins ? 1 : 0;
		saveObject["TutorialDone"] = TutorialDone ? 1 : 0;
		saveObject["SkippedMissions"] = SkippedMissions;
		saveObject["CurrentMissionSet"] = _currentMissionSet;
		SaveObject quantities = document.GetObject("PowerUpQuantities");
		foreach (KeyValuePair<string, int> pair in _powerUpQuantities)
			quantities[pair.Key] = pair.Value;
		SaveObject levels = document.GetObject("PowerUpLevels");
		foreach (KeyValuePair<string, int> pair in _powerUpLevels)
			levels[pair.Key] = pair.Value;
		SaveObject characters = document.GetObject("Characters");
		foreach (CharacterData character in _characters)
			characters[character.name] = (IsCharacterOwned(character) ? 1 : 0) + (IsCharacterEquipped(character) ? 2 : 0);
		foreach (MissionSet set in _missionSets)
			for (int i = 0; i < set.Missions.Count; i++)
				set.Missions[i].Save(document.GetObject(set.Data.name + ".Mission" + i), document);
	}

	public void Load(SaveObject saveObject, SaveDocument document)
	{
		// Missing keys read as 0, so an empty document yields zero currency, false flags and the
		// first mission set. The currency field is written directly, so EventSoftCurrencyChanged
		// does not fire during a load.
		_softCurrency = saveObject["SoftCurrency"];
		Score = saveObject["Score"];
		ExtralLifes = saveObject["ExtralLifes"];
		DoubleCoins = saveObject["DoubleCoins"] != 0;
		TutorialDone = saveObject["TutorialDone"] != 0;
		SkippedMissions = saveObject["SkippedMissions"];
		_currentMissionSet = saveObject["CurrentMissionSet"];
		SaveObject quantities = document.GetObject("PowerUpQuantities");
		foreach (string key in quantities.Keys)
			_powerUpQuantities[key] = quantities[key];
		SaveObject levels = document.GetObject("PowerUpLevels");
		foreach (string key in levels.Keys)
			_powerUpLevels[key] = levels[key];
		SaveObject characters = document.GetObject("Characters");
		foreach (CharacterData character in _characters)
		{
			// Only characters in the constructor's list are read back; a saved name not in that
			// list is ignored. If several characters have bit 2 set, the last one in the list ends
			// up equipped.
			SetCharacterOwned(character, (characters[character.name] & 1) != 0);
			if ((characters[character.name] & 2) != 0)
				_equippedCharacter = character;
		}
		foreach (MissionSet set in _missionSets)
			for (int i = 0; i < set.Missions.Count; i++)
				set.Missions[i].Load(document.GetObject(set.Data.name + ".Mission" + i), document);
	}
}
