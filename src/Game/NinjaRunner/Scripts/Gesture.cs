/// <summary>
/// A swipe: how many directions it is told apart in, its direction and its angle in degrees.
/// </summary>
public class Gesture
{
	public enum GestureTotalDirections
	{
		Four
	}

	public class GestureData
	{
		public GestureTotalDirections totalDirections;
		public RunnerEnums.Direction direction;
		public float angle;
	}
}
