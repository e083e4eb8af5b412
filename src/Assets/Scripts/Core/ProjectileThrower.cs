/*
 * Spawns a pooled projectile in front of an origin transform when Throw is called, with a minimum
 * interval between throws, then plays a throw sound and raises EventThrowing.
 */
using UnityEngine;

public class ProjectileThrower : MonoBehaviour {

	[SerializeField]
	private ProjectileController _projectileController;

	[SerializeField]
	private Transform _origin;

	[SerializeField]
	private SFXData _throwSound;

	[SerializeField]
	private float _throwInterval = 0.2f;

	[SerializeField]
	private float _maxDistance = 30f;

	public System.Action EventThrowing;

	private float _lastThrowTime;
	
	public void Throw(float initialSpeed) {
		float timeDelta = Time.time - _lastThrowTime;
		// The check is strictly greater. With an interval of 0.2 and the last throw at 1.0, a call
		// at 1.2 is ignored and a call at 1.25 fires.
		if (timeDelta > _throwInterval) {
			_lastThrowTime = Time.time;
			GameObject projectileObject = SceneGameObjectPool.Manager.Instantiate(_projectileController.gameObject, 
				_origin.position + _origin.forward * 3, //add a small forward offset
				_origin.rotation) as GameObject;
			ProjectileController projectile = projectileObject.GetComponent<ProjectileController>();
			// Setup receives the origin position itself, not the spawn point 3 units ahead along
			// the origin's forward axis.
			projectile.Setup(_origin.position, _maxDistance, initialSpeed);

			if (Singleton<SoundManager>.Instance != null) {
				Singleton<SoundManager>.Instance.PlaySoundEffect(_throwSound);
			}

			if (EventThrowing != null) {
				EventThrowing();
			}
		}
	}
}
