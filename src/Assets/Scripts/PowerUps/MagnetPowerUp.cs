using UnityEngine;

/// <summary>
/// Power-up for attracting all nearby objects
/// </summary>
public class MagnetPowerUp : TimeBasedPowerUp
{
	private MagnetController _magnetController;
	
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		if (_magnetController == null)
			_magnetController = FindObjectOfType(typeof(MagnetController)) as MagnetController;
		
		_magnetController.enabled = true;
	}

	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		_magnetController.enabled = false;
	}
}
