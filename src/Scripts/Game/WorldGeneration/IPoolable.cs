/// <summary>
/// A component of a pooled object: told its pool, and reset when the object is taken from the pool again.
/// </summary>
public interface IPoolable
{
	GameObjectPool Pool { set; }

	/// <summary>
	/// Resets this component; original is its counterpart in the prefab.
	/// </summary>
	void PoolReset(UnityEngine.GameObject original);
}
