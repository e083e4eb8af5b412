/*
 * Defines the base asset for store entries: serialized display text, category, icon, optional
 * preview model, soft-currency and friend requirements, visibility, and an in-app purchase
 * identifier. Subclasses implement Apply to change a PlayerProfile, and may override the
 * profile-aware getters so that cost, text or visibility depend on player state. The nested IapId
 * resolves a per-platform product id and falls back to a default id.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class StoreItemData : ScriptableObject
{
	[SerializeField] private string _title;
	[SerializeField] private string _description;
	[SerializeField] private string _category;
	[SerializeField] private UISprite _icon;
	[SerializeField] private GameObject _previewModel;
	[SerializeField] private int _softCurrencyCost;
	[SerializeField] private int _friendsNeeded;
	[SerializeField] private IapId _iapId;
	[SerializeField] private bool _visible = true;

	public UISprite Icon
	{
		get { return _icon; }
	}

	public IapId IapIdentification
	{
		get { return _iapId; }
	}

	public bool IsIap
	{
		// Converts _iapId through its implicit string operator, so an item counts as an IAP only
		// if the id resolved for the running platform is non-empty.
		get { return !string.IsNullOrEmpty(_iapId); }
	}

	public bool NeedFriends
	{
		get { return _friendsNeeded > 0; }
	}

	public string Category
	{
		get { return _category; }
	}

	public bool Preview
	{
		get { return _previewModel != null; }
	}

	public GameObject PreviewModel
	{
		get { return _previewModel; }
	}

	public abstract bool Apply(PlayerProfile profile);

	public virtual string GetTitle(PlayerProfile profile)
	{
		return _title;
	}

	public virtual string GetDescription(PlayerProfile profile)
	{
		return _description;
	}

	public virtual int GetSoftCurrencyCost(PlayerProfile profile)
	{
		return _softCurrencyCost;
	}

	public virtual int GetFriendsNeeded(PlayerProfile profile)
	{
		return _friendsNeeded;
	}

	public virtual bool GetVisible(PlayerProfile profile)
	{
		return _visible;
	}

	[System.Serializable]
	public class IapId
	{
		[SerializeField] private string _defaultId;
		[SerializeField] private List<PlatformId> _platformIds;

		public string this[RuntimePlatform platform]
		{
			get
			{
				// The first entry whose platform matches is used; with no match, the default id is
				// returned.
				PlatformId platformId = _platformIds.Find(pid => pid.Platform == platform);
				if (platformId != null)
				{
					return platformId.Id;
				}

				return _defaultId;
			}
		}

		public static implicit operator string(IapId id)
		{
			return id[Application.platform];
		}

		[System.Serializable]
		private class PlatformId
		{
			[SerializeField] private RuntimePlatform _platform;
			[SerializeField] private string _id;

			public string Id
			{
				get { return _id; }
			}

			public RuntimePlatform Platform
			{
				get { return _platform; }
			}
		}
	}
}
