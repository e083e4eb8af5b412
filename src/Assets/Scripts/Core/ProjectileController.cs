/*
 * Pooled projectile that is pushed along its forward axis every frame, spins its visual, and
 * removes itself once it strays past a maximum distance from its launch point. On a collision it
 * either damages an IVulnerable target or plays a wall-hit sound, then is destroyed through its
 * pool or the default object manager. Setup supplies the origin and range that Update measures
 * against.
 */
using UnityEngine;

public class ProjectileController : MonoBehaviour, IPoolable {
	[SerializeField]
	private float _speed = 50f;
	[SerializeField]
	private float _damage = 10f;
	[SerializeField]
	private float _rotationSpeed = 180f;

	[SerializeField]
	private SFXData _hitWallSound;

	[SerializeField]
	private Transform _visualTransform;

	private Vector3 _origin;
	private float _maxDistance;
	private float _initialSpeed;

	public float Damage {
		get { return _damage; }
	}

	/// <summary>
	/// Call this before the first Update; with the default zero origin and zero range, any position
	/// away from the world origin already counts as out of range.
	/// </summary>
	public void Setup(Vector3 origin, float maxDistance, float initialSpeed) {
		_origin = origin;
		_maxDistance = maxDistance;
		_initialSpeed = initialSpeed;
	}

	void Update() {
		// Velocity is overwritten every frame, so drag or collisions cannot slow the projectile;
		// for example, a speed of 50 plus an initial speed of 10 gives 60 units per second.
		rigidbody.velocity = transform.forward.normalized * (_speed + _initialSpeed);
		_visualTransform.Rotate(0, _rotationSpeed * GameTime.DeltaTime, 0);

		float dist = Vector3.Distance(transform.position, _origin);
		if (dist > _maxDistance) {
			SceneGameObjectPool.Manager.Destroy(gameObject);
		}
	}

	public GameObjectPool Pool {
		set {
			_pool = value;
		}
	}

	public void PoolReset(GameObject original) {
		rigidbody.velocity = Vector3.zero;
	}
	
	
	#region impact detection
	private GameObjectPool _pool;
	
	/// <summary>
	/// Destroys through the assigned pool when there is one, and otherwise through
	/// UnityObjectManager.Default.
	/// </summary>
	private IUnityObjectManager ObjectManager {
		get {
			if (_pool != null) {
				return _pool;
			} else {
				return UnityObjectManager.Default;
			}
		}
	}
	
	/// <summary>
	/// Vulnerable targets handle the hit themselves, so the wall sound plays only on objects
	/// without IVulnerable.
	/// </summary>
	public void OnCollisionEnter(Collision collision) {
		IVulnerable vulnerable = collision.gameObject.GetComponent(typeof(IVulnerable)) as IVulnerable;
		if (vulnerable != null) {
			vulnerable.ApplyDamage(this);
		}
		else if (Singleton<SoundManager>.Instance != null) {
			Singleton<SoundManager>.Instance.PlaySoundEffect(_hitWallSound);
		}
		ObjectManager.Destroy(gameObject);
	}
	#endregion
}
