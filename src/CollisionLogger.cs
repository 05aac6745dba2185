/*
 * Logs each new collision's other collider, impulse, relative velocity and a velocity difference
 * computed from the two bodies.
 */
using UnityEngine;

public class CollisionLogger : MonoBehaviour {
    void OnCollisionEnter(Collision collision) {
        var source = collision.contacts[0].thisCollider.attachedRigidbody;
        // A missing other rigidbody counts as zero velocity.
        var dvel = (collision.rigidbody ? collision.rigidbody.velocity : Vector3.zero) - source.velocity - collision.relativeVelocity;
        Debug.Log(name + ": " + collision.collider + ", " + collision.impulse + ", " + collision.relativeVelocity + ", " + dvel, this);
    }
}
