/*
 * Pools instances per prefab. Destroy deactivates a pooled instance, parents it under the owner
 * and pushes it onto its prefab's free stack. Instantiate pops a free instance, places it, resets
 * its IPoolable components against the prefab and reactivates it, or creates a new instance when
 * none is free. PreparePool only queues prefabs; Process, called each frame, turns at most one
 * queued prefab per time step into a free instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Re-uses instances of prefabs: Destroy puts an instance away inactive, Instantiate takes it out again and resets its
/// IPoolable components against the prefab. Instances asked for by PreparePool are made by Process, one a frame.
/// </summary>
public class GameObjectPool : IUnityObjectManager, IDisposable
{
	private readonly GameObject _owner;
	private readonly bool _unscaledTime;
	/// <summary>
	/// Free, inactive instances per prefab; a key present here is what Contains reports.
	/// </summary>
	private readonly Dictionary<GameObject, Stack<GameObject>> _free = new Dictionary<GameObject, Stack<GameObject>>();
	/// <summary>
	/// Instance to its prefab, for every instance this pool created; an object absent here is not
	/// pooled.
	/// </summary>
	private readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();
	private readonly Queue<GameObject> _pending = new Queue<GameObject>();
	/// <summary>
	/// Starts at negative infinity so the first Process call always runs.
	/// </summary>
	private float _lastProcessTime = float.NegativeInfinity;

	public GameObjectPool(GameObject owner, bool unscaledTime)
	{
		_owner = owner;
		_unscaledTime = unscaledTime;
	}

	public void PreparePool(GameObject prefab)
	{
		PreparePool(prefab, 1);
	}

	public void PreparePool(List<PoolPrepareEntry> entries)
	{
		foreach (PoolPrepareEntry entry in entries)
			PreparePool(entry.Prefab, entry.Count);
	}

	private void PreparePool(GameObject prefab, int count)
	{
		// The stack is made now, so Contains is true even before any instance exists.
		if (!_free.ContainsKey(prefab))
			_free[prefab] = new Stack<GameObject>();
		for (int i = 0; i < count; i++)
			_pending.Enqueue(prefab);
	}

	public bool Contains(GameObject prefab)
	{
		return _free.ContainsKey(prefab);
	}

	public void Process()
	{
		float now = _unscaledTime ? Time.realtimeSinceStartup : Time.time;
		// Within one frame the clock does not move, so a second call in the same frame returns.
		// With scaled time and Time.timeScale at 0, Time.time stops and the queue stalls until
		// time runs again.
		if (_pending.Count == 0 || now <= _lastProcessTime)
			return;
		_lastProcessTime = now;
		GameObject prefab = _pending.Dequeue();
		// The new instance goes straight onto the free stack through Destroy.
		Destroy(Create(prefab, prefab.transform.position, prefab.transform.rotation));
	}

	public Object Instantiate(Object original)
	{
		GameObject prefab = GameObjectOf(original);
		// Without a position, the prefab's own position and rotation are used.
		return Instantiate(original, prefab.transform.position, prefab.transform.rotation);
	}

	public Object Instantiate(Object original, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = GameObjectOf(original);
		Stack<GameObject> free;
		GameObject instance;
		if (_free.TryGetValue(prefab, out free) && free.Count > 0)
		{
			instance = free.Pop();
			// Detaching from the owner puts the instance back at the scene root.
			instance.transform.parent = null;
			instance.transform.position = position;
			instance.transform.rotation = rotation;
			Reset(instance.transform, prefab.transform);
			instance.SetActive(true);
		}
		else
		{
			instance = Create(prefab, position, rotation);
		}
		// When given a component, this returns the component of that type on the instance,
		// matching what Object.Instantiate would return.
		return original is Component ? (Object)instance.GetComponent(original.GetType()) : instance;
	}

	public void Destroy(Object obj)
	{
		GameObject instance = GameObjectOf(obj);
		GameObject prefab;
		if (!_prefabOf.TryGetValue(instance, out prefab))
		{
			// Objects this pool did not create are destroyed normally.
			Object.Destroy(instance);
			return;
		}
		instance.SetActive(false);
		instance.transform.parent = _owner.transform;
		// The check keeps a double Destroy from pushing the same instance twice, which would hand
		// it out twice later.
		if (!_free[prefab].Contains(instance))
			_free[prefab].Push(instance);
	}

	public void Dispose()
	{
		// Only free instances are destroyed; instances still in use stay in the scene.
		foreach (Stack<GameObject> free in _free.Values)
			foreach (GameObject instance in free)
				Object.Destroy(instance);
		_free.Clear();
		_prefabOf.Clear();
		_pending.Clear();
	}

	private GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		var instance = (GameObject)Object.Instantiate(prefab, position, rotation);
		if (!_free.ContainsKey(prefab))
			_free[prefab] = new Stack<GameObject>();
		_prefabOf[instance] = prefab;
		// Passing true includes inactive children, so every poolable in the hierarchy learns its
		// pool.
		foreach (IPoolable poolable in instance.GetComponentsInChildren<IPoolable>(true))
			poolable.Pool = this;
		return instance;
	}

	private static void Reset(Transform instance, Transform original)
	{
		foreach (IPoolable poolable in instance.GetComponents<IPoolable>())
			poolable.PoolReset(original.gameObject);
		// Children are paired by index, and pairing stops at the shorter hierarchy, so the
		// instance must keep the prefab's child order for resets to match.
		for (int i = 0; i < instance.childCount && i < original.childCount; i++)
			Reset(instance.GetChild(i), original.GetChild(i));
	}

	private static GameObject GameObjectOf(Object obj)
	{
		return obj is Component ? ((Component)obj).gameObject : (GameObject)obj;
	}
}
