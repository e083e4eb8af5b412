/*
 * Subscribes in Awake to the MovementController's events and turns each one into an Animator
 * trigger or bool. The Animator is supplied later through SetAnimator; until then, or while it is
 * null, events are dropped. Passing a new Animator redirects every later event to it, which lets
 * the character model be swapped.
 */
using UnityEngine;

/// <summary>
/// Drives the character's Animator from the MovementController beside it.
/// </summary>
[RequireComponent(typeof(MovementController))]
public class AnimationController : MonoBehaviour
{
	private Animator _animator;

	public void SetAnimator(Animator animator)
	{
		_animator = animator;
	}

	private void Awake()
	{
		MovementController controller = GetComponent<MovementController>();
		// These handlers are never removed; they stay attached as long as the MovementController
		// exists.
		controller.EventRunStart += () => SetBool("Run", true);
		controller.EventJump += (special, extraSpeed) => SetTrigger("Jump");
		controller.EventLand += () => SetTrigger("Land");
		controller.EventFalling += () => SetTrigger("Fall");
		controller.EventSlideStart += (duration, grounded) => SetBool("Slide", true);
		controller.EventSlideFinish += () => SetBool("Slide", false);
		controller.EventStrafeStart += (direction, grounded) => SetTrigger(direction == RunnerEnums.Direction.Left ? "StrafeLeft" : "StrafeRight");
		controller.EventThrowing += () => SetTrigger("Throw");
		// A hit on Head plays HitHead; any other body part plays HitChest.
		controller.EventFrontCollision += (lifes, obstacle, bodyPart) => SetTrigger(bodyPart == RunnerEnums.BodyPart.Head ? "HitHead" : "HitChest");
		controller.EventRevive += position => SetTrigger("Revive");
	}

	private void SetBool(string name, bool value)
	{
		if (_animator != null)
			_animator.SetBool(name, value);
	}

	private void SetTrigger(string name)
	{
		if (_animator != null)
			_animator.SetTrigger(name);
	}
}
