using UnityEngine;

/// <summary>
/// Plain Instantiate and Destroy, for objects with no pool.
/// </summary>
public class UnityObjectManager : IUnityObjectManager
{
	public static readonly IUnityObjectManager Default = new UnityObjectManager();

	public Object Instantiate(Object original)
	{
		return Object.Instantiate(original);
	}

	public Object Instantiate(Object original, Vector3 position, Quaternion rotation)
	{
		return Object.Instantiate(original, position, rotation);
	}

	public void Destroy(Object obj)
	{
		Object.Destroy(obj);
	}
}
