/*
 * Starts the attached Animator's current state at a random normalized time.
 */
using UnityEngine;

public class RandomAnimatorPosition : MonoBehaviour
{
    void Start() {
        GetComponent<Animator>().ForceStateNormalizedTime(Random.Range(0f, 1f));
    }
}
