/*
 * Reads mouse button 0 each frame. It stores the position at press, and at release it measures the
 * drag: shorter than _minSwipeDistance is a tap at the release point, anything longer is a
 * four-direction swipe. Results go out through the two events, and HandleGesture and HandleTap are
 * public so other code can raise them directly.
 */
using System;
using UnityEngine;

/// <summary>
/// Turns touches into taps and four-direction swipes.
/// </summary>
public class InputController : MonoBehaviour, IInputInterface
{
	public event Action<Gesture.GestureData> EventHandleGesture;
	public event Action<Vector2> EventHandleTap;

	[SerializeField]
	private float _minSwipeDistance = 40f;

	private Vector2 _touchStart;

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
			_touchStart = Input.mousePosition;

		if (!Input.GetMouseButtonUp(0))
			return;

		Vector2 delta = (Vector2)Input.mousePosition - _touchStart;
		// A drag of (30, 20) is about 36 long, below the default 40, so it counts as a tap.
		if (delta.magnitude < _minSwipeDistance)
		{
			HandleTap(Input.mousePosition);
			return;
		}

		// Atan2 gives degrees from -180 to 180: 0 points right and 90 points up.
		float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
		RunnerEnums.Direction direction;
		// The larger axis decides the direction. On a tie the swipe counts as vertical: (50, 50)
		// gives Up.
		if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
			direction = delta.x > 0 ? RunnerEnums.Direction.Right : RunnerEnums.Direction.Left;
		else
			direction = delta.y > 0 ? RunnerEnums.Direction.Up : RunnerEnums.Direction.Down;

		HandleGesture(new Gesture.GestureData
		{
			totalDirections = Gesture.GestureTotalDirections.Four,
			direction = direction,
			angle = angle
		});
	}

	public void HandleGesture(Gesture.GestureData data)
	{
		if (EventHandleGesture != null)
			EventHandleGesture(data);
	}

	public void HandleTap(Vector2 position)
	{
		if (EventHandleTap != null)
			EventHandleTap(position);
	}
}
