/*
 * Sets up the player profile from the save string in PlayerPrefs, counts sessions, applies the
 * music and sound settings and then loads the Game scene. It saves the profile whenever the app
 * pauses or quits. Home and RestartLevel both reload the Game scene and differ only in the
 * _restart flag that IsRestart reports. The music and sound settings live directly in PlayerPrefs
 * and are pushed to the SoundManager when one exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The application root in the Main scene: owns the player profile and its save game, the settings and the session,
/// and loads the Game scene for home and restart.
/// </summary>
public class RunnerApp : Singleton<RunnerApp>
{
	public static readonly string InMobiAppIdSaveKey = "InMobiAppId";
	public static readonly string BuildNumber = "100";
	/// <summary>
	/// True while BuildNumber is non-empty.
	/// </summary>
	public static bool HasBuildInfo { get { return !string.IsNullOrEmpty(BuildNumber); } }

	private static readonly string SaveGameSaveKey = "SaveGame";
	private static readonly string SessionCountSaveKey = "SessionCount";
	private static readonly string MusicSaveKey = "MusicEnabled";
	private static readonly string SfxSaveKey = "SfxEnabled";

	[SerializeField] private string _gameSceneName = "Game";
	[SerializeField] private ScreenOverlay _screenOverlay;
	[SerializeField] private List<MissionSetData> _missionSets = new List<MissionSetData>();
	[SerializeField] private List<CharacterData> _characters = new List<CharacterData>();

	private bool _restart;

	public PlayerProfile PlayerProfile { get; private set; }
	public ScreenOverlay ScreenOverlay { get { return _screenOverlay; } }
	public DateTime LastAdDisplayedTime { get; set; }
	public int DisplayedAdsThisSession { get; set; }

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
		LastAdDisplayedTime = DateTime.MinValue;
		// The profile must be built from the inspector lists before Load, because Load walks those
		// mission sets and characters. A missing save string gives an empty document, so a first
		// launch loads all defaults.
		PlayerProfile = new PlayerProfile(_missionSets, _characters);
		var document = new SaveDocument(PlayerPrefs.GetString(SaveGameSaveKey, null));
		PlayerProfile.Load(document.GetObject("Profile"), document);
		// Each Awake adds one to the stored session count and flushes PlayerPrefs at once.
		PlayerPrefs.SetInt(SessionCountSaveKey, GetSessionCount() + 1);
		PlayerPrefs.Save();
	}

	private void Start()
	{
		// The stored settings are applied again here because SetMusicSettings and SetSfxSettings
		// can only reach a SoundManager that exists by then.
		SetMusicSettings(IsMusicEnabled());
		SetSfxSettings(IsSfxEnabled());
		Application.LoadLevel(_gameSceneName);
	}

	public void SaveGame()
	{
		// A fresh document each time, so the saved string holds only what PlayerProfile.Save
		// writes now.
		var document = new SaveDocument();
		PlayerProfile.Save(document.GetObject("Profile"), document);
		PlayerPrefs.SetString(SaveGameSaveKey, document.ToString());
		PlayerPrefs.Save();
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
			SaveGame();
	}

	private void OnApplicationQuit()
	{
		SaveGame();
	}

	public int GetSessionCount()
	{
		return PlayerPrefs.GetInt(SessionCountSaveKey, 0);
	}

	public bool IsRestart()
	{
		return _restart;
	}

	public void Home()
	{
		_restart = false;
		Application.LoadLevel(_gameSceneName);
	}

	public void RestartLevel()
	{
		_restart = true;
		Application.LoadLevel(_gameSceneName);
	}

	public bool IsMusicEnabled()
	{
		// An absent key reads as 1, so music and effects are on by default.
		return PlayerPrefs.GetInt(MusicSaveKey, 1) == 1;
	}

	public bool IsSfxEnabled()
	{
		return PlayerPrefs.GetInt(SfxSaveKey, 1) == 1;
	}

	public void SetMusicSettings(bool enabled)
	{
		// The choice is saved even when no SoundManager exists yet; Start applies it later.
		PlayerPrefs.SetInt(MusicSaveKey, enabled ? 1 : 0);
		PlayerPrefs.Save();
		if (Singleton<SoundManager>.Instance != null)
			Singleton<SoundManager>.Instance.EnableBGM = enabled;
	}

	public void SetSfxSettings(bool enabled)
	{
		PlayerPrefs.SetInt(SfxSaveKey, enabled ? 1 : 0);
		PlayerPrefs.Save();
		if (Singleton<SoundManager>.Instance != null)
			Singleton<SoundManager>.Instance.EnableSFX = enabled;
	}
}
