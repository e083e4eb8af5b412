/*
 * A pickup that, on interaction, applies its power-up, notifies movement and missions, and hides
 * itself; PoolReset turns the collider and visual back on for reuse.
 */
using UnityEngine;

public class PowerUpItem : MonoBehaviour, IInteractable, IPoolable
{
	[SerializeField] GameObject _visual;
	[SerializeField] private PowerUp _powerUp;

	public GameObject Visual { get { return _visual; } }

	#region IInteractable implementation

	public void Interact(MovementController movementController)
	{
		movementController.OnPowerUpCollected();
		PowerUpController.Instance.Use(_powerUp);
		MissionsController.Instance.OnCollectedPowerUp(_powerUp);
		GetComponent<Collider>().enabled = false;
		Visual.SetActive(false);
	}

	#endregion

	#region IPoolable implementation

	public GameObjectPool Pool
	{
		// The assigned pool is discarded.
		set { }
	}

	public void PoolReset(GameObject original)
	{
		GetComponent<Collider>().enabled = true;
		Visual.SetActive(true);
	}

	#endregion
}
