/// <summary>
/// Vulnerable.
/// </summary>
public interface IVulnerable
{
	void ApplyDamage(ProjectileController projectile);
}
