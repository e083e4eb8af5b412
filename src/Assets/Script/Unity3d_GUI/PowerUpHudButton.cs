/*
 * Sets up a power-up HUD button from a power-up's icon and count, and dims or restores it when
 * toggled.
 */
using UnityEngine;


public class PowerUpHudButton : MonoBehaviour
{
	[SerializeField]
	private UILabel _countLabel;

	[SerializeField]
	private Transform _iconAnchor;

	private Color _orginalIconColor;
	private GameObject _icon;


	public void Setup(PowerUp powerUp, int count)
	{
		// A count of one or less hides the label, so only stacks show something like x3.
		if(count > 1)
		{
			_countLabel.enabled = true;
			_countLabel.text = "x" + count;
		}
		else
			_countLabel.enabled = false;

		SetIcon(powerUp.Icon);
		_orginalIconColor = powerUp.Icon.color;
	}

	public void SetEnable(bool enabled)
	{
		GetComponent<UIImageButton>().enabled = enabled;
		GetComponent<UIButtonSound>().enabled = enabled;
		if(enabled)
			_icon.GetComponent<UISprite>().color = _orginalIconColor;
		else
			_icon.GetComponent<UISprite>().color = new Color(_orginalIconColor.r, _orginalIconColor.g, _orginalIconColor.b, 0.4f);
	}

	private void SetIcon(UISprite icon)
	{
		if(icon != null)
		{
			// Destroys the old copy so repeated Setup calls leave only one icon under the anchor.
			if(_icon != null)
				Destroy(_icon);
			_icon = Instantiate(icon.gameObject) as GameObject;
			_icon.transform.parent = _iconAnchor;
			_icon.transform.localPosition = Vector3.zero;
			_icon.transform.localScale *= 2f;
		}
	}
}
