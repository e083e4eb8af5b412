/*
 * Base asset for power-ups, holding the icon and the info text shown for each one.
 */
using UnityEngine;

public abstract class PowerUp : ScriptableObject
{
	[SerializeField] UISprite _icon;
	[SerializeField] string _infoText;

	public UISprite Icon { get { return _icon; } }
	public string InfoText { get { return _infoText; } }
}
