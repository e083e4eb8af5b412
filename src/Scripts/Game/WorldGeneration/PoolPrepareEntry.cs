using System;
using UnityEngine;

/// <summary>
/// A prefab and how many instances to make ready in the pool.
/// </summary>
[Serializable]
public class PoolPrepareEntry
{
	public GameObject Prefab;
	public int Count = 1;
}
