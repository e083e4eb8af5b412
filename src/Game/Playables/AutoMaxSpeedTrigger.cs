/*
 * Interactable that sets the mover's AutoMaxSpeed flag to this trigger's configured value.
 */
using UnityEngine;

public class AutoMaxSpeedTrigger : MonoBehaviour, IInteractable {

	[SerializeField]
	private bool _autoMaxSpeed;
	
	public void Interact(MovementController movementController) {
		movementController.AutoMaxSpeed = _autoMaxSpeed;
	}
	
	
}
