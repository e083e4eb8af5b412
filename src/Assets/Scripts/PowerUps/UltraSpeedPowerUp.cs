using UnityEngine;
using System;

/// <summary>
/// Power-up for stopping collisions and making the player very fast
/// </summary>
public class UltraSpeedPowerUp : TimeBasedPowerUp
{
	private float _cameraFov;
	
	/// <summary>
	/// Start the effect 
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void StartEffect(MovementController controller)
	{
		controller.StartFly();
		if (Camera.main != null)
			_cameraFov = Camera.main.fieldOfView;
	}
	
	/// <summary>
	/// End the effect
	/// </summary>
	/// <param name="controller">Movement controller applying the effect</param>
	public override void EndEffect(MovementController controller)
	{
		controller.EndFly();
		if (Camera.main != null)
			Camera.main.fieldOfView = _cameraFov;
	}
	
	/// <summary>
	/// Update the effect, changing camera FOV
	/// </summary>
	/// <param name="controller">Controller with movement</param>
	/// <param name="progress">Progress used to compute camera FOV</param>
	public override void UpdateEffect(MovementController controller, float progress)
	{
		if (Camera.main != null)
		{
			float f = Mathf.Pow((progress-0.5f)*2, 2f);
			Camera.main.fieldOfView = Mathf.Lerp(100, _cameraFov, f);
		}
			
	}
}
