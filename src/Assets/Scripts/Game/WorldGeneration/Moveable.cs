/*
 * Moves an object along z so that it reaches its parent's z position at the same moment the player
 * does. Until StartMove sets the moving flag, Update snaps it every frame to the computed spawn z;
 * afterwards it moves by rigidbody velocity and is only corrected when it drifts more than 2
 * units. Collisions forward to the player's MovementController, and PoolReset restores the
 * original local position.
 */
using UnityEngine;

public class Moveable : MonoBehaviour, IPoolable
{
    
    [SerializeField]
    Transform _trigger;
    [SerializeField]
    float _speed = 5;
    bool _moving = false;

    #region IPoolable implementation
    public GameObjectPool Pool
    {
        set
        {
        }
    }
    #endregion

    void StartMove()
    {
        _moving = true;
    }

    void Update()
    {
        MovementController controller = RunnerController.Instance.MovementController;
        Vector3 newPos = transform.position;
        // Uses the object's own speed scaled by the controller's multiplier against the player's
        // current speed and z.
        newPos.z =  GetSpawnPosition(transform.parent.position.z, _speed * controller.SpeedMultiplier, controller.transform.position.z ,controller.CurrentSpeed);

        if (_moving)
        {
        
                rigidbody.velocity = Vector3.forward * _speed*controller.SpeedMultiplier ;
            
            // Small drift is tolerated; only a gap over 2 units is snapped back.
            if (Vector3.Distance(transform.position, newPos) > 2)
            {
                transform.position = newPos;
            }
        }
        else
        {
            transform.position = newPos;   
        }
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        MovementController controller = collisionInfo.gameObject.GetComponent<MovementController>();
        if (controller != null)
        {
            controller.MoveableHit(collider, collisionInfo);
        }
    }

    void OnDrawGizmosSelected()
    {        
        System.Object[] objs = Object.FindObjectsOfType(typeof(MovementController));
        if (objs.Length > 0)
        {
            Gizmos.color = Color.green ;
            Gizmos.DrawWireCube(_trigger.collider.bounds.center, _trigger.collider.bounds.size);
            
            MovementController controller = ((MovementController)objs[0]);
            Vector3 newPos = transform.position;
            Gizmos.color = Color.white; 
            // White sphere marks the spawn point for a player at MaxSpeed; the gray one below uses
            // MaxSpeedLimit with the object's speed scaled by the same ratio.
            newPos.z =  GetSpawnPosition(transform.parent.position.z, _speed, _trigger.transform.position.z, controller.MaxSpeed);
            Gizmos.DrawWireSphere(newPos, 0.5f);

            Gizmos.color = Color.gray;
            newPos.z =  GetSpawnPosition(transform.parent.position.z, _speed*(controller.MaxSpeedLimit / controller.MaxSpeed), _trigger.transform.position.z, controller.MaxSpeedLimit);
            Gizmos.DrawWireSphere(newPos, 1.0f);

        }
    }

    /// <summary>
    /// Returns intersectZ + speed * (playerZ - intersectZ) / playerSpeed, the z from which moving
    /// at speed meets the player at intersectZ. Example: intersectZ 100, playerZ 0, speed 5,
    /// playerSpeed 20 gives (0 + 2000 - 500) / 20 = 75.
    /// </summary>
    float GetSpawnPosition(float intersectZ, float speed, float playerZ, float playerSpeed)
    {
        //Avoid division by zero
        if (playerSpeed == 0 || playerSpeed == speed)
        {
            // A zero or equal player speed returns the intersection point unchanged.
            return intersectZ;
        }
        return (playerZ * speed + playerSpeed * intersectZ - speed * intersectZ) / playerSpeed;
    }
    

    public void PoolReset(GameObject original)
    {
        rigidbody.velocity = Vector3.zero;
        // The pool's original object supplies the starting local position.
        transform.localPosition = original.transform.localPosition;
        _moving = false;
    }
}
