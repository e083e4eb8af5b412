/// <summary>
/// A power-up applied once, with no duration.
/// </summary>
public abstract class SingleUsePowerUp : PowerUp
{
	public abstract void ApplyEffect(MovementController controller);
}
