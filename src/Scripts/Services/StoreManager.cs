/*
 * Buys one store item and reports a BuyResult through the caller's callback. An item that is
 * already owned, or that needs more friends than the signed-in player has, is refused at once. An
 * in-app item goes through the billing coroutine, and any other item is paid from the profile's
 * soft currency. Every success goes through Deliver, which applies the item once per unit, saves
 * the game and raises BoughtItem. The billing and restore coroutines set a shared processing flag,
 * which IapProcessing reports, and RestorePurchases will not start while that flag is set.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Buys store items: with coins from the profile, or with real money through the billing plug-in.
/// </summary>
public class StoreManager : Singleton<StoreManager>
{
	public enum BuyResult
	{
		Succeeded,
		FailedCostSoftCurrency,
		FailedAlreadyOwned,
		FailedIAPDisabled,
		FailedIAPError,
		FailedIAPErrorProductInfo,
		FailedIAPCancelled,
		FailedFriendsNeeded
	}

	public event Action<StoreItemData> BoughtItem;
	public event Action<StoreItemData> EventPendingItemBought;
	public event Action<bool> IapProcessing;

	[SerializeField] private StoreData _storeData;

	private bool _processing;

	public StoreData StoreData { get { return _storeData; } }

	public string LastIapError { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	public bool IsProcessing()
	{
		return _processing;
	}

	public void Buy(StoreItemData item, Action<BuyResult, StoreItemData> callback, int quantity = 1)
	{
		PlayerProfile profile = Singleton<RunnerApp>.Instance.PlayerProfile;
		if ((item is INonConsumableStoreItem && (item as INonConsumableStoreItem).Owned(profile))
			|| (item is IEquipableStoreItem && (item as IEquipableStoreItem).Owned(profile)))
		{
			callback(BuyResult.FailedAlreadyOwned, item);
			return;
		}
		// FriendsCount is 0 unless the social manager exists, is authenticated and has a profile.
		// A signed-out player therefore fails any item whose needed count is above zero.
		if (item.NeedFriends && FriendsCount() < item.GetFriendsNeeded(profile))
		{
			callback(BuyResult.FailedFriendsNeeded, item);
			return;
		}
		if (item.IsIap)
		{
			StartCoroutine(BuyIap(item, callback, quantity));
			return;
		}
		// The unit cost is multiplied by quantity. For example, 50 × 3 = 150 against a balance of
		// 120 gives FailedCostSoftCurrency, and nothing is deducted.
		int cost = item.GetSoftCurrencyCost(profile) * quantity;
		if (cost > profile.SoftCurrency)
		{
			callback(BuyResult.FailedCostSoftCurrency, item);
			return;
		}
		profile.SoftCurrency -= cost;
		Deliver(item, quantity);
		callback(BuyResult.Succeeded, item);
	}

	private IEnumerator BuyIap(StoreItemData item, Action<BuyResult, StoreItemData> callback, int quantity)
	{
		SetProcessing(true);
		// Waits one frame after raising IapProcessing(true) before calling Billing.
		yield return null;
		bool paid = false;
		Billing.Purchase(item.IapIdentification, (success, error) =>
		{
			paid = success;
			LastIapError = error;
		});
		SetProcessing(false);
		if (!paid)
		{
			// Only the error text "cancelled" maps to FailedIAPCancelled. Any other error,
			// including null, maps to FailedIAPError.
			callback(LastIapError == "cancelled" ? BuyResult.FailedIAPCancelled : BuyResult.FailedIAPError, item);
			yield break;
		}
		Deliver(item, quantity);
		callback(BuyResult.Succeeded, item);
	}

	private void Deliver(StoreItemData item, int quantity)
	{
		PlayerProfile profile = Singleton<RunnerApp>.Instance.PlayerProfile;
		for (int i = 0; i < quantity; i++)
			item.Apply(profile);
		Singleton<RunnerApp>.Instance.SaveGame();
		if (BoughtItem != null)
			BoughtItem(item);
	}

	/// <summary>
	/// Asks the store for the purchases already paid; gives them again, then calls back with the success.
	/// </summary>
	public bool RestorePurchases(Action<bool> callback)
	{
		// Returns false without ever calling the callback while a purchase or restore coroutine is
		// running.
		if (_processing)
			return false;
		StartCoroutine(Restore(callback));
		return true;
	}

	private IEnumerator Restore(Action<bool> callback)
	{
		SetProcessing(true);
		yield return null;
		string[] productIds = null;
		Billing.RestoreCompletedTransactions(ids => productIds = ids);
		// An item is delivered only if it is an in-app, non-consumable item whose
		// IapIdentification appears in the restored ids. Each such item is delivered once, and
		// EventPendingItemBought fires after BoughtItem.
		foreach (StoreCategory category in _storeData.Categories)
			foreach (StoreItemData item in category.Items)
				if (item.IsIap && item is INonConsumableStoreItem && Array.IndexOf(productIds, (string)item.IapIdentification) >= 0)
				{
					Deliver(item, 1);
					if (EventPendingItemBought != null)
						EventPendingItemBought(item);
				}
		SetProcessing(false);
		// Success means the store gave back an id list, even an empty one.
		callback(productIds != null);
	}

	private void SetProcessing(bool processing)
	{
		_processing = processing;
		if (IapProcessing != null)
			IapProcessing(processing);
	}

	private static int FriendsCount()
	{
		RunnerSocialManager social = Singleton<RunnerSocialManager>.Instance;
		return social != null && social.IsAuthenticated() && social.PlayerProfile != null ? social.PlayerProfile.Friends.Count : 0;
	}
}
