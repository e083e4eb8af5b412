/*
 * Plays the start and end sounds of time-based power-ups by subscribing to the sibling
 * PowerUpController's events, and skips playback when no SoundManager exists.
 */
using UnityEngine;

[RequireComponent(typeof(PowerUpController))]
public class PowerUpSoundListener : MonoBehaviour
{
	void Start()
	{
		var control = GetComponent<PowerUpController>();
		control.EventTimeBasedPowerUpUsed += OnTimeBasedPowerUpUsed;
		control.EventTimeBasedPowerUpEnded += OnTimeBasedPowerUpEnded;
	}

	void OnTimeBasedPowerUpUsed(TimeBasedPowerUp powerUp)
	{
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlaySoundEffect(powerUp.StartSound, 1);
	}

	void OnTimeBasedPowerUpEnded(TimeBasedPowerUp powerUp)
	{
		if (SoundManager.Instance != null)
			SoundManager.Instance.PlaySoundEffect(powerUp.EndSound, 1);
	}
}
