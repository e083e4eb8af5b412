/*
 * A collectible box that, when interacted with, increments and notifies the player's movement
 * controller, disables its collider and hides its visual, then plays a collect sound if a sound
 * manager exists; PoolReset re-enables both for reuse.
 */
using UnityEngine;

public class MisteryBoxItem : MonoBehaviour, IInteractable, IPoolable
{
    [SerializeField]
    private GameObject _visual;

    [SerializeField]
    private SFXData _collectSound;
    
    #region IPoolable implementation
    public GameObjectPool Pool
    {
        set {}
    }
    #endregion


    public GameObject Visual
    {
        get { return _visual; }
    }

    public void Interact(MovementController movementController)
    {
        ++movementController.CollectedMisteryBoxes;
        movementController.OnMisteryBoxCollected();
        // Disabling the collider stops the box from being collected again while it stays in the
        // scene.
        collider.enabled = false;
        Visual.SetActive(false);

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySoundEffect(_collectSound);
        }
    }
    
    public void PoolReset(GameObject original)
    {
        // Undoes Interact's changes so a recycled box is visible and collectable again.
        collider.enabled = true;
        Visual.SetActive(true);
    }
}
