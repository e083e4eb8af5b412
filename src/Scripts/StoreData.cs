/*
 * Serializable containers for the store layout: StoreData holds an ordered list of named
 * categories, and each category lists its item assets and a flag for showing previews in the list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StoreData 
{
	[SerializeField] private List<StoreCategory> _categories;

	public List<StoreCategory> Categories
	{
		get { return _categories; }
	}

}

[System.Serializable]
public class StoreCategory
{
	[SerializeField] private string _name;
	[SerializeField] private bool _listPreview;
	[SerializeField] private List<StoreItemData> _items;

	public string Name
	{
		get { return _name; } 
	}

	public bool ListPreview
	{
		get { return _listPreview; }
	}

	public List<StoreItemData> Items
	{
		get { return _items; }
	}
}
