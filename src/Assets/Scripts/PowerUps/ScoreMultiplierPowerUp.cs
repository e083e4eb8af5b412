using UnityEngine;

/// <summary>
/// Power-up for incrasing the score multiplier
/// </summary>
public class ScoreMultiplierPowerUp : TimeBasedPowerUp
{
	[SerializeField]
	private int _multiplier = 2;
	
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		controller.ScoreMultiplier = _multiplier;
	}

	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		controller.ScoreMultiplier = 1;
	}
}
