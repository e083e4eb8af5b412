/*
 * Fills the results screen from the values passed to Init and from the player profile. The button
 * group is hidden at first and shown after popupDelay seconds through Invoke, and the friends list
 * is refreshed. While the screen is enabled, it listens to the profile's soft-currency changes so
 * the total-coins label stays current; OnEnable subscribes and OnDisable removes the handler. When
 * there is no RunnerApp, the best-score and total-coins labels keep whatever text they had.
 */
using UnityEngine;

/// <summary>
/// The results screen: score, coins, best score, total coins, the mission mark, the friends list and its buttons.
/// </summary>
public class GameEndUIController : MonoBehaviour
{
	[SerializeField] private UILabel _scoreLabel;
	[SerializeField] private UILabel _coinsLabel;
	[SerializeField] private UILabel _bestScoreLabel;
	[SerializeField] private UILabel _totalCoinsLabel;
	[SerializeField] private GameObject _missionCompletedMark;
	[SerializeField] private GameObject _continueButton;
	[SerializeField] private GameObject _buttons;
	[SerializeField] private LeaderboardUIController _friendsList;

	public void Init(int score, int coins, float popupDelay, bool missionCompleted, bool showContinueButton)
	{
		_scoreLabel.text = score.ToString();
		_coinsLabel.text = coins.ToString();
		if (Singleton<RunnerApp>.Instance != null)
			_bestScoreLabel.text = Singleton<RunnerApp>.Instance.PlayerProfile.Score.ToString();
		_missionCompletedMark.SetActive(missionCompleted);
		_continueButton.SetActive(showContinueButton);
		_buttons.SetActive(false);
		// Invoke looks the method up by its string name, so renaming ShowButtons without changing
		// this string leaves the buttons hidden for good.
		Invoke("ShowButtons", popupDelay);
		ShowFriendsList();
	}

	private void OnEnable()
	{
		// Refreshes the label once on enable, so the total is right even before any change event
		// arrives.
		UpdateCurrencyIndicator();
		if (Singleton<RunnerApp>.Instance != null)
			Singleton<RunnerApp>.Instance.PlayerProfile.EventSoftCurrencyChanged += OnSoftCurrencyChanged;
	}

	private void OnDisable()
	{
		if (Singleton<RunnerApp>.Instance != null)
			Singleton<RunnerApp>.Instance.PlayerProfile.EventSoftCurrencyChanged -= OnSoftCurrencyChanged;
	}

	private void OnSoftCurrencyChanged(int total, int delta)
	{
		UpdateCurrencyIndicator();
	}

	private void ShowButtons()
	{
		_buttons.SetActive(true);
	}

	public void UpdateCurrencyIndicator()
	{
		if (Singleton<RunnerApp>.Instance != null)
			_totalCoinsLabel.text = Singleton<RunnerApp>.Instance.PlayerProfile.SoftCurrency.ToString();
	}

	public void ShowFriendsList()
	{
		_friendsList.ShowFriendsList();
	}
}
