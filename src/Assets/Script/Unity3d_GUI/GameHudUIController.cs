/*
 * Mirrors run events on the HUD. The run calls the On… methods and the Show, Hide and Active…
 * methods; this class writes the labels, fills the score digits, assigns power-up timer boxes and
 * schedules timed hides with Invoke. Score updates also follow the next friend to beat. Each
 * power-up button keeps an enabled flag beside its active state, and the is…Enabled queries need
 * both. Init has to run before any life update, because it sets the maximum in the "lifes/max"
 * text.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The in-run HUD: score, coins, lives, multiplier, power-up timers and buttons, mission news and the next friend to beat.
/// </summary>
public class GameHudUIController : MonoBehaviour
{
	[SerializeField] private SplitDigitUILabel _scoreDigits;
	[SerializeField] private UILabel _coinsLabel;
	[SerializeField] private UILabel _lifesLabel;
	[SerializeField] private UILabel _multiplierLabel;
	[SerializeField] private UILabel _missionLabel;
	[SerializeField] private UILabel _countDownLabel;
	[SerializeField] private GameObject _screenFlash;
	[SerializeField] private ProfileImageFrame _nextFriend;
	[SerializeField] private PowerUpTimerBox[] _timerBoxes;
	[SerializeField] private PowerUpHudButton _powerUpButtonOne;
	[SerializeField] private PowerUpHudButton _powerUpButtonTwo;
	[SerializeField] private PowerUpHudButton _powerUpButtonFixed;
	[SerializeField] private float _missionMessageTime = 3f;
	[SerializeField] private string _missionSetCompleteTextId = "MissionSetComplete";

	/// <summary>
	/// Set only by Init; until then a life update shows a maximum of 0, for example "3/0".
	/// </summary>
	private int _maxLifes;
	private bool _buttonOneEnabled;
	private bool _buttonTwoEnabled;
	private bool _buttonFixedEnabled;
	/// <summary>
	/// The friend whose score is the current target. While it is null, OnScoreChanged does no
	/// friend check, so tracking starts only after ShowNextFriendScore has been called once.
	/// </summary>
	private UserProfile _shownFriend;

	public void Init(int lifes, int maxLifes)
	{
		_maxLifes = maxLifes;
		OnLifeChanged(lifes);
		OnCoinsChanged(0);
		OnScoreChanged(0);
		foreach (PowerUpTimerBox box in _timerBoxes)
			box.Active(false);
	}

	public void OnLifeChanged(int lifes)
	{
		_lifesLabel.text = lifes + "/" + _maxLifes;
	}

	public void OnCoinsChanged(int coins)
	{
		_coinsLabel.text = coins.ToString();
	}

	public void OnScoreChanged(int score)
	{
		// Once the score reaches the shown friend's score, a friend above the new score is looked
		// up. If none is found, _shownFriend becomes null and checking stops.
		if (_shownFriend != null && score >= _shownFriend.Score.value)
			ShowNextFriendScore(score);
		// Digits are filled from right to left. With DigitLength 4, score 125 sets positions 3, 2,
		// 1 and 0 to 5, 2, 1 and 0. Higher digits that don't fit are dropped, so 12345 shows as
		// 2345.
		for (int i = _scoreDigits.DigitLength - 1; i >= 0; i--, score /= 10)
			_scoreDigits.Set(i, score % 10);
	}

	public void OnScoreMultiplierChanged(float baseMultiplier, float powerUpMultiplier)
	{
		// Shows the product of both multipliers: 2 and 1.5 give "x3".
		_multiplierLabel.text = "x" + baseMultiplier * powerUpMultiplier;
	}

	public void FlashScreen(float seconds)
	{
		_screenFlash.SetActive(true);
		// Cancelling first restarts the timer, so an EndFlash scheduled by an earlier flash can't
		// cut this one short.
		CancelInvoke("EndFlash");
		Invoke("EndFlash", seconds);
	}

	private void EndFlash()
	{
		_screenFlash.SetActive(false);
	}

	public void OnTimeBasedPowerUpUsed(TimeBasedPowerUp powerUp)
	{
		// Reuses the box already showing this power-up, otherwise takes the first free box. When
		// every box is busy, the power-up isn't shown.
		PowerUpTimerBox box = FindBox(powerUp) ?? FindBox(null);
		if (box == null)
			return;
		box.Setup(powerUp);
		box.Active(true);
	}

	public void OnPowerUpTimeChange(TimeBasedPowerUp powerUp, float progress)
	{
		PowerUpTimerBox box = FindBox(powerUp);
		if (box != null)
			box.SetProgress(1f - progress);
	}

	public void OnTimeBasedPowerUpEnded(TimeBasedPowerUp powerUp)
	{
		PowerUpTimerBox box = FindBox(powerUp);
		if (box == null)
			return;
		box.Release();
		box.Active(false);
	}

	public void OnSingleUsePowerUpUsed(SingleUsePowerUp powerUp)
	{
		FlashScreen(0.2f);
	}

	private PowerUpTimerBox FindBox(TimeBasedPowerUp powerUp)
	{
		foreach (PowerUpTimerBox box in _timerBoxes)
			if (powerUp != null ? box.IsProcessingPowerUp(powerUp) : !box.IsProcessingPowerUp())
				return box;
		return null;
	}

	public void OnMissionComplete(IMission mission)
	{
		ShowMissionMessage(mission.MissionData.Text);
	}

	public void OnMissionSetComplete(MissionSet missionSet)
	{
		ShowMissionMessage(Localization.Localize(_missionSetCompleteTextId));
	}

	private void ShowMissionMessage(string text)
	{
		_missionLabel.text = text;
		_missionLabel.gameObject.SetActive(true);
		// Cancelling first gives each new message its full _missionMessageTime.
		CancelInvoke("HideMissionMessage");
		Invoke("HideMissionMessage", _missionMessageTime);
	}

	private void HideMissionMessage()
	{
		_missionLabel.gameObject.SetActive(false);
	}

	public void ShowNextFriendScore(int myScore)
	{
		RunnerSocialManager social = Singleton<RunnerSocialManager>.Instance;
		// Looks up a friend only when both the social manager and its player profile exist;
		// otherwise the friend panel is hidden and tracking stops.
		UserProfile friend = social != null && social.PlayerProfile != null ? social.FindNextRankedFriend(myScore) : null;
		_shownFriend = friend;
		_nextFriend.gameObject.SetActive(friend != null);
		if (friend != null)
			_nextFriend.ShowFriend(friend);
	}

	public void StartCountDown()
	{
		StartCoroutine(CountDown());
	}

	private IEnumerator CountDown()
	{
		_countDownLabel.gameObject.SetActive(true);
		// Shows 3, 2 and 1 for one second each, then hides the label.
		for (int i = 3; i > 0; i--)
		{
			_countDownLabel.text = i.ToString();
			yield return new WaitForSeconds(1f);
		}
		_countDownLabel.gameObject.SetActive(false);
	}

	public void ShowPowerUpButtonOne(PowerUp powerUp, int count)
	{
		ShowPowerUpButton(_powerUpButtonOne, powerUp, count);
	}

	public void ShowPowerUpButtonTwo(PowerUp powerUp, int count)
	{
		ShowPowerUpButton(_powerUpButtonTwo, powerUp, count);
	}

	public void ShowPowerUpButtonFixed(PowerUp powerUp, int count)
	{
		ShowPowerUpButton(_powerUpButtonFixed, powerUp, count);
		// Only the fixed button sets its enabled flag here. The flags of buttons one and two are
		// set only by their Active…DisableDelay methods.
		_buttonFixedEnabled = true;
	}

	private void ShowPowerUpButton(PowerUpHudButton button, PowerUp powerUp, int count)
	{
		button.gameObject.SetActive(true);
		button.Setup(powerUp, count);
		button.SetEnable(true);
	}

	public void ActivePowerUpButtonOneDisableDelay(float seconds)
	{
		_buttonOneEnabled = true;
		// The earlier hide is not cancelled, so after two calls the first timer to run out hides
		// the button.
		Invoke("HidePowerUpButtonOne", seconds);
	}

	public void ActivePowerUpButtonTwoDisableDelay(float seconds)
	{
		_buttonTwoEnabled = true;
		Invoke("HidePowerUpButtonTwo", seconds);
	}

	public void ActivePowerUpButtonFixedCooldown(float seconds)
	{
		// The cooldown turns off both the flag and the button and turns them back on after the
		// given seconds. A new cooldown replaces a pending one.
		_buttonFixedEnabled = false;
		_powerUpButtonFixed.SetEnable(false);
		CancelInvoke("EndPowerUpButtonFixedCooldown");
		Invoke("EndPowerUpButtonFixedCooldown", seconds);
	}

	private void EndPowerUpButtonFixedCooldown()
	{
		_buttonFixedEnabled = true;
		_powerUpButtonFixed.SetEnable(true);
	}

	public void HidePowerUpButtonOne()
	{
		_buttonOneEnabled = false;
		_powerUpButtonOne.gameObject.SetActive(false);
	}

	public void HidePowerUpButtonTwo()
	{
		_buttonTwoEnabled = false;
		_powerUpButtonTwo.gameObject.SetActive(false);
	}

	public void HidePowerUpButtonFixed()
	{
		_buttonFixedEnabled = false;
		_powerUpButtonFixed.gameObject.SetActive(false);
	}

	public bool isPowerUpButtonOneEnabled()
	{
		// True only while the flag is set and the object is active; Hide clears both.
		return _buttonOneEnabled && _powerUpButtonOne.gameObject.activeSelf;
	}

	public bool isPowerUpButtonTwoEnabled()
	{
		return _buttonTwoEnabled && _powerUpButtonTwo.gameObject.activeSelf;
	}

	public bool isPowerUpButtonFixedEnabled()
	{
		return _buttonFixedEnabled && _powerUpButtonFixed.gameObject.activeSelf;
	}
}
