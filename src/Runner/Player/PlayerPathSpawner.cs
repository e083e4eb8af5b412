/*
 * Lays a trail of prefab instances along the path a runner would take from this object, using the
 * movement controller's max speed, jump speed and gravity. Each frame UpdateInstances rebuilds the
 * trail only when those values have changed since the last build. It moves existing instances to
 * the new points, creates extra ones through the pool or the default manager, and destroys any
 * left over. DestroyInstances zeroes the cached values so that the next update rebuilds the trail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPathSpawner : MonoBehaviour, IPoolable
{
	[SerializeField] GameObject _prefab;
	[SerializeField, Range(0, 10)] float _extraJumpSpeed;
	[SerializeField, Range(0.01f, 10)] float _spacing = 3;
	[SerializeField, Range(0, 10)] float _duration;
	[SerializeField, Range(0.01f, 100)] float _maxDistance;
	[SerializeField, Range(0, 100)] int _maxCount;

	[SerializeField]
	bool _isJump = true;

	List<GameObject> _instances;
	float _setSpeed;
	float _setJumpSpeed;
	float _setGravity;
	GameObjectPool _pool;

	void Awake()
	{
		_instances = new List<GameObject>();
		// With no extra jump speed, a zero duration makes EnumeratePoints stop at the ground snap
		// or at a distance or count limit.
		if (_extraJumpSpeed == 0)
			_duration = 0;
	}

	void Start()
	{
		UpdateInstances();
	}

	void Update()
	{
		UpdateInstances();
	}

	float ExtraJumpSpeed { get { return _extraJumpSpeed; } }

	IUnityObjectManager ObjectManager
	{
		get
		{
			if (_pool != null)
				return _pool;

			return UnityObjectManager.Default;
		}
	}

	public GameObjectPool Pool
	{
		set { _pool = value; }
	}

	public void PoolReset(GameObject original)
	{
		DestroyInstances();
	}

	void OnDestroy()
	{
		DestroyInstances();
	}

	void UpdateInstances()
	{
		var i = 0;

		var movement = RunnerController.Instance.MovementController;
		// The multiplier is clamped to at least 1, so base 10, extra 2 and multiplier 0.5 give a
		// jump speed of 12.
		float jumpSpeed = movement.JumpSpeed + (_extraJumpSpeed * Mathf.Max(1, movement.SpeedMultiplier));

		// Max speed changes under 0.05 are ignored.
		if (Mathf.Abs(_setSpeed - movement.MaxSpeed) < 0.05f &&
			Mathf.Approximately(_setJumpSpeed, jumpSpeed) &&
			Mathf.Approximately(_setGravity, movement.Gravity))
		{
			return;
		}

		foreach (var pos in EnumeratePoints(movement.MaxSpeed, jumpSpeed, movement.Gravity))
		{
			if (i < _instances.Count)
			{
				var instance = _instances[i];
				instance.transform.position = pos;
			}
			else
			{
				var instance = ObjectManager.Instantiate(_prefab, pos, transform.rotation) as GameObject;
				instance.transform.parent = transform;
				_instances.Add(instance);
			}

			++i;
		}

		if (_instances.Count > i)
		{
			for (var r = i; r < _instances.Count; ++r)
			{
				ObjectManager.Destroy(_instances[r]);
			}

			_instances.RemoveRange(i, _instances.Count - i);
		}

		_setSpeed = movement.MaxSpeed;
		_setJumpSpeed = jumpSpeed;
		_setGravity = movement.Gravity;
	}

	void DestroyInstances()
	{
		if (_instances == null)
			return;

		foreach (var instance in _instances)
		{
			ObjectManager.Destroy(instance);
		}

		_instances.Clear();

		_setSpeed = 0;
		_setJumpSpeed = 0;
		_setGravity = 0;
	}

	IEnumerable<Vector3> EnumeratePoints(float moveSpeed, float jumpSpeed, float gravity)
	{
		var pos = transform.position;
		var speed = transform.TransformDirection(0, _isJump ? jumpSpeed : 0, moveSpeed);

		int count = 0;
		float groundSnapEpsilon = 0.15f * _spacing;
		float time = 0;

		while (_duration == 0 || time < _duration)
		{
			yield return pos;

			// Each step is timed to cover about _spacing units, so spacing 3 at speed 12 gives a
			// dt of 0.25.
			float dt = _spacing / speed.magnitude;
			var accOffset = new Vector3(0, -gravity * dt, 0);

			// trapezoidal numeric integration
			pos += (speed + accOffset * 0.5f) * dt;
			speed += accOffset;

			// Points within 15% of the spacing above the start height snap to the ground. With no
			// duration, the snapped point ends the path.
			if (pos.y < transform.position.y + groundSnapEpsilon)
			{
				pos.y = transform.position.y;
				speed.y = 0;

				if (_duration == 0)
				{
					yield return pos;
					yield break;
				}
			}

			time += dt;

			count++;
			if (_maxDistance != 0 && Mathf.Abs(transform.position.z - pos.z) >= _maxDistance)
				yield break;
			if (_maxCount != 0 && count >= _maxCount)
				yield break;
		}
	}
}
