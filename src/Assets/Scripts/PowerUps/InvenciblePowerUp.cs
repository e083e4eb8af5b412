using UnityEngine;

/// <summary>
/// Power-up for giving invencibility
/// </summary>
public class InvenciblePowerUp : TimeBasedPowerUp
{
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		controller.Invencible = true;
	}
	
	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		controller.Invencible = false;
	}
}
