using UnityEngine;

/// <summary>
/// While enabled, pulls the coins in reach to the player.
/// </summary>
public class MagnetController : MonoBehaviour
{
	[SerializeField]
	private Transform _target;

	[SerializeField]
	private float _radius = 8f;

	private void Update()
	{
		foreach (Coin coin in FindObjectsOfType(typeof(Coin)))
		{
			if (coin.collider.enabled && Vector3.Distance(coin.transform.position, _target.position) <= _radius)
				coin.MoveToTarget(_target);
		}
	}
}
