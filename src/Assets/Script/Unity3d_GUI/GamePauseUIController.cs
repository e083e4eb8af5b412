using UnityEngine;

/// <summary>
/// The pause screen: this run's score and coins, and the best score.
/// </summary>
public class GamePauseUIController : MonoBehaviour
{
	[SerializeField] private UILabel _scoreLabel;
	[SerializeField] private UILabel _coinsLabel;
	[SerializeField] private UILabel _bestScoreLabel;

	public void Init(int score, int coins)
	{
		_scoreLabel.text = score.ToString();
		_coinsLabel.text = coins.ToString();
		ShowScore();
	}

	public void ShowScore()
	{
		if (Singleton<RunnerApp>.Instance != null)
			_bestScoreLabel.text = Singleton<RunnerApp>.Instance.PlayerProfile.Score.ToString();
	}
}
