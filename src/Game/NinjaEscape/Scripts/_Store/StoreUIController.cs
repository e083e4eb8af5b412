/*
 * Builds and runs a store screen. When it starts or is re-enabled, it destroys and re-creates the
 * category headers and item rows under a list anchor. It records each header's vertical offset so
 * the panel can ease toward a category in LateUpdate. Rows raise buy, equip, description and
 * scroll events that are handled here, and purchases go through the StoreManager singleton with a
 * callback that refreshes rows, shows popups, plays a sound and reports analytics. A coin shortage
 * offers the smallest sufficient currency pack, a friends shortage starts an invite flow that may
 * authenticate first, and a completed mission sets a flag so the list rebuilds in the next Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class StoreUIController : MonoBehaviour
{
    [SerializeField]
    private UIDraggablePanel _dragPanel;

    [SerializeField]
    private Transform _listAnchor;

    [SerializeField]
    private GameObject _verticalList;

    [SerializeField]
    private GameObject _listItemPreviewList;

    [SerializeField]
    private GameObject _listItem;

    [SerializeField]
    private GameObject _listItemCategory;

    [SerializeField]
    private UILabel _softCurrencyLabel;

    [SerializeField]
    private PopupController _popupController;

    [SerializeField]
    private WaitMessagePopupController _waiMessageController;

    [SerializeField]
    private MisteryBoxUIController _misteryBoxUIController;

    // texts
    [SerializeField]
    private string storeNoEnoughCoinsMessageTextId;
    [SerializeField]
    private string storeNoEnoughCoinsTitleTextId;

    [SerializeField]
    private string storePurchaseFailTitleTextId;
    [SerializeField]
    private string storePurchaseFailMessageTextId;

    [SerializeField]
    private string storePurchaseSucessTitleTextId;
    [SerializeField]
    private string storePurchaseSucessMessageTextId;

    [SerializeField]
    private string storeItemDescriptionTitleTextId;

    [SerializeField]
    private SFXData _purchaseSucess;

    [SerializeField]
    private float _autoScrollSpeed = 0.1f;

    [SerializeField]
	private string _currencyCategory = "storeItemCategoryCurrency";

    [SerializeField]
	private string _upgradesCategory = "storeItemCategoryUpgrades";

    [SerializeField]
    private StoreItemPreviewUIController _storeItemPreviewUIController;

    [SerializeField]    
    private List<StoreItemSoftCurrency> _currencyOfferPacks;

    [SerializeField]
    private GameObject _runAgainGroup;

    [SerializeField]
    private GameObject _backGroup;

    [SerializeField]
    private string _socialAfterInviteFriendsTitleTextId   = "socialAfterInviteFriendsTitle";
    [SerializeField]
    private string _socialAfterInviteFriendsDescTextId    = "socialAfterInviteFriendsDesc";
    [SerializeField]
    private string _socialAfterInviteFriendsButtonWaitTextId   = "socialAfterInviteFriendsButtonWait";
    [SerializeField]
    private string _socialAfterInviteFriendsButtonInviteMoreTextId    = "socialAfterInviteFriendsButtonInviteMore";

    /// <summary>
    /// Scrollable distance, computed in ListItems after rebuilding as content height minus visible
    /// clip height, used to turn category offsets into 0..1 scroll-bar values.
    /// </summary>
    private float _scrollHeight;

    /// <summary>
    /// While set, LateUpdate eases the scroll bar toward _targetScroll, which is a 0..1 scroll-bar
    /// value.
    /// </summary>
    private bool _scrollToCategory;

    private float _targetScroll;

    /// <summary>
    /// Category name mapped to the positive distance from the list top to that category's header;
    /// ShowItems writes it on every rebuild, so a repeated category name keeps the last offset.
    /// </summary>
    private Dictionary<string, float> _categoryScrollPos;

    /// <summary>
    /// Category scrolled to after the next ListItems; StopAutoScroll and OnDisable clear it, so a
    /// plain rebuild does not scroll.
    /// </summary>
    private string _initialCategory;

    /// <summary>
    /// Set in Start so that OnEnable rebuilds only on later enables; on first activation OnEnable
    /// runs before Start, which does the first build.
    /// </summary>
    private bool _started;

    /// <summary>
    /// Set by the mission-completion handler and consumed once in Update, which rebuilds the list
    /// on the main loop.
    /// </summary>
    private bool _refreshNeeded;

    /// <summary>
    /// Pack chosen by NotEnoughCoins and bought by BuyOfferedCurrencyPack if the player accepts the
    /// popup.
    /// </summary>
    private StoreItemSoftCurrency _offeredCurrencyPack;

    /// <summary>
    /// Set when an invite needs authentication first; OnAuthenticated shows the invite only while
    /// this is set.
    /// </summary>
    private bool _invitePending;

    private bool _showContinueButton;

    public string CurrencyCategory
    {
        get { return _currencyCategory; }
    }

    public string UgradesCategory
    {
        get { return _upgradesCategory; }
    }

    /// <summary>
    /// The values are only read by ListItems and SetupButtons (run from Start or a later OnEnable),
    /// and OnDisable clears both, so they must be set again before each opening.
    /// </summary>
    public void Setup(bool showContinueButton, string initialCategory = "")
    {
        _initialCategory = initialCategory;
        _showContinueButton = showContinueButton;
    }

    /// <summary>
    /// Unsubscribes the singleton events, resets the scroll bar to the top and clears the category,
    /// continue flag and auto scroll, so the next opening starts fresh.
    /// </summary>
    public void OnDisable()
    {
        if (Singleton<StoreManager>.Instance != null)
        {
            Singleton<StoreManager>.Instance.EventPendingItemBought -= OnPendingItemBought;
        }

        if (Singleton<RunnerSocialManager>.Instance != null)
        {
            Singleton<RunnerSocialManager>.Instance.EventAuthenticated -= OnAuthenticated;
        }

        _initialCategory = string.Empty;

        _dragPanel.verticalScrollBar.scrollValue = 0;

        _showContinueButton = false;

        StopAutoScroll();
    }

    /// <summary>
    /// Subscribes per enable so purchase and login events are only handled while the store is
    /// visible; the rebuild waits for _started to avoid building twice on first activation.
    /// </summary>
    public void OnEnable()
    {
        if (Singleton<StoreManager>.Instance != null)
        {
            Singleton<StoreManager>.Instance.EventPendingItemBought += OnPendingItemBought;
        }

        if(Singleton<RunnerSocialManager>.Instance != null)
        {
            Singleton<RunnerSocialManager>.Instance.EventAuthenticated += OnAuthenticated;
        }

        if (_started)
        {
            ListItems();
            SetupButtons();
        }

        UpdateCurrencyIndicator();
    }

    /// <summary>
    /// Leaves the label unchanged when there is no RunnerApp instance.
    /// </summary>
    private void UpdateCurrencyIndicator()
    {
        if (Singleton<RunnerApp>.Instance != null)
        {
            _softCurrencyLabel.text =
                Singleton<RunnerApp>.Instance.PlayerProfile.SoftCurrency.ToString();
        }
    }

    /// <summary>
    /// The dictionary is created here because ShowItems writes it; the mission subscription spans
    /// Awake to OnDestroy rather than enable to disable.
    /// </summary>
    void Awake()
    {
        _categoryScrollPos = new Dictionary<string, float>();

        if (Singleton<MissionsController>.Instance != null)
        {
            Singleton<MissionsController>.Instance.MissionCompleted +=
                OnMissionCompleted;
        }        
    }

    /// <summary>
    /// Stops any auto scroll before rebuilding so a target computed for the old layout is not
    /// applied to the new one.
    /// </summary>
    void Update()
    {
        if (_refreshNeeded)
        {
            StopAutoScroll();
            UpdateCurrencyIndicator();
            ListItems();
            _refreshNeeded = false;
        }
    }

    void OnDestroy()
    {
        if (Singleton<MissionsController>.Instance != null)
        {
            Singleton<MissionsController>.Instance.MissionCompleted -=
                OnMissionCompleted;
        }
    }

    private void OnMissionCompleted(IMission mission)
    {
        _refreshNeeded = true;
    }

    void Start()
    {
        _started = true;

        ListItems();

        SetupButtons();
    }

    private void SetupButtons()
    {
        _runAgainGroup.SetActive(_showContinueButton);
        _backGroup.SetActive(!_showContinueButton);
    }

    /// <summary>
    /// Order matters: the panel bounds reflect the rows only after ShowItems, and then the height
    /// is taken. For example, bounds of 1200 and a clip height of 400 give a scroll height of 800.
    /// </summary>
    private void ListItems()
    {
        ShowItems();

        _dragPanel.RestrictWithinBounds(true);

        _scrollHeight = _dragPanel.bounds.size.y - _dragPanel.panel.clipRange.w;

        if(string.IsNullOrEmpty(_initialCategory) == false)
        {
            ScrollToCategory(_initialCategory);
        }
    }

    /// <summary>
    /// An offset of 200 with a scroll height of 800 gives a target of 0.25, and offsets past the
    /// end clamp to 1. An unknown category only logs a warning and leaves any running scroll as it
    /// is.
    /// </summary>
    public void ScrollToCategory(string category)
    {
        float pos = 0;
        if (_categoryScrollPos.TryGetValue(category, out pos))
        {
            _targetScroll = Mathf.Clamp01(pos / _scrollHeight);
            _scrollToCategory = true;
        }
        else
            Debug.LogWarning("Category not found " + category);
    }

    public void ScrollToBank()
    {
        ScrollToCategory(CurrencyCategory);
    }

    /// <summary>
    /// Also clears the initial category so later rebuilds do not scroll again; rows and headers
    /// call this when the player starts dragging.
    /// </summary>
    public void StopAutoScroll()
    {
        _scrollToCategory = false;
        _initialCategory = string.Empty;
    }

    /// <summary>
    /// Each frame the lerp covers deltaTime times speed of the remaining gap: at 60 fps with speed
    /// 0.1 that is about 0.17 percent. The value snaps to the target once within 0.0001 and the
    /// scroll ends.
    /// </summary>
    void LateUpdate()
    {
        if (_scrollToCategory)
        {
            _dragPanel.verticalScrollBar.scrollValue = Mathf.Lerp(_dragPanel.verticalScrollBar.scrollValue, _targetScroll, GameTime.DeltaTime * _autoScrollSpeed);

            if(Mathf.Abs(_targetScroll - _dragPanel.verticalScrollBar.scrollValue) < 0.0001f)
            {
                _dragPanel.verticalScrollBar.scrollValue = _targetScroll;
                _scrollToCategory = false;
            }
        }

        //Reset the panel to the original clip position
        if(_dragPanel.panel.clipRange.x != 0)
        {
            _dragPanel.panel.clipRange = new Vector4(0, _dragPanel.panel.clipRange.y, _dragPanel.panel.clipRange.z, _dragPanel.panel.clipRange.w); 
        }
    }

    /// <summary>
    /// Only equipable purchases redraw all rows, since equipping can change the state shown on
    /// other rows.
    /// </summary>
    private void OnPendingItemBought(StoreItemData itemData)
    {
        if (itemData is IEquipableStoreItem)
        {
            RefreshItems();
        }
    }

    /// <summary>
    /// Entry for every purchase. listItem is null when buying the offered currency pack from a
    /// popup. For in-app items the processing popup is hooked before Buy, and
    /// ShowIapProcessingPopup removes itself once processing ends.
    /// </summary>
    private void OnBuyItem(StoreItemData item, StoreListItem listItem)
    {
        if (Singleton<StoreManager>.Instance == null)
        {
            return;
        }

        if (Singleton<NinjaAnalyticsManager>.Instance != null)
        {
            Singleton<NinjaAnalyticsManager>.Instance.TryPurchaseItem("Store", item);
        }

        if (item.IsIap)
        {
            Singleton<StoreManager>.Instance.IapProcessing += ShowIapProcessingPopup;
        }

        Singleton<StoreManager>.Instance.Buy(item, delegate(StoreManager.BuyResult result, StoreItemData itemData)
        {
            switch (result)
            {
                case StoreManager.BuyResult.Succeeded:
                {
                    // Equipable items refresh every row; anything else refreshes only the row that
                    // was bought, when there is one.
                    if (itemData is IEquipableStoreItem)
                    {
                        RefreshItems();
                    }
                    else
                    {
                        if (listItem != null)
                        {
                            listItem.Refresh();
                        }
                    }

                    if (listItem != null)
                    {
                        listItem.ShowBuyFeedback();
                    }

                    UpdateCurrencyIndicator();

                    if (itemData.IsIap)
                    {
                        _popupController.ShowPopup(storePurchaseSucessTitleTextId, storePurchaseSucessMessageTextId, _popupController.PopupOkTextId);
                    }

                    if (Singleton<SoundManager>.Instance != null)
                    {
                        Singleton<SoundManager>.Instance.PlaySoundEffect(_purchaseSucess, 1f);
                    }

                    if (Singleton<NinjaAnalyticsManager>.Instance)
                    {
                        Singleton<NinjaAnalyticsManager>.Instance.ItemPurchased("Store", itemData);
                    }

                    // OnReceiveItem removes its own subscription, so each mystery box purchase
                    // adds exactly one handler.
                    if (itemData is StoreItemMysteryBox)
                    {
                        _misteryBoxUIController.Show(1);
                        _misteryBoxUIController.EventReceiveItem += OnReceiveItem;
                    }
                }
                    break;
                case StoreManager.BuyResult.FailedCostSoftCurrency:
                {                    
                    // A cost of 500 with a balance of 320 gives a shortfall of 180, which
                    // NotEnoughCoins uses to choose a pack; this path requires a RunnerApp
                    // instance.
                    int itemCoinsCost = itemData.GetSoftCurrencyCost(Singleton<RunnerApp>.Instance.PlayerProfile);
                    int coinsDiff = itemCoinsCost - Singleton<RunnerApp>.Instance.PlayerProfile.SoftCurrency;
                    NotEnoughCoins(coinsDiff);

                    if (Singleton<NinjaAnalyticsManager>.Instance != null)
                    {
                        Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("Store", itemData, result, "no enough coins");
                    }
                }
                    break;
                // These failures share one generic popup, and the store's last in-app error text
                // is sent to analytics.
                case StoreManager.BuyResult.FailedAlreadyOwned:
                case StoreManager.BuyResult.FailedIAPDisabled:
                case StoreManager.BuyResult.FailedIAPError:
                case StoreManager.BuyResult.FailedIAPErrorProductInfo:
                {
                    _popupController.ShowPopup(storePurchaseFailTitleTextId, storePurchaseFailMessageTextId, _popupController.PopupOkTextId);

                    if (Singleton<NinjaAnalyticsManager>.Instance != null)
                    {
                        Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("Store", itemData, result, Singleton<StoreManager>.Instance.LastIapError);
                    }
                }
                    break;
                case StoreManager.BuyResult.FailedIAPCancelled:
                {
                    if (Singleton<NinjaAnalyticsManager>.Instance != null)
                    {
                        Singleton<NinjaAnalyticsManager>.Instance.PurchaseCancel("Store", itemData);
                    }
                }
                    break;
                // With 5 friends needed and 2 counted, friendsToInvite is 3; if the player is not
                // authenticated or has no friends list, the count is 0.
                case StoreManager.BuyResult.FailedFriendsNeeded:
                {
                    int currentNumFriends = 0;
                    //if we aren't authenticated then assume 0 friends
                    if (Singleton<RunnerSocialManager>.Instance != null && Singleton<RunnerSocialManager>.Instance.IsAuthenticated() &&
                        Singleton<RunnerSocialManager>.Instance.PlayerProfile != null && Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends != null)
                    {
                        currentNumFriends = Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends.Count;
                    }

                    int friendsNeeded = itemData.GetFriendsNeeded(Singleton<RunnerApp>.Instance.PlayerProfile);

                    int friendsToInvite = friendsNeeded - currentNumFriends;

                    FacebookInvite(friendsToInvite);

                    if (Singleton<NinjaAnalyticsManager>.Instance != null)
                    {
                        Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("Store", itemData, result, "need more friends");
                    }
                }
                    break;
            }
        }, 1);
    }

    /// <summary>
    /// If the player is authenticated, the invite dialog opens at once; otherwise the invite is
    /// marked pending and authentication starts, and OnAuthenticated continues it. Without a social
    /// manager nothing happens.
    /// </summary>
    private void FacebookInvite(int needed)
    {
        if (Singleton<RunnerSocialManager>.Instance != null)
        {
            if (Singleton<RunnerSocialManager>.Instance.IsAuthenticated())
            {
                if (Singleton<NinjaAnalyticsManager>.Instance != null)
                {
                    Singleton<NinjaAnalyticsManager>.Instance.UserSocialTryInviteFriends("Store");
                }

                Singleton<RunnerSocialManager>.Instance.ShowInviteFriends(InvitedFriends);
            }
            else
            {
                _invitePending = true;
                Singleton<RunnerSocialManager>.Instance.Authenticate();

                if (Singleton<NinjaAnalyticsManager>.Instance != null)
                {
                    Singleton<NinjaAnalyticsManager>.Instance.UserSocialTryAuthenticate("Store");
                }
            }
        }
    }

    /// <summary>
    /// Any authentication result clears the pending flag, so a failed login drops the invite;
    /// logins that did not start here open no dialog because the flag is unset.
    /// </summary>
    private void OnAuthenticated(bool success)
    {
        if(success && _invitePending)
        {
            Singleton<RunnerSocialManager>.Instance.ShowInviteFriends(InvitedFriends);
        }

        _invitePending = false;

        if (Singleton<NinjaAnalyticsManager>.Instance != null)
        {
            Singleton<NinjaAnalyticsManager>.Instance.UserSocialAuthenticated(success, "Store");
        }
    }

    /// <summary>
    /// Zero invited is reported as a cancel. In both cases the follow-up popup appears with wait
    /// and invite-more buttons, and each of their handlers removes both subscriptions so they do
    /// not pile up across popups.
    /// </summary>
    private void InvitedFriends(int invited)
    {        
        if (invited == 0)
        {
            if (Singleton<NinjaAnalyticsManager>.Instance != null)
            {
                Singleton<NinjaAnalyticsManager>.Instance.UserSocialFriendsInviteCanceled("Store");
            }
        }
        else
        {
            if (Singleton<NinjaAnalyticsManager>.Instance != null)
            {
                Singleton<NinjaAnalyticsManager>.Instance.UserSocialFriendsInvited(invited, "Store");
            }
        }

        _popupController.ShowPopup(_socialAfterInviteFriendsTitleTextId, _socialAfterInviteFriendsDescTextId, _socialAfterInviteFriendsButtonWaitTextId, _socialAfterInviteFriendsButtonInviteMoreTextId);
        _popupController.EventLeftButtonClick += OnCancelInvitedFriendsPopup;
        _popupController.EventRightButtonClick += OnInviteAgain;
    }

    private void OnCancelInvitedFriendsPopup()
    {
        _popupController.EventLeftButtonClick -= OnCancelInvitedFriendsPopup;
        _popupController.EventRightButtonClick -= OnInviteAgain;
    }

    /// <summary>
    /// Starts the invite flow again through FacebookInvite, including authentication if it has
    /// lapsed.
    /// </summary>
    private void OnInviteAgain()
    {
        FacebookInvite(0);
        _popupController.EventLeftButtonClick -= OnCancelInvitedFriendsPopup;
        _popupController.EventRightButtonClick -= OnInviteAgain;
    }

    /// <summary>
    /// Only owned equipable items are equipped. All rows refresh so every row's equip state
    /// redraws, and the game is saved after the change.
    /// </summary>
    private void OnEquipItemEvent(StoreItemData item, StoreListItem listItem)
    {
        IEquipableStoreItem equipableItem = item as IEquipableStoreItem;
        if (equipableItem != null && equipableItem.Owned(Singleton<RunnerApp>.Instance.PlayerProfile))
        {
            equipableItem.Equip(Singleton<RunnerApp>.Instance.PlayerProfile);
            RefreshItems();
            listItem.ShowBuyFeedback();
            Singleton<RunnerApp>.Instance.SaveGame();
        }
    }

    private void OnReceiveItem(StoreItemData item)
    {
        _misteryBoxUIController.EventReceiveItem -= OnReceiveItem;
        RefreshItems();
        UpdateCurrencyIndicator();
    }

	/// <summary>
	/// Shows the wait popup while an in-app purchase is processing; when processing ends it hides
	/// the popup and unsubscribes, undoing the subscription made in OnBuyItem.
	/// </summary>
	private void ShowIapProcessingPopup(bool processing)
    {
		_waiMessageController.gameObject.SetActive(processing);
        if (!processing)
        {
            Singleton<StoreManager>.Instance.IapProcessing -= ShowIapProcessingPopup;
        }
    }

    /// <summary>
    /// Sorts the serialized list in place by amount, then returns the first pack with at least
    /// coinsNeeded, or the largest if none is enough. With amounts 100, 500 and 2000, a need of 180
    /// gives 500 and a need of 3000 gives 2000. At least one pack must be configured, since Last
    /// fails on an empty list.
    /// </summary>
    private StoreItemSoftCurrency FindMinimalPack(int coinsNeeded)
    {
        _currencyOfferPacks.Sort(delegate(StoreItemSoftCurrency x, StoreItemSoftCurrency y)
        {
            return x.Amount.CompareTo(y.Amount);
        });

        foreach (StoreItemSoftCurrency pack in _currencyOfferPacks)
        {
            if (pack.Amount >= coinsNeeded)
            {
                return pack;
            }
        }

        return _currencyOfferPacks.Last();
    }

    /// <summary>
    /// The localized message format gets the shortfall as argument 0 and the localized pack name as
    /// argument 1. The left No button only unsubscribes, while the right Yes button buys the pack.
    /// </summary>
    private void NotEnoughCoins(int coinsDiff)
    {
        _offeredCurrencyPack = FindMinimalPack(coinsDiff);

        string offeredName = _offeredCurrencyPack.GetDescription(Singleton<RunnerApp>.Instance.PlayerProfile);

        string message = string.Format(Localization.Localize(storeNoEnoughCoinsMessageTextId), coinsDiff, Localization.Localize(offeredName));

        _popupController.ShowPopup(storeNoEnoughCoinsTitleTextId, message, _popupController.PopupNoTextId, _popupController.PopupYesTextId);

        _popupController.EventLeftButtonClick += OnCancelPopup;
        _popupController.EventRightButtonClick += BuyOfferedCurrencyPack;
    }

    private void OnCancelPopup()
    {
        _popupController.EventLeftButtonClick -= OnCancelPopup;
        _popupController.EventRightButtonClick -= BuyOfferedCurrencyPack;
    }

    /// <summary>
    /// Passes no row, so the purchase callback skips the row refresh and feedback and relies on the
    /// currency label update.
    /// </summary>
    private void BuyOfferedCurrencyPack()
    {
        OnBuyItem(_offeredCurrencyPack, null);

        _popupController.EventLeftButtonClick -= OnCancelPopup;
        _popupController.EventRightButtonClick -= BuyOfferedCurrencyPack;
    }

    /// <summary>
    /// Searches the whole anchor hierarchy, so rows nested inside horizontal preview lists are
    /// refreshed as well.
    /// </summary>
    private void RefreshItems()
    {
        StoreListItem[] items = _listAnchor.GetComponentsInChildren<StoreListItem>();
        foreach (StoreListItem item in items)
        {
            item.Refresh();
        }
    }

    /// <summary>
    /// Clears the old children and lays out each category top to bottom. pos starts at 0 and goes
    /// more negative as headers and rows are stacked downward, and preview categories get one
    /// horizontal strip instead of stacked rows.
    /// </summary>
    private void ShowItems()
    {
        if(Singleton<RunnerApp>.Instance != null)
        {
            foreach (Transform childTransform in _listAnchor)
            {
                Destroy(childTransform.gameObject);
            }

            float pos = 0;

            foreach (StoreCategory category in Singleton<StoreManager>.Instance.StoreData.Categories)
            {
                GameObject obj = InstantiateListItem(ref pos, _listItemCategory, _listAnchor);
                StoreListCategory storeListCategory = obj.GetComponent<StoreListCategory>();
                storeListCategory.Setup(category.Name);
                storeListCategory.ScrollStartedEvent += StopAutoScroll;
                // The header height is divided by lossy scale to get local units. A header 60 high
                // centred at local y -30 records 0, and one centred at -530 records 500, which is
                // the distance from the list top to its top edge.
                float size = obj.collider.bounds.size.y / obj.transform.lossyScale.y;
                _categoryScrollPos[category.Name] = Mathf.Abs(obj.transform.localPosition.y + (size / 2));

                if(category.ListPreview)
                {
                    BuildHorizontalList(category.Items, ref pos);
                }
                else
                {
                    BuildVerticalList(category.Items, ref pos);
                }
            }
        }
    }

    /// <summary>
    /// The strip row is stacked vertically, then items go left to right inside its ListTransform
    /// from x 0, each advancing by its width. Each item's x divided by lossy scale is passed to the
    /// scroller, which then starts auto scrolling. Items that are not visible for the profile are
    /// skipped.
    /// </summary>
    private void BuildHorizontalList(List<StoreItemData> items, ref float pos)
    {
        GameObject verticalListObj = InstantiateListItem(ref pos, _verticalList, _listAnchor);
        VerticalStoreList listScroller = verticalListObj.GetComponent<VerticalStoreList>();
        // Moves the vertical cursor back up by 0.1 after the strip, slightly overlapping the next
        // element.
        pos += 0.1f;
        float posh = 0;
        GameObject itemGO;    
        foreach (StoreItemData item in items)
        {
            if (item.GetVisible(Singleton<RunnerApp>.Instance.PlayerProfile))
            {
				itemGO = InstantiateListItem( ref posh, _listItemPreviewList, listScroller.ListTransform, false); 
				StoreListItem listItem = itemGO.GetComponent<StoreListItem>();
				listItem.Setup(item, true);
				listItem.BuyItemEvent += OnBuyItem;
				listItem.ScrollStartedEvent += StopAutoScroll;
				listItem.ShowItemDescriptionEvent += OnShowItemDescription;
				listItem.EquipItemEvent += OnEquipItemEvent;
                listScroller.AddObjectPos(itemGO.transform.position.x / itemGO.transform.lossyScale.x);                
			}
        }

        listScroller.StartAutoScroll();
    }
    
    /// <summary>
    /// Stacks one row per visible item straight under the anchor, wiring the same handlers as the
    /// preview rows.
    /// </summary>
    private void BuildVerticalList(List<StoreItemData> items, ref float pos)
    {
        GameObject itemGO;
        foreach(StoreItemData item in items)
        {
            if(item.GetVisible(Singleton<RunnerApp>.Instance.PlayerProfile))
            {                    
                itemGO = InstantiateListItem(ref pos, _listItem, _listAnchor);
                
                StoreListItem listItem = itemGO.GetComponent<StoreListItem>();
                listItem.Setup(item, false);
                listItem.BuyItemEvent += OnBuyItem;
                listItem.ScrollStartedEvent += StopAutoScroll;
                listItem.ShowItemDescriptionEvent += OnShowItemDescription;
                listItem.EquipItemEvent += OnEquipItemEvent;
            }
        }
    }
    
    /// <summary>
    /// Parents the clone and resets its local position, then sizes it from its collider bounds
    /// times local scale. Vertically it steps down half a height, places the clone, and steps down
    /// the other half, so items sit edge to edge: from pos 0 with height 100 the centre is -50 and
    /// pos ends at -100. Horizontally the clone is placed at pos and pos advances by its width.
    /// </summary>
    private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent, bool vertical = true)
    {
        GameObject clone = Instantiate(item) as GameObject;
        clone.transform.parent = parent;
        clone.transform.localPosition = Vector3.zero;

        float sizex = (clone.collider.bounds.size.x) * clone.transform.localScale.x;
        float sizey = (clone.collider.bounds.size.y) * clone.transform.localScale.y;

        if(vertical)
        {
            pos -= sizey / 2;
            clone.transform.Translate(new Vector3(0, pos, 0));
            pos -= sizey / 2;
        }
        else
        {
            clone.transform.Translate(new Vector3(pos, 0, 0));
            pos += sizex;
        }

        return clone;
    }

    /// <summary>
    /// Items flagged for preview open the preview controller; others show a popup with their
    /// description for the current profile.
    /// </summary>
    private void OnShowItemDescription(StoreItemData itemData, StoreListItem itemList)
    {
        if (itemData.Preview)
        {
            _storeItemPreviewUIController.Show(itemData);
        }
        else
        {
            _popupController.ShowPopup(storeItemDescriptionTitleTextId, itemData.GetDescription(Singleton<RunnerApp>.Instance.PlayerProfile), _popupController.PopupOkTextId);
        }
    }
}
