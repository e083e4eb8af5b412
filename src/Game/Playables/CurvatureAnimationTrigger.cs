/*
 * Interactable that asks the curvature controller singleton, when it exists, to play a configured
 * animation clip.
 */
using UnityEngine;

public class CurvatureAnimationTrigger : MonoBehaviour, IInteractable {

	[SerializeField]
	private AnimationClip _clip;
	
	public void Interact(MovementController movementController) {
		if (Singleton<CurvatureController>.Instance != null) {
			Singleton<CurvatureController>.Instance.PlayAnimationClip(_clip);
		}
	}
}
