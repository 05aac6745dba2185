/*
 * Sets the rigidbody's angular speed cap when enabled; later changes to the field need a
 * re-enable.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RigidbodyMaxAngularVelocity : MonoBehaviour {
    [Tooltip("Radians / Second")]
    public float maxAngularVelocity = 7;

    void OnEnable() {
        GetComponent<Rigidbody>().maxAngularVelocity = maxAngularVelocity;
    }
}
