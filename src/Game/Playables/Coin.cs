/*
 * Pooled collectible coin that, on interaction, credits currency (doubled when the profile's
 * DoubleCoins flag is set), notifies the mover, plays a collect sound, and hides its visual and
 * collider. Every 30 frames a coin that has moved raycasts around itself and deactivates lower
 * objects on its own layer. MoveToTarget pulls the coin toward a transform over about ten frames,
 * and PoolReset restores its visual, collider and original local position.
 */
using UnityEngine;

public class Coin : MonoBehaviour, IInteractable, IPoolable
{
	
	[SerializeField]
	private SFXData _collectSound;
	
	[SerializeField]
	private bool _usePitchVariation;

	[SerializeField]
	private int _amount = 1;
	
	[SerializeField]
	private int _collecMaxSequence = 20;

	[SerializeField]
	private float _rotationSpeed;
	
	[SerializeField]
	private float _rotationPhase;
	
	[SerializeField]
	private Transform _visualTransform;
	
	private void Start()
	{
		// The starting spin angle depends on world z, so coins placed along a line are offset from
		// one another in their rotation.
		_visualTransform.eulerAngles = new Vector3(0, _visualTransform.position.z * _rotationPhase, 0);
		_movetoTarget = false;
		_transform = transform;
		_lastCheckedPosition = Vector3.zero;
		// A static counter gives each coin a different starting count, spreading the
		// every-30-frames check across frames; coins started first, second and third check on
		// different frames.
		_checkNearCoinsCount = _checkNearCoinsStartCount++;
	}
	
	
	private Transform _transform;
	private Vector3 _lastCheckedPosition;
	private int _checkNearCoinsCount ;
	private static int _checkNearCoinsStartCount = 0;
	
	/// <summary>
	/// Casts down 80 units from 40 above the coin, shifted along world z by the offset, on the
	/// coin's own layer, and deactivates every other hit object positioned lower than this coin.
	/// </summary>
	private void HideNearCoins(float offset)
	{
		const float distance = 40f;
		Vector3 origin = transform.position + Vector3.up * distance + Vector3.forward * offset;
		
		RaycastHit[] hits = Physics.RaycastAll(origin,
		                                       -Vector3.up, 
		                                       distance * 2f, 
		                                       1 << (gameObject.layer ));
		if(hits !=null)
		{
			foreach(RaycastHit hit in hits)
			{
				if(hit.collider != collider)
				{
					if(hit.transform.position.y < transform.position.y)
					hit.collider.gameObject.SetActive(false);
				}	
			}
		}
	}
	
	
	private Transform _targetTransform;	
	private Vector3 _startPosition;
	private bool _movetoTarget;
	private float _moveFactor;
	/// <summary>
	/// Ignored while a move is already running, so the start point and target stay fixed until the
	/// move ends.
	/// </summary>
	public void MoveToTarget(Transform targetTransform)
	{
		if(_movetoTarget)
			return;
		
		_targetTransform = targetTransform;
		_startPosition = transform.position;
		_moveFactor = 0;
		_movetoTarget = true;


		
	}
	
	private void Update()
	{
        // Checks on every 30th frame, and only when the coin has moved since its last check, at
        // its own z and one unit ahead and behind.
        if ((_checkNearCoinsCount++ % 30) == 0)
		{
			if(_transform.position != _lastCheckedPosition)
			{
				HideNearCoins(0);
				HideNearCoins(-1);
				HideNearCoins(1);
				_lastCheckedPosition = _transform.position;
			}
		}

        // The spin is skipped at the lowest quality level.
        if(GfxQualitySettings.Quality > GfxVendorConfig.QualityLevel.Low)
        {
		    _visualTransform.Rotate(new Vector3(0, _rotationSpeed * GameTime.DeltaTime, 0));
        }


		if (_movetoTarget) 
		{
			// The factor grows by 0.1 per frame rather than per second, so the move finishes after
			// 10 frames whatever the frame rate.
			transform.position = Vector3.Slerp(_startPosition, _targetTransform.position, _moveFactor+=0.1f);
			if(_moveFactor >= 1)
				_movetoTarget = false;
		}
	}
	
	/// <summary>
	/// For example, a base amount of 1 yields 2 when the profile's DoubleCoins flag is set; without
	/// a RunnerApp the base amount is returned.
	/// </summary>
	public int Amount {
		get {
			if (Singleton<RunnerApp>.Instance == null) {
				return _amount;
			} else {
				return _amount * (Singleton<RunnerApp>.Instance.PlayerProfile.DoubleCoins ? 2 : 1);
			}
		}
	}
	
	#region IInteractable implementation
	public void Interact(MovementController movementController) {
		
		if (Singleton<RunnerApp>.Instance != null) {
			Singleton<RunnerApp>.Instance.PlayerProfile.SoftCurrency += Amount;
		}
		// Measured before CollectCoin is called, so the delta compares against the timestamp from
		// the previous collection.
		float coinCaptureDelta = Time.time - movementController.GetCoinCollectTimeStamp();
		movementController.CollectCoin(this);
		if (_usePitchVariation) {
			
			// Pitch rises with the sequence: a count of 6 with a maximum of 20 gives (6 - 1) % 20
			// = 5 and pitch 1.25, while a count of 0 gives -1, which falls back to 20 and pitch 2.
			int coinSeqCount = (movementController.GetCoinSequenceCount() - 1) % _collecMaxSequence;
			float coinCaptureCount = _collecMaxSequence;
			if(coinSeqCount >= 0)
				coinCaptureCount = coinSeqCount;
			float pitch = 1f + coinCaptureCount / _collecMaxSequence;
			
			//using the timestamp to define if the sound should be played or not
			if (coinCaptureDelta > 0.03f && Singleton<SoundManager>.Instance != null) {
				Singleton<SoundManager>.Instance.PlaySoundEffect(_collectSound, pitch);
			} 
			
			
		} else if (Singleton<SoundManager>.Instance != null) {
			Singleton<SoundManager>.Instance.PlaySoundEffect(_collectSound);
		}
		
		// Only the visual and collider are switched off; the GameObject stays active so the pool
		// can restore it.
		EnableVisual(false);
		_movetoTarget = false;
		
	}
	#endregion
	
	#region IPoolable implementation
	public GameObjectPool Pool {
		// The pool reference is discarded; coins do not keep one.
		set {}
	}
	
	public void PoolReset(GameObject original) {
		EnableVisual(true);
		_movetoTarget = false;
		// Restores the prefab's local position, undoing any MoveToTarget travel.
		transform.localPosition = original.transform.localPosition;
	}
	#endregion
	
	public void EnableVisual(bool enable) {
		_visualTransform.gameObject.SetActive(enable);
		collider.enabled = enable;
	}
	
}
