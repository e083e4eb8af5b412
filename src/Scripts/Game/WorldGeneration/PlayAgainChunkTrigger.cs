/*
 * Interacting with this trigger makes the movement controller run PlayAgainChunk.
 */
using UnityEngine;

public class PlayAgainChunkTrigger : MonoBehaviour, IInteractable
{
    #region IInteractable
    public void Interact(MovementController movementController)
    {
        movementController.PlayAgainChunk();
    }
    #endregion
}
