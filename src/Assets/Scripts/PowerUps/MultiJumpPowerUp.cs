using UnityEngine;

/// <summary>
/// Power-up giving the player the ability of a jump several times in mid-air
/// </summary>
public class MultiJumpPowerUp : TimeBasedPowerUp
{
	[SerializeField]
	private int _jumpCount = 2;

	private int _jumpsBefore;
	
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		_jumpsBefore = controller.MaxJumps;
		controller.MaxJumps = _jumpCount;
	}

	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		controller.MaxJumps = _jumpsBefore;
	}
}
