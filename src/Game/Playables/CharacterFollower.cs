/*
 * Keeps the companion at the target's x, at height 0 and _currentDistance behind it on z.
 * LateUpdate eases it there with Lerp on GameTime, so it holds still while the game is paused.
 * Following starts with OnRunStart and stops during a flight; the end of a flight and a revive
 * both snap it into place.
 */
using UnityEngine;

/// <summary>
/// The companion that runs behind the player, closer when only one life is left.
/// </summary>
public class CharacterFollower : MonoBehaviour
{
	[SerializeField] private Transform _target;
	[SerializeField] private float _distance = 6f;
	[SerializeField] private float _dangerDistance = 2.5f;
	[SerializeField] private float _followSpeed = 5f;

	private bool _following;
	private float _currentDistance;

	private void Awake()
	{
		_currentDistance = _distance;
	}

	private void LateUpdate()
	{
		if (_following)
			transform.position = Vector3.Lerp(transform.position, TargetPosition(), _followSpeed * GameTime.DeltaTime);
	}

	private Vector3 TargetPosition()
	{
		return new Vector3(_target.position.x, 0f, _target.position.z - _currentDistance);
	}

	public void OnLifeChanged(int lifes)
	{
		// With one life or none left, it closes in to _dangerDistance; otherwise it keeps
		// _distance.
		_currentDistance = lifes <= 1 ? _dangerDistance : _distance;
	}

	public void OnRunStart()
	{
		_following = true;
	}

	public void OnRevive(Vector3 position)
	{
		transform.position = TargetPosition();
	}

	public void OnFlyStart()
	{
		_following = false;
	}

	public void OnFlyEnd()
	{
		transform.position = TargetPosition();
		_following = true;
	}
}
