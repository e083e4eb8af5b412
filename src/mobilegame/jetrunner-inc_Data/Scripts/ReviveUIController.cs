/*
 * Runs the revive popup, where reviving spends extra lives from the player profile at a cost that
 * doubles after each use. When the player lacks lives, it picks the smallest store pack that
 * covers the shortfall and starts a purchase through StoreManager. A successful purchase, or a
 * pending store item reported as bought, runs the revive handler again with the new life count.
 * The shared cost field starts at 1 in Awake and is not reset when the popup is shown again. The
 * store's pending-item event is subscribed to only while the object is enabled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ReviveUIController : MonoBehaviour 
{
    #region Serialized Unity Inspector Fields

	[SerializeField] private string _storeNoEnoughRevivesMessageTextId;
	[SerializeField] private string _storeNoEnoughRevivesTitleTextId;
	[SerializeField] private string _storePurchaseFailTitleTextId;
	[SerializeField] private string _storePurchaseFailMessageTextId;
	
    [SerializeField] private SFXData _purchaseSucess;
	[SerializeField] private PopupController _popupController;
    [SerializeField] private WaitMessagePopupController _waiMessageController;
    [SerializeField] private List<StoreItemRevive> _revivesOfferPacks;
	[SerializeField] private UILabel _amountLabel;
	
	#endregion
	
	public Action EventRevive;
	public Action EventReviveContinue;
	
	/// <summary>
	/// Lives charged by the next revive: 1, then 2, 4, 8 after each successful revive.
	/// </summary>
	private int _currentReviveAmount;
	
	#region Unity Lifecycle

    private void Awake() 
	{
		_currentReviveAmount = 1;
	}
    #endregion

	public void Show()
	{
		gameObject.SetActive(true);
	}
	
	private void OnEnable()
	{
		// Refreshed on every activation so the label shows the cost already doubled by earlier
		// revives.
		_amountLabel.text = _currentReviveAmount.ToString();
		
		if (Singleton<StoreManager>.Instance != null) {
			// Paired with the removal in OnDisable, so a pending purchase only triggers a revive
			// while the popup is active.
			Singleton<StoreManager>.Instance.EventPendingItemBought += OnPendingItemBought;
		}
	}
	
	private void OnDisable()
	{
		if (Singleton<StoreManager>.Instance != null) {
			Singleton<StoreManager>.Instance.EventPendingItemBought -= OnPendingItemBought;
		}
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	#region Event Callbacks

	/// <summary>
	/// Does nothing when RunnerApp is missing; otherwise it either revives or starts buying the
	/// missing lives.
	/// </summary>
	private void OnReviveButton()
	{
        //Player lose is consumming revive, if not enough we return to store
        if (Singleton<RunnerApp>.Instance != null &&
            !ConsumeRevive())
        {
            NotEnoughRevives();
        }
	}
	
	private void OnPendingItemBought(StoreItemData itemData)
    {
        // Retries the revive once a purchase that was still pending finishes.
        OnReviveButton();
    }
	
    private bool ConsumeRevive()
    {
        Debug.Log(Singleton<RunnerApp>.Instance.PlayerProfile.ExtralLifes + " " + _currentReviveAmount);
        // Example: 3 lives at cost 2 leaves 1 life, and the next revive costs 4.
        if (Singleton<RunnerApp>.Instance.PlayerProfile.ExtralLifes >= _currentReviveAmount) //have extra lifes?
        {
            Singleton<RunnerApp>.Instance.PlayerProfile.ExtralLifes -= _currentReviveAmount;
            // Saved before the revive event fires, so the deducted lives persist whatever the
            // listeners do.
            Singleton<RunnerApp>.Instance.SaveGame();
			
			_currentReviveAmount *= 2;
			
			if (Singleton<NinjaAnalyticsManager>.Instance != null) Singleton<NinjaAnalyticsManager>.Instance.ReviveUsed();
			if (EventRevive != null) EventRevive();
            
			return true;
        }

        return false;
    }
	
	private void OnReviveContinueButton()
	{
		if (EventReviveContinue != null) EventReviveContinue();
	}

	#endregion
	
	#region Helper Methods
	
	private void NotEnoughRevives()
	{
		// Example: cost 4 with 1 life gives a shortfall of 3.
		int revivesNeeded = (_currentReviveAmount - Singleton<RunnerApp>.Instance.PlayerProfile.ExtralLifes);
		
		Debug.Log("needed " + revivesNeeded);
		
		int quantity = 1;
		StoreItemRevive pack = FindMinimalPack(revivesNeeded, out quantity);
		
		Debug.Log("pack found " + pack.name + " " + quantity);
		
		BuyItem(pack, quantity);
	}
	
	private StoreItemRevive FindMinimalPack(int revivesNeeded, out int quantity)
	{
		// Sorts the serialized list in place by Amount ascending, so the first match is the
		// smallest pack that is big enough; the list must not be empty.
		_revivesOfferPacks.Sort((StoreItemRevive x, StoreItemRevive y) => { return x.Amount.CompareTo(y.Amount); });
		
		quantity = 1;

		foreach (var pack in _revivesOfferPacks)
		{
			if (pack.Amount >= revivesNeeded)
			{
				return pack;
			}
		}

		StoreItemRevive lastPack = _revivesOfferPacks.Last();
		// No single pack covers the shortfall, so several of the largest are bought; needing 7
		// with a largest pack of 3 gives ceil(7/3) = 3.
		quantity = Mathf.CeilToInt((float)revivesNeeded / (float)lastPack.Amount);

		return lastPack;
	}
	
	private void BuyItem(StoreItemData item, int quantity = 1)
	{
		if (Singleton<StoreManager>.Instance == null) return;
		
		if (Singleton<NinjaAnalyticsManager>.Instance != null) Singleton<NinjaAnalyticsManager>.Instance.TryPurchaseItem("RevivePopup", item);

		if (item.IsIap)
		{
			// Added for each IAP purchase; ShowIapProcessingPopup removes it when processing ends.
			Singleton<StoreManager>.Instance.IapProcessing += this.ShowIapProcessingPopup;
		}
		
		Singleton<StoreManager>.Instance.Buy(item, delegate(StoreManager.BuyResult result, StoreItemData itemData)
			{
				switch (result)
				{
					// Success plays a sound, logs the purchase, then retries the revive so the
					// bought lives are spent.
					case StoreManager.BuyResult.Succeeded:
						if (Singleton<SoundManager>.Instance != null)
						{
							Singleton<SoundManager>.Instance.PlaySoundEffect(_purchaseSucess, 1.0f);
						}
						if (Singleton<NinjaAnalyticsManager>.Instance != null) Singleton<NinjaAnalyticsManager>.Instance.ItemPurchased("RevivePopup", itemData);
						OnReviveButton();
						break;
					case StoreManager.BuyResult.FailedAlreadyOwned:
					case StoreManager.BuyResult.FailedIAPDisabled:
					case StoreManager.BuyResult.FailedIAPError:
					case StoreManager.BuyResult.FailedIAPErrorProductInfo:
						_popupController.ShowPopup(_storePurchaseFailTitleTextId, _storePurchaseFailMessageTextId, _popupController.PopupOkTextId);
						if (Singleton<NinjaAnalyticsManager>.Instance != null) Singleton<NinjaAnalyticsManager>.Instance.PurchasedFail("RevivePopup", itemData, result, Singleton<StoreManager>.Instance.LastIapError);
						break;
					// A cancelled purchase shows no popup and is only logged.
					case StoreManager.BuyResult.FailedIAPCancelled:
						if (Singleton<NinjaAnalyticsManager>.Instance != null) Singleton<NinjaAnalyticsManager>.Instance.PurchaseCancel("Store", itemData);
						break;
				}
			}, quantity);
	}
	
	private void ShowIapProcessingPopup(bool processing)
    {
        // The wait message stays visible for as long as the store reports processing.
        _waiMessageController.gameObject.SetActive(processing);

        if (!processing)
        {
			Singleton<StoreManager>.Instance.IapProcessing -= this.ShowIapProcessingPopup;
		}
    }
	
	#endregion
}
