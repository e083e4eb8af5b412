using UnityEngine;

/// <summary>
/// Base of the scene singletons: the last awoken instance, or null when there is none.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance { get { return _instance; } }

	protected virtual void Awake()
	{
		_instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		if ((object)_instance == this)
			_instance = null;
	}
}
