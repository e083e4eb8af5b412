/*
 * Pooled breakable obstacle that is destroyed by any projectile hit, plays a sound, reports itself
 * to missions, hides its renderers and collider, and plays its child particle systems. PoolReset
 * turns the same renderers and collider back on. Kind lets other code tell barrels, vases and
 * other types apart.
 */
using UnityEngine;

public class Destructable : MonoBehaviour, IVulnerable, IPoolable {
    public enum Kind {
        Any,
        Barrel,
        Vase
    }

    [SerializeField]
    private SFXData _destroySound;
	
    [SerializeField]
    private Renderer[] _renderersToDisable;
    [SerializeField]
    private Kind _kind;

    public Kind DestructableKind {
        get {
            return _kind;
        }
    }

    /// <summary>
    /// The projectile's damage is not read, so a single hit always destroys the object.
    /// </summary>
    public void ApplyDamage(ProjectileController projectile) {
        if (Singleton<SoundManager>.Instance != null) {
            Singleton<SoundManager>.Instance.PlaySoundEffect(_destroySound);
        }
        Destruct();
    }

    /// <summary>
    /// The GameObject stays active while destroyed, so its child particles can play and the pool
    /// can restore it later.
    /// </summary>
    public void Destruct() {
        if (Singleton<MissionsController>.Instance != null) {
            Singleton<MissionsController>.Instance.OnObstacleDestroyed(this);
        }

        if (_renderersToDisable != null) {
            foreach (Renderer rend in _renderersToDisable) {
                rend.enabled = false;
            }
        }

        if (renderer != null) {
            renderer.enabled = false;
        }

        // Turning off the collider stops further projectile hits and collisions with the now
        // invisible object.
        collider.enabled = false;


        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem parts in particles) {
            parts.Play();
        }
    }


    #region IPoolable implementation
    public GameObjectPool Pool {
        set {


        }
    }

    /// <summary>
    /// Turns back on the renderers and collider that Destruct turned off.
    /// </summary>
    public void PoolReset(GameObject original) {
        if (_renderersToDisable != null) {
            foreach (Renderer rend in _renderersToDisable) {
                rend.enabled = true;
            }
        }

        if (renderer != null) {
            renderer.enabled = true;
        }

        collider.enabled = true;
    }
    #endregion

}
