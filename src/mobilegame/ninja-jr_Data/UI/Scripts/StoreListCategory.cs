/*
 * Category header in the store list that shows its localized name and raises ScrollStartedEvent
 * when pressed.
 */
using System;
using UnityEngine;

public class StoreListCategory : MonoBehaviour
{
	[SerializeField] private UILabel _name;
	
	public Action ScrollStartedEvent;
	
	public void Setup(string categoryName)
    {
		_name.text = Localization.Localize(categoryName);
    }
	
	private void ItemPressed()
	{
		if (ScrollStartedEvent != null) ScrollStartedEvent();
	}

}
