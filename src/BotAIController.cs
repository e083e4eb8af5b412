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

    private List<RunnerEnums.Direction> _posibleMoves;

    private float _lastTrackChangeCheck;

    private float _randomTrackChangeTime;

    private bool _decisionPending;

    private bool _updatingTrackChange;

    public void Awake()
    {
        _posibleMoves = new List<RunnerEnums.Direction>();
        GenerateNewRandomTime();
        _movementController.EventStrafeFinish += new System.Action<bool>(OnStrafeFinish);
        _movementController.EventStrafeStart += new System.Action<RunnerEnums.Direction, bool>(OnStrafeStart);
    }

    private void Update()
    {
        ProcessAi();
    }

    public void ProcessAi()
    {
        _posibleMoves.Clear();
        if (Time.time - _lastTrackChangeCheck > _randomTrackChangeTime || _decisionPending)
        {
            GenerateNewRandomTime();
            ChangeTrack(_posibleMoves, _trackChangeDistance);
            _lastTrackChangeCheck = Time.time;
            _decisionPending = false;
        }
        CheckForBoards(_posibleMoves);
        if (_posibleMoves.Count > 0)
        {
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
        float num = _sensorDistance;
        Vector3 vector = _movementController.gameObject.collider.bounds.center + Vector3.up * _topSensorOffset;
        Vector3 vector2 = _movementController.gameObject.collider.bounds.center + Vector3.up * _baseSensorOffset;
        Debug.DrawRay(vector, Vector3.forward * num, Color.magenta);
        Debug.DrawRay(vector2, Vector3.forward * num, Color.yellow);
        bool flag = false;
        bool flag2 = false;
        RaycastHit hitInfo;
        if (Physics.Raycast(vector, Vector3.forward, out hitInfo, num, RunnerUtil.BotCollisionMask))
        {
            flag = IsOrtogonal(Vector3.forward, hitInfo.normal);
        }
        if (Physics.Raycast(vector2, Vector3.forward, out hitInfo, num, RunnerUtil.BotCollisionMask))
        {
            if (!hitInfo.collider.gameObject.name.Contains("JumpPlatform"))
            {
                flag2 = IsOrtogonal(Vector3.forward, hitInfo.normal);
            }
            if (hitInfo.collider.gameObject.name.Contains("Vase") || hitInfo.collider.gameObject.name.Contains("Barrel"))
            {
                _inputInterface.HandleTap(new Vector2(200f, 200f));
            }
        }
        if (flag && flag2)
        {
            if (posibleMoves.Count == 0)
            {
                if (_updatingTrackChange)
                {
                    _decisionPending = true;
                }
                else
                {
                    ChangeTrack(posibleMoves, num);
                }
            }
        }
        else if (flag)
        {
            posibleMoves.Clear();
            posibleMoves.Add(RunnerEnums.Direction.Down);
        }
        else if (flag2)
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

    private bool IsOrtogonal(Vector3 v1, Vector3 v2)
    {
        float num = Vector3.Angle(v1, v2);
        return num < 181f && num > 179f;
    }

    private bool HasLeftTrack(int currentTrack)
    {
        return currentTrack - 1 >= -_movementController.MaxTrackIndex;
    }

    private bool HasRightTrack(int currentTrack)
    {
        return currentTrack + 1 <= _movementController.MaxTrackIndex;
    }

    private bool CanMoveLeft(Vector3 origin)
    {
        return !Physics.Raycast(origin, -Vector3.right, _movementController.TrackDistance);
    }

    private bool CanMoveRight(Vector3 origin)
    {
        return !Physics.Raycast(origin, Vector3.right, _movementController.TrackDistance);
    }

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

    private void ChangeTrackSideCheck(List<RunnerEnums.Direction> posibleMoves, Vector3 origin, float distance, float sideOffset, RunnerEnums.Direction result)
    {
        float hitDistance;
        AiObstacleType aiObstacleType = CheckObstacle(origin, 0f, distance, out hitDistance);
        float hitDistance2;
        AiObstacleType aiObstacleType2 = CheckObstacle(origin, sideOffset, distance, out hitDistance2);
        if (aiObstacleType == AiObstacleType.Wall && aiObstacleType2 == AiObstacleType.Wall)
        {
            if (Mathf.Approximately(hitDistance2, hitDistance))
            {
                posibleMoves.Add(result);
                _decisionPending = true;
            }
            else if (hitDistance2 > hitDistance)
            {
                posibleMoves.Add(result);
            }
        }
        else if (aiObstacleType == AiObstacleType.None && aiObstacleType2 == AiObstacleType.None)
        {
            posibleMoves.Add(result);
            posibleMoves.Add(RunnerEnums.Direction.None);
        }
        else if (aiObstacleType != AiObstacleType.Ramp && aiObstacleType2 != AiObstacleType.Wall)
        {
            posibleMoves.Add(result);
        }
    }

    private void ChangeTrack(List<RunnerEnums.Direction> posibleMoves, float distance)
    {
        Vector3 origin = new Vector3(_movementController.CurrentTrack * _movementController.TrackDistance, _movementController.gameObject.collider.bounds.center.y + _baseSensorOffset, _movementController.transform.position.z);
        bool flag = HasLeftTrack(_movementController.CurrentTrack);
        bool flag2 = HasRightTrack(_movementController.CurrentTrack);
        if (flag && flag2)
        {
            float hitDistance;
            AiObstacleType aiObstacleType = CheckObstacle(origin, 0f, distance, out hitDistance);
            float hitDistance2;
            AiObstacleType aiObstacleType2 = CheckObstacle(origin, -_movementController.TrackDistance, distance, out hitDistance2);
            float hitDistance3;
            AiObstacleType aiObstacleType3 = CheckObstacle(origin, _movementController.TrackDistance, distance, out hitDistance3);
            if (aiObstacleType != AiObstacleType.Ramp && aiObstacleType2 != AiObstacleType.Wall && aiObstacleType3 != AiObstacleType.Wall)
            {
                if (aiObstacleType == AiObstacleType.None)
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
            if (aiObstacleType != AiObstacleType.Ramp && aiObstacleType2 != AiObstacleType.Wall && aiObstacleType3 == AiObstacleType.Wall)
            {
                if (aiObstacleType == AiObstacleType.None)
                {
                    posibleMoves.Add(RunnerEnums.Direction.None);
                }
                posibleMoves.Add(RunnerEnums.Direction.Left);
                return;
            }
            if (aiObstacleType != AiObstacleType.Ramp && aiObstacleType2 == AiObstacleType.Wall && aiObstacleType3 != AiObstacleType.Wall)
            {
                if (aiObstacleType == AiObstacleType.None)
                {
                    posibleMoves.Add(RunnerEnums.Direction.None);
                }
                posibleMoves.Add(RunnerEnums.Direction.Right);
                return;
            }
        }
        else if (flag && CanMoveLeft(origin))
        {
            ChangeTrackSideCheck(posibleMoves, origin, distance, -_movementController.TrackDistance, RunnerEnums.Direction.Left);
        }
        else if (flag2 && CanMoveRight(origin))
        {
            ChangeTrackSideCheck(posibleMoves, origin, distance, _movementController.TrackDistance, RunnerEnums.Direction.Right);
        }
    }
}
