/*
 * Raises the player's maximum speed by a set amount, 0 to 100, on interaction.
 */
using UnityEngine;

public class MaxSpeedTrigger : MonoBehaviour, IInteractable
{
    [SerializeField]
    [Range(0.0f, 100.0f)]
    private float _speedIncrease;

    public void Interact(MovementController movementController)
    {
        movementController.MaxSpeed += _speedIncrease;
    }
}
