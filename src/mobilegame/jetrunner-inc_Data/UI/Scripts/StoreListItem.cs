/*
 * Drives one row of the store list. Setup reads the player profile from the RunnerApp singleton
 * and sets the title, description, icon or preview model and price. It then picks which buy, free,
 * equip and info controls show, first by how the item is paid for and then by which store item
 * interface it implements. Refresh reruns Setup with the last item and preview flag. Private
 * handlers raise the public Action fields with the stored item and this row, so the list owner can
 * handle buys, equips, description requests and scroll starts.
 */
using UnityEngine;
using System;

public class StoreListItem : MonoBehaviour
{
    #region Serialized Unity Inspector Fields

    [SerializeField] private Transform _iconAnchor;
	[SerializeField] private Transform _previewAnchor;
    [SerializeField] private UILabel _itemTitle;
    [SerializeField] private UILabel _itemDescription;
    [SerializeField] private UILabelLocalize _itemInventoryCount;
    [SerializeField] private UILabel _price;
    [SerializeField] private UILabel _friends;
    [SerializeField] private UIImageButton _softCurrencyBuyButton;
    [SerializeField] private UIImageButton _iapBuyButton;
    [SerializeField] private UIImageButton _equipButton;
	[SerializeField] private UIImageButton _freeButton;
    [SerializeField] private ObjectProgressBar _upgradeBar;
    [SerializeField] private UISprite _upgradeComplete;
	[SerializeField] private UITweener _tweenAnimation;
    [SerializeField] private GameObject _infoButton;
	
	/// <summary>
	/// Localization key whose text is used as a format string, with the number of friends still
	/// needed as its argument.
	/// </summary>
	[SerializeField] private string _friendsNeededTextId;
	
	/// <summary>
	/// Takes no arguments; the other three events pass the stored item and this row.
	/// </summary>
	public Action ScrollStartedEvent;
    public Action<StoreItemData, StoreListItem> BuyItemEvent;
    public Action<StoreItemData, StoreListItem> EquipItemEvent;
	public Action<StoreItemData, StoreListItem> ShowItemDescriptionEvent;
    #endregion

	#region Private Fields
	
    private StoreItemData _itemData;
	private GameObject _icon;

    /// <summary>
    /// Quantity read by the count label's localize callback; Setup sets it before calling
    /// Relocalize.
    /// </summary>
    private int _itemCount;
	private GameObject _model;
	/// <summary>
	/// Preview flag from the last Setup, kept so Refresh can repeat it.
	/// </summary>
	private bool _previewList;

	#endregion

	#region Unity Lifecycle

    private void Awake()
    {
        // Routes the count label's localization through OnLocalizeInventoryCount so its text
        // includes _itemCount.
        _itemInventoryCount.LocalizeEvent = OnLocalizeInventoryCount;

        if (_tweenAnimation != null)
        {
            // Names TweenFinished as the method called on this object when the tween ends; Reset
            // holds the feedback animation at its start until ShowBuyFeedback plays it.
            _tweenAnimation.callWhenFinished = "TweenFinished";
            _tweenAnimation.eventReceiver = gameObject;
            _tweenAnimation.Reset();
        }
    }
	
	private string OnLocalizeInventoryCount(string stringId, Localization loc)
	{
		// For example, a localized text of "x{0}" with _itemCount 3 gives "x3".
		return string.Format(loc.Get(stringId), _itemCount);
	}

    #endregion

	#region Public Methods

	public void Refresh()
	{
		// Needs an earlier Setup call, since Setup dereferences the stored item.
		Setup(_itemData, _previewList);
	}

    public void ShowBuyFeedback()
    {
        if (_tweenAnimation != null)
        {
            // Reset before Play restarts the animation from the beginning even if it is still
            // running.
            _tweenAnimation.Reset();
            _tweenAnimation.Play(true);
        }
    }
	
    public void Setup(StoreItemData itemData, bool previewList = false)
    {
        // Without the app singleton there is no profile to read, so the row is left as it is.
        if (Singleton<RunnerApp>.Instance == null) return;
		
		_previewList = previewList;
		
        var profile = Singleton<RunnerApp>.Instance.PlayerProfile;

        // Stored before the visibility check, so Refresh can show the row once the item becomes
        // visible.
        _itemData = itemData;
        if (!itemData.GetVisible(profile))
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        _itemTitle.text = Localization.Localize(itemData.GetTitle(profile));
        _itemDescription.text = Localization.Localize(itemData.GetDescription(profile));
        // Preview models are used only in preview lists and only for items flagged Preview; every
        // other case uses the icon.
        if (previewList && itemData.Preview)
        {
            SetPreviewModel(itemData.PreviewModel);
        }
        else
        {
            SetIcon(itemData.Icon);
        }

        // Hidden by default; only an owned, unequipped equipable item turns it on below.
        _equipButton.gameObject.SetActive(false);

        // The type checks further down can hide controls set here. For example, an owned
        // non-consumable IAP item loses its IAP button.
        if (itemData.IsIap)
        {
            _price.gameObject.SetActive(false);
            _softCurrencyBuyButton.gameObject.SetActive(false);
            _iapBuyButton.gameObject.SetActive(true);
			_infoButton.SetActive(false);
			_freeButton.gameObject.SetActive(false);
        }
		else if (itemData.NeedFriends)
		{
			int friendsNumber = 0;
			if (Singleton<RunnerSocialManager>.Instance != null && Singleton<RunnerSocialManager>.Instance.IsAuthenticated() && Singleton<RunnerSocialManager>.Instance.PlayerProfile != null && Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends != null)
			{
				friendsNumber = Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends.Count;
			}
			
			// Keeps the result between zero and the total needed: needing 5 with 2 friends gives
			// 3, and with 7 friends gives 0 rather than -2. The friend count stays 0 when the
			// social manager is missing, not authenticated or has no friend list.
			int friendsStillNeeded = Mathf.Clamp(itemData.GetFriendsNeeded(profile) - friendsNumber, 0, itemData.GetFriendsNeeded(profile));
			
			_price.gameObject.SetActive(false);
			_friends.text = String.Format(Localization.Localize(_friendsNeededTextId), friendsStillNeeded);
			// The free button shows either way; the friend label shows only while friends are
			// still missing.
			_friends.gameObject.SetActive(friendsStillNeeded > 0);
			_softCurrencyBuyButton.gameObject.SetActive(false);
			_iapBuyButton.gameObject.SetActive(false);
			_freeButton.gameObject.SetActive(true);
		}
        else
        {
            _price.text = itemData.GetSoftCurrencyCost(profile).ToString();
            _price.gameObject.SetActive(true);
            _softCurrencyBuyButton.gameObject.SetActive(true);
            _iapBuyButton.gameObject.SetActive(false);
			_freeButton.gameObject.SetActive(false);
        }

        // Checked in this order, so an item implementing several interfaces is set up by the first
        // match. Soft currency items show no count, bar or completion mark.
        if (_itemData is StoreItemSoftCurrency)
        {
            _upgradeComplete.gameObject.SetActive(false);
            _itemInventoryCount.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(false);
        }
        else if (_itemData is IQuantityStoreItem)
        {
            _upgradeComplete.gameObject.SetActive(false);
            _itemInventoryCount.gameObject.SetActive(true);
			_infoButton.SetActive(true);
			_itemDescription.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(false);
            // Must be set before Relocalize, which rebuilds the label through
            // OnLocalizeInventoryCount.
            _itemCount = (_itemData as IQuantityStoreItem).GetQuantity(profile);
            _itemInventoryCount.Relocalize();
        }else if (_itemData is IUpgradableStoreItem) {
            IUpgradableStoreItem upgradeItem = itemData as IUpgradableStoreItem;
            // At the maximum upgrade level, the completion mark replaces the price and all buy
            // buttons.
            if (upgradeItem.GetUpgradeLevel(profile) == PlayerProfile.MaxPowerUpUpgradeLevel)
            {
                _upgradeComplete.gameObject.SetActive(true);
                _price.gameObject.SetActive(false);
                _softCurrencyBuyButton.gameObject.SetActive(false);
                _iapBuyButton.gameObject.SetActive(false);
				_freeButton.gameObject.SetActive(false);
            }
            else
            {
                _upgradeComplete.gameObject.SetActive(false);
            }

            _price.text = itemData.GetSoftCurrencyCost(profile).ToString();
            _itemInventoryCount.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(true);
			_infoButton.SetActive(true);
			_itemDescription.gameObject.SetActive(false);
            // Passes the raw upgrade level as the bar's progress.
            _upgradeBar.SetProgress(upgradeItem.GetUpgradeLevel(profile));
        }
        else if (_itemData is INonConsumableStoreItem) {
            // Owned non-consumables show the completion mark and lose the IAP and free buttons;
            // the soft currency button and price keep their earlier state.
            if ((_itemData as INonConsumableStoreItem).Owned(profile))
            {
                _upgradeComplete.gameObject.SetActive(true);
                _iapBuyButton.gameObject.SetActive(false);
				_freeButton.gameObject.SetActive(false);
            }
            else
            {
                _upgradeComplete.gameObject.SetActive(false);
            }

            _itemInventoryCount.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(false);
			_itemDescription.gameObject.SetActive(true);
			_infoButton.SetActive(false);
        }
        else if (_itemData is IEquipableStoreItem)
        {
            IEquipableStoreItem equipableItem = _itemData as IEquipableStoreItem;
            // Owned equipable items never show buy buttons: equipped ones show the completion
            // mark, the others show the equip button. Unowned ones keep the buttons chosen above.
            if (equipableItem.Owned(profile))
            {
                if (equipableItem.Equipped(profile))
                {
                    _upgradeComplete.gameObject.SetActive(true);
                    _equipButton.gameObject.SetActive(false);
                    _iapBuyButton.gameObject.SetActive(false);
                    _softCurrencyBuyButton.gameObject.SetActive(false);
					_freeButton.gameObject.SetActive(false);
                }
                else
                {
                    _upgradeComplete.gameObject.SetActive(false);
                    _equipButton.gameObject.SetActive(true);
                    _iapBuyButton.gameObject.SetActive(false);
                    _softCurrencyBuyButton.gameObject.SetActive(false);
					_freeButton.gameObject.SetActive(false);
                }
            }
            else
            {
                _upgradeComplete.gameObject.SetActive(false);
            }
            _itemInventoryCount.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(false);
			_itemDescription.gameObject.SetActive(true);
			// The info button is hidden in preview lists.
			_infoButton.SetActive(!previewList);
        }
        else
        {
            _upgradeComplete.gameObject.SetActive(false);
            _itemInventoryCount.gameObject.SetActive(false);
            _upgradeBar.gameObject.SetActive(false);
			_itemDescription.gameObject.SetActive(true);
			_infoButton.SetActive(false);
        }
    }



    #endregion

	#region Event Callbacks

	private void ItemPressed()
	{
		// Each handler skips raising an event that has no subscriber.
		if (ScrollStartedEvent != null) ScrollStartedEvent();
	}

	private void ItemClick()
	{
		if (BuyItemEvent != null) BuyItemEvent(_itemData, this);
	}

    private void ItemEquipClick()
    {
        if (EquipItemEvent != null) EquipItemEvent(_itemData, this);
    }

	/// <summary>
	/// Creates the model under the preview anchor on first use. After that, it replaces the model
	/// only when the names differ, destroying the old one first. A null model leaves the current
	/// one in place.
	/// </summary>
	private void SetPreviewModel(GameObject model)
	{
		if (model != null)
		{
			if (_model == null)
			{
				_model = Instantiate(model) as GameObject;
				_model.transform.parent = _previewAnchor;
				_model.transform.localPosition = Vector3.zero;
			}
			else if (model.name != _model.name)
			{
				Destroy(_model);
				
				_model = Instantiate(model) as GameObject;
				_model.transform.parent = _previewAnchor;
				_model.transform.localPosition = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Clones the icon's whole object under the icon anchor. An existing clone is kept while its
	/// sprite name matches; otherwise it is destroyed and recreated. A null icon keeps the current
	/// one.
	/// </summary>
	private void SetIcon(UISprite icon)
    {
        if (icon != null)
        {
			if (_icon == null)
			{
				_icon = Instantiate(icon.gameObject) as GameObject;
				_icon.transform.parent = _iconAnchor;
				_icon.transform.localPosition = Vector3.zero;
			}
			else if (icon.spriteName != _icon.GetComponent<UISprite>().spriteName)
			{
				Destroy(_icon);
				
				_icon = Instantiate(icon.gameObject) as GameObject;
				_icon.transform.parent = _iconAnchor;
                _icon.transform.localPosition = Vector3.zero;
			}
        }
    }
	
	private void ShowDescription()
	{
		// Passes the stored item so the listener can open its description.
		if (ShowItemDescriptionEvent != null) ShowItemDescriptionEvent(_itemData, this);
	}
	
	#endregion
}
