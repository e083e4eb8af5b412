/*
 * Drives a follow camera through a small state machine. It plays an idle clip until the run
 * starts, plays an intro clip, blends along a curve from where the intro ended to a computed
 * follow pose, then tracks the target each LateUpdate. State changes requested by GotoState are
 * applied at the end of LateUpdate after the current state's update, so a new state first updates
 * on the following frame. Gameplay callbacks feed shared values: falling and flying alter vertical
 * tracking and ground probing, remaining lives set the follow distance, and collisions start a
 * short random shake added to the follow position.
 */
using UnityEngine;
[RequireComponent(typeof(Animation))]
public class CharacterCamera : MonoBehaviour
{
    public enum ChameraState
    {
        None,
        Idle,
        Intro,
        StartFollow,
        Follow
    }

    private enum GroundDirection
    {
        Forward,
        Up,
        Down
    }

    [SerializeField]
    private Transform _target;

    [SerializeField]
    private AnimationCurve _introToFollow;

    [SerializeField]
    private float _distance = 9f;

    [SerializeField]
    private float _distanceDanger = 12f;

    [SerializeField]
    private float _height = 5f;

    [SerializeField]
    private float _focusForwardOffset = 2f;

    [SerializeField]
    private float _focusUpOffset = 1f;

    [SerializeField]
    private float _followSmoothTrack = 10f;

    [SerializeField]
    private float _shakeMaxIntensity = 0.5f;

    [SerializeField]
    private float _shakeMaxForce = 0.5f;

    [SerializeField]
    private float _shakeDensity = 0.5f;

    [SerializeField]
    private float _topLimit = 0.5f;

    [SerializeField]
    private float _bottomLimit = 0.1f;

    [SerializeField]
    private float _xLimit = 2.5f;

    private ChameraState _currentState = ChameraState.Idle;

    private ChameraState _nextState;

    private bool _changeState;

    private bool _falling;

    private bool _flying;

    /// <summary>
    /// Desired camera position and look point, both recomputed by CalculateFollowTarget.
    /// </summary>
    private Vector3 _targetPosition;

    private Vector3 _targetEye;

    private Vector3 _previousTargetPosition;

    /// <summary>
    /// Camera position and look point captured when the intro-to-follow blend begins, used as its
    /// fixed start.
    /// </summary>
    private Vector3 _currentCameraPos;

    private Vector3 _currentCameraEye;

    private float _introToFollowTime;

    private AnimationCurve _shakeAnimX;

    private AnimationCurve _shakeAnimY;

    private bool _shakeActive;

    private Vector3 _shakeEyeOffset;

    /// <summary>
    /// Rate used for vertical following, eased toward a target by SmoothDamp with _dampVelocity as
    /// its state.
    /// </summary>
    private float _dampFactor;

    private float _dampVelocity;

    /// <summary>
    /// Screen rows, in pixels from the bottom, between which the target is kept; a 1080-pixel
    /// screen with the default limits gives 540 and 108.
    /// </summary>
    private float _pixelTopLimit;

    private float _pixelBottomLimit;

    private float _targetDistance;

    private float _currentDistance;

    private GroundDirection _groundDirection;

    private void Start()
    {
        _targetPosition = Vector3.zero;
        _targetEye = Vector3.forward;
        _currentDistance = _distance;
        _targetDistance = _currentDistance;
        // Computed once here from Camera.main's height, so later resolution changes are not picked
        // up.
        _pixelTopLimit = Camera.main.pixelHeight * (1f - _topLimit);
        _pixelBottomLimit = Camera.main.pixelHeight * _bottomLimit;
        OnEnterState(ChameraState.Idle);
    }

    /// <summary>
    /// Only records the request; LateUpdate applies it after the current state's update, and a
    /// second call in the same frame overwrites the first.
    /// </summary>
    private void GotoState(ChameraState state)
    {
        _nextState = state;
        _changeState = true;
    }

    private void LateUpdate()
    {
        UpdateState(_currentState);
        if (_changeState)
        {
            _changeState = false;
            _currentState = _nextState;
            OnEnterState(_currentState);
        }
    }

    private void OnEnterState(ChameraState state)
    {
        switch (state)
        {
            case ChameraState.Idle:
                base.animation.Play("CameraIdle");
                break;
            case ChameraState.Intro:
                base.animation.CrossFade("CameraIntro");
                break;
            case ChameraState.StartFollow:
                CalculateFollowTarget(true);
                // The blend starts from the pose the intro clip left, with the look point placed
                // along the camera's forward at the same distance that separates target position
                // and eye.
                _currentCameraPos = base.transform.position;
                _currentCameraEye = base.transform.position + base.transform.forward * Vector3.Distance(_targetPosition, _targetEye);
                _introToFollowTime = 0f;
                break;
            case ChameraState.Follow:
                base.animation.Stop();
                break;
        }
    }

    private void UpdateState(ChameraState state)
    {
        switch (state)
        {
            case ChameraState.Intro:
                if (!base.animation.IsPlaying("CameraIntro"))
                {
                    GotoState(ChameraState.StartFollow);
                }
                break;
            case ChameraState.StartFollow:
                {
                    CalculateFollowTarget(calculateEye: true);
                    // Time accumulates from GameTime.DeltaTime and is mapped through the curve, so
                    // the curve shape sets the easing; the blend ends once time reaches the
                    // curve's last key.
                    float t = _introToFollow.Evaluate(_introToFollowTime += GameTime.DeltaTime);
                    base.transform.position = Vector3.Lerp(_currentCameraPos, _targetPosition, t);
                    base.transform.LookAt(Vector3.Lerp(_currentCameraEye, _targetEye, t));
                    if (_introToFollowTime >= _introToFollow.keys[_introToFollow.length - 1].time)
                    {
                        // Snapshots the final pose so Follow starts without a jump and its rise
                        // test compares against a valid previous position.
                        _currentCameraPos = _targetPosition;
                        _currentCameraEye = _targetEye;
                        _previousTargetPosition = _targetPosition;
                        GotoState(ChameraState.Follow);
                    }
                    break;
                }
            // Follow never rotates the camera, so it keeps the orientation left by the blend; only
            // the position tracks the target.
            case ChameraState.Follow:
                {
                    UpdateShake();
                    CalculateFollowTarget();
                    // A rise of more than 0.01 per frame targets a rate of 8, falling targets 2,
                    // and otherwise the factor is zeroed so the camera holds its height, leaving
                    // LimitCamera to keep the target on screen.
                    float target = 0f;
                    if (_previousTargetPosition.y < _targetPosition.y && Mathf.Abs(_targetPosition.y - _previousTargetPosition.y) > 0.01f)
                    {
                        target = 8f;
                    }
                    else if (_falling)
                    {
                        target = 2f;
                    }
                    else
                    {
                        _dampFactor = 0f;
                    }
                    float smoothTime = 0.1f;
                    _dampFactor = Mathf.SmoothDamp(_dampFactor, target, ref _dampVelocity, smoothTime);
                    // x eases at DeltaTime times 10, y at the damped factor, and z snaps straight
                    // to the target position.
                    float x = Mathf.Lerp(base.transform.position.x, _targetPosition.x, GameTime.DeltaTime * _followSmoothTrack);
                    float y = Mathf.Lerp(base.transform.position.y, _targetPosition.y, GameTime.DeltaTime * _dampFactor);
                    base.transform.position = new Vector3(x, y, _targetPosition.z);
                    LimitCamera();
                    _previousTargetPosition = _targetPosition;
                    break;
                }
        }
    }

    /// <summary>
    /// Pushes the camera vertically when the target's screen height leaves the band between the
    /// pixel limits. Screen points at the limit and at the target are unprojected at the target's
    /// distance, and their world y difference is the shift. Translate with no space argument moves
    /// along the camera's local up.
    /// </summary>
    private void LimitCamera()
    {
        if (Camera.main == null)
        {
            return;
        }
        float z = Vector3.Distance(base.transform.position, _target.position);
        Vector3 targetScreenPoint = Camera.main.WorldToScreenPoint(_target.position);
        float targetScreenY = Mathf.Clamp(targetScreenPoint.y, 0f, Camera.main.pixelHeight);
        if (targetScreenY > _pixelTopLimit)
        {
            Vector3 topLimitPoint = base.camera.ScreenToWorldPoint(new Vector3(0f, _pixelTopLimit, z));
            Vector3 targetPoint = base.camera.ScreenToWorldPoint(new Vector3(0f, targetScreenY, z));
            base.transform.Translate(0f, targetPoint.y - topLimitPoint.y, 0f);
        }
        else if (targetScreenY < _pixelBottomLimit)
        {
            Vector3 bottomLimitPoint = base.camera.ScreenToWorldPoint(new Vector3(0f, _pixelBottomLimit, z));
            Vector3 targetPoint = base.camera.ScreenToWorldPoint(new Vector3(0f, targetScreenY, z));
            base.transform.Translate(0f, targetPoint.y - bottomLimitPoint.y, 0f);
        }
    }

    private void CalculateFollowTarget(bool calculateEye = false)
    {
        // Finds the ground under the target by casting down up to 4 units from 1 unit above it.
        // With no hit the point drops by 4 unless flying, in which case it stays 1 unit above the
        // target.
        float distance = 4f;
        Vector3 origin = _target.position + Vector3.up;
        RaycastHit hitInfo;
        if (Physics.Raycast(origin, -Vector3.up, out hitInfo, distance, RunnerUtil.PlayerCollisionMask))
        {
            origin = hitInfo.point;
        }
        else if (!_flying)
        {
            origin -= Vector3.up * distance;
        }
        // Follow distance eases toward _targetDistance at DeltaTime times 5, so life changes zoom
        // gradually.
        _currentDistance = Mathf.Lerp(_currentDistance, _targetDistance, GameTime.DeltaTime * 5f);
        _targetPosition = origin - _target.forward * _currentDistance + base.transform.up * _height + _shakeEyeOffset;
        // x is clamped to plus or minus _xLimit, 2.5 by default, so the camera does not follow the
        // outer lanes all the way.
        _targetPosition.x = Mathf.Clamp(_targetPosition.x, -_xLimit, _xLimit);
        if (calculateEye)
        {
            // The look point is refreshed only on request, which the Follow state never makes.
            _targetEye = origin + _target.up * _focusUpOffset + _target.forward * _focusForwardOffset;
        }
    }

    /// <summary>
    /// Side and front collision callbacks all start a new shake, replacing any shake still running.
    /// </summary>
    public void OnIgnoreSideColision(RunnerEnums.Direction direction, int remaningLifes)
    {
        Shake();
    }

    public void OnBackTolane(RunnerEnums.Direction direction, int remaningLifes)
    {
        Shake();
    }

    public void OnIgnoreFrontColision(int remaningLifes)
    {
        Shake();
    }

    public void OnFrontCollision(int remaningLifes, GameObject gameObject, RunnerEnums.BodyPart bodyPart)
    {
        Shake();
    }

    public void OnRunStart()
    {
        if (_currentState == ChameraState.Idle)
        {
            GotoState(ChameraState.Intro);
        }
    }

    public void OnJump(bool special, float extraSpeed)
    {
        _falling = false;
    }

    public void OnLifeChanged(int remaningLifes)
    {
        // With exactly one life left the camera pulls back to the danger distance, 12 by default
        // instead of 9.
        if (remaningLifes == 1)
        {
            _targetDistance = _distanceDanger;
        }
        else
        {
            _targetDistance = _distance;
        }
    }

    public void OnLand()
    {
    }

    public void OnFalling()
    {
        _falling = true;
    }

    public void OnFlyStart()
    {
        _flying = true;
    }

    public void OnFlyEnd()
    {
        _flying = false;
        _previousTargetPosition = _targetPosition;
    }

    private void UpdateShake()
    {
        // Curves are keyed in absolute Time.time, unlike the follow motion, which steps by
        // GameTime.DeltaTime. The offset returns to zero once time passes the last key of both
        // curves.
        if (_shakeActive)
        {
            float x = _shakeAnimX.Evaluate(Time.time);
            float y = _shakeAnimY.Evaluate(Time.time);
            _shakeEyeOffset.x = x;
            _shakeEyeOffset.y = y;
            if (Time.time > _shakeAnimX[_shakeAnimX.length - 1].time && Time.time > _shakeAnimY[_shakeAnimY.length - 1].time)
            {
                _shakeActive = false;
                _shakeEyeOffset = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Builds matching x and y curves that start and end at zero with random keys between them.
    /// Keys are _shakeMaxIntensity seconds apart, and offsets lie within a circle of radius
    /// _shakeMaxForce. The loop compares an int with the float density, so 0.5 gives one random
    /// key: with defaults, keys fall at now, now+0.5 and now+1, a one-second shake.
    /// </summary>
    public void Shake()
    {
        _shakeAnimX = new AnimationCurve();
        _shakeAnimY = new AnimationCurve();
        float time = Time.time;
        _shakeAnimX.AddKey(time, 0f);
        _shakeAnimY.AddKey(time, 0f);
        for (int i = 0; i < _shakeDensity; i++)
        {
            time += _shakeMaxIntensity;
            Vector2 offset = UnityEngine.Random.insideUnitCircle * _shakeMaxForce;
            _shakeAnimX.AddKey(time, offset.x);
            _shakeAnimY.AddKey(time, offset.y);
        }
        time += _shakeMaxIntensity;
        _shakeAnimX.AddKey(time, 0f);
        _shakeAnimY.AddKey(time, 0f);
        _shakeActive = true;
    }
}
