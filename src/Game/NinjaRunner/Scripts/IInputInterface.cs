/*
 * Receives input either as recognised gesture data or as a tap position.
 */
using UnityEngine;

public interface IInputInterface 
{
    void HandleGesture(Gesture.GestureData data);

    void HandleTap(Vector2 position);
}
