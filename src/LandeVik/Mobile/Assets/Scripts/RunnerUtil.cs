/// <summary>
/// Layers: 0 default (ground and obstacles), 2 ignore raycast (pickups and triggers), 8 player.
/// </summary>
public static class RunnerUtil
{
	public static readonly int PlayerCollisionMask = 1 << 0;

	public static readonly int BotCollisionMask = 1 << 0;
}
