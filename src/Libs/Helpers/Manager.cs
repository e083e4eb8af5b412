using UnityEngine;

/// <summary>
/// Base of the persistent managers: a singleton kept across scene loads.
/// </summary>
public abstract class Manager<T> : Singleton<T> where T : Manager<T>
{
	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}
}
