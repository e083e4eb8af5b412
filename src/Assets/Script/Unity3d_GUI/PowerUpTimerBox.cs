/*
 * Holds one timed power-up slot. Setup claims it with a power-up, fills the bar and copies the
 * icon, and Release frees it. IsProcessingPowerUp lets a caller find the box tied to a given
 * power-up, or any busy box.
 */
using UnityEngine;

public class PowerUpTimerBox : MonoBehaviour
{
	[SerializeField]
	private UISlider _progressBar;

	[SerializeField]
	private UISlicedSprite _background;

	[SerializeField]
	private Transform _iconAnchor;

	private GameObject _icon;
	private TimeBasedPowerUp _currentPowerUp;
	private Vector3 _targetPosition;


	public float BoxHeight()
	{
		// Multiplies the background's local height by the box's own scale, so 40 times 0.5 gives
		// 20.
		return _background.transform.localScale.y * transform.localScale.y;
	}

	private void SetIcon(UISprite icon)
	{
		if(icon != null)
		{
			if(_icon != null)
				Destroy(_icon);
			_icon = Instantiate(icon.gameObject) as GameObject;
			_icon.transform.parent = _iconAnchor;
			_icon.transform.localPosition = Vector3.zero;
		}
	}

	public bool IsProcessingPowerUp(TimeBasedPowerUp powerUp)
	{
		return _currentPowerUp == powerUp;
	}

	public void Release()
	{
		// Only clears the claim; the icon and bar stay as they are.
		_currentPowerUp = null;
	}

	public bool IsProcessingPowerUp()
	{
		return _currentPowerUp != null;
	}

	public void Setup(TimeBasedPowerUp powerUp)
	{
		_currentPowerUp = powerUp;
		SetProgress(1f);	// whole progress bar
		SetIcon(powerUp.Icon);
	}

	public void Active(bool active)
	{
		gameObject.SetActive(active);
	}

	public void SetProgress(float progress)
	{
		_progressBar.sliderValue = progress;
	}

	public float GetProgress()
	{
		return _progressBar.sliderValue;
	}
}
