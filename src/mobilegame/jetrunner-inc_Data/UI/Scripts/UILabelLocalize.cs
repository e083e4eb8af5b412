using System;
using UnityEngine;

/// <summary>
/// Sets its label to the text of a text id; LocalizeEvent, when set, makes the text instead.
/// </summary>
public class UILabelLocalize : MonoBehaviour
{
	[SerializeField] private string _key;

	public Func<string, Localization, string> LocalizeEvent;

	private void OnEnable()
	{
		Relocalize();
	}

	public void Relocalize()
	{
		GetComponent<UILabel>().text = LocalizeEvent != null ? LocalizeEvent(_key, Localization.instance) : Localization.instance.Get(_key);
	}
}
