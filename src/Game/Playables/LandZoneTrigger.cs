/*
 * Interactable zone that calls Land on any mover that interacts with it.
 */
using UnityEngine;

public class LandZoneTrigger : MonoBehaviour, IInteractable {

	
	public void Interact(MovementController movementController) {
		movementController.Land();
	}
	
	
}
