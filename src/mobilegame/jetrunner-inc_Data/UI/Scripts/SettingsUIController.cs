/*
 * Runs the settings popup, filling the music and sound checkboxes from RunnerApp each time it is
 * enabled. It shows the build number when available and shows the logout button only when the
 * social manager is authenticated. The toggle handlers write the choice back to RunnerApp, and
 * turning music on also starts the village background track if nothing is playing.
 */
using UnityEngine;

public class SettingsUIController : MonoBehaviour
{
    [SerializeField] private UICheckbox _musicCheckBox;
    [SerializeField] private UICheckbox _sfxCheckBox;
	[SerializeField] private UILabel _buildNumberLabel;
    [SerializeField] private UIImageButton _logoutButton;
    
	private void OnEnable()
	{
		// Re-read on every activation so the checkboxes match settings changed elsewhere.
		UpdateSettings();
    }
    
    #region Popup Lifecycle

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	#endregion

	#region Event Callbacks

	public void UpdateSettings()
	{
		if (Singleton<RunnerApp>.Instance != null)
		{
			_musicCheckBox.isChecked = Singleton<RunnerApp>.Instance.IsMusicEnabled();
			_sfxCheckBox.isChecked = Singleton<RunnerApp>.Instance.IsSfxEnabled();

			if (RunnerApp.HasBuildInfo)
			{
				_buildNumberLabel.text = RunnerApp.BuildNumber;
			}
		}

        _logoutButton.gameObject.SetActive(Singleton<RunnerSocialManager>.Instance != null && Singleton<RunnerSocialManager>.Instance.IsAuthenticated());
	}
	
	private void OnActivateSFX(bool enabled)
	{
		if (Singleton<RunnerApp>.Instance != null)
		{
			Singleton<RunnerApp>.Instance.SetSfxSettings(enabled);
		}
	}
	
	private void OnActivateMusic(bool enabled)
	{
		if (Singleton<RunnerApp>.Instance != null)
		{
			Singleton<RunnerApp>.Instance.SetMusicSettings(enabled);
		}
		
		// Turning music off leaves SoundManager untouched here; turning it on starts the track at
		// half volume only when no BGM is playing.
		if (enabled && Singleton<SoundManager>.Instance != null && !Singleton<SoundManager>.Instance.IsPlayingBGM())
		{
			Singleton<SoundManager>.Instance.PlayBGM(RunnerController.VillageBG, 0f, true);
			Singleton<SoundManager>.Instance.SetBGMVolume(0.5f);
		}
	}

	#endregion
}
