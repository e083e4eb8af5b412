/// <summary>
/// Shared enums for move directions and the body part an obstacle hits.
/// </summary>
public static class RunnerEnums
{
	public enum Direction
	{
		None,
		Left,
		Right,
		Up,
		Down
	}

	public enum BodyPart
	{
		Head,
		Chest
	}
}
