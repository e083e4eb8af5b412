/*
 * Shows one store offer as a panel and runs its purchase. Show fills in the image and localized
 * description and picks a button layout from the item type; ItemClick passes the stored item to
 * the store manager, whose result callback plays a sound and closes the panel, shows an error
 * popup, logs a cancel, or starts a friend invite flow. If the social player is not authenticated,
 * the invite request is remembered and finished by the authentication handler, which is subscribed
 * only while the panel is enabled. After an invite, a two-button popup is shown; either button
 * removes both of its handlers.
 */
using UnityEngine;
using System;



public class OfferItemUIController : MonoBehaviour
{
	[SerializeField]
	private string _storePurchaseFailTitleTextId;

	[SerializeField]
	private string _storePurchaseFailMessageTextId;

	[SerializeField]
	private SFXData _purchaseSucess;

	[SerializeField]
	private PopupController _popupController;

	[SerializeField]
	private WaitMessagePopupController _waiMessageController;

	/// <summary>
	/// Set by Show and read by ItemClick, so a click before any Show passes null to BuyItem.
	/// </summary>
	private StoreItemData _storeItem;

	[SerializeField]
	private UITexture _itemTexture;

	[SerializeField]
	private UILabel _description;

	[SerializeField]
	private UILabel _priceLabel;

	[SerializeField]
	private UISprite _coinSprite;

	[SerializeField]
	private UIImageButton _buyButton;

	[SerializeField]
	private UIImageButton _freeButton;

	public Action<StoreItemData> EventOferItemBought;

	/// <summary>
	/// Set only when an invite was requested while unauthenticated; OnAuthenticated reads it and
	/// then clears it whatever the outcome.
	/// </summary>
	private bool _invitePending;

	[SerializeField]
	private string _socialAfterInviteFriendsTitleTextId = "socialAfterInviteFriendsTitle";
	
	[SerializeField]
	private string _socialAfterInviteFriendsDescTextId = "socialAfterInviteFriendsDesc";
	
	[SerializeField]
	private string _socialAfterInviteFriendsButtonWaitTextId = "socialAfterInviteFriendsButtonWait";
	
	[SerializeField]
	private string _socialAfterInviteFriendsButtonInviteMoreTextId = "socialAfterInviteFriendsButtonInviteMore";



	/// <summary>
	/// Returns without activating the panel if the app singleton is missing or an equipable item is
	/// already owned by the player profile. In the owned case _storeItem has already been replaced.
	/// </summary>
	public void Show(OfferItemData offerItem)
	{
		if(Singleton<RunnerApp>.Instance == null)
			return;

		_storeItem = offerItem.StoreItem;

		if(_storeItem is IEquipableStoreItem)
		{
			IEquipableStoreItem equipableItem = (_storeItem as IEquipableStoreItem);
			if(equipableItem.Owned(Singleton<RunnerApp>.Instance.PlayerProfile))
				return;
		}

		_itemTexture.mainTexture = offerItem.Image;
		_description.text = Localization.Localize(offerItem.Description);
		
		// There are three layouts: an IAP item shows the buy button without a price, a
		// friend-gated item shows only the free button, and any other item shows the coin price
		// with the buy button.
		if(_storeItem.IsIap)
		{
			_priceLabel.gameObject.SetActive(false);
			_coinSprite.gameObject.SetActive(false);
			_buyButton.gameObject.SetActive(true);
			_freeButton.gameObject.SetActive(false);
		}
		else if(_storeItem.NeedFriends)
		{
			_priceLabel.gameObject.SetActive(false);
			_coinSprite.gameObject.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_freeButton.gameObject.SetActive(true);
		}
		else // Standard item buy
		{
			_priceLabel.gameObject.SetActive(true);
			_coinSprite.gameObject.SetActive(true);
			_buyButton.gameObject.SetActive(true);
			_freeButton.gameObject.SetActive(false);
			_priceLabel.text = _storeItem.GetSoftCurrencyCost(Singleton<RunnerApp>.Instance.PlayerProfile).ToString();
		}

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

	/// <summary>
	/// The authentication handler is attached only while enabled and only if the social manager
	/// exists at that moment. Authentication that finishes while the panel is hidden is not seen
	/// here.
	/// </summary>
	void OnEnable()
	{
		if(Singleton<RunnerSocialManager>.Instance != null)
			Singleton<RunnerSocialManager>.Instance.EventAuthenticated += OnAuthenticated;
	}
	
	void OnDisable()
	{
		if(Singleton<RunnerSocialManager>.Instance != null)
			Singleton<RunnerSocialManager>.Instance.EventAuthenticated -= OnAuthenticated;
	}

	public void ItemClick()
	{
		BuyItem(_storeItem);
	}

	private void BuyItem(StoreItemData item)
	{
		if(Singleton<StoreManager>.Instance == null)
			return;

		if(Singleton<NinjaAnalyticsManager>.Instance != null)
			Singleton<NinjaAnalyticsManager>.Instance.TryPurchaseItem("OfferItem", item);

		// The wait-message handler is removed by ShowIapProcessingPopup once the store reports
		// that processing has ended.
		if(item.IsIap)
			Singleton<StoreManager>.Instance.IapProcessing += ShowIapProcessingPopup;

		Singleton<StoreManager>.Instance.Buy(item, (StoreManager.BuyResult result, StoreItemData itemData) => {
			switch(result)
			{
				case StoreManager.BuyResult.Succeeded:
					if(Singleton<SoundManager>.Instance != null)
						Singleton<SoundManager>.Instance.PlaySoundEffect(_purchaseSucess);
					if(Singleton<NinjaAnalyticsManager>.Instance != null)
						Singleton<NinjaAnalyticsManager>.Instance.ItemPurchased("OfferItem", itemData);
					if(EventOferItemBought != null)
						EventOferItemBought(itemData);
					Close();
					break;
				
				// All four failure kinds share one generic failure popup and differ only in the
				// result logged to analytics.
				case StoreManager.BuyResult.FailedAlreadyOwned:
				case StoreManager.BuyResult.FailedIAPDisabled:
				case StoreManager.BuyResult.FailedIAPError:
				case StoreManager.BuyResult.FailedIAPErrorProductInfo:
					_popupController.ShowPopup(_storePurchaseFailTitleTextId, _storePurchaseFailMessageTextId, _popupController.PopupOkTextId);
					if(Singleton<NinjaAnalyticsManager>.Instance != null)
						Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("OfferItem", itemData, result, Singleton<StoreManager>.Instance.LastIapError);
					break;
				case StoreManager.BuyResult.FailedIAPCancelled:
					if(Singleton<NinjaAnalyticsManager>.Instance != null)
						Singleton<NinjaAnalyticsManager>.Instance.PurchaseCancel("OfferItem", itemData);
					break;

				case StoreManager.BuyResult.FailedFriendsNeeded:
					// Stays 0 unless the social manager exists, is authenticated, and has a
					// profile with a friends list. For example, if 5 friends are needed and 2 are
					// listed, friendsToInvite is 3.
					int friendsInvited = 0;
					if(Singleton<RunnerSocialManager>.Instance != null)
						if(Singleton<RunnerSocialManager>.Instance.IsAuthenticated())
							if(Singleton<RunnerSocialManager>.Instance.PlayerProfile != null)
								if(Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends != null)
									friendsInvited = Singleton<RunnerSocialManager>.Instance.PlayerProfile.Friends.Count;

					int friendsNeeded = itemData.GetFriendsNeeded(Singleton<RunnerApp>.Instance.PlayerProfile);
					int friendsToInvite = friendsNeeded - friendsInvited;
					
					FacebookInvite(friendsToInvite);
					if(Singleton<NinjaAnalyticsManager>.Instance != null)
						Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("OfferItem", itemData, result, "need more friends");
					break;
			}
		});
	}


	/// <summary>
	/// If the social manager is absent, this does nothing. When authenticated, it opens the invite
	/// dialog with InvitedFriends as the callback. Otherwise it marks the invite as pending and
	/// starts authentication, and OnAuthenticated then opens the dialog on success.
	/// </summary>
	private void FacebookInvite(int needed)
	{
		if(Singleton<RunnerSocialManager>.Instance != null)
		{
			if(Singleton<RunnerSocialManager>.Instance.IsAuthenticated())
			{
				if(Singleton<NinjaAnalyticsManager>.Instance != null)
					Singleton<NinjaAnalyticsManager>.Instance.UserSocialTryInviteFriends("OfferItem");

				Singleton<RunnerSocialManager>.Instance.ShowInviteFriends(InvitedFriends);
			}
			else
			{
				_invitePending = true;
				Singleton<RunnerSocialManager>.Instance.Authenticate();
				if(Singleton<NinjaAnalyticsManager>.Instance != null)
					Singleton<NinjaAnalyticsManager>.Instance.UserSocialTryAuthenticate("OfferItem");
			}
		}
	}

	private void OnAuthenticated(bool success)
	{
		if(success && _invitePending)
			Singleton<RunnerSocialManager>.Instance.ShowInviteFriends(InvitedFriends);
		_invitePending = false;
		if(Singleton<NinjaAnalyticsManager>.Instance != null)
			Singleton<NinjaAnalyticsManager>.Instance.UserSocialAuthenticated(success, "OfferItem");
	}

	/// <summary>
	/// A count of 0 is logged as a cancelled invite. The follow-up popup is shown in both cases,
	/// with its left and right buttons wired to the two handlers below.
	/// </summary>
	private void InvitedFriends(int invited)
	{
		if(invited == 0)
		{
			if(Singleton<NinjaAnalyticsManager>.Instance != null)
				Singleton<NinjaAnalyticsManager>.Instance.UserSocialFriendsInviteCanceled("OfferItem");
		}
		else
		{
			if(Singleton<NinjaAnalyticsManager>.Instance != null)
				Singleton<NinjaAnalyticsManager>.Instance.UserSocialFriendsInvited(invited, "OfferItem");
		}

		_popupController.ShowPopup(_socialAfterInviteFriendsTitleTextId, _socialAfterInviteFriendsDescTextId, _socialAfterInviteFriendsButtonWaitTextId, _socialAfterInviteFriendsButtonInviteMoreTextId);
		_popupController.EventLeftButtonClick += OnCancelInvitedFriendsPopup;
		_popupController.EventRightButtonClick += OnInviteAgain;
	}

	/// <summary>
	/// Both handlers unsubscribe from the popup's buttons, so later popups from the same controller
	/// do not call back into this panel.
	/// </summary>
	private void OnCancelInvitedFriendsPopup()
	{
		_popupController.EventLeftButtonClick -= OnCancelInvitedFriendsPopup;
		_popupController.EventRightButtonClick -= OnInviteAgain;
	}

	private void OnInviteAgain()
	{
		// Starts the invite flow again with a count of 0, taking the same authenticated or
		// pending-authentication path as the first invite.
		FacebookInvite(0);
		_popupController.EventLeftButtonClick -= OnCancelInvitedFriendsPopup;
		_popupController.EventRightButtonClick -= OnInviteAgain;
	}


	/// <summary>
	/// Shows the wait message while the store reports IAP processing and hides it when processing
	/// ends. The false notification also detaches this handler that BuyItem attached.
	/// </summary>
	private void ShowIapProcessingPopup(bool processing)
	{
		_waiMessageController.gameObject.SetActive(processing);
		if(!processing)
			Singleton<StoreManager>.Instance.IapProcessing -= ShowIapProcessingPopup;
	}
}
