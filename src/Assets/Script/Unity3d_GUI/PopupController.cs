/*
 * Drives a reusable dialog with either two side buttons or one middle button, localizing every
 * title, text and button string it is given. Each button click first raises its matching event,
 * then hides the popup after a 0.1 second delay through a coroutine. The events are public fields
 * that callers assign, and they are not cleared when the popup closes.
 */
using UnityEngine;
using System;
using System.Collections;

public class PopupController : MonoBehaviour
{
	[SerializeField]
	private UILabel _titleLabel;

	[SerializeField]
	private UILabel _textLabel;

	[SerializeField]
	private UILabel _leftButtonLabel;

	[SerializeField]
	private UILabel _rightButtonLabel;

	[SerializeField]
	private UILabel _middleButtonLabel;

	[SerializeField]
	private UIImageButton _leftButton;

	[SerializeField]
	private UIImageButton _rightButton;

	[SerializeField]
	private UIImageButton _middleButton;

	public Action EventLeftButtonClick;
	public Action EventRightButtonClick;
	public Action EventMiddleButtonClick;

	[SerializeField]
	private string _popupYesTextId;

	[SerializeField]
	private string _popupNoTextId;

	[SerializeField]
	private string _popupOkTextId;

	/// <summary>
	/// Exposed so callers can pass the configured yes, no and ok ids as button labels.
	/// </summary>
	public string PopupYesTextId { get { return _popupYesTextId; } }
	public string PopupNoTextId { get { return _popupNoTextId; } }
	public string PopupOkTextId { get { return _popupOkTextId; } }


	public void ShowPopup(string title, string text, string leftButton, string rightButton)
	{
		_titleLabel.text = Localization.Localize(title);
		_textLabel.text = Localization.Localize(text);
		_leftButtonLabel.text = Localization.Localize(leftButton);
		_rightButtonLabel.text = Localization.Localize(rightButton);

		_leftButton.gameObject.SetActive(true);
		_rightButton.gameObject.SetActive(true);
		_middleButton.gameObject.SetActive(false);
			
		gameObject.SetActive(true);
	}

	public void ShowPopup(string title, string text, string middleButton)
	{
		_titleLabel.text = Localization.Localize(title);
		_textLabel.text = Localization.Localize(text);
		_middleButtonLabel.text = Localization.Localize(middleButton);

		_leftButton.gameObject.SetActive(false);
		_rightButton.gameObject.SetActive(false);
		_middleButton.gameObject.SetActive(true);

		gameObject.SetActive(true);
	}

	public void HidePopup()
	{
		// Deactivation waits 0.1 seconds in a coroutine on this same component rather than
		// happening immediately.
		SetActiveDelay(gameObject, false, 0.1f);
	}

	public bool IsPopupActive()
	{
		// Because this checks activeInHierarchy, a popup under an inactive parent reports false,
		// while one still in its hide delay reports true.
		return gameObject.activeInHierarchy;
	}

	private void OnLeftButtonClick()
	{
		if(EventLeftButtonClick != null)
			EventLeftButtonClick();

		HidePopup();
	}

	private void OnRightButtonClick()
	{
		if(EventRightButtonClick != null)
			EventRightButtonClick();
		
		HidePopup();
	}

	private void OnMiddleButtonClick()
	{
		if(EventMiddleButtonClick != null)
			EventMiddleButtonClick();
		
		HidePopup();
	}

	private void SetActiveDelay(GameObject gameObject, bool active, float delay)
	{
		StartCoroutine(SetActiveDelayCoroutine(gameObject, active, delay));
	}
	
	/// <summary>
	/// Takes the target as a parameter that shadows the component's gameObject property.
	/// </summary>
	private IEnumerator SetActiveDelayCoroutine(GameObject gameObject, bool active, float delay)
	{
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(active);
	}
}
