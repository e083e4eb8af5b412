/*
 * Runs a mystery box screen that opens a given number of boxes one tap at a time. Each open draws
 * a weighted random prize, applies it to the player profile, saves, and raises EventReceiveItem.
 * Update waits for the box animator to head back to Idle before showing the prize. Taps then
 * either reset for the next box or, once Done, hide the screen and raise EventAllCollected.
 */
using UnityEngine;
using System;


public class MisteryBoxUIController : MonoBehaviour
{
	[SerializeField]
	private MisteryBoxPrize[] _prizes;

	[SerializeField]
	private GameObjectToggle _screenFlash;

	[SerializeField]
	private Animator _boxAnimator;

	[SerializeField]
	private GameObject _itemPopAnchor;

	[SerializeField]
	private UILabel _tapToOpenLabel;

	[SerializeField]
	private UILabel _itemNameLabel;

	[SerializeField]
	private string _tapToOpenTextId;

	[SerializeField]
	private string _tapToContinueTextId;

	[SerializeField]
	private UILabel _softCurrencyLabel;

	[SerializeField]
	private SFXData _openSound;

	private BoxState _currentState;
	private bool _canContinue;
	/// <summary>
	/// Boxes left to open. Show sets this before activation, and each open decrements it.
	/// </summary>
	private int _misteryBoxCount;
	public Action<StoreItemData> EventReceiveItem;
	public Action EventAllCollected;

	#region Mistery box prize

	[Serializable]
	public class MisteryBoxPrize
	{
		[SerializeField]
		private StoreItemData _item;

		[SerializeField]
		private GameObject _itemVisual;

		[SerializeField]
		[Range(0f, 1f)]
		private float _chance;

		public StoreItemData Item { get { return _item; } }
		public GameObject Visual { get { return _itemVisual; } }
		/// <summary>
		/// Relative weight of this prize. Weights need not sum to one, because RandomizePrize draws
		/// within their total.
		/// </summary>
		public float Change { get { return _chance; } }
	}

	#endregion






	private enum BoxState
	{
		WaitingToOpen,
		Openning,
		WaitingToClose,
		Done
	}

	private static readonly int OpenParam = Animator.StringToHash("Open");
	private static readonly int IdleState = Animator.StringToHash("Base Layer.Idle");
	
	
	
	
	private void OnEnable()
	{
		_canContinue = false;
		_boxAnimator.SetBool(OpenParam, false);
		UpdateCurrencyIndicator();
		Reset();
	}

	public void Show(int count)
	{
		_misteryBoxCount = count;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		if(EventAllCollected != null)
			EventAllCollected();
	}

	private void OpenBox()
	{
		// Taps in Openning or Done do nothing here, so taps during the opening animation are
		// ignored.
		switch (_currentState)
		{
			case BoxState.WaitingToOpen:
				_misteryBoxCount--;
				SelectPrize();
				_boxAnimator.SetBool(OpenParam, true);
				_itemPopAnchor.animation.Play();
				_currentState = BoxState.Openning;
				if (Singleton<SoundManager>.Instance != null)
					Singleton<SoundManager>.Instance.PlaySoundEffect(_openSound);
				break;
			case BoxState.WaitingToClose:
				_screenFlash.EnableGameObject();
				Reset();
				break;
		}
	}

	private void Reset()
	{
		foreach (Transform item in _itemPopAnchor.transform)
			Destroy(item.gameObject);
		_itemPopAnchor.animation.Rewind();
		_boxAnimator.gameObject.SetActive(true);
		_tapToOpenLabel.text = Localization.Localize(_tapToOpenTextId);
		_itemNameLabel.enabled = false;
		_currentState = BoxState.WaitingToOpen;
	}

	private void SelectPrize()
	{
		MisteryBoxPrize prize = RandomizePrize();
		var vis = (GameObject)Instantiate((UnityEngine.Object)prize.Visual);
		vis.transform.parent = _itemPopAnchor.transform;
		vis.transform.localPosition = Vector3.zero;
		if(Singleton<RunnerApp>.Instance != null)
		{
			_itemNameLabel.text = Localization.Localize(prize.Item.GetTitle(Singleton<RunnerApp>.Instance.PlayerProfile));
			prize.Item.Apply(Singleton<RunnerApp>.Instance.PlayerProfile);
			Singleton<RunnerApp>.Instance.SaveGame();
			// Give the prize to the user here
			if(EventReceiveItem != null)
				EventReceiveItem(prize.Item);
		}
	}

	private MisteryBoxPrize RandomizePrize()
	{
		float chanceArea = 0f;
		foreach (MisteryBoxPrize prize in _prizes)
			chanceArea += prize.Change;

		// With weights 0.5, 0.3 and 0.2, a draw of 0.65 fails the first prize, drops to 0.15, and
		// picks the second.
		float sliceToSelect = UnityEngine.Random.Range(0f, chanceArea);

		foreach (MisteryBoxPrize prize in _prizes)
		{
			if(sliceToSelect < prize.Change)
				return prize;
			sliceToSelect -= prize.Change;
		}

		// Reached only when the draw lands exactly on the total or floating-point leftovers exceed
		// every slice.
		return _prizes[0]; // if not found anything, return the default prize
	}
	
	private void MisteryBoxTap()
	{
		OpenBox();
		// After the last prize is shown, the state is Done and _canContinue is true, so OpenBox
		// does nothing and this tap closes the screen.
		if(_canContinue)
			Hide();
	}

	private void UpdateCurrencyIndicator()
	{
		if(Singleton<RunnerApp>.Instance != null)
			_softCurrencyLabel.text = Singleton<RunnerApp>.Instance.PlayerProfile.SoftCurrency.ToString();
	}

	private void ShowPrizeFeedback()
	{
		// Cool screen flash
		_screenFlash.EnableGameObject();

		// Remove box
		_boxAnimator.gameObject.SetActive(false);

		// Show item info
		_tapToOpenLabel.text = Localization.Localize(_tapToContinueTextId);
		_itemNameLabel.enabled = true;

		// Update currency indicator
		UpdateCurrencyIndicator();

		// Wait for new tap
		if(_misteryBoxCount > 0)
			_currentState = BoxState.WaitingToClose;
		else
		{
			_currentState = BoxState.Done;
			_canContinue = true;
		}
	}

	private void Update()
	{
		// Fires once per open, because clearing the Open flag here stops later frames heading to
		// Idle from matching.
		if (_boxAnimator.GetNextAnimatorStateInfo(0).nameHash == IdleState && _boxAnimator.GetBool(OpenParam))
		{
			_boxAnimator.SetBool(OpenParam, false);
			ShowPrizeFeedback();
		}
	}
}
