/*
 * Reports the deliverable charge as the full capacity scaled by the sibling Health's
 * functionality.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class Battery : MonoBehaviour
{
    [System.NonSerialized]
    public Health health;

    public float capacity = 1e7f;

    public float currentCapacity
    {
        get { return health.functionality * capacity; }
    }
    
    void Awake()
    {
        // currentCapacity reads this reference, and RequireComponent ensures a Health exists to
        // fetch.
        health = GetComponent<Health>();
    }
}
