/*
 * Store offer asset pairing a store item with a description and an image, all set in the
 * inspector.
 */
using UnityEngine;

public class OfferItemData : ScriptableObject
{
	public string Description
	{
		get { return _description; }
	}
	
	public StoreItemData StoreItem
	{
		get { return _storeItem; }
	}
	
	public Texture2D Image
	{
		get { return _image; }
	}
	
	[SerializeField]
	private string _description;

	[SerializeField]
	private StoreItemData _storeItem;

	[SerializeField]
	private Texture2D _image;
}
