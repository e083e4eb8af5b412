/*
 * Shows a preview panel for one store item: Show replaces the earlier preview with a copy of a
 * character item's UI prefab under the anchor, sets the localized title and activates the panel.
 */
using UnityEngine;

public class StoreItemPreviewUIController : MonoBehaviour 
{
	[SerializeField] private UILabel _titleLabel;
	[SerializeField] private Transform _itemPreviewAnchor;

    private GameObject _itemInstance;
	
	public void Show(StoreItemData item)
	{
		Destroy(_itemInstance);
		if (item is StoreItemCharacter)
        {
            StoreItemCharacter storeItemCharacter = item as StoreItemCharacter;
            _itemInstance = Instantiate(storeItemCharacter.Character.CharacterUIPrefab) as GameObject;
            _itemInstance.transform.parent = _itemPreviewAnchor;
            _itemInstance.transform.localPosition = Vector3.zero;
			// The parent setter keeps world scale, so the prefab's own local scale is copied back.
			_itemInstance.transform.localScale = storeItemCharacter.Character.CharacterUIPrefab.transform.localScale;
        }

		_titleLabel.text = Localization.Localize(item.GetTitle(Singleton<RunnerApp>.Instance.PlayerProfile));
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public void Close()
	{
		Hide();
	}
}
