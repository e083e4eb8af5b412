/*
 * Drives a lane-based runner character through a CharacterController. Each Update runs UpdateLogic
 * (score, landing, falling, slowdown recovery, life regeneration, pass-through end), then consumes
 * the gesture and tap flags set by the input handlers, then advances strafing, sliding and the
 * final move. Contacts from the controller or from moving obstacles go through CheckCollision,
 * which slows the runner, takes lives, pushes it back to a lane or calls Die. Fly and play-again
 * modes both set the pass-through flag, so UpdateMovement writes the transform directly instead of
 * colliding. Other components subscribe to the many Action fields to play animations and feedback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake reads this controller and keeps its original height and center, which RestoreColision puts
/// back after a slide.
/// </summary>
[RequireComponent (typeof (CharacterController))]
public class MovementController : MonoBehaviour 
{
	#region Delegates
	/// <summary>
	/// ReviveInvencible uses only the z of the returned position and keeps the runner's own y.
	/// </summary>
	public delegate Vector3 RetriveEmptyChunkPositionDelegate();
	#endregion

	#region Events
	/// <summary>
	/// Receives the score gained in one UpdateDistance call, not the running total.
	/// </summary>
	public event Action<float> EventScore;
	/// <summary>
	/// Arguments are the profile's base multiplier, then this run's multiplier.
	/// </summary>
	public event Action<float,float> ScoreMultiplierChanged;
	/// <summary>
	/// Raised after the runner has been moved to its revive position, with that position.
	/// </summary>
	public event Action<Vector3> EventRevive;
	#endregion

	#region PublicVars
	public Action<RunnerEnums.Direction, bool> EventStrafeStart;
	public Action<bool> EventStrafeFinish;
	public Action<float, bool> EventSlideStart;
	public Action<bool, float> EventJump;
	public Action EventSlideFinish;
	public Action EventLand;
	public Action EventRunStart;
	public Action EventFalling;
	public Action EventThrowing;
	public Action<float> EventSpeedChange;
	public Action EventFlyStart;
	public Action EventFlyEnd;

	/// <summary>
	/// The int argument in these notifications is the life count at the time of the event.
	/// </summary>
	public Action<RunnerEnums.Direction, int> EventIgnoreSideColision;
	public Action<RunnerEnums.Direction, int> EventBackTolane;
	public Action<int> EventIgnoreFrontColision;
	public Action<int, GameObject, RunnerEnums.BodyPart> EventFrontCollision;
	public Action<int> EventLifeChanged;
	public Action<int> EventCollectCoin;
	public Action EventLookBehind;

	//Description: This delegate is used to retrieve the position of the next empty chunk of track
	public RetriveEmptyChunkPositionDelegate EventRetriveEmptyChunkPosition;
	public Action EventPlayAgainChunkStart;
	public Action EventPlayAgainChunkEnd;

	public Transform PowerUpFeedbackParent { get { return _powerUpFeedbackParent; } }
	public Transform PowerUpFXParent {get {return _powerUpFXParent;}}

	#endregion

	#region Properties
	/// <summary>
	/// Fraction of the way from the scaled base max speed to _maxSpeedLimit. With defaults 24 and
	/// 30 and multiplier 1, a speed of 27 gives (27-24)/(30-24)=0.5. Speeds under 24 give a
	/// negative value. Returns 1 when the base max equals the limit.
	/// </summary>
	public float SpeedFactor
	{
		get
		{
			if(_maxSpeed == _maxSpeedLimit)
			{
				return 1;
			}
			return (_currentSpeed - _maxSpeed * MaxSpeedMultiplier) / (_maxSpeedLimit - _maxSpeed * MaxSpeedMultiplier);
		}
	}
	/// <summary>
	/// Current speed over the scaled base max, e.g. 12/24 = 0.5; ChangeStrafeSpeed scales strafing
	/// by it.
	/// </summary>
	public float SpeedMultiplier
	{
		get
		{
			return _currentSpeed / (_maxSpeed * MaxSpeedMultiplier);
		}
	}
	public float MaxSpeedMultiplier{get;set;}
	public int CurrentTrack { get { return _currentTrackIndex; } }
	public float CurrentSpeed { get { return _currentSpeed; } }

	public float MaxSpeedLimit { get { return _maxSpeedLimit; } }
	/// <summary>
	/// The getter returns the larger of the current cap and the scaled base max. The setter clamps
	/// to _maxSpeedLimit and sets _speedChanged, so the next UpdateLogic rescales strafing and
	/// raises EventSpeedChange. UpdateMovement clamps against _currentMaxSpeed.
	/// </summary>
	public float MaxSpeed
	{ 
		get
		{
			return Mathf.Max(_currentMaxSpeed,_maxSpeed * MaxSpeedMultiplier);  
		}
		set
		{
			_currentMaxSpeed = Mathf.Min(value,_maxSpeedLimit);
			_speedChanged = true;
		}
	}
	/// <summary>
	/// Measured from the z that Init recorded. It drives scoring and gates taps in HandleTap.
	/// </summary>
	public float TravelledDistance { get { return transform.position.z - _characterInitialDistance; } }
	public float Score { get { return _score; } }
	public float ScoreMultiplier
	{
		get
		{
			return _scoreMultiplier;
		}
		set
		{
			// Clamped so the run multiplier never drops below 1.
			_scoreMultiplier = Mathf.Clamp(value,1,int.MaxValue);

			if(ScoreMultiplierChanged != null)
			{
				// Falls back to 1 when no RunnerApp singleton exists, as UpdateDistance does.
				float baseMultiplier = Singleton<RunnerApp>.Instance != null ? Singleton<RunnerApp>.Instance.PlayerProfile.ScoreMultiplier : 1;
				ScoreMultiplierChanged(baseMultiplier,_scoreMultiplier);
			}
		}
	}
	public int Lifes { get { return _lifes; } }
	public int MaxLifes { get { return _maxLifes; } }
	public float JumpSpeed { get { return _jumpSpeed + _extraJumpSpeed; } }
	public float ExtraJumpSpeed { get { return _extraJumpSpeed; } set { _extraJumpSpeed = value; } }
	public float Gravity {get {return _gravity;}}
	public int MaxJumps {get {return _currentMaxjumps;} set {_currentMaxjumps = value;}}
	public bool AutoMaxSpeed {get;set;}
	public bool Invencible {get;set;}
	public int CollectedMisteryBoxes {get;set;}
	public bool PassThruEnabled { get { return _passThru; } }
	public float TrackDistance { get { return _trackDistance; } }
	/// <summary>
	/// Lanes sit symmetrically around x = 0 with indices from -MaxTrackIndex to +MaxTrackIndex.
	/// Three tracks give -1..1, and integer division gives the same range for four.
	/// </summary>
	public int MaxTrackIndex { get { return (_trackCount - 1) / 2; } }
	public int TrackCount { get { return _trackCount; } }
	#endregion

	#region PrivateVars
	[SerializeField]
	private InputController _inputController;
	[SerializeField]
	private ProjectileThrower _projectileThrower;
	[SerializeField]
	private bool _forcePassThru;
	#region Movement
	[SerializeField]
	private float _acceleration = 0.5f;
	[SerializeField]
	private float _maxSpeed = 24;
	[SerializeField]
	private float _maxSpeedLimit = 30;
	[SerializeField]
	private float _initialSpeed = 10;
	[SerializeField]
	private float _jumpSpeed = 9.0f;
	[SerializeField]
	private float _gravity = 20f;
	[SerializeField]
	private float _jumpBufferTime = 0.5f;
	[SerializeField]
	private float _skyDistance = 20;
	/// <summary>
	/// Slide raises this to 10, so a slide started in the air drops the runner quickly.
	/// </summary>
	private float _gravityMultiplier = 1f;
	[SerializeField]
	private float _collisionSideRadiusTolerance = 2f;
	[SerializeField]
	private float _collisionFrontRadiusTolerance = 1f;
	[SerializeField]
	private float _collisionJumpTolerance = 0.8f;
	[SerializeField]
	private float _slowdownAcceleration = 20;
	[SerializeField]
	private float _slowdownSpeedFactor = 0.5f;
	[SerializeField]
	private float _slideTime = 1;

	[SerializeField]
	private float _maxStrafeSpeed = 10;
	[SerializeField]
	private float _strafeAcceleration = 1.01f;
	[SerializeField]
	private float _strafeSlowingDistance = 0.1f;
	[SerializeField]
	private float _trackDistance = 3;
	[SerializeField]
	private int _trackCount = 3;

	[SerializeField]
	private UnityEngine.Transform _collectPowerUpEffect;
	[SerializeField]
	private UnityEngine.Transform _collectCoinEffect;
	[SerializeField]
	private ParticleSystem _invencibleSpawnEffect;
	[SerializeField]
	private Transform _powerUpFeedbackParent;
	[SerializeField]
	private Transform _powerUpFXParent;

	[SerializeField]
	AnimationCurve _autoMaxSpeedCurve;
	#endregion

	#region Lifes
	[SerializeField]
	private int _initialLifes = 3;
	[SerializeField]
	private int _maxLifes = 3;
	[SerializeField]
	private bool _regenerateLifes = true;
	[SerializeField]
	private float _timeToRegenerate = 10;
	#endregion

	#region MultiJump
	[SerializeField]
	private int _maxJumps = 1;
	#endregion

	#region Animations
	[SerializeField]
	private float _lookBehindTime = 0.5f;
	#endregion

	#region Fly
	[SerializeField]
	private float _flyingSpeedMultiplier = 5;
	#endregion

	#region Play Again Chunk
	[SerializeField]
	private float _playAgainDistance = 40;
	[SerializeField]
	AnimationCurve _playAgainChunkCurve;
	#endregion

	private CharacterController _controller;
	#region Input
	private bool _gestureDetected;
	private bool _tapDetected;
	private RunnerEnums.Direction _gestureDirection;
	#endregion

	private bool _isJumping;
	private bool _isGrounded;

	private bool _isStrafing;
	private bool _isSliding;
	private bool _runStarted;
	private bool _isSlowingDown;
	private bool _isfalling;

	private float _strafeSpeed;
	private float _currentMaxStrafeSpeed;
	private float _currentStrafeAcceleration;


	private float _currentAcceleration;
	private float _currentSpeed;
	private float _currentJumpSpeed;
	private float _extraJumpSpeed;
	private float _slowdownTargetSpeed;
	private float _currentMaxSpeed;
	/// <summary>
	/// While set, UpdateMovement moves the transform directly with no vertical motion and no
	/// collision callbacks from Move.
	/// </summary>
	private bool _passThru;
	private float _currentTrackPosition;
	private float _trackTargetPosition;
	private int _currentTrackIndex;
	private Vector3 _strafeDirection;

	private float _slideStartTime;
	private Vector3 _characterCenter;
	private float _characterHeight;
	private float _characterInitialDistance;

	private bool _disableInput;
	private bool _fallingStarted;
	private float _fallingStartTime;
	private int _lifes;
	private float _regenerationTime;
	private GameObject _passThruObject;

	/// <summary>
	/// Time of an Up gesture that could not jump. If the runner lands within _jumpBufferTime of it,
	/// UpdateLogic performs the jump.
	/// </summary>
	private float _lastJumpGestureTime;
	private float _lastGroundContactTime;
	/// <summary>
	/// The obstacle most recently reported, so repeated contacts with it during one slowdown notify
	/// only once. It is cleared when the slowdown finishes.
	/// </summary>
	private GameObject _lastGameObject;
	private int _coinSequenceCount;
	private float _coinCollectTimeStamp;
	private float _lastCointPosition;
	private int _jumpCount;
	private bool _speedChanged;
	private int _currentMaxjumps;

	private float _score;
	private float _scoreMultiplier;
	private float _lastComputedDistance;

	private bool _flyMode;
	private float _lastFlyMaxSpeed;

	private float _autoMaxSpeedTime;

	private bool _playAgainChunkMode;
	private Vector3 _playAgainTargetPosition;
	private float _playAgainCurveTime;
	#endregion

	/// <summary>
	/// Subscribes to input and to profile multiplier changes, then Init. Init needs the cached
	/// controller state and the start z.
	/// </summary>
	private void Awake () 
	{
		_controller = GetComponent<CharacterController> ();
		_characterCenter = _controller.center;
		_characterHeight = _controller.height;
		
		_inputController.EventHandleGesture += HandleGesture;
		_inputController.EventHandleTap += HandleTap;

		if(Singleton<RunnerApp>.Instance != null)
		{
			Singleton<RunnerApp>.Instance.PlayerProfile.EventMultiplierChanged += OnBaseScoreMultiplierChanged;
		}

		Init();
	}

	/// <summary>
	/// Removes the profile subscription added in Awake, so the singleton stops calling into this
	/// destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if(Singleton<RunnerApp>.Instance != null)
		{
			Singleton<RunnerApp>.Instance.PlayerProfile.EventMultiplierChanged -= OnBaseScoreMultiplierChanged;
		}
	}
	
	/// <summary>
	/// Resets all per-run state. The z snapshot here becomes the zero point of TravelledDistance.
	/// Lives are refilled after StopMovement.
	/// </summary>
	private void Init()
	{
		_isSliding = false;
		_isStrafing = false;
		_gravityMultiplier = 1f;
		_tapDetected = false;
		_gestureDetected = false;
		_passThru = _forcePassThru;
		_currentMaxSpeed = _maxSpeed;
		_disableInput = false;
		_speedChanged = false;
		_currentMaxStrafeSpeed = _maxStrafeSpeed;
		_currentStrafeAcceleration = _strafeAcceleration;
		_currentMaxjumps = _maxJumps;
		_score = 0;
		_scoreMultiplier = 1;
		_regenerationTime = 0;
		MaxSpeedMultiplier = 1;
		_characterInitialDistance = transform.position.z;
		StopMovement();
		_lifes = _initialLifes;
	}

	/// <summary>
	/// Clearing both flags discards input that arrived before the change, so nothing queued fires
	/// when input comes back.
	/// </summary>
	public void DisableInput(bool disable)
	{
		_disableInput = disable;
		_tapDetected = false;
		_gestureDetected = false;
	}

	/// <summary>
	/// Logic runs before input, so landing and buffered jumps use last frame's _isGrounded. Input
	/// runs before UpdateStrafe, so a new strafe moves this same frame. UpdateMovement comes last
	/// and applies all speeds.
	/// </summary>
	private void Update()
	{
		UpdateLogic();

		if(!_disableInput)
		{
			ProcessInput();
		}

		UpdateStrafe();
		UpdateSlide();
		UpdateMovement();
	}
	
	/// <summary>
	/// A coin less than 3.5 units along z after the previous one extends the sequence, and
	/// otherwise it restarts at 1. Coins at z 100 then 103 give 2; one at 110 next gives 1.
	/// </summary>
	public void CollectCoin(Coin coin)
	{
		float dist = coin.transform.position.z - _lastCointPosition;
		_coinCollectTimeStamp = Time.time;
		if(dist < 3.5f)
		{
			_coinSequenceCount ++;
		}
		else
		{
			_coinSequenceCount = 1;
		}
		_lastCointPosition = coin.transform.position.z;
		
		// Gives the feedback a random roll. Stopping the animation first makes rapid pickups
		// replay it from the start.
		_collectCoinEffect.eulerAngles = new Vector3(0,0,UnityEngine.Random.Range(0f,180f));
		_collectCoinEffect.gameObject.animation.Stop();
		_collectCoinEffect.gameObject.animation.Play(_flyMode ? "CoinFeedbackFly" : "CoinFeedback");
		
		if(EventCollectCoin != null)
		{
			EventCollectCoin(coin.Amount);
		}
	}
	
	public int GetCoinSequenceCount()
	{
		return _coinSequenceCount;
	}
	
	public float GetCoinCollectTimeStamp()
	{
		return _coinCollectTimeStamp;
	}
	
	/// <summary>
	/// Raises EventLookBehind, waits _lookBehindTime seconds, then starts the run.
	/// </summary>
	private IEnumerator StartMovementCoroutine()
	{
		if(EventLookBehind != null)
		{
			EventLookBehind();
		}
		yield return new WaitForSeconds(_lookBehindTime);
		StartMovementInternal();
	}
	
	public void StartMovement()
	{
		StartCoroutine(StartMovementCoroutine());
	}
	
	/// <summary>
	/// The _runStarted guard makes EventRunStart fire only when a run actually begins.
	/// </summary>
	public void StartMovementInternal()
	{
		if(!_runStarted)
		{
			StartMovementInitial();
			if(EventRunStart != null)
			{
				EventRunStart();
			}
		}
	}
	
	/// <summary>
	/// Leaves jump state, track index and lives untouched.
	/// </summary>
	private void StopMovement()
	{
		_runStarted = false;
		_currentSpeed = 0;
		_strafeSpeed = 0;
		_currentAcceleration = 0;
		_isSliding = false;
		_isStrafing = false;
		_isSlowingDown = false;
	}
	
	/// <summary>
	/// When Invencible, the runner is relocated and refilled instead of dying. Otherwise
	/// subtracting _maxLifes drops lives to 0. The radius is halved while running, and Revive
	/// doubles it back.
	/// </summary>
	private void Die()
	{
		if(Invencible)
		{
			ReviveInvencible();
			return;
		}
		
		DecrementLife(_maxLifes);
		if(_runStarted)
		{
			_controller.radius = _controller.radius * 0.5f;
		}
		StopMovement();
		DisableInput(true);
	}
	
	/// <summary>
	/// Starts at _initialSpeed with the base acceleration. It also drops any gesture or tap queued
	/// while stopped.
	/// </summary>
	private void StartMovementInitial()
	{
		if(!_runStarted)
		{
			_runStarted = true;
			_currentSpeed = _initialSpeed;
			_strafeSpeed = 0;
			_currentAcceleration = _acceleration;
			_currentJumpSpeed = 0;
			_tapDetected = false;
			_gestureDetected = false;
		}
	}
	
	/// <summary>
	/// Restarts motion, relocates and refills lives through ReviveInvencible, snaps x to the target
	/// lane and re-enables input. It also restores the radius that Die halved.
	/// </summary>
	public void Revive()
	{
		StartMovementInitial();
		ReviveInvencible();
		transform.position = new Vector3(_trackTargetPosition,transform.position.y,transform.position.z);
		DisableInput(false);
		_controller.radius = _controller.radius * 2f;
	}
	
	/// <summary>
	/// With a provider, z jumps to the empty chunk and x is kept unless center is set. Resetting
	/// _lastComputedDistance keeps that jump from being scored. Without a provider the runner moves
	/// 10 units forward instead.
	/// </summary>
	private void ReviveInvencible(bool center = false)
	{
		if(EventRetriveEmptyChunkPosition != null)
		{
			_controller.gameObject.transform.position = new Vector3(center ? 0 : _controller.gameObject.transform.position.x,
			                                                        _controller.gameObject.transform.position.y,EventRetriveEmptyChunkPosition().z);
			if(_invencibleSpawnEffect != null)
			{
				_invencibleSpawnEffect.Play(true);
			}

			_lastComputedDistance = TravelledDistance;
		}
		else
		{
			_controller.gameObject.transform.position = _controller.gameObject.transform.position + new Vector3(0,0,10);
		}
		
		IncrementLife(_maxLifes);
		
		if(EventRevive != null)
		{
			EventRevive(transform.position);
		}
	}

	#region Play Again Chunk
	/// <summary>
	/// The target is 40 units back by default, at ground height 0.01 on the same x. Pass-through
	/// with input disabled makes UpdateMovement hand each frame to UpdatePlayAgainChunk until the
	/// curve ends. Jump and slide are stopped first.
	/// </summary>
	public void PlayAgainChunk()
	{
		if(!_playAgainChunkMode)
		{
			_playAgainTargetPosition = _controller.gameObject.transform.position;
			_playAgainTargetPosition.y = 0.01f;
			_playAgainTargetPosition.z -= _playAgainDistance;
			_playAgainCurveTime = 0;
			_playAgainChunkMode = true;
			_passThru = true;
			DisableInput(true);
			StopJump();
			StopSlide();

			if(EventPlayAgainChunkStart != null)
			{
				EventPlayAgainChunkStart();
			}
		}
	}
	#endregion

	#region Lifes
	/// <summary>
	/// Does nothing at 0 and floors at 0, so 2 lives minus 3 gives 0. Any loss restarts the
	/// regeneration timer.
	/// </summary>
	public void DecrementLife(int amount = 1)
	{
		if(_lifes > 0)
		{
			_lifes = Mathf.Max(_lifes-amount,0);
			_regenerationTime = 0;
			if(EventLifeChanged != null)
			{
				EventLifeChanged(_lifes);
			}
		}
	}
	
	/// <summary>
	/// Does nothing when full and caps at _maxLifes. It also restarts the regeneration timer.
	/// </summary>
	public void IncrementLife(int amount = 1)
	{
		if(_lifes < _maxLifes)
		{
			_lifes = Mathf.Min(_lifes+amount,_maxLifes);
			_regenerationTime = 0;
			if(EventLifeChanged != null)
			{
				EventLifeChanged(_lifes);
			}
		}
	}

	/// <summary>
	/// Accumulates scaled frame time only while running below max lives. Once it passes
	/// _timeToRegenerate (10 s by default), one life is added and IncrementLife resets the timer.
	/// </summary>
	private void CheckLifeRegeneration()
	{
		if(_runStarted && _regenerateLifes && _lifes < _maxLifes)
		{
			_regenerationTime += GameTime.DeltaTime;
			if(_regenerationTime > _timeToRegenerate)
			{
				IncrementLife(1);
			}
		}		
	}
	private bool isLifeEmpty()
	{
		return _lifes == 0;
	}
	#endregion

	#region Collision
	/// <summary>
	/// Runs at most once per slowdown and is skipped with no lives left. The negative acceleration
	/// holds until speed reaches the target, when UpdateLogic restores it. The target is the larger
	/// of _initialSpeed and half the speed: 24 gives 12, and 16 gives 10 with defaults. It costs
	/// one life.
	/// </summary>
	public void Slowdown()
	{
		if(!_isSlowingDown && !isLifeEmpty())
		{
			_currentAcceleration = -_slowdownAcceleration;
			_isSlowingDown = true;
			_slowdownTargetSpeed = System.Math.Max(_initialSpeed,_currentSpeed * _slowdownSpeedFactor);
			DecrementLife(1);
		}
	}

	/// <summary>
	/// Enables pass-through until CheckPassThruEnd sees the runner past the object. The
	/// notification is suppressed when lives are empty and Invencible is set, and empty lives also
	/// lead to Die.
	/// </summary>
	public void PassThru(GameObject gameObject)
	{
		if(_runStarted && !_passThru)
		{
			_passThruObject = gameObject;
			bool showInvencibleAnim = isLifeEmpty() && Invencible ? true : false;
			if(EventIgnoreFrontColision != null && !showInvencibleAnim)
			{
				EventIgnoreFrontColision(_lifes);
			}
			if(isLifeEmpty())
			{
				Die();
			}
			
			DisableInput(true);
			_passThru = true;
		}
	}
	
	/// <summary>
	/// Distance from the runner's z to the object's far z face. Pass-through ends once the runner
	/// is more than one radius beyond it: a face at 50 with radius 0.5 ends past 50.5.
	/// </summary>
	private void CheckPassThruEnd()
	{
		if(_passThru && _passThruObject != null)
		{
			float distance = _passThruObject.collider.bounds.center.z + _passThruObject.collider.bounds.extents.z - transform.position.z;
			if(distance < -_controller.radius)
			{
				_passThru = false;
				_passThruObject = null;
				DisableInput(false);
			}
		}
	}
	#endregion

	private void HandleGesture(Gesture.GestureData data)
	{
		_gestureDetected = true;
		_gestureDirection = data.direction;
	}
	
	/// <summary>
	/// Taps are ignored until the runner has moved forward from its start z.
	/// </summary>
	private void HandleTap(Vector2 position)
	{
		if(TravelledDistance > 0)
		{
			_tapDetected = true;
		}
	}
	
	//Description: Jump
	public void Jump(bool forced,bool special, float extraSpeed = 0f)
	{
		if((!forced && _isJumping) || _flyMode)
		{
			return;
		}
		
		StopSlide();
		_currentJumpSpeed = _jumpSpeed + _extraJumpSpeed + extraSpeed;
		_isGrounded = false;
		_isJumping = true;
		_isfalling = false;
		_fallingStarted = false;
		
		if(forced && EventLand != null)
		{
			EventLand();
		}
		
		if(EventJump != null)
		{
			EventJump(special,extraSpeed);
		}
	}
	
	/// <summary>
	/// Also resets the air-jump counter used by ProcessInput.
	/// </summary>
	private void StopJump()
	{
		_isJumping = false;
		_gravityMultiplier = 1f;
		_currentJumpSpeed = 0;
		_isfalling = false;
		_fallingStarted = false;
		_jumpCount = 0;
	}
	
	//Description: Strafe
	private void StrafeEnd()
	{
		if(_isStrafing)
		{
			_isStrafing = false;
			_strafeSpeed = 0;
			_strafeDirection = Vector3.zero;
			transform.position = new Vector3(_trackTargetPosition,transform.position.y,transform.position.z);
			if(EventStrafeFinish != null)
			{
				EventStrafeFinish(_isGrounded);
			}
		}
	}
	
	/// <summary>
	/// With three tracks, asking for Right from index 1 gives 2, which exceeds 1, so it returns
	/// false.
	/// </summary>
	private bool CanStrafe(RunnerEnums.Direction direction)
	{
		int newTrackIndex = direction == RunnerEnums.Direction.Left ? _currentTrackIndex - 1 : _currentTrackIndex + 1;
		return Mathf.Abs(newTrackIndex) <= MaxTrackIndex;
	}
	
	public void StrafeLeft()
	{
		if(CanStrafe(RunnerEnums.Direction.Left))
		{
			// The index is decremented before the multiply, so from index 0 with distance 3 the
			// target is -3. Calling this mid-strafe retargets the current strafe.
			_trackTargetPosition = --_currentTrackIndex * _trackDistance;
			_strafeDirection = -transform.right;
			_isStrafing = true;
			if(EventStrafeStart != null)
			{
				EventStrafeStart(RunnerEnums.Direction.Left,_isGrounded);
			}
		}
	}
	
	public void StrafeRight()
	{
		if(CanStrafe(RunnerEnums.Direction.Right))
		{
			_trackTargetPosition = ++_currentTrackIndex * _trackDistance;
			_strafeDirection = transform.right;
			_isStrafing = true;
			if(EventStrafeStart != null)
			{
				EventStrafeStart(RunnerEnums.Direction.Right,_isGrounded);
			}
		}
	}
	
	//Description: Slide
	public void Slide()
	{
		if(_isSliding || _flyMode)
		{
			return;
		}
		_isSliding = true;
		_slideStartTime = Time.time;
		SqueezeColision();
		_gravityMultiplier = 10f;
		if(EventSlideStart != null)
		{
			EventSlideStart(_slideTime,_isGrounded);
		}
	}
	
	/// <summary>
	/// Casts up from the collider center for height+1 against the player mask. If something is
	/// overhead, Slide returns at once because _isSliding is still true. The slide then stays
	/// active, and UpdateSlide retries every frame until the space is clear.
	/// </summary>
	private void StopSlide()
	{
		if(_isSliding)
		{
			RaycastHit hit;
			if(Physics.Raycast(_controller.collider.bounds.center,
			                  Vector3.up,
			                  out hit,
			                  _controller.height + 1f,
			                  RunnerUtil.PlayerCollisionMask))
			{
				Slide();
			}
			else
			{
				_isSliding = false;
				_gravityMultiplier = 1f;
				_currentJumpSpeed = 0;
				RestoreColision();
				if(EventSlideFinish != null)
				{
					EventSlideFinish();
				}
			}
		}
	}
	
	/// <summary>
	/// Height drops to 55%, and the center is lowered by half the lost height so the bottom stays
	/// put. Height 2 with center y 1 becomes height 1.1 with center 0.55, keeping the bottom at 0.
	/// </summary>
	private void SqueezeColision()
	{
		float heigthPercentage = 0.55f;
		float newHeight = _characterHeight * heigthPercentage;
		_controller.height = newHeight;
		Vector3 newCenter = _controller.center;
		newCenter.y = _characterCenter.y - (_characterHeight - newHeight)/2.0f;
		_controller.center = newCenter;
	}
	
	private void RestoreColision()
	{
		_controller.height = _characterHeight;
		_controller.center = _characterCenter;
	}
	
	/// <summary>
	/// Returns true when the object has an IInteractable. That object handles the contact itself,
	/// and the callers skip collision logic.
	/// </summary>
	private bool ProcessObjectInteration(GameObject other)
	{
		IInteractable interactable = other.GetComponent(typeof(IInteractable)) as IInteractable;
		if(interactable != null)
		{
			interactable.Interact(this);
			return true;
		}
		return false;
	}
	
	private void OnTriggerEnter(Collider other)
	{
		ProcessObjectInteration(other.gameObject);
	}
	
	/// <summary>
	/// Skipped during pass-through. It uses the first contact and passes its negated normal as the
	/// hit normal.
	/// </summary>
	public void MoveableHit(Collider moveable, Collision collisionInfo)
	{
		if(_passThru)
		{
			return;
		}
		
		if(ProcessObjectInteration(moveable.gameObject))
		{
			return;
		}
		
		CheckCollision(-collisionInfo.contacts[0].normal,collisionInfo.contacts[0].point,moveable,moveable.gameObject);
	}
	
	/// <summary>
	/// Only side contacts count, so floor and ceiling hits return here. Interaction is checked
	/// before pass-through, so pickups still work while passing through.
	/// </summary>
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if((_controller.collisionFlags & CollisionFlags.Sides) == 0)
		{
			return;
		}
		
		if(ProcessObjectInteration(hit.gameObject))
		{
			return;
		}

		if(_passThru)
		{
			return;
		}
		
		CheckCollision(hit.normal,hit.point,hit.collider,hit.gameObject);
	}
	
	private void CheckCollision(Vector3 hitNormal,Vector3 hitPoint,Collider hitCollider,GameObject hitGameObject)
	{
		// True when the normal is nearly perpendicular to forward (|dot| < 0.1) and not pointing
		// up, i.e. a side contact.
		bool forwardCollision = (Mathf.Abs(Vector3.Dot(transform.forward,hitNormal)) < 0.1f && hitNormal.y < 0.01f) ? true : false;
		bool play = false;
		bool isJumping = false;
		bool showinvencibility = (_lifes <= 1 && Invencible) ? true : false;
		if(forwardCollision)
		{
			// A side contact within radius × side tolerance of the obstacle's far z face counts as
			// a graze. With radius 0.5 and tolerance 2, that is within 1 unit.
			float checkDistance = _controller.radius * _collisionSideRadiusTolerance;
			float distance = hitCollider.bounds.center.z + hitCollider.bounds.extents.z - hitPoint.z;
			play = distance < checkDistance;
		}
		else if(_isStrafing)
		{
			// While strafing, a contact within radius × front tolerance of either x edge counts as
			// a graze.
			float checkDistance = _controller.radius * _collisionFrontRadiusTolerance;
			float distanceX = Mathf.Abs(hitCollider.bounds.max.x - hitPoint.x);
			float distanceX2 = Mathf.Abs(hitCollider.bounds.min.x - hitPoint.x);
			play = distanceX < checkDistance || distanceX2 < checkDistance;
		}
		else if(_isJumping)
		{
			// While jumping, a contact less than _collisionJumpTolerance above the runner's
			// position counts as a graze.
			float distance = hitPoint.y - transform.position.y;
			play = distance < _collisionJumpTolerance;
			isJumping = true;
		}
		if(forwardCollision)
		{
			if(play)
			{
				// A graze slows the runner, and each obstacle is reported once. The sign of
				// right·normal picks the side.
				Slowdown();
				if(_lastGameObject != hitGameObject)
				{
					if(Vector3.Dot(transform.right,hitNormal) > 0)
					{
						if(EventIgnoreSideColision != null && !showinvencibility)
						{
							EventIgnoreSideColision(RunnerEnums.Direction.Right, _lifes);
						}
					}
					else
					{
						if(EventIgnoreSideColision != null && !showinvencibility)
						{
							EventIgnoreSideColision(RunnerEnums.Direction.Left, _lifes);
						}
					}
	
					_lastGameObject = hitGameObject;
				}
			}
			else
			{
				//obstacle good for strafe  or  moveable obstacle
				//check if normal is not equals to up like in moving scenario
				if(hitNormal != Vector3.up)
				{
					Slowdown();
					if(Vector3.Dot(transform.right,hitNormal) > 0)
					{
						if(EventBackTolane != null && !showinvencibility)
						{
							EventBackTolane(RunnerEnums.Direction.Right, _lifes);
						}
						StrafeRight();
					}
					else
					{
						if(EventBackTolane != null && !showinvencibility)
						{
							EventBackTolane(RunnerEnums.Direction.Left, _lifes);	
						}
						StrafeLeft();
					}
				}
			}
		}
		else if(hitNormal.y < 0.8f)
		{
			 if(play)
			 {
				Slowdown();
				if(_lastGameObject != hitGameObject)
				{
					if(isJumping && isLifeEmpty())
					{
						if(EventFrontCollision != null && !Invencible)
						{
							EventFrontCollision(_lifes, hitGameObject, RunnerEnums.BodyPart.Chest);
						}
					}
					else
					{
						if(EventIgnoreFrontColision != null && !showinvencibility)
						{
							EventIgnoreFrontColision(_lifes);
						}
					}
					
					_lastGameObject = hitGameObject;
				}
			}
			else
			{
				// trimValue is positive when the hit point is below the controller center. That
				// case, or any hit while sliding, is reported as Head, and anything else as Chest.
				if(EventFrontCollision != null && !Invencible)
				{
					float trimValue = (transform.position + _controller.center - hitPoint).y;
					EventFrontCollision(_lifes, hitGameObject, trimValue > 0 || _isSliding ? RunnerEnums.BodyPart.Head : RunnerEnums.BodyPart.Chest);
				}
				// A full front hit removes all remaining lives.
				DecrementLife(_lifes);
			}
		}	
		
		// Every branch that empties lives ends in Die, which revives instead when Invencible.
		if(isLifeEmpty())
		{
			Die();
		}
	}
	
	/// <summary>
	/// An Up gesture jumps normally when grounded or within 0.2 s of last ground contact. Otherwise
	/// it spends an air jump if one is left, else it is buffered. With _currentMaxjumps 2, exactly
	/// one air jump is allowed.
	/// </summary>
	private void ProcessInput()
	{
		if(_gestureDetected)
		{
			_gestureDetected = false;
			if(_runStarted)
			{
				if(_gestureDirection == RunnerEnums.Direction.Up)
				{
					if(_isGrounded || Time.time - _lastGroundContactTime < 0.2f)
					{
						_jumpCount = 0;
						_lastJumpGestureTime = 0;
						Jump(false,false);
					}
					else 
					{
						if(_jumpCount < _currentMaxjumps-1)
						{
							_jumpCount ++;
							Jump(true,false);
						}
						else
						{
							_lastJumpGestureTime = Time.time;
						}
					}
				}
				
				if(_gestureDirection == RunnerEnums.Direction.Down)
				{
					Slide();
				}
				
				if(_gestureDirection == RunnerEnums.Direction.Left)
				{
					StrafeLeft();
				}
				
				if(_gestureDirection == RunnerEnums.Direction.Right)
				{
					StrafeRight();
				}
			}
		}
		
		// Taps are not gated by _runStarted. The projectile gets the current forward speed.
		if(_tapDetected)
		{
			_tapDetected = false;
			_projectileThrower.Throw(_currentSpeed);
			if(EventThrowing != null)
			{
				EventThrowing();
			}
		}
	}


	/// <summary>
	/// At half the base max speed, the default max strafe speed 10 becomes 5.
	/// </summary>
	private void ChangeStrafeSpeed()
	{
		_currentMaxStrafeSpeed = _maxStrafeSpeed * SpeedMultiplier;
		_currentStrafeAcceleration = _strafeAcceleration * SpeedMultiplier;
	}

	/// <summary>
	/// Only forward progress scores: the gain times the profile multiplier times the run
	/// multiplier, so 0.4 × 2 × 1.5 = 1.2. The auto max speed curve is read in minutes of scaled
	/// time and only advances on frames with progress.
	/// </summary>
	private void UpdateDistance()
	{
		float distance = TravelledDistance - _lastComputedDistance;
		if(distance > 0)
		{
			float baseMultiplier = Singleton<RunnerApp>.Instance != null ? Singleton<RunnerApp>.Instance.PlayerProfile.ScoreMultiplier : 1f;
			float finalScore = distance * baseMultiplier * _scoreMultiplier;
			_score += finalScore;
			_lastComputedDistance = TravelledDistance;

			if(EventScore != null)
			{
				EventScore(finalScore);
			}

			if(AutoMaxSpeed && !_flyMode)
			{
				MaxSpeed = _maxSpeed * _autoMaxSpeedCurve.Evaluate(_autoMaxSpeedTime) * MaxSpeedMultiplier;
				_autoMaxSpeedTime += (GameTime.DeltaTime/60.0f);
			}
		}
	}
	
	/**
	 * Debug functions
	 */
	[ContextMenu("Debug Log Auto Max Speed")]
	private void DebugLogAutoMaxSpeed()
	{
		float totalTime = _autoMaxSpeedCurve[_autoMaxSpeedCurve.keys.Length-1].time * 60;
		float totalPlayerPosition = 0;
		float auxAutoMaxSpeedTime = 0;
		float logToScreenCounter = 0;
		for(float timer = 0; timer < totalTime; timer += 0.025f)
		{
			float maxSpeed = _maxSpeed * _autoMaxSpeedCurve.Evaluate(auxAutoMaxSpeedTime);
			logToScreenCounter -= 0.025f;
			if(logToScreenCounter <= 0)
			{
				logToScreenCounter = 60;
				Debug.Log("[pos] " + totalPlayerPosition + "    [speed] " + maxSpeed);
			}
			auxAutoMaxSpeedTime += (0.025f/60.0f);
			totalPlayerPosition += maxSpeed * 0.025f;
		}
	}

	private void UpdateLogic()
	{
		UpdateDistance();

		// Landing after a jump clears jump state and raises EventLand.
		if(_isJumping && _isGrounded)
		{
			StopJump();
			if(EventLand != null)
			{
				EventLand();
			}
		}
		
		if(_speedChanged)
		{
			ChangeStrafeSpeed();
			if(EventSpeedChange != null)
			{
				EventSpeedChange(SpeedFactor);
			}
			_speedChanged = false;
		}
		
		// Ends a slowdown at exactly the target speed and restores normal acceleration. Clearing
		// _lastGameObject lets the same obstacle be reported again later.
		if(_isSlowingDown && _currentSpeed <= _slowdownTargetSpeed)
		{
			_currentSpeed = _slowdownTargetSpeed;
			_isSlowingDown = false;
			_currentAcceleration = _acceleration;
			_lastGameObject = null;
		}
		
		if(_isGrounded)
		{
			if(_isfalling && !_isJumping)
			{
				if(EventLand != null)
				{
					EventLand();
				}
				_isfalling = false;
				_fallingStarted = false;
				_currentJumpSpeed = 0;
			}
			
			// Performs a jump buffered before landing, while moving, if it was within
			// _jumpBufferTime.
			float diff = Time.time - _lastJumpGestureTime;
			if(_currentSpeed > 0.01f && diff < _jumpBufferTime)
			{
				Jump(false,false);
				_lastJumpGestureTime = 0;
			}
			
			if(_fallingStarted && !_isfalling)
			{
				_fallingStarted = false;
				_currentJumpSpeed = 0;
			}
		}
		else
		{
			// Falling off an edge raises EventFalling after 0.15 s airborne with downward speed.
			// After a jump, a start time of 0 makes it fire at once.
			if(!_isfalling && _currentJumpSpeed < 0)
			{
				if(!_fallingStarted)
				{
					_fallingStarted = true;
					if(_isJumping)
					{
						_fallingStartTime = 0;
					}
					else
					{
						_fallingStartTime = Time.time;
					}
				}
				
				if(Time.time - _fallingStartTime > 0.15f)
				{
					_isfalling = true;
					if(EventFalling != null)
					{
						EventFalling();
					}
				}
			}
		}

		CheckLifeRegeneration();
		CheckPassThruEnd();
	}
	
	/// <summary>
	/// Uses unscaled Time.time, unlike the movement code, which uses GameTime.DeltaTime.
	/// </summary>
	private void UpdateSlide()
	{
		if(_isSliding)
		{
			float t = Time.time - _slideStartTime;
			if(t >= _slideTime)
			{
				StopSlide();
			}
		}
	}
	
	///Description: Strafe movement update
	private void UpdateStrafe()
	{
		if(_isStrafing)
		{
			Vector3 targetDisplacement = transform.right * _trackTargetPosition - new Vector3(transform.position.x,0,0);
			float distance = targetDisplacement.magnitude;
			float cDot = Vector3.Dot(_strafeDirection,targetDisplacement);
			if(cDot < 0 || distance < 0.1f)
			{
				StrafeEnd();
			}
			else
			{
				if(distance > _strafeSlowingDistance)
				{
					_strafeSpeed = Mathf.Min(_strafeSpeed + _currentStrafeAcceleration * GameTime.DeltaTime, _currentMaxStrafeSpeed);
				}
				else
				{
					_strafeSpeed = _currentMaxStrafeSpeed * (distance/_strafeSlowingDistance);
				}
				
				Vector3 futureDisplacement = transform.position + _strafeDirection * _strafeSpeed * GameTime.DeltaTime;
				targetDisplacement = transform.right * _trackTargetPosition - new Vector3(futureDisplacement.x,0,0);
				cDot = Vector3.Dot(_strafeDirection,targetDisplacement);
				
				if(cDot < 0)
				{
					float finalXDistancePosition = Mathf.Abs(_trackTargetPosition - transform.position.x); 
					_strafeSpeed = finalXDistancePosition / GameTime.DeltaTime;
				}
			}
		}
	}
	
	///Description: Normal Player movement update
	private void UpdateMovement()
	{
		_currentSpeed = Mathf.Clamp(_currentSpeed + _currentAcceleration * GameTime.DeltaTime,0,_currentMaxSpeed);     
		Vector3 moveVector = transform.forward * _currentSpeed + _strafeDirection * _strafeSpeed;
		float upOffset = _gravity * _gravityMultiplier * GameTime.DeltaTime;
		if(!_isJumping && !_isfalling)
		{
			_currentJumpSpeed = -upOffset * 13.0f;
		}
		else
		{
			_currentJumpSpeed -= upOffset;
		}
		moveVector.y = _currentJumpSpeed;
		moveVector = moveVector * GameTime.DeltaTime;
		
		if(_passThru)
		{
			moveVector.y = 0;
			if(_playAgainChunkMode)
			{
				UpdatePlayAgainChunk(moveVector);
			}
			else
			{
				_controller.gameObject.transform.position = _controller.gameObject.transform.position + moveVector;
			}
		}
		else
		{
			_controller.Move(moveVector);
			_isGrounded = _controller.isGrounded;
		}
		
		if(_isGrounded)
		{
			_lastGroundContactTime = Time.time;
		}
		
		UpdateFlyBoost();
	}

	#region Fly
	/// <summary>
	/// Saves the MaxSpeed getter value and boosts it. The setter clamps the result, so with
	/// defaults 24 × 5 becomes 30.
	/// </summary>
	public void StartFly()
	{
		if(!_flyMode)
		{
			_flyMode = true;
			_passThru = true;
			_lastFlyMaxSpeed = MaxSpeed;
			MaxSpeed *= _flyingSpeedMultiplier;
			
			StopJump();
			if(EventFlyStart != null)
			{
				EventFlyStart();
			}
		}
	}

	/// <summary>
	/// Only raises EventFlyEnd; Land is what leaves fly mode.
	/// </summary>
	public void EndFly()
	{
		if(EventFlyEnd != null)
		{
			EventFlyEnd();
		}
	}
	
	/// <summary>
	/// Restores the saved max speed and collision, and clears jump state.
	/// </summary>
	public void Land()
	{
		if(!_flyMode)
		{
			return;
		}

		_flyMode = false;
		_passThru = false;
		MaxSpeed = _lastFlyMaxSpeed;
		StopJump();
	}
	/// <summary>
	/// Each frame moves the runner a DeltaTime fraction toward _skyDistance height, so it eases up.
	/// </summary>
	private void UpdateFlyBoost()
	{
		if(_flyMode)
		{
			Vector3 skyPosition = new Vector3(_controller.gameObject.transform.position.x,_skyDistance,_controller.gameObject.transform.position.z);
			_controller.gameObject.transform.position = Vector3.Slerp(_controller.gameObject.transform.position,skyPosition,GameTime.DeltaTime);
		}
	}
	#endregion

	#region PlayAgainChunk
	/// <summary>
	/// Curve time advances before evaluation, and the curve value is this frame's Slerp fraction
	/// toward the target. The mode ends once time reaches the last key.
	/// </summary>
	private void UpdatePlayAgainChunk(Vector3 moveOffset)
	{
		float distanceOffset = _playAgainChunkCurve.Evaluate(_playAgainCurveTime += GameTime.DeltaTime);
		_controller.gameObject.transform.position = Vector3.Slerp(_controller.gameObject.transform.position,_playAgainTargetPosition,distanceOffset);
		if(_playAgainCurveTime >= _playAgainChunkCurve.keys[_playAgainChunkCurve.length-1].time)
		{
			_playAgainChunkMode = false;
			_passThru = false;
			DisableInput(false);
			if(EventPlayAgainChunkEnd != null)
			{
				EventPlayAgainChunkEnd();
			}
		}
	}
	#endregion

	/// <summary>
	/// Forwards a profile multiplier change together with the current run multiplier.
	/// </summary>
	private void OnBaseScoreMultiplierChanged(float multiplier)
	{
		if(ScoreMultiplierChanged != null)
		{
			ScoreMultiplierChanged(multiplier,_scoreMultiplier);
		}
	}
	
	/// <summary>
	/// Plays the same feedback animation as OnMisteryBoxCollected.
	/// </summary>
	public void OnPowerUpCollected() 
	{
		_collectPowerUpEffect.gameObject.animation.Play("PowerUpFeedback");
	}
	
	public void OnMisteryBoxCollected()
	{
		_collectPowerUpEffect.gameObject.animation.Play("PowerUpFeedback");
	}
}
