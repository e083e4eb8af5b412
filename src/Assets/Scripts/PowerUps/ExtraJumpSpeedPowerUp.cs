using UnityEngine;

/// <summary>
/// Power-up increasing the height of the jump
/// </summary>
public class ExtraJumpSpeedPowerUp : TimeBasedPowerUp
{
	[SerializeField]
	private int _extraJumpSpeed = 5;
	
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		controller.ExtraJumpSpeed = _extraJumpSpeed;
	}

	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		controller.ExtraJumpSpeed = 0;
	}
}
