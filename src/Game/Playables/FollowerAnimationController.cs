/*
 * Turns the player's move callbacks into Animator parameters. The parameter names have to match
 * the Animator controller. Only strafe direction, strafe-finish grounding and the life count feed
 * the Animator; the other arguments are ignored.
 */
using UnityEngine;

/// <summary>
/// Drives the companion's Animator from the player's moves.
/// </summary>
public class FollowerAnimationController : MonoBehaviour
{
	[SerializeField] private Animator _animator;

	public void OnStrafeStart(RunnerEnums.Direction direction, bool isGrounded)
	{
		// Any direction other than Left plays StrafeRight.
		_animator.SetTrigger(direction == RunnerEnums.Direction.Left ? "StrafeLeft" : "StrafeRight");
	}

	public void OnStrafeFinish(bool isGrounded)
	{
		_animator.SetBool("Grounded", isGrounded);
	}

	public void OnJump(bool special, float extraSpeed)
	{
		_animator.SetTrigger("Jump");
	}

	public void OnLand()
	{
		_animator.SetTrigger("Land");
	}

	public void OnRunStart()
	{
		_animator.SetBool("Run", true);
	}

	public void OnFalling()
	{
		_animator.SetTrigger("Fall");
	}

	public void OnLifeChanged(int lifes)
	{
		_animator.SetInteger("Lifes", lifes);
	}

	public void OnRevive(Vector3 position)
	{
		_animator.SetTrigger("Revive");
	}
}
