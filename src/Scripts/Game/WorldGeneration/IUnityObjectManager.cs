using UnityEngine;

/// <summary>
/// Creates and destroys objects: straight through Unity, or through a pool.
/// </summary>
public interface IUnityObjectManager
{
	Object Instantiate(Object original);

	Object Instantiate(Object original, Vector3 position, Quaternion rotation);

	void Destroy(Object obj);
}
