/*
 * Drives a runner bot by synthesizing input each frame. On a random timer it probes forward along
 * the current and neighbouring tracks to build a list of candidate lane moves. Two short forward
 * sensors at head and foot height may then replace that list with a single jump or slide. One
 * entry is drawn at random and sent to the InputController as a four-direction gesture. Strafe
 * start and finish events from the MovementController toggle a flag, so a full block seen
 * mid-strafe is deferred to the next frame's track check through _decisionPending.
 */
using System.Collections.Generic;
using UnityEngine;
public class BotAIController : MonoBehaviour
{
    public enum AiObstacleType
    {
        Wall,
        Ramp,
        None
    }
    /// <summary>
    /// Heights of the two forward sensors relative to the collider's bounds center; the base offset
    /// also sets the height of the lane-change probes.
    /// </summary>
    [SerializeField]
    private float _topSensorOffset = 0.5f;
    [SerializeField]
    private float _baseSensorOffset = -0.5f;
    [SerializeField]
    private float _trackChangeTimeMin = 0.1f;
    [SerializeField]
    private float _trackChangeTimeMax = 1f;
    [SerializeField]
    private float _trackChangeDistance = 20f;
    [SerializeField]
    private float _sensorDistance = 8f;

    [SerializeField]
    private InputController _inputInterface;

    [SerializeField]
    private MovementController _movementController;

    /// <summary>
    /// Candidate moves for the current frame, rebuilt from empty on every ProcessAi call; a None
    /// entry means staying in the lane is acceptable.
    /// </summary>
    private List<RunnerEnums.Direction> _posibleMoves;

    private float _lastTrackChangeCheck;

    private float _randomTrackChangeTime;

    /// <summary>
    /// Forces a lane decision on the next frame regardless of the timer; set when a full block is
    /// met mid-strafe or when an edge-track comparison ties.
    /// </summary>
    private bool _decisionPending;

    /// <summary>
    /// True between strafe start and finish events, while the bot is moving between tracks.
    /// </summary>
    private bool _updatingTrackChange;

    public void Awake()
    {
        _posibleMoves = new List<RunnerEnums.Direction>();
        GenerateNewRandomTime();
        // Subscribed in Awake, so the MovementController reference must already be assigned when
        // the object wakes.
        _movementController.EventStrafeFinish += OnStrafeFinish;
        _movementController.EventStrafeStart += OnStrafeStart;
    }

    private void Update()
    {
        ProcessAi();
    }

    public void ProcessAi()
    {
        _posibleMoves.Clear();
        // Lane probing runs only when the random interval has elapsed or a decision was deferred;
        // on other frames only the head/foot sensors can add moves. With the default bounds a
        // check happens every 0.1 to 1 seconds.
        if (Time.time - _lastTrackChangeCheck > _randomTrackChangeTime || _decisionPending)
        {
            GenerateNewRandomTime();
            ChangeTrack(_posibleMoves, _trackChangeDistance);
            _lastTrackChangeCheck = Time.time;
            _decisionPending = false;
        }
        // Runs after the lane check so a jump or slide can overwrite the lane candidates, since
        // CheckForBoards clears the list before adding Up or Down.
        CheckForBoards(_posibleMoves);
        if (_posibleMoves.Count > 0)
        {
            // The direction is drawn uniformly from the candidates, so a None entry takes its
            // share of picks and still sends a gesture.
            Gesture.GestureData data = new Gesture.GestureData
            {
                totalDirections = Gesture.GestureTotalDirections.Four,
                direction = _posibleMoves[UnityEngine.Random.Range(0, _posibleMoves.Count)],
                angle = 0f
            };
            _inputInterface.HandleGesture(data);
        }
    }

    private void GenerateNewRandomTime()
    {
        _randomTrackChangeTime = UnityEngine.Random.Range(_trackChangeTimeMin, _trackChangeTimeMax);
    }

    private void CheckForBoards(List<RunnerEnums.Direction> posibleMoves)
    {
        // Both sensor origins are offset vertically from the collider center and fire along world
        // forward, whatever the bot's rotation.
        Vector3 topSensor = _movementController.gameObject.collider.bounds.center + Vector3.up * _topSensorOffset;
        Vector3 baseSensor = _movementController.gameObject.collider.bounds.center + Vector3.up * _baseSensorOffset;
        Debug.DrawRay(topSensor, Vector3.forward * _sensorDistance, Color.magenta);
        Debug.DrawRay(baseSensor, Vector3.forward * _sensorDistance, Color.yellow);
        bool topBlocked = false;
        bool baseBlocked = false;
        RaycastHit hitInfo;
        if (Physics.Raycast(topSensor, Vector3.forward, out hitInfo, _sensorDistance, RunnerUtil.BotCollisionMask))
        {
            topBlocked = IsOrtogonal(Vector3.forward, hitInfo.normal);
        }
        if (Physics.Raycast(baseSensor, Vector3.forward, out hitInfo, _sensorDistance, RunnerUtil.BotCollisionMask))
        {
            // Objects whose name contains JumpPlatform never count as a foot-level block, so the
            // bot does not jump for them; the head sensor still tests them.
            if (!hitInfo.collider.gameObject.name.Contains("JumpPlatform"))
            {
                baseBlocked = IsOrtogonal(Vector3.forward, hitInfo.normal);
            }
            // A vase or barrel ahead at foot level triggers a tap at a fixed screen point, in
            // addition to whatever the block flags decide.
            if (hitInfo.collider.gameObject.name.Contains("Vase") || hitInfo.collider.gameObject.name.Contains("Barrel"))
            {
                _inputInterface.HandleTap(new Vector2(200f, 200f));
            }
        }
        // Head and foot both blocked means neither jump nor slide helps. If no lane move is queued
        // yet, the decision is deferred while strafing, or probed now with the shorter sensor
        // reach. A blocked head alone gives a slide (Down) and a blocked foot alone a jump (Up).
        if (topBlocked && baseBlocked)
        {
            if (posibleMoves.Count == 0)
            {
                if (_updatingTrackChange)
                {
                    _decisionPending = true;
                }
                else
                {
                    ChangeTrack(posibleMoves, _sensorDistance);
                }
            }
        }
        else if (topBlocked)
        {
            posibleMoves.Clear();
            posibleMoves.Add(RunnerEnums.Direction.Down);
        }
        else if (baseBlocked)
        {
            posibleMoves.Clear();
            posibleMoves.Add(RunnerEnums.Direction.Up);
        }
    }

    private void OnStrafeStart(RunnerEnums.Direction direction, bool isGrounded)
    {
        _updatingTrackChange = true;
    }

    private void OnStrafeFinish(bool isGrounded)
    {
        _updatingTrackChange = false;
    }

    /// <summary>
    /// Vector3.Angle returns 0 to 180 degrees, so this is true only above 179: the hit surface
    /// faces straight back along the ray. Sloped surfaces such as ramps fail the test.
    /// </summary>
    private bool IsOrtogonal(Vector3 v1, Vector3 v2)
    {
        float angle = Vector3.Angle(v1, v2);
        return angle < 181f && angle > 179f;
    }

    /// <summary>
    /// Tracks run from -MaxTrackIndex to MaxTrackIndex around zero; with MaxTrackIndex 1, track -1
    /// has only a right neighbour and track 0 has both.
    /// </summary>
    private bool HasLeftTrack(int currentTrack)
    {
        return currentTrack - 1 >= -_movementController.MaxTrackIndex;
    }

    private bool HasRightTrack(int currentTrack)
    {
        return currentTrack + 1 <= _movementController.MaxTrackIndex;
    }

    /// <summary>
    /// Sideways probe one track width long with no layer mask, so any collider beside the bot
    /// blocks the move.
    /// </summary>
    private bool CanMoveLeft(Vector3 origin)
    {
        return !Physics.Raycast(origin, -Vector3.right, _movementController.TrackDistance);
    }

    private bool CanMoveRight(Vector3 origin)
    {
        return !Physics.Raycast(origin, Vector3.right, _movementController.TrackDistance);
    }

    /// <summary>
    /// Classifies what lies ahead on a lane offset by xOffset: a square-on face is a Wall, any
    /// other hit a Ramp, and no hit is None with hitDistance set to the full probe distance.
    /// </summary>
    private AiObstacleType CheckObstacle(Vector3 origin, float xOffset, float distance, out float hitDistance)
    {
        Debug.DrawRay(origin + Vector3.right * xOffset, Vector3.forward * distance, Color.blue, 0.5f);
        RaycastHit hitInfo;
        if (Physics.Raycast(origin + Vector3.right * xOffset, Vector3.forward, out hitInfo, distance, RunnerUtil.BotCollisionMask))
        {
            if (IsOrtogonal(Vector3.forward, hitInfo.normal))
            {
                hitDistance = hitInfo.distance;
                return AiObstacleType.Wall;
            }
            hitDistance = hitInfo.distance;
            return AiObstacleType.Ramp;
        }
        hitDistance = distance;
        return AiObstacleType.None;
    }

    /// <summary>
    /// Used on an edge track, where only one neighbour exists. Both lanes walled: the move is added
    /// if the side wall is farther, and on a tie it is added with a forced re-check next frame.
    /// Both clear: moving and staying are both added. Otherwise the move is added when the center
    /// is not a ramp and the side is not a wall. For example, a center wall with a side ramp adds
    /// the move, while a center ramp adds nothing.
    /// </summary>
    private void ChangeTrackSideCheck(List<RunnerEnums.Direction> posibleMoves, Vector3 origin, float distance, float sideOffset, RunnerEnums.Direction result)
    {
        float centerDistance;
        AiObstacleType centerObstacle = CheckObstacle(origin, 0f, distance, out centerDistance);
        float sideDistance;
        AiObstacleType sideObstacle = CheckObstacle(origin, sideOffset, distance, out sideDistance);
        if (centerObstacle == AiObstacleType.Wall && sideObstacle == AiObstacleType.Wall)
        {
            if (Mathf.Approximately(sideDistance, centerDistance))
            {
                posibleMoves.Add(result);
                _decisionPending = true;
            }
            else if (sideDistance > centerDistance)
            {
                posibleMoves.Add(result);
            }
        }
        else if (centerObstacle == AiObstacleType.None && sideObstacle == AiObstacleType.None)
        {
            posibleMoves.Add(result);
            posibleMoves.Add(RunnerEnums.Direction.None);
        }
        else if (centerObstacle != AiObstacleType.Ramp && sideObstacle != AiObstacleType.Wall)
        {
            posibleMoves.Add(result);
        }
    }

    private void ChangeTrack(List<RunnerEnums.Direction> posibleMoves, float distance)
    {
        // x is the lane's world position, CurrentTrack times TrackDistance, not the bot's actual
        // x, so probes stay on lane centers during a strafe; y is the foot sensor height.
        Vector3 origin = new Vector3(_movementController.CurrentTrack * _movementController.TrackDistance, _movementController.gameObject.collider.bounds.center.y + _baseSensorOffset, _movementController.transform.position.z);
        bool hasLeftTrack = HasLeftTrack(_movementController.CurrentTrack);
        bool hasRightTrack = HasRightTrack(_movementController.CurrentTrack);
        // On a middle track three probes decide. A side lane with a wall is ruled out and the
        // other side offered, staying is offered only when the center is clear, and a center ramp
        // or walls on both sides add nothing.
        if (hasLeftTrack && hasRightTrack)
        {
            float centerDistance;
            AiObstacleType centerObstacle = CheckObstacle(origin, 0f, distance, out centerDistance);
            float leftDistance;
            AiObstacleType leftObstacle = CheckObstacle(origin, -_movementController.TrackDistance, distance, out leftDistance);
            float rightDistance;
            AiObstacleType rightObstacle = CheckObstacle(origin, _movementController.TrackDistance, distance, out rightDistance);
            if (centerObstacle != AiObstacleType.Ramp && leftObstacle != AiObstacleType.Wall && rightObstacle != AiObstacleType.Wall)
            {
                if (centerObstacle == AiObstacleType.None)
                {
                    posibleMoves.Add(RunnerEnums.Direction.None);
                }
                if (CanMoveLeft(origin))
                {
                    posibleMoves.Add(RunnerEnums.Direction.Left);
                }
                if (CanMoveRight(origin))
                {
                    posibleMoves.Add(RunnerEnums.Direction.Right);
                }
                return;
            }
            if (centerObstacle != AiObstacleType.Ramp && leftObstacle != AiObstacleType.Wall && rightObstacle == AiObstacleType.Wall)
            {
                if (centerObstacle == AiObstacleType.None)
                {
                    posibleMoves.Add(RunnerEnums.Direction.None);
                }
                posibleMoves.Add(RunnerEnums.Direction.Left);
                return;
            }
            if (centerObstacle != AiObstacleType.Ramp && leftObstacle == AiObstacleType.Wall && rightObstacle != AiObstacleType.Wall)
            {
                if (centerObstacle == AiObstacleType.None)
                {
                    posibleMoves.Add(RunnerEnums.Direction.None);
                }
                posibleMoves.Add(RunnerEnums.Direction.Right);
                return;
            }
        }
        else if (hasLeftTrack && CanMoveLeft(origin))
        {
            ChangeTrackSideCheck(posibleMoves, origin, distance, -_movementController.TrackDistance, RunnerEnums.Direction.Left);
        }
        else if (hasRightTrack && CanMoveRight(origin))
        {
            ChangeTrackSideCheck(posibleMoves, origin, distance, _movementController.TrackDistance, RunnerEnums.Direction.Right);
        }
    }
}
