using UnityEngine;

/// <summary>
/// The scene's pool, for objects that come and go during a run (projectiles).
/// </summary>
public class SceneGameObjectPool : MonoBehaviour
{
	private static GameObjectPool _pool;

	public static IUnityObjectManager Manager { get { return _pool; } }

	private void Awake()
	{
		_pool = new GameObjectPool(gameObject, unscaledTime: false);
	}

	private void Update()
	{
		_pool.Process();
	}

	private void OnDestroy()
	{
		_pool.Dispose();
		_pool = null;
	}
}
