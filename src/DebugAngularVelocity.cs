/*
 * Copies the parent rigidbody's angular velocity each frame into inspector fields as a vector,
 * radians per second, degrees per second and revolutions per minute.
 */
using UnityEngine;

public class DebugAngularVelocity : MonoBehaviour {

    public Vector3 angularVelocity;
    public float angularVelocityMagnitude;
    public float degreesPerSecond;
    public float rpm;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        angularVelocity = GetComponentInParent<Rigidbody>().angularVelocity;
        angularVelocityMagnitude = angularVelocity.magnitude;
        degreesPerSecond = angularVelocityMagnitude * Mathf.Rad2Deg;
        // One revolution is 2π radians, and a minute is 60 seconds.
        rpm = angularVelocityMagnitude * 60 / (Mathf.PI * 2);
    }
}
